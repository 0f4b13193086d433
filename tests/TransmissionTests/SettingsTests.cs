/*
 * Opens the Settings page from a synced client and tests its validation, its save and the trial
 * block. It also tests that settings are refused before the first sync, and that RSS feeds are
 * added, edited and deleted with confirmation. Saved values go both to the shared daemon and to
 * the app's stored settings. A test that changes the daemon writes its defaults back before it
 * asserts.
 */
using System.IO;
using Microsoft.Phone.Marketplace;
using TransmissionRemote7;
using TransmissionWebLib7;
using Xunit;

namespace TransmissionTests
{
    public class SettingsTests : PhoneTest
    {
        void OpenSettings()
        {
            OpenClient();
            Run("tap settings");
            Assert.IsType<Settings>(phone.Page);
        }

        [Fact]
        public void ValidateRefusesEachBadInput()
        {
            LicenseInformation.Paid = true;
            OpenSettings();
            // Each rule gives a box, a bad value, a good value and the expected message; for
            // example, "0" and "1000" fall outside 1–999, "abc" is not a port, and "-0.5" is a
            // negative limit.
            var rules = new[]
            {
                ("txt2GRefresh", "0", "60", "2G/3G Refresh rate must be between 1 and 999 seconds"),
                ("txtWifiRefresh", "1000", "5", "Wifi Refresh rate must be between 1 and 999 seconds"),
                ("txtDownloadDir", "", Daemon.Downloads, "Please enter a Download Directory"),
                ("txtIncomingPort", "abc", "51413", "Incoming TCP Port must be between 0 and 65535"),
                ("txtDownloadLimit", "", "100", "Please enter a valid number for the Download Limit"),
                ("txtUploadLimit", "-0.5", "100", "Please enter a valid number for the Upload Limit"),
            };
            foreach (var (box, bad, good, message) in rules)
            {
                // The good value is typed back after each check, so only the next rule's box is
                // wrong on the next save.
                Run("type " + box + " " + bad, "tap btnSaveChanges");
                Assert.Equal("MessageBox: : " + message, LastShown);
                Assert.IsType<Settings>(phone.Page);
                Run("type " + box + " " + good);
            }
        }

        [Fact]
        public void SaveSendsTheSettingsAndKeepsTheRefreshRates()
        {
            LicenseInformation.Paid = true;
            OpenSettings();
            string dir = Path.Combine(Daemon.Dir, "saved");
            Run("type txtDownloadDir " + dir, "type txtIncomingPort 51777", "type txtDownloadLimit 55", "check chkDownloadLimitEnabled true",
                "type txtUploadLimit 66", "check chkIgnoreUnencrypted true", "type txt2GRefresh 30", "type txtWifiRefresh 7", "tap btnSaveChanges");
            WaitForPage<MainPage>();
            // The refresh rates are kept in the app's settings, not sent to the daemon.
            Assert.Equal((30, 7), (App.ViewModel.AppSettings.RefreshRate2G, App.ViewModel.AppSettings.RefreshRateWifi));
            var session = JSONParser.ToTorrentSession(Daemon.Call(wr => wr.GetSession()).Result);
            // The session is read first and the defaults are restored before the assertion, so a
            // failed assertion still leaves the daemon reset.
            Daemon.Call(wr => wr.SaveTransmissionSettings(51413, 100, 100, Daemon.Downloads, false, false, "preferred"));
            // The ignore-unencrypted box saves as "required" encryption, and the upload limit,
            // typed but not enabled, saves as disabled.
            Assert.Equal((dir, 51777, 55m, true, 66m, false, "required"),
                (session.downloaddir, session.peerport, session.speedlimitdown, session.speedlimitdownenabled, session.speedlimitup, session.speedlimitupenabled, session.encryption));
        }

        [Fact]
        public void TrialSaveShowsTheTrialMessage()
        {
            // The license is unpaid here, and "cancel" declines the trial prompt, so the page
            // stays on Settings.
            OpenSettings();
            Run("answer cancel", "tap btnSaveChanges");
            Assert.StartsWith("MessageBox: Trial Mode:", LastShown);
            Assert.IsType<Settings>(phone.Page);
        }

        [Fact]
        public void SettingsWaitForTheFirstSync()
        {
            SaveClient();
            // Pointing the saved client at a free port makes the first sync fail, so the settings
            // page is refused.
            App.ViewModel.AppSettings.Servers[0].Port = Daemon.FreePort();
            Run("select ddlServers 0");
            WaitShown("Connection Error");
            Run("tap settings");
            Assert.StartsWith("MessageBox: Not Synced:", LastShown);
            Assert.IsType<MainPage>(phone.Page);
        }

        void AddFeed()
        {
            OpenSettings();
            Run("tap btnAddFeed", "type txtFriendlyName Linux ISOs", "type txtURL http://127.0.0.1/feed.xml", "tap btnSave");
            Assert.Equal("Normal", phone.Page.State);
        }

        [Fact]
        public void FeedIsAddedListedAndStored()
        {
            AddFeed();
            Assert.Contains("[0] Linux ISOs", phone.Do("show"));
            App.ViewModel.LoadAppSettings();
            Assert.Equal("http://127.0.0.1/feed.xml", App.ViewModel.AppSettings.RssFeeds[0].URL);
        }

        [Fact]
        public void FeedIsEdited()
        {
            AddFeed();
            Run("select ddlRssFeeds 0");
            Assert.Equal("EditRSS", phone.Page.State);
            Assert.Contains("txtURL: \"http://127.0.0.1/feed.xml\"", phone.Do("show"));
            Run("type txtFriendlyName Other", "tap btnSave");
            // Reloading checks that the edited name was stored and that no second feed was added.
            App.ViewModel.LoadAppSettings();
            Assert.Equal("Other", Assert.Single(App.ViewModel.AppSettings.RssFeeds).FriendlyName);
        }

        [Fact]
        public void FeedIsDeletedOnlyWithOk()
        {
            AddFeed();
            // With "cancel" answered, the delete is declined and the feed remains.
            Run("select ddlRssFeeds 0", "answer cancel", "tap btnDelete");
            Assert.Single(App.ViewModel.AppSettings.RssFeeds);
            Run("answer ok", "tap btnDelete");
            Assert.Equal("Normal", phone.Page.State);
            App.ViewModel.LoadAppSettings();
            Assert.Empty(App.ViewModel.AppSettings.RssFeeds);
        }
    }
}
