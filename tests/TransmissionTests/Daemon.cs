/*
 * Starts one transmission-daemon on loopback the first time Port is read, with a fresh temp folder
 * for its config and downloads, and removes both when the test process exits. Tests reach it
 * through WebRequests clients, and Call waits for whichever result event the library raises so
 * that each request can be treated as synchronous. MakeTorrent and Add build small torrents with
 * transmission-create, and WaitFor polls for state that the daemon changes later. Parallel test
 * runs are off for the assembly, so tests take turns on this single daemon.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TransmissionWebLib7;
using TransmissionWebLib7.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransmissionTests
{
    // One transmission-daemon on 127.0.0.1 for the whole run, with RPC authentication on.
    public static class Daemon
    {
        public const string User = "remote", Password = "secret";
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "trtest-" + Guid.NewGuid().ToString("N"));
        public static readonly string Downloads = Path.Combine(Dir, "downloads");
        /// <summary>
        /// Lazy runs Start only once, on the first Port read, and its default thread-safe mode
        /// keeps two callers from starting two daemons; if Start throws, the same exception is
        /// rethrown on every later read.
        /// </summary>
        static readonly Lazy<int> port = new Lazy<int>(Start);
        static Process process;
        /// <summary>
        /// Numbers the names made by MakeTorrent together with a random suffix.
        /// </summary>
        static int count;

        public static int Port => port.Value;

        /// <summary>
        /// Listening on port 0 lets the system pick an unused port, which is read and then released
        /// for the caller to use.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static int Start()
        {
            Directory.CreateDirectory(Downloads);
            int rpc = FreePort();
            // -f keeps the daemon in the foreground so the started process is the daemon itself;
            // -t with -u and -v turns on authentication; -r binds RPC to loopback; the peer port
            // is a second free port.
            process = Process.Start(new ProcessStartInfo("transmission-daemon",
                $"-f -g {Dir}/config -p {rpc} -r 127.0.0.1 -t -u {User} -v {Password} -w {Downloads} -P {FreePort()} -O -Y -M --no-utp")
                { RedirectStandardError = true, RedirectStandardOutput = true });
            // On exit the daemon is killed and waited for before the temp folder is deleted, so no
            // files are left in use.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { process.Kill(); process.WaitForExit(); Directory.Delete(Dir, true); };
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until the RPC port accepts a
            // TCP connection.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", rpc)) return rpc; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("transmission-daemon did not start");
        }

        public static WebRequests Client(string password = Password, int? port = null)
        {
            return new WebRequests("", "127.0.0.1", port ?? Port, User, password);
        }

        // Sends one request and waits for the event it raises: "completed", "invalid" or "error", with its result.
        public static (string Event, string Result) Call(Action<WebRequests> send, WebRequests wr = null)
        {
            // Without a given client a fresh one is made, so the handlers below are attached to a
            // client used only for this call.
            wr = wr ?? Client();
            var done = new TaskCompletionSource<(string, string)>();
            // TrySetResult keeps only the first event raised; any later event is ignored, and
            // after 20 seconds with no event the assertion fails.
            wr.RequestCompleted += (s, e) => done.TrySetResult(("completed", ((WebRequestEventArgs)e).Result));
            wr.RequestInvalidUser += (s, e) => done.TrySetResult(("invalid", null));
            wr.RequestError += (s, e) => done.TrySetResult(("error", ((WebRequestEventArgs)e).Result));
            send(wr);
            Assert.True(done.Task.Wait(20000), "no event raised");
            return done.Task.Result;
        }

        public static Torrent[] Torrents()
        {
            return JSONParser.ToTorrentList(Call(wr => wr.GetAllTorrents()).Result);
        }

        public static Torrent Find(string name)
        {
            return Array.Find(Torrents(), t => t.name == name);
        }

        // Writes a folder of two files and makes a .torrent of it; with data, the files stay in the download folder.
        public static (string Name, string TorrentFile) MakeTorrent(bool data = true)
        {
            // Example: the third call gives "data3" followed by six hex digits, so names stay
            // unique within the run and across runs.
            string name = "data" + Interlocked.Increment(ref count) + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Without data the files are written outside the download folder, so the daemon has
            // nothing on disk and the torrent stays incomplete.
            string folder = Path.Combine(data ? Downloads : Dir, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), new string('a', 40000));
            File.WriteAllText(Path.Combine(folder, "b.txt"), new string('b', 30000));
            string file = Path.Combine(Dir, name + ".torrent");
            // The tracker URL points at a free port where nothing listens, so the torrent finds no
            // peers; LibraryTests checks the "made-by-test" comment.
            Process.Start("transmission-create", $"-o {file} -t http://127.0.0.1:{FreePort()}/announce -c made-by-test {folder}").WaitForExit();
            return (name, file);
        }

        public static Torrent Add(bool data = true)
        {
            var made = MakeTorrent(data);
            Assert.Equal("completed", Call(wr => wr.AddTorrentByURL(made.TorrentFile)).Event);
            // The torrent is only returned once the daemon lists it as Paused.
            WaitFor(() => Find(made.Name).status == Torrent.Paused, "added and checked");
            return Find(made.Name);
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Tries up to 200 times, 100 ms apart (about 20 seconds), then checks once more so the
            // assertion reports the final state.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), what);
        }
    }
}
