/*
 * Calls TransmissionWebLib7 directly against the shared daemon, with no phone. It covers reading
 * the session and saving settings, listing, starting, pausing and removing torrents, marking files
 * wanted or unwanted, and merging recent updates into an existing list. It also checks the three
 * failure events and the static Helpers functions for formatting, date conversion and file
 * storage. Each test makes its own uniquely named torrents, so the other torrents on the daemon
 * don't affect its assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using TransmissionWebLib7;
using TransmissionWebLib7.Data;
using Xunit;

namespace TransmissionTests
{
    public class LibraryTests
    {
        [Fact]
        public void SessionIsReadAndSettingsAreSaved()
        {
            var session = JSONParser.ToTorrentSession(Daemon.Call(wr => wr.GetSession()).Result);
            Assert.Equal(Daemon.Downloads, session.downloaddir);
            Assert.Equal(16m, session.rpcversion);
            Assert.False(session.altspeedenabled);

            // A folder name with a space and quotes checks that the request and the parsed reply
            // both keep such characters.
            string dir = Path.Combine(Daemon.Dir, "new \"dir\"");
            Assert.Equal("completed", Daemon.Call(wr => wr.SaveTransmissionSettings(51999, 40, 80, dir, true, false, "required")).Event);
            var saved = JSONParser.ToTorrentSession(Daemon.Call(wr => wr.GetSession()).Result);
            // All seven saved values are compared as one tuple, with decimals for the speed
            // limits.
            Assert.Equal((51999, 40m, 80m, dir, true, false, "required"),
                (saved.peerport, saved.speedlimitup, saved.speedlimitdown, saved.downloaddir, saved.speedlimitupenabled, saved.speedlimitdownenabled, saved.encryption));
            // The download folder and peer port are put back so later tests find the daemon as
            // Daemon sets it up; limits 100 and "preferred" are written as fixed values.
            Daemon.Call(wr => wr.SaveTransmissionSettings(session.peerport, 100, 100, Daemon.Downloads, false, false, "preferred"));
        }

        [Fact]
        public void AddedTorrentIsListedPausedWithItsFilesAndTrackers()
        {
            Torrent t = Daemon.Add();
            Assert.Equal(Torrent.Paused, t.status);
            Assert.Equal("Paused", t.StatusText);
            Assert.Equal("made-by-test", t.comment);
            Assert.Equal(new[] { "a.txt", "b.txt" }, t.files.Select(f => Path.GetFileName(f.name)));
            Assert.All(t.fileStats, s => Assert.True(s.wanted));
            Assert.Single(t.trackerStats);
            // 40000 is the byte length of a.txt, the first file, as written by MakeTorrent.
            Assert.Equal(40000, t.CombinedFileStats[0].length);
            Assert.Equal(t.files[1].name, t.CombinedFileStats[1].name);
        }

        [Fact]
        public void TorrentsStartAndPause()
        {
            // Add() keeps the files, so once started the torrent seeds; Add(false) has no files on
            // disk, so it downloads with no peers.
            Torrent seeding = Daemon.Add(), downloading = Daemon.Add(false);
            Daemon.Call(wr => wr.StartTorrent(seeding));
            Daemon.WaitFor(() => Daemon.Find(seeding.name).status == Torrent.Seeding, "seeding");
            Assert.StartsWith("Seeding to 0 of 0 peers", Daemon.Find(seeding.name).StatusText);
            Daemon.Call(wr => wr.PauseTorrent(seeding));
            // Pausing is awaited through StatusText, which must read exactly "Paused".
            Daemon.WaitFor(() => Daemon.Find(seeding.name).StatusText == "Paused", "paused");

            Daemon.Call(wr => wr.StartAll(new[] { seeding, downloading }));
            Daemon.WaitFor(() => Daemon.Find(downloading.name).status == Torrent.Downloading && Daemon.Find(seeding.name).status == Torrent.Seeding, "all started");
            Assert.StartsWith("Downloading from 0 of 0 peers", Daemon.Find(downloading.name).StatusText);
            Daemon.Call(wr => wr.PauseAll(new[] { seeding, downloading }));
            Daemon.WaitFor(() => Daemon.Find(downloading.name).status == Torrent.Paused && Daemon.Find(seeding.name).status == Torrent.Paused, "all paused");
        }

        [Fact]
        public void FilesAreMarkedWantedAndUnwanted()
        {
            Torrent t = Daemon.Add();
            // Index 1 is b.txt, the second file; the reply arrives before the read below, which
            // doesn't poll.
            Daemon.Call(wr => wr.MarkFilesAsUnwanted(new List<int> { 1 }, t.id));
            Assert.Equal(new[] { true, false }, Daemon.Find(t.name).fileStats.Select(s => s.wanted));
            Daemon.Call(wr => wr.MarkFilesAsWanted(new List<int> { 1 }, t.id));
            Assert.Equal(new[] { true, true }, Daemon.Find(t.name).fileStats.Select(s => s.wanted));
        }

        [Fact]
        public void TorrentsAreRemovedWithOrWithoutTheirData()
        {
            Torrent kept = Daemon.Add(), deleted = Daemon.Add();
            Daemon.Call(wr => wr.RemoveTorrent(kept));
            Daemon.Call(wr => wr.RemoveAndDeleteTorrent(deleted));
            // The folder is polled because it may still exist when the remove reply arrives.
            Daemon.WaitFor(() => !Directory.Exists(Path.Combine(Daemon.Downloads, deleted.name)), "data deleted");
            Assert.Null(Daemon.Find(kept.name));
            Assert.Null(Daemon.Find(deleted.name));
            // RemoveTorrent leaves the files of the kept torrent on disk.
            Assert.True(File.Exists(Path.Combine(Daemon.Downloads, kept.name, "a.txt")));
        }

        [Fact]
        public void RecentUpdatesChangeTheListInPlace()
        {
            Torrent changed = Daemon.Add(), removed = Daemon.Add();
            // This list is taken before the start, remove and add below, so the update must
            // account for all three.
            Torrent[] list = Daemon.Torrents();
            Torrent before = list.First(t => t.id == changed.id);
            Daemon.Call(wr => wr.StartTorrent(changed));
            Daemon.Call(wr => wr.RemoveTorrent(removed));
            Torrent added = Daemon.Add();
            Daemon.WaitFor(() => Daemon.Find(changed.name).status == Torrent.Seeding, "seeding");

            // The merge must update the same object in place (Assert.Same), drop the removed
            // torrent and add the new one.
            Torrent[] updated = JSONParser.UpdateTorrentsFromRecentJSON(list, Daemon.Call(wr => wr.UpdateTorrents()).Result);
            Assert.Same(before, updated.First(t => t.id == changed.id));
            Assert.Equal(Torrent.Seeding, before.status);
            Assert.DoesNotContain(updated, t => t.id == removed.id);
            Assert.Contains(updated, t => t.id == added.id);
        }

        [Fact]
        public void FailuresRaiseTheirEvents()
        {
            // A wrong password gives "invalid", a port with no listener gives "error" with a
            // "refused" message, and a null torrent also gives "error".
            Assert.Equal("invalid", Daemon.Call(wr => wr.GetSession(), Daemon.Client("wrong")).Event);
            var refused = Daemon.Call(wr => wr.GetSession(), Daemon.Client(port: Daemon.FreePort()));
            Assert.Equal("error", refused.Event);
            Assert.Contains("refused", refused.Result);
            Assert.Equal("error", Daemon.Call(wr => wr.StartTorrent(null)).Event);
        }

        [Fact]
        public void BytesAndPercentagesAreFormatted()
        {
            // Units are powers of 1024; whole values have no decimals, and 1536 × 1024 bytes = 1.5
            // MB keeps one decimal.
            Assert.Equal("500 bytes", Helpers.FormatBytes(500));
            Assert.Equal("2 KB", Helpers.FormatBytes(2048));
            Assert.Equal("5 MB", Helpers.FormatBytes(5L * 1024 * 1024));
            Assert.Equal("1 MB", Helpers.FormatBytes(1024 * 1024));
            Assert.Equal("1.5 MB", Helpers.FormatBytes(1536 * 1024));
            Assert.Equal("3 GB", Helpers.FormatBytes(3L * 1024 * 1024 * 1024));
            // One of four is "25.00%" with two decimals; a total of zero gives "0%" instead of a
            // division by zero.
            Assert.Equal("25.00%", Helpers.BytesToPercent(1, 4));
            Assert.Equal("0%", Helpers.BytesToPercent(5, 0));
            Assert.Equal(50m, Helpers.BytesToPercentDecimal(2, 4));
        }

        [Fact]
        public void JsonDatesConvertBothWays()
        {
            var date = new DateTime(2011, 3, 4, 5, 6, 7);
            // 86400 seconds is one day after the epoch, which gives 1970-01-02.
            Assert.Equal(new DateTime(1970, 1, 2), Helpers.JSONLongToDate(86400));
            Assert.Equal(date, Helpers.JSONLongToDate(Helpers.JSONLongFromDate(date)));
        }

        [Fact]
        public void FilesAreSavedAndLoaded()
        {
            // Empty file and stat arrays are enough for the save and load round trip.
            var torrents = new[] { new Torrent { id = 3, name = "x", status = 4, files = new TorrentFile[0], fileStats = new TorrentStat[0] } };
            Helpers.SaveFile("LibraryTest.json", torrents);
            Torrent loaded = Helpers.LoadFile<Torrent[]>("LibraryTest.json")[0];
            Assert.Equal((3, "x", 4), (loaded.id, loaded.name, loaded.status));
            // A file holding a string that doesn't parse as a torrent list loads as null, and so
            // does a deleted file.
            Helpers.SaveFile("LibraryTest.json", "not a torrent list");
            Assert.Null(Helpers.LoadFile<Torrent[]>("LibraryTest.json"));
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("LibraryTest.json");
            Assert.Null(Helpers.LoadFile<Torrent[]>("LibraryTest.json"));
        }
    }
}
