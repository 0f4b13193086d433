/*
 * Holds one settable scrape string, which stays null until assigned.
 */
using Newtonsoft.Json;
namespace TransmissionWebLib7.Data {
    public partial class TorrentTracker {
        public string scrape {
            get;
            set;
        }
    }
}
