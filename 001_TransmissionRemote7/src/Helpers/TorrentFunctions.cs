/*
 * Builds name-sorted torrent arrays from the view model's current torrent list, optionally keeping
 * only the torrents whose status equals one named constant. It also builds a request object for a
 * given server that carries the session ID the view model currently holds.
 */
using System.Collections.Generic;
using System.Linq;
using TransmissionWebLib7.Data;
using TransmissionWebLib7;

namespace TransmissionRemote7.Helpers
{
    public class TorrentFunctions
    {
        const int Downloading = 4;
        const int Seeding = 8;
        const int Paused = 16;
        const int Verifying = 2;

        /// <summary>
        /// Reads App.ViewModel.TorrentInfo at call time, so the result reflects whatever the last
        /// completed sync stored there.
        /// </summary>
        public static Torrent[] FilterDownloading()
        {
            return SortTorrents(App.ViewModel.TorrentInfo.Where(ti => ti.status == Downloading));
        }

        public static Torrent[] FilterSeeding()
        {
            return SortTorrents(App.ViewModel.TorrentInfo.Where(ti => ti.status == Seeding));
        }

        public static Torrent[] FilterPaused()
        {
            return SortTorrents(App.ViewModel.TorrentInfo.Where(ti => ti.status == Paused));
        }

        public static Torrent[] FilterAll()
        {
            return SortTorrents(App.ViewModel.TorrentInfo);
        }

        /// <summary>
        /// OrderBy is a stable sort, so torrents with equal names keep their input order, and
        /// ToArray takes a snapshot that later reassignments of TorrentInfo leave untouched.
        /// </summary>
        public static Torrent[] SortTorrents(IEnumerable<Torrent> torrents)
        {
            return torrents.OrderBy(t => t.name).ToArray();
        }

        /// <summary>
        /// SessionID is stored by the view model only after a successful torrent response, so
        /// requests built before that carry its earlier value.
        /// </summary>
        public static WebRequests CreateWebRequest(TransmissionRemote7.ViewModels.TransmissionServer server)
        {
            return new WebRequests(App.ViewModel.SessionID, server.Hostname, server.Port, server.Username, server.Password);
        }
    }
}
