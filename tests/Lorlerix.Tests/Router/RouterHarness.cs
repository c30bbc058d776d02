/*
 * Builds a throwaway run of Router.exe for the router tests. The constructor copies the binaries
 * into a fresh temp folder and writes an app config holding a free control port. It then
 * overwrites the shared router config file with free data ports, keeping the old bytes, and makes
 * sure the pty preload library exists. Start launches mono with an environment pointing at that
 * folder, its registry and the preload, then polls the control port until it connects. Pty and
 * Connect hand out test-side endpoints built on Reader, and everything handed out is kept in owned
 * so Dispose can stop the router, close it all, restore the config file and delete the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using RouterConfig = global::Router.Config.RouterConfig;
using static Lorlerix.Tests.ApiTests.Link;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Runs Router.exe under mono from a temp folder, with free TCP ports in its config file, an
    /// empty registry (Basic variant: L-band and the external ports), socat pty pairs as its COM
    /// ports and the pty stand-in (stubs/bin/libptyserial.so) preloaded.
    /// </summary>
    sealed class RouterHarness : IDisposable
    {
        // \Application\Lorlerix\config\Router\Basic_Router.cfg under MONO_IOMAP=all
        public const string ConfigFile = "/Application/Lorlerix/config/Router/Basic_Router.cfg";

        /// <summary>
        /// Unique per harness because of the GUID (32 hex digits, no dashes). It is also the
        /// router's working directory and the folder where socat makes its COMn links.
        /// </summary>
        public readonly string Dir;
        public readonly int ControlPort;
        public readonly RouterConfig Config;
        /// <summary>
        /// Bytes of ConfigFile as they were before the constructor overwrote it, or null if there
        /// was no file. Dispose writes them back or deletes the file.
        /// </summary>
        private readonly byte[] savedConfig;
        private readonly string preload;
        /// <summary>
        /// Null before Start and after Stop, so Stop and Dispose can both run without a live
        /// process.
        /// </summary>
        private Process router;
        /// <summary>
        /// Every client and pty handed out by Start, Pty and Connect, disposed in creation order
        /// once the router is stopped.
        /// </summary>
        private readonly List<IDisposable> owned = new List<IDisposable>();

        /// <summary>
        /// sourceFile is filled in at the call site with the calling source file's path. It gives
        /// FindRoot a second place to search from when nothing above the test output folder holds
        /// stubs/build.sh.
        /// </summary>
        public RouterHarness([CallerFilePath] string sourceFile = "")
        {
            Dir = Path.Combine(Path.GetTempPath(), "router-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "config"));
            Directory.CreateDirectory(Path.Combine(Dir, "registry"));
            // Start runs "mono Router.exe" by relative name with Dir as working directory, so the
            // executable and the two assemblies beside it must sit there.
            foreach (string file in new[] { "Router.exe", "IXMETRA.dll", "Lorlerix.LD5.Common.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Dir, file));
            }

            // Written into config/Router.exe.config as Control_Port. Start later connects to this
            // same number to learn that the router is up.
            ControlPort = FreePort();
            File.WriteAllText(Path.Combine(Dir, "config", "Router.exe.config"),
                "<configuration><appSettings><add key=\"Control_Port\" value=\"" + ControlPort +
                "\"/><add key=\"Is_Protected\" value=\"True\"/></appSettings></configuration>");

            // The defaults with free TCP ports in place of 9001-9003 and 9071-9073.
            Config = new RouterConfig();
            Config.Init();
            Config.LBand.Data1.Port = FreePort();
            Config.LBand.Data2.Port = FreePort();
            Config.LBand.Config.Port = FreePort();
            foreach (var ext in Config.ExtCom.ExternalComs)
            {
                ext.Port = FreePort();
            }
            // Init's default bridge refers to the replaced default ports, so it is re-pointed to
            // keep joining LBand Data1 to the first external port.
            Config.Bridges.Bridges[0].InputPort = Config.LBand.Data1.Port;
            Config.Bridges.Bridges[0].OutputPort = Config.ExtCom.ExternalComs[0].Port;

            // ConfigFile is one fixed path that every harness writes to, so its earlier contents
            // are kept before Save overwrites them.
            savedConfig = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
            Config.Save(ConfigFile);

            // The build output folder is searched first, then the caller's source folder, each
            // walking up until a folder holding stubs/build.sh is found.
            string root = FindRoot(AppDomain.CurrentDomain.BaseDirectory) ?? FindRoot(Path.GetDirectoryName(sourceFile));
            preload = Path.Combine(root, "stubs", "bin", "libptyserial.so");
            if (!File.Exists(preload))
            {
                // Builds the preload library only when it is missing, and waits for the build
                // before any Start can use it.
                Run("bash", Path.Combine(root, "stubs", "build.sh"), Dir).WaitForExit();
            }
        }

        /// <summary>Starts the router and waits until its control port takes connections.</summary>
        public TtpClient Start()
        {
            var info = new ProcessStartInfo("mono", "Router.exe")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
            };
            // With MONO_IOMAP=all, Windows-style paths such as the router's config path resolve on
            // this file system. The registry path points at the harness's empty folder, and
            // LD_PRELOAD loads the pty library into the router.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            info.EnvironmentVariables["LD_PRELOAD"] = preload;
            router = Process.Start(info);

            // Each failed connect sleeps 100 ms. It rethrows once i passes 150 (the 152nd failure,
            // about 15 s) or as soon as the router has exited.
            for (int i = 0; ; i++)
            {
                try
                {
                    var ttp = new TtpClient(ControlPort);
                    // Kept in owned so Dispose closes it. A later Start after Stop adds a second
                    // client and does not replace this one.
                    owned.Add(ttp);
                    return ttp;
                }
                catch (SocketException)
                {
                    if (i > 150 || router.HasExited) throw;
                    Thread.Sleep(100);
                }
            }
        }

        public void Stop()
        {
            // Kill then WaitForExit, so the router's ports and pty handles are released before a
            // following Start reuses them.
            if (router != null && !router.HasExited)
            {
                router.Kill();
                router.WaitForExit();
            }
            router = null;
        }

        /// <summary>A socat pty pair: COMn (the router's) and COMn.peer (the test's end).</summary>
        public PtyPeer Pty(int comPort)
        {
            // socat creates COMn and COMn.peer as links inside Dir, the router's working
            // directory. The tests create these before Start.
            var pty = new PtyPeer(Dir, "COM" + comPort);
            owned.Add(pty);
            return pty;
        }

        public Client Connect(int port)
        {
            var client = new Client(port);
            owned.Add(client);
            return client;
        }

        public void Dispose()
        {
            Stop();
            foreach (var item in owned) item.Dispose();
            // Restores the shared config file even when a test changed it, for example through
            // SaveConfig.
            if (savedConfig != null) File.WriteAllBytes(ConfigFile, savedConfig);
            else File.Delete(ConfigFile);
            // Folder removal errors are ignored so that Dispose itself does not fail.
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }

        internal static Process Run(string exe, string args, string dir)
        {
            // Does not wait for the process; callers either wait for it, as the build does, or
            // keep it running, as socat does.
            return Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = dir, UseShellExecute = false });
        }

        private static string FindRoot(string dir)
        {
            // Path.GetDirectoryName returns null above the root, which ends the walk and makes the
            // method return null.
            for (; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "stubs", "build.sh"))) return dir;
            }
            return null;
        }

        /// <summary>Gathers what arrives on a stream in a background thread.</summary>
        internal abstract class Reader : IDisposable
        {
            /// <summary>
            /// Shared by the background reader thread and the test thread; every access locks on
            /// the builder itself.
            /// </summary>
            private readonly StringBuilder received = new StringBuilder();

            protected void StartReading(Stream stream)
            {
                // The thread ends when Read returns 0 at end of stream or throws, for example
                // after Dispose closes the stream. Exceptions are swallowed so a closed stream
                // just stops the reading.
                var thread = new Thread(() =>
                {
                    var buffer = new byte[4096];
                    try
                    {
                        int n;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Each chunk is decoded as ASCII on its own. Single-byte text cannot
                            // split a character across reads, and bytes above 127 come out as '?'.
                            lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        }
                    }
                    catch (Exception) { }
                });
                // A background thread does not keep the test process alive if the stream never
                // ends.
                thread.IsBackground = true;
                thread.Start();
            }

            public string Received
            {
                get { lock (received) return received.ToString(); }
            }

            /// <summary>
            /// Waits up to 15 s until the received text contains text (a Router just started on a
            /// loaded two-core machine can be slow to pass the first bytes).
            /// </summary>
            public bool WaitFor(string text)
            {
                for (int i = 0; i < 750; i++)
                {
                    // Searches everything received since reading began, not only new text, so text
                    // that arrived earlier also counts.
                    if (Received.Contains(text)) return true;
                    Thread.Sleep(20);
                }
                return false;
            }

            public abstract void Write(string text);
            public abstract void Dispose();
        }

        internal sealed class PtyPeer : Reader
        {
            private readonly Process socat;
            private readonly FileStream input;
            private readonly FileStream output;

            public PtyPeer(string dir, string name)
            {
                // raw with echo=0 lets bytes pass between the two ends unchanged and without being
                // echoed back to their sender.
                socat = Run("socat", "pty,raw,echo=0,link=" + name + " pty,raw,echo=0,link=" + name + ".peer", dir);
                string peer = Path.Combine(dir, name + ".peer");
                // Waits up to 250 × 20 ms = 5 s for both links to appear, then opens the peer
                // regardless.
                for (int i = 0; i < 250 && !(File.Exists(peer) && File.Exists(Path.Combine(dir, name))); i++)
                {
                    Thread.Sleep(20);
                }
                // Separate read and write streams, each with a 1-byte buffer, so the reader
                // thread's blocking Read does not hold up writes and written bytes go out at once.
                input = new FileStream(peer, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                output = new FileStream(peer, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                StartReading(input);
            }

            public override void Write(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }

            public override void Dispose()
            {
                // socat is stopped before the streams are closed. Errors from closing the streams
                // are ignored.
                if (!socat.HasExited) socat.Kill();
                socat.WaitForExit();
                try { output.Dispose(); } catch (Exception) { }
                try { input.Dispose(); } catch (Exception) { }
            }
        }

        internal class Client : Reader
        {
            protected readonly TcpClient tcp;

            public Client(int port)
            {
                tcp = new TcpClient();
                // Connects at once and throws SocketException if nothing listens yet; Start's
                // retry loop depends on that.
                tcp.Connect(IPAddress.Loopback, port);
                StartReading(tcp.GetStream());
            }

            public override void Write(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            public override void Dispose()
            {
                // Closing the socket ends the stream and with it the reader thread.
                tcp.Close();
            }
        }

        /// <summary>A client of the TTP control port.</summary>
        internal sealed class TtpClient : Client
        {
            /// <summary>
            /// Index in Received just past the last consumed "TTP&gt;". For example, with
            /// "A\r\nTTP&gt;B\r\nTTP&gt;" received, the first Request returns "A\r\nTTP&gt;" and
            /// sets this to 7, and the next returns "B\r\nTTP&gt;".
            /// </summary>
            private int replied;

            public TtpClient(int port) : base(port) { }

            /// <summary>Sends one request line and returns the reply, up to and with its TTP> prompt.</summary>
            public string Request(string line)
            {
                Write(line + "\r\n");
                // Polls for 250 × 20 ms = 5 s and returns null if no new prompt appears, so an
                // exact-match assertion on the reply then fails.
                for (int i = 0; i < 250; i++)
                {
                    string all = Received;
                    int end = all.IndexOf("TTP>", replied, StringComparison.Ordinal);
                    if (end >= 0)
                    {
                        string reply = all.Substring(replied, end + 4 - replied);
                        replied = end + 4;
                        return reply;
                    }
                    Thread.Sleep(20);
                }
                return null;
            }
        }
    }
}
