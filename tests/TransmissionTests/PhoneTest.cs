/*
 * Base for the tests that drive the phone. xUnit builds a new test object for each test, so this
 * constructor runs before every test. It deletes the stored settings files, clears the app's
 * cached view model and the screen log, sets the license and network type, and then starts a
 * Phone. The helpers send commands and wait for text, page state or page type, using the phone's
 * polling, because the app answers asynchronously.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneHost;
using TransmissionRemote7;
using TransmissionWebLib7.Data;
using Xunit;

namespace TransmissionTests
{
    // Starts the app as PhoneHost does, from no stored settings, unpaid and on wifi.
    public abstract class PhoneTest
    {
        protected readonly Phone phone;

        protected PhoneTest()
        {
            // The three stored files are deleted only if they exist, so the first test run has
            // nothing to remove.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string file in new[] { "AppSettings.xml", "TransmissionSettings.xml", "TorrentInfo.xml" })
                    if (store.FileExists(file)) store.DeleteFile(file);
            // Reflection sets App's private static viewModel field to null, so state from an
            // earlier test is not reused.
            typeof(App).GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LicenseInformation.Paid = false;
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            // Screen.Lines is locked on each access, as it is everywhere in these tests.
            lock (Screen.Lines) Screen.Lines.Clear();
            phone = new Phone();
        }

        protected static string LastShown
        {
            // Gives null when nothing has been shown yet.
            get { lock (Screen.Lines) return Screen.Lines.LastOrDefault(); }
        }

        protected void Run(params string[] commands)
        {
            // The text each command returns is discarded; tests call phone.Do("show") directly
            // when they need the screen.
            foreach (string command in commands) phone.Do(command);
        }

        protected void WaitShown(string text)
        {
            // "== true" treats a null LastShown as not shown yet.
            Assert.True(phone.Until(() => LastShown?.Contains(text) == true), "not shown: " + text + "; last: " + LastShown);
        }

        // Fills the open client form and saves it.
        protected void SaveClient(string password = Daemon.Password, int? port = null, string wait = null)
        {
            Run("type txtHostname 127.0.0.1", "type txtPort " + (port ?? Daemon.Port), "type txtUsername " + Daemon.User, "type txtPassword " + password, "tap btnSave");
            // Without an expected message, success means the page is back in the Normal state;
            // with one, the test waits for that message instead.
            if (wait == null) Assert.True(phone.Until(() => phone.Page.State == "Normal"), "client not saved");
            else WaitShown(wait);
        }

        protected void OpenClient()
        {
            SaveClient();
            Run("select ddlServers 0");
            Assert.True(phone.Until(() => phone.Page.State == "NotSyncing"), "not synced");
        }

        protected Torrent[] List(string name)
        {
            // Reads the items currently bound to the named ListBox.
            return ((ListBox)phone.Page.FindName(name)).ItemsSource.Cast<Torrent>().ToArray();
        }

        // Opens a torrent's page from the list of all torrents.
        protected void OpenTorrent(Torrent torrent)
        {
            // The row index comes from the list of all torrents as the app shows it.
            Run("select ddlTorrentList " + System.Array.FindIndex(List("ddlTorrentList"), t => t.id == torrent.id));
            Assert.IsType<TorrentPage>(phone.Page);
        }

        protected void WaitForPage<T>()
        {
            Assert.True(phone.Until(() => phone.Page is T), "not on " + typeof(T).Name);
        }
    }
}
