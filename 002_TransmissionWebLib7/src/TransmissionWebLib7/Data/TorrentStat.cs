/*
 * Carries a completed byte count, an integer priority and a wanted flag, all settable.
 */
using Newtonsoft.Json;
namespace TransmissionWebLib7.Data {
    public class TorrentStat {
        /// <summary>
        /// Every property starts at its default: zero bytes, priority zero, wanted false.
        /// </summary>
        public TorrentStat() {

        }
        public long bytesCompleted {
            get;
            set;
        }
        public int priority {
            get;
            set;
        }
        public bool wanted {
            get;
            set;
        }
    }
}
