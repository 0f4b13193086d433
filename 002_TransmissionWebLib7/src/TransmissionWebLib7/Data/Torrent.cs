/*
 * Holds one torrent as Json.NET deserializes it from a torrent-get reply. The lower-case
 * properties match the field names the RPC request asks for, and read-only properties turn the raw
 * numbers into display values. The status setter rewrites two raw codes so that later reads match
 * the four constants. CombinedFileStats merges the parallel files and fileStats arrays once and
 * caches the result. JSONParser creates these objects and later copies fresh values onto the same
 * instances, so references held elsewhere stay valid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace TransmissionWebLib7.Data {
    public class Torrent {
        public Torrent() {

        }

        public long addedDate {
            get;
            set;
        }
        public string comment {
            get;
            set;
        }
        public string creator {
            get;
            set;
        }
        /// <summary>
        /// Seconds since 1 January 1970; CreatedDate converts it to a DateTime.
        /// </summary>
        public long dateCreated {
            get;
            set;
        }
        public string downloadDir {
            get;
            set;
        }
        public long downloadedEver {
            get;
            set;
        }
        public int error {
            get;
            set;
        }
        public string errorString {
            get;
            set;
        }
        public int eta {
            get;
            set;
        }
        /// <summary>
        /// Holds the per-file wanted flag and priority, parallel by index to files;
        /// CombinedFileStats pairs the two arrays.
        /// </summary>
        public TorrentStat[] fileStats {
            get;
            set;
        }
        public TorrentFile[] files {
            get;
            set;
        }
        public string hashString {
            get;
            set;
        }
        public long haveUnchecked {
            get;
            set;
        }
        /// <summary>
        /// Counts verified bytes on disk; PercentDone and ProgressText measure it against
        /// totalSize, not sizeWhenDone.
        /// </summary>
        public long haveValid {
            get;
            set;
        }
        public int id {
            get;
            set;
        }
        public bool isPrivate {
            get;
            set;
        }
        public long leftUntilDone {
            get;
            set;
        }
        public decimal metadataPercentComplete {
            get;
            set;
        }
        public string name {
            get;
            set;
        }
        public int peersConnected {
            get;
            set;
        }
        public int peersGettingFromUs {
            get;
            set;
        }
        public int peersSendingToUs {
            get;
            set;
        }
        public long pieceCount {
            get;
            set;
        }
        public long pieceSize {
            get;
            set;
        }
        public long rateDownload {
            get;
            set;
        }
        public long rateUpload {
            get;
            set;
        }
        public decimal recheckProgress {
            get;
            set;
        }
        public decimal seedRatioLimit {
            get;
            set;
        }
        public int seedRatioMode {
            get;
            set;
        }
        public long sizeWhenDone {
            get;
            set;
        }
        /// <summary>
        /// Raw 0 is stored as Paused (16) and raw 6 as Seeding (8); every other value, including 4
        /// and 2, is kept as is. Because 16 and 8 map to themselves, copying status from one
        /// Torrent to another leaves it unchanged. A value matching no constant makes StatusText
        /// return an empty string and the progress colors fall to their defaults.
        /// </summary>
        public int status {
            get {
                return _status;
            }
            set {
                //Transmission 3.00 reports 0 for stopped and 6 for seeding
                _status = value == 0 ? Paused : value == 6 ? Seeding : value;
            }
        }
        public long totalSize {
            get;
            set;
        }
        public TorrentTracker[] trackerStats {
            get;
            set;
        }
        public decimal uploadRatio {
            get;
            set;
        }
        public long uploadedEver {
            get;
            set;
        }

        /// <summary>
        /// Cache for CombinedFileStats; it stays null until the first read and is never cleared, so
        /// later changes to files or fileStats do not show in it.
        /// </summary>
        private TorrentStatCombined[] _combinedFiles;
        private int _status;
        /// <summary>
        /// Status codes as they stand after the setter's mapping; the switches below compare
        /// against them.
        /// </summary>
        public const int Downloading = 4;
        public const int Paused = 16;
        public const int Seeding = 8;
        public const int Verifying = 2;

        /// <summary>
        /// Adds dateCreated as seconds to 1 January 1970, with no time-zone conversion.
        /// </summary>
        public DateTime CreatedDate {
            get {
                return Helpers.JSONLongToDate(dateCreated);
            }
        }
        public TorrentStatCombined[] CombinedFileStats {
            get {
                if (_combinedFiles != null) return _combinedFiles;

                List<TorrentStatCombined> combinedFiles = new List<TorrentStatCombined>();
                // Walks files by index and reads fileStats at the same index. Both arrays must be
                // set, and fileStats must be at least as long as files, or this throws.
                for (int i = 0; i < files.Length; i++) {
                    TorrentFile file = files[i];
                    TorrentStat stat = fileStats[i];

                    TorrentStatCombined newStat = new TorrentStatCombined();
                    newStat.bytesCompleted = file.bytesCompleted;
                    newStat.length = file.length;
                    newStat.name = file.name;
                    newStat.priority = stat.priority;
                    newStat.wanted = stat.wanted;

                    combinedFiles.Add(newStat);
                }

                _combinedFiles = combinedFiles.ToArray();
                return _combinedFiles;
            }
        }
        /// <summary>
        /// Returns the percentage of totalSize that is verified, rounded to two places: 512 of 1024
        /// bytes gives 50, and zero on either side gives 0.
        /// </summary>
        public decimal PercentDone {
            get {
                return Helpers.BytesToPercentDecimal(haveValid, totalSize);
            }
        }
        public string TotalSizeFormatted {
            get {
                return Helpers.FormatBytes(totalSize);
            }
        }
        /// <summary>
        /// Picks a color string by status; Downloading and any unmapped code share the default.
        /// </summary>
        public string ProgressForeground {
            get {
                switch (status) {
                    case Torrent.Seeding:
                        return "#FF27B600";
                    case Torrent.Paused:
                        return "#FF878787";
                    case Torrent.Verifying:
                        return "#FFBE0000";
                    default:
                        return "#FF1BA1E2";
                }
            }
        }
        /// <summary>
        /// Uses the same status cases as ProgressForeground, and its default matches the foreground
        /// default.
        /// </summary>
        public string ProgressBackground {
            get {
                switch (status) {
                    case Torrent.Seeding:
                        return "#FFA0E29B";
                    case Torrent.Paused:
                        return "#FF6E6E6E";
                    case Torrent.Verifying:
                        return "#FFDC6D6D";
                    default:
                        return "#FF1BA1E2";
                }
            }
        }
        /// <summary>
        /// Seeding shows the upload ratio to two places, so 1.2345 gives "R: 1.23". Every other
        /// status shows the verified percent, such as "33.33%" for 1 of 3 bytes.
        /// </summary>
        public string ProgressText {
            get {
                switch (status) {
                    case Torrent.Seeding:
                        return "R: " + Math.Round(uploadRatio, 2);
                    default:
                        return Helpers.BytesToPercent(haveValid, totalSize);
                }
            }
        }
        /// <summary>
        /// Rates are bytes per second passed through FormatBytes, so a rateUpload of 1536 shows
        /// "UL: 1.5 KB/s". Seeding counts peersGettingFromUs and downloading counts
        /// peersSendingToUs, each out of peersConnected.
        /// </summary>
        public string StatusText {
            get {
                switch (status) {
                    case Torrent.Seeding:
                        return "Seeding to " + peersGettingFromUs + " of " + peersConnected + " peers - UL: " + Helpers.FormatBytes(rateUpload) + "/s";
                    case Torrent.Verifying:
                        return "Verifying local data";
                    case Torrent.Downloading:
                        return "Downloading from " + peersSendingToUs + " of " + peersConnected + " peers - UL: " + Helpers.FormatBytes(rateUpload) + "/s - DL: " + Helpers.FormatBytes(rateDownload) + "/s";
                    case Torrent.Paused:
                        return "Paused";
                    default:
                        return "";
                }
            }
        }
    }
}
