/*
 * Holds one file's name, its total length and its completed byte count as plain settable
 * properties.
 */
using Newtonsoft.Json;
namespace TransmissionWebLib7.Data {
    public class TorrentFile {
        /// <summary>
        /// The empty constructor leaves name null and both byte counts zero.
        /// </summary>
        public TorrentFile() {

        }

        public string name {
            get;
            set;
        }
        public long bytesCompleted {
            get;
            set;
        }
        public long length {
            get;
            set;
        }
    }
}
