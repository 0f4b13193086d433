/*
 * Turns Transmission RPC reply text into the Data types with Json.NET. The two converters
 * deserialize a whole session-get or torrent-get reply. UpdateTorrentsFromRecentJSON merges a
 * partial reply into an existing torrent array: it drops ids listed as removed, adds unknown
 * torrents, and copies new values onto the existing Torrent instances so their references stay the
 * same.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;

using TransmissionWebLib7.Data;

namespace TransmissionWebLib7 {
    public class JSONParser {
        public static TorrentSessionResponse.Arguments ToTorrentSession(string JSON) {
            // A NullReferenceException, such as from a reply that deserializes to null, starts
            // another attempt on the same text; after ten attempts the method throws "Invalid
            // session data".
            for (int i = 0; i < 10; i++) {
                try {
                    return JsonConvert.DeserializeObject<TorrentSessionResponse>(JSON.Replace("\n", "")).arguments;
                }
                catch (NullReferenceException) { continue; }
            }
            throw new Exception("Invalid session data");
        }
        public static Torrent[] ToTorrentList(string JSON) {
            // Follows the same retry rule as ToTorrentSession and ends with the same message.
            for (int i = 0; i < 10; i++) {
                try {
                    return JsonConvert.DeserializeObject<TorrentResponse>(JSON.Replace("\n", "")).arguments.torrents;
                }
                catch (NullReferenceException) { continue; }
            }
            throw new Exception("Invalid session data");
        }
        public static Torrent[] UpdateTorrentsFromRecentJSON(Torrent[] torrents, string JSON) {
            // Works on a copy of the list, so the caller's array keeps its length, while the
            // Torrent objects inside are shared.
            List<Torrent> tors = torrents.ToList();

            var jObj = JObject.Parse(JSON);
            var args = jObj["arguments"];
            if (args != null) {
                //remove all torrents from the list that were "removed"
                var removed = args["removed"];
                // Each id listed under arguments.removed takes its matching torrent out of the
                // copy, if one is present.
                if (removed != null && removed.HasValues) {
                    var ids = removed.Values<int>();

                    foreach (int i in ids) {
                        Torrent remove = tors.Where(t => t.id == i).FirstOrDefault();
                        if (remove != null)
                            tors.Remove(remove);
                    }
                }
            }
            

            //update all torrents
            //the problem with updating recent torrents is that is we want GUI to update automatically, we can't change any of the object references. Therefore we have to actually change the individual values of the JSON torrent object.
            TorrentResponse tr = JsonConvert.DeserializeObject<TorrentResponse>(JSON);
            // A torrent whose id is not yet in the list is added as sent, so it holds only the
            // fields the reply carried. A reply to the recently-active request in WebRequests
            // leaves name, totalSize, files and fileStats unset.
            foreach (Torrent t in tr.arguments.torrents) {
                if (!tors.Any(t2 => t2.id == t.id)) {
                    tors.Add(t); //if adding a new torrent
                    continue;
                }
                // Copies only the fields that the recently-active request asks for, so name,
                // sizes, files and fileStats keep their values from the full load. Status goes
                // through its setter again, which leaves the mapped codes unchanged.
                Torrent update = tors.First(t2 => t2.id == t.id);
                update.downloadedEver = t.downloadedEver;
                update.error = t.error;
                update.errorString = t.errorString;
                update.eta = t.eta;
                update.haveUnchecked = t.haveUnchecked;
                update.haveValid = t.haveValid;
                update.leftUntilDone = t.leftUntilDone;
                update.metadataPercentComplete = t.metadataPercentComplete;
                update.peersConnected = t.peersConnected;
                update.peersGettingFromUs = t.peersGettingFromUs;
                update.peersSendingToUs = t.peersSendingToUs;
                update.rateDownload = t.rateDownload;
                update.rateUpload = t.rateUpload;
                update.recheckProgress = t.recheckProgress;
                update.sizeWhenDone = t.sizeWhenDone;
                update.status = t.status;
                update.trackerStats = t.trackerStats;
                update.uploadedEver = t.uploadedEver;
                update.uploadRatio = t.uploadRatio;
                update.seedRatioLimit = t.seedRatioLimit;
                update.seedRatioMode = t.seedRatioMode;
                update.downloadDir = t.downloadDir;
            }

            return tors.ToArray();
        }
    }
}
