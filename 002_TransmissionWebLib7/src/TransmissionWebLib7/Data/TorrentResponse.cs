/*
 * Plain classes that Newtonsoft.Json fills from the JSON replies of a torrent client's RPC
 * interface, plus a few read-only properties that turn raw numbers into display strings.
 * TorrentResponse wraps TorrentArguments, which holds an array of Torrent objects.
 * TorrentSessionResponse wraps the session settings in its nested Arguments class. TorrentTracker
 * and TorrentStatCombined each describe a single tracker or file entry. The formatted properties
 * compute their text through Helpers on every read and keep no state of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TransmissionWebLib7.Data
{
    public partial class TorrentTracker
    {
        public TorrentTracker()
        {

        }

        public string announce { get; set; }
        public int announceState { get; set; }
        public long downloadCount { get; set; }
        public bool hasAnnounced { get; set; }
        public bool hasScraped { get; set; }
        public string host { get; set; }
        public int id { get; set; }
        public bool isBackup { get; set; }
        public int lastAnnouncePeerCount { get; set; }
        public string lastAnnounceResult { get; set; }
        /// <summary>
        /// Times are kept as Int64 numbers and become dates only in the Formatted properties below.
        /// </summary>
        public Int64 lastAnnounceStartTime { get; set; }
        public bool lastAnnounceSucceeded { get; set; }
        public Int64 lastAnnounceTime { get; set; }
        public bool lastAnnounceTimedOut { get; set; }
        public string lastScrapeResult { get; set; }
        public Int64 lastScrapeStartTime { get; set; }
        public bool lastScrapeSucceeded { get; set; }
        public Int64 lastScrapeTime { get; set; }
        public bool lastScrapeTimedOut { get; set; }
        public Int64 leecherCount { get; set; }
        public Int64 nextAnnounceTime { get; set; }
        public Int64 nextScrapeTime { get; set; }
        public int scrapeState { get; set; }
        public Int64 seederCount { get; set; }
        public Int64 tier { get; set; }

        /// <summary>
        /// Built from lastAnnounceStartTime rather than lastAnnounceTime, and returns only the date
        /// part, so two announces on the same day give the same text.
        /// </summary>
        public string LastAnnounceFormatted
        {
            get
            {
                return Helpers.JSONLongToDate(lastAnnounceStartTime).ToShortDateString();
            }
        }
        /// <summary>
        /// Returns only the time of day of nextAnnounceTime, with no date.
        /// </summary>
        public string NextAnnounceFormatted
        {
            get
            {
                return Helpers.JSONLongToDate(nextAnnounceTime).ToShortTimeString();
            }
        }

        /// <summary>
        /// Like LastAnnounceFormatted, this uses the scrape start time and returns only the date.
        /// </summary>
        public string LastScrapeFormatted
        {
            get
            {
                return Helpers.JSONLongToDate(lastScrapeStartTime).ToShortDateString();
            }

        }
    }


    /// <summary>
    /// Top-level shape of a session reply, where the settings sit under an "arguments" object.
    /// </summary>
    public class TorrentSessionResponse
    {
        public Arguments arguments { get; set; }

        public class Arguments
        {
             /// <summary>
             /// JSON keys with hyphens can't be C# identifiers, so JsonProperty maps each one to a
             /// name without the hyphens, e.g. "alt-speed-down" to altspeeddown; decimal accepts
             /// both whole and fractional JSON numbers.
             /// </summary>
             [JsonProperty(PropertyName = "alt-speed-down")]
            public decimal altspeeddown { get; set; }

             [JsonProperty(PropertyName = "alt-speed-enabled")]
             public bool altspeedenabled { get; set; }

             [JsonProperty(PropertyName = "alt-speed-time-begin")]
             public decimal altspeedtimebegin { get; set; }
             [JsonProperty(PropertyName = "alt-speed-time-day")]
             public decimal altspeedtimeday { get; set; }


             [JsonProperty(PropertyName = "alt-speed-time-enabled")]
             public bool altspeedtimeenabled { get; set; }

             [JsonProperty(PropertyName = "alt-speed-time-end")]
             public decimal altspeedtimeend { get; set; }

             [JsonProperty(PropertyName = "alt-speed-up")]
             public decimal altspeedup { get; set; }


             [JsonProperty(PropertyName = "blocklist-enabled")]
             public bool blocklistenabled { get; set; }
             [JsonProperty(PropertyName = "blocklist-size")]
            public decimal blocklistsize { get; set; }
             [JsonProperty(PropertyName = "config-dir")]
             public string configdir { get; set; }

             [JsonProperty(PropertyName = "dht-enabled")]
             public bool dhtenabled { get; set; }
             [JsonProperty(PropertyName = "download-dir")]
            public string downloaddir { get; set; }
            /// <summary>
            /// Has no attribute because the key has no hyphen and matches the property name
            /// directly.
            /// </summary>
            public string encryption { get; set; }

            [JsonProperty(PropertyName = "incomplete-dir")]
            public string incompletedir { get; set; }
             [JsonProperty(PropertyName = "incomplete-dir-enabled")]
            public bool incompletedirenabled { get; set; }


             [JsonProperty(PropertyName = "peer-limit-global")]
            public decimal peerlimitglobal { get; set; }
             [JsonProperty(PropertyName = "peer-limit-per-torrent")]
            public decimal peerlimitpertorrent { get; set; }

             /// <summary>
             /// Unlike the decimal settings, this is an int, so a fractional value under this key
             /// would make deserialization throw.
             /// </summary>
             [JsonProperty(PropertyName = "peer-port")]
             public int peerport { get; set; }
             [JsonProperty(PropertyName = "peer-port-random-on-start")]
            public bool peerportrandomonstart { get; set; }
             [JsonProperty(PropertyName = "pex-enabled")]
            public bool pexenabled { get; set; }

             [JsonProperty(PropertyName = "port-forwarding-enabled")]
            public bool portforwardingenabled { get; set; }


             [JsonProperty(PropertyName = "rename-partial-files")]
            public bool renamepartialfiles { get; set; }

             [JsonProperty(PropertyName = "rpc-version")]
            public decimal rpcversion { get; set; }
             [JsonProperty(PropertyName = "rpc-version-minimum")]
            public decimal rpcversionminimum { get; set; }

             [JsonProperty(PropertyName = "seed-ratio-limit")]
             public decimal seedratiolimit { get; set; }

             [JsonProperty(PropertyName = "seed-ratio-enabled")]
             public bool seedratioenabled { get; set; }

             [JsonProperty(PropertyName = "speed-limit-down")]
             public decimal speedlimitdown { get; set; }

             [JsonProperty(PropertyName = "speed-limit-down-enabled")]
             public bool speedlimitdownenabled { get; set; }

             [JsonProperty(PropertyName = "speed-limit-up")]
             public decimal speedlimitup { get; set; }

             [JsonProperty(PropertyName = "speed-limit-up-enabled")]
             public bool speedlimitupenabled { get; set; }
             [JsonProperty(PropertyName = "version")]
             public string version { get; set; }
        }
    }

    /// <summary>
    /// Reply shape for torrent queries: one arguments object holding the torrent array.
    /// </summary>
    public class TorrentResponse
    {
        /// <summary>
        /// Presetting arguments means that a reply without an "arguments" key, or an instance built
        /// in code, still gives callers an empty torrent array instead of null.
        /// </summary>
        public TorrentResponse()
        {
            arguments = new TorrentArguments();
        }
        public TorrentArguments arguments { get; set; }
    }

    public class TorrentArguments
    {
        /// <summary>
        /// Starts as a zero-length array so callers can loop over or count torrents without a null
        /// check; a "torrents" key in the JSON replaces it.
        /// </summary>
        public TorrentArguments()
        {
            torrents = new List<Torrent>().ToArray();
        }
        public Torrent[] torrents { get; set; }

    }

    /// <summary>
    /// One file entry: its name, its length, how many of those bytes are complete, its priority and
    /// whether it is wanted.
    /// </summary>
    public class TorrentStatCombined
    {
        public Int64 bytesCompleted { get; set; }
        public int priority { get; set; }
        public bool wanted { get; set; }
        public string name { get; set; }
        public Int64 length { get; set; }

        /// <summary>
        /// Recomputed on each read as "&lt;done&gt; of &lt;total&gt; (&lt;percent&gt;)". The sizes
        /// come from Helpers.FormatBytes and the share from Helpers.BytesToPercent(bytesCompleted,
        /// length), so 512 of 1024 bytes puts the two formatted sizes around " of ".
        /// </summary>
        public string CompletedStatus
        {
            get
            {
                return Helpers.FormatBytes(bytesCompleted)
                    + " of "
                    + Helpers.FormatBytes(length)
                    + " ("
                    + Helpers.BytesToPercent(bytesCompleted, length)
                    + ")";
            }
        }
    }
}
