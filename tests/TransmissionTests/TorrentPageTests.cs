/*
 * Tests the page for a single torrent, opened from the full list with a paid license. It checks
 * the shown details and file rows, that resume and pause act on the daemon and return to the main
 * page, that remove and delete ask for confirmation first, and that changes to the wanted files
 * are saved. After each action the test waits for the main page before checking the daemon's
 * state.
 */
using System.IO;
using System.Linq;
using Microsoft.Phone.Marketplace;
using TransmissionRemote7;
using TransmissionWebLib7.Data;
using Xunit;

namespace TransmissionTests
{
    public class TorrentPageTests : PhoneTest
    {
        public TorrentPageTests()
        {
            // The base constructor runs first and sets the license unpaid, so this setting wins.
            LicenseInformation.Paid = true;
        }

        [Fact]
        public void PageShowsTheTorrentAndActsOnIt()
        {
            Torrent torrent = Daemon.Add();
            OpenClient();
            OpenTorrent(torrent);
            string shown = phone.Do("show");
            Assert.Contains("txtHash: " + torrent.hashString, shown);
            Assert.Contains("txtComments: made-by-test", shown);
            // b.txt is 30000 bytes, which is 29.296875 KB and shows as 29.30 KB; [x] marks it as
            // wanted.
            Assert.Contains("[1] [x] | " + torrent.name + "/b.txt | 29.30 KB of 29.30 KB (100%)", shown);
            Run("tap resume");
            WaitForPage<MainPage>();
            Daemon.WaitFor(() => Daemon.Find(torrent.name).status == Torrent.Seeding, "resumed");
            OpenTorrent(torrent);
            Run("tap pause");
            WaitForPage<MainPage>();
            Daemon.WaitFor(() => Daemon.Find(torrent.name).status == Torrent.Paused, "paused");
        }

        [Fact]
        public void RemoveAndDeleteAskFirst()
        {
            Torrent removed = Daemon.Add(), deleted = Daemon.Add();
            OpenClient();
            OpenTorrent(removed);
            // With "cancel", both the remove and the delete-data prompts are declined and the page
            // stays open.
            Run("answer cancel", "tap remove", "tap delete data");
            Assert.IsType<TorrentPage>(phone.Page);
            // No new answer is given before the later "delete data" tap, so this "ok" applies to
            // it as well.
            Run("answer ok", "tap remove");
            WaitForPage<MainPage>();
            Assert.Null(Daemon.Find(removed.name));
            OpenTorrent(deleted);
            Run("tap delete data");
            WaitForPage<MainPage>();
            Daemon.WaitFor(() => !Directory.Exists(Path.Combine(Daemon.Downloads, deleted.name)), "data deleted");
            // A plain remove leaves the torrent's folder in place.
            Assert.True(Directory.Exists(Path.Combine(Daemon.Downloads, removed.name)));
        }

        [Fact]
        public void FileChangesAreSaved()
        {
            Torrent some = Daemon.Add(), all = Daemon.Add();
            OpenClient();
            OpenTorrent(some);
            // Unchecking row 1 marks b.txt unwanted; saving with no change leaves both files
            // wanted.
            Run("check ddlFileList/1 false", "tap btnFileChanges");
            WaitForPage<MainPage>();
            Assert.Equal(new[] { true, false }, Daemon.Find(some.name).fileStats.Select(s => s.wanted));
            OpenTorrent(all);
            Run("tap btnFileChanges");
            WaitForPage<MainPage>();
            Assert.Equal(new[] { true, true }, Daemon.Find(all.name).fileStats.Select(s => s.wanted));
        }
    }
}
