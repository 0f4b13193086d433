using Newtonsoft.Json;
namespace TransmissionWebLib7.Data {
    public class TorrentTracker {
        public TorrentTracker() {

        }

        public string announce {
            get;
            set;
        }
        public string scrape {
            get;
            set;
        }
        public int tier {
            get;
            set;
        }
    }
}
