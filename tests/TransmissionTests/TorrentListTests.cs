/*
 * Tests the main page's torrent lists after a client is opened. It covers filling the lists by
 * status and name order, the paid timed refresh, including recovery after connection errors and
 * stopping once the list is left, and the trial blocks. It also covers pause and resume all, the
 * wifi-only restriction, and storing and restoring state on deactivate and activate. Tests change
 * the network type, the refresh rate and the saved server's port directly, to steer the app.
 */
using System.Linq;
using System.Windows;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Net.NetworkInformation;
using TransmissionRemote7;
using TransmissionWebLib7.Data;
using Xunit;

namespace TransmissionTests
{
    public class TorrentListTests : PhoneTest
    {
        [Fact]
        public void ListsFillByStatusSortedByName()
        {
            // Paused keeps its data and stays paused, seeding is started with data, and
            // downloading is started without data.
            Torrent paused = Daemon.Add(), seeding = Daemon.Add(), downloading = Daemon.Add(false);
            Daemon.Call(wr => wr.StartAll(new[] { seeding, downloading }));
            Daemon.WaitFor(() => Daemon.Find(seeding.name).status == Torrent.Seeding, "seeding");
            OpenClient();
            Assert.Contains(List("ddlPaused"), t => t.name == paused.name);
            Assert.Contains(List("ddlSeeding"), t => t.name == seeding.name);
            Assert.Contains(List("ddlDownloading"), t => t.name == downloading.name);
            // The names in the full list must already be in the order OrderBy gives.
            Assert.Equal(List("ddlTorrentList").Select(t => t.name).OrderBy(n => n), List("ddlTorrentList").Select(t => t.name));
            // A paused torrent with all its data shows as "name | Paused | 100%".
            Assert.Contains(paused.name + " | Paused | 100%", phone.Do("show"));
        }

        [Fact]
        public void PaidRefreshFollowsTheServer()
        {
            LicenseInformation.Paid = true;
            Torrent started = Daemon.Add(), removed = Daemon.Add();
            // PhoneTest sets wifi, so this one-second rate is the one that applies.
            App.ViewModel.AppSettings.RefreshRateWifi = 1;
            OpenClient();
            Daemon.Call(wr => wr.StartTorrent(started));
            Daemon.Call(wr => wr.RemoveTorrent(removed));
            // The torrent is added straight through RPC, without Add's wait, so the refreshed list
            // must show it with both of its files.
            var added = Daemon.MakeTorrent();
            Daemon.Call(wr => wr.AddTorrentByURL(added.TorrentFile));
            Assert.True(phone.Until(() => List("ddlSeeding").Any(t => t.id == started.id) && !List("ddlTorrentList").Any(t => t.id == removed.id)
                && List("ddlTorrentList").Any(t => t.name == added.Name && t.files?.Length == 2)), "not refreshed");
            Run("deactivate");
        }

        [Fact]
        public void PaidRefreshGoesOnAfterFailuresAndOnlyOnTheList()
        {
            LicenseInformation.Paid = true;
            Torrent torrent = Daemon.Add();
            App.ViewModel.AppSettings.RefreshRateWifi = 1;
            OpenClient();
            var server = App.ViewModel.AppSettings.Servers[0];
            // A free port makes the next request fail; once the port is restored, the timed
            // refresh must pick up the started torrent.
            server.Port = Daemon.FreePort();
            Run("tap pause all");
            WaitShown("Connection Error");
            server.Port = Daemon.Port;
            Daemon.Call(wr => wr.StartTorrent(torrent));
            Assert.True(phone.Until(() => List("ddlSeeding").Any(t => t.id == torrent.id)), "not refreshed after a failed pause all");
            server.Port = Daemon.FreePort();
            // The log is cleared so that WaitShown waits for a new error from the timed refresh,
            // not the one left by "pause all".
            lock (Screen.Lines) Screen.Lines.Clear();
            WaitShown("Connection Error");
            server.Port = Daemon.Port;
            Daemon.Call(wr => wr.PauseTorrent(torrent));
            Assert.True(phone.Until(() => List("ddlPaused").Any(t => t.id == torrent.id)), "not refreshed after a failed refresh");
            OpenTorrent(torrent);
            Run("back");
            Daemon.Call(wr => wr.StartTorrent(torrent));
            Assert.True(phone.Until(() => List("ddlSeeding").Any(t => t.id == torrent.id)), "not refreshed on return");
            // After leaving the list with a bad port, 2.5 seconds with nothing shown means the
            // timed refresh stopped.
            Run("back");
            server.Port = Daemon.FreePort();
            lock (Screen.Lines) Screen.Lines.Clear();
            phone.Pump(2.5);
            Assert.Null(LastShown);
        }

        [Fact]
        public void TrialNeitherRefreshesNorActs()
        {
            Torrent started = Daemon.Add();
            App.ViewModel.AppSettings.RefreshRateWifi = 1;
            OpenClient();
            Daemon.Call(wr => wr.StartTorrent(started));
            // At a one-second rate, 2.5 seconds would allow refreshes, but the trial list still
            // shows the torrent as paused.
            phone.Pump(2.5);
            Assert.Contains(List("ddlPaused"), t => t.id == started.id);
            // Each action is first answered with "cancel" on the trial prompt, and the app must
            // stay on the main page.
            foreach (string command in new[] { "tap pause all", "tap resume all", "select ddlTorrentList 0" })
            {
                Run("answer cancel", command);
                Assert.StartsWith("MessageBox: Trial Mode:", LastShown);
            }
            Assert.IsType<MainPage>(phone.Page);
        }

        [Fact]
        public void PauseAllAndResumeAllReachEveryTorrent()
        {
            LicenseInformation.Paid = true;
            Daemon.Add();
            OpenClient();
            Run("tap resume all");
            // Every torrent on the daemon must change, including those left by other tests.
            Daemon.WaitFor(() => Daemon.Torrents().All(t => t.status != Torrent.Paused), "all resumed");
            Run("tap pause all");
            Daemon.WaitFor(() => Daemon.Torrents().All(t => t.status == Torrent.Paused), "all paused");
        }

        [Fact]
        public void WifiOnlyClientIsRefusedOnMobile()
        {
            Run("check chkWifiOnly true");
            SaveClient();
            // The network becomes mobile after the wifi-only client is saved, so opening it is
            // refused and no sync happens.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            Run("select ddlServers 0");
            WaitShown("Network Restriction");
            WaitForPage<ServerSelect>();
            Assert.False(phone.Until(() => App.ViewModel.TransmissionSettings != null, 2), "synced over mobile");
        }

        [Fact]
        public void DeactivateStoresAndActivateReadsBack()
        {
            OpenClient();
            Run("deactivate");
            // Clearing the view model's data means "activate" must read back what "deactivate"
            // stored.
            App.ViewModel.AppSettings = null;
            App.ViewModel.TransmissionSettings = null;
            App.ViewModel.TorrentInfo = null;
            Run("activate");
            Assert.Equal(Daemon.Port, App.ViewModel.AppSettings.Servers[0].Port);
            Assert.Equal(Daemon.Downloads, App.ViewModel.TransmissionSettings.downloaddir);
            // Torrents are compared by hash, sorted, because the two lists may be in different
            // orders.
            Assert.Equal(Daemon.Torrents().Select(t => t.hashString).OrderBy(h => h), App.ViewModel.TorrentInfo.Select(t => t.hashString).OrderBy(h => h));
        }
    }
}
