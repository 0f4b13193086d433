/*
 * Drives the client list and client form of TransmissionRemote7 through typed phone commands
 * against the shared test daemon. The tests check that a fresh start opens the form, that a client
 * is saved, listed and stored, and that bad input, a wrong password and an unreachable port are
 * refused. They also check the trial limit of one client, editing and deleting with confirmation,
 * and that opening a client syncs its session and torrents. Each test starts from the clean state
 * that PhoneTest sets up.
 */
using System.Windows;
using Microsoft.Phone.Marketplace;
using TransmissionRemote7;
using Xunit;

namespace TransmissionTests
{
    public class ClientTests : PhoneTest
    {
        /// <summary>
        /// No command runs first: the base constructor already started the phone with no stored
        /// clients, so the form is expected to be open in the EditServer state with port 9091
        /// filled in.
        /// </summary>
        [Fact]
        public void WithNoClientTheFormOpens()
        {
            Assert.StartsWith("MessageBox: Configure Clients:", LastShown);
            Assert.Equal("EditServer", phone.Page.State);
            Assert.Contains("txtPort: \"9091\"", phone.Do("show"));
        }

        [Fact]
        public void ClientIsSavedListedAndStored()
        {
            SaveClient();
            Assert.Contains("[0] 127.0.0.1 | " + Daemon.Port, phone.Do("show"));
            // LoadAppSettings reads the stored settings again, so this checks the saved file, not
            // just the list held in memory.
            App.ViewModel.LoadAppSettings();
            Assert.Equal(Daemon.User, App.ViewModel.AppSettings.Servers[0].Username);
        }

        [Fact]
        public void BadInputAndFailedConnectionsAreRefused()
        {
            // Cancel closes the form that opened at start and "add" opens an empty one, so the
            // save meets a blank hostname.
            Run("tap btnCancel", "tap add", "type txtHostname ", "tap btnSave");
            WaitShown("Please enter the IP Address/Hostname of the client");
            // 70000 is above 65535, the largest port number.
            Run("type txtHostname 127.0.0.1", "type txtPort 70000", "tap btnSave");
            WaitShown("Please enter a valid port");
            SaveClient("wrong", wait: "incorrect username or password");
            // Pumping one more second and then counting lines checks that the wrong-password
            // message appears exactly once, not again on later events.
            phone.Pump(1);
            lock (Screen.Lines) Assert.Single(Screen.Lines, l => l.Contains("incorrect username or password"));
            // Delete stays disabled because the refused client was never added.
            Assert.Contains("btnDelete: (Delete) (disabled)", phone.Do("show"));
            // FreePort returns a port that nothing listens on, so the connection fails and no
            // server list is stored at all.
            SaveClient(port: Daemon.FreePort(), wait: "Could not connect to Transmission:");
            Assert.Null(App.ViewModel.AppSettings.Servers);
            // The Saved handler counts saves, so only the successful save below may raise it.
            int saved = 0;
            ((EditServer)phone.Page.FindName("ctlEditServer")).Saved += (s, e) => saved++;
            SaveClient();
            Assert.Equal(1, saved);
            Assert.Single(App.ViewModel.AppSettings.Servers);
        }

        [Fact]
        public void TrialAllowsOneClient()
        {
            // PhoneTest leaves the license unpaid, so a second "add" opens the marketplace instead
            // of the form, and the page stays Normal.
            SaveClient();
            Run("tap add");
            Assert.Equal("Marketplace: Applications TransmissionRemote7", LastShown);
            Assert.Equal("Normal", phone.Page.State);
        }

        [Fact]
        public void ClientIsEditedAndDeleted()
        {
            // A paid license lifts the limit of one client.
            LicenseInformation.Paid = true;
            SaveClient();
            Run("tap add");
            SaveClient();
            // In edit mode, picking index 1 loads the second client into the form.
            Run("tap edit", "select ddlServers 1");
            Assert.Contains("txtUsername: \"" + Daemon.User + "\"", phone.Do("show"));
            Run("check chkWifiOnly true");
            SaveClient();
            Assert.True(App.ViewModel.AppSettings.Servers[1].WifiOnly);
            // The "cancel" answer is set before the tap that asks for confirmation, so the delete
            // is declined and both clients remain.
            Run("tap edit", "select ddlServers 1", "answer cancel", "tap btnDelete");
            Assert.Equal(2, App.ViewModel.AppSettings.Servers.Count);
            Run("answer ok", "tap btnDelete");
            Assert.Single(App.ViewModel.AppSettings.Servers);
            Assert.Equal("Normal", phone.Page.State);
        }

        [Fact]
        public void OpeningAClientSyncsIt()
        {
            // The daemon gets a torrent first so the synced list has a known name to find.
            var torrent = Daemon.Add();
            SaveClient();
            Run("select ddlServers 0");
            // Selecting the client at index 0 navigates with that index as the sid query value.
            Assert.Equal("0", phone.Page.NavigationContext.QueryString["sid"]);
            Assert.True(phone.Until(() => phone.Page.State == "NotSyncing"), "not synced");
            Assert.Equal(Daemon.Downloads, App.ViewModel.TransmissionSettings.downloaddir);
            Assert.Contains(App.ViewModel.TorrentInfo, t => t.name == torrent.name);
        }
    }
}
