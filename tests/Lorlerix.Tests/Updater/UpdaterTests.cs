/*
 * Runs the built Updater.exe in a child mono process against a temp folder, passing the id of a
 * sleep process as the process it should close. The scripts written here and the wceload.exe
 * program (through WCELOAD_LOG) append lines to one log file, so the log's order shows what the
 * updater ran and when. xUnit makes a new instance per test, so each test gets its own folder, log
 * and sleep process, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Lorlerix.Tests
{
    // Runs the built Updater.exe under mono as the launcher does. Needs the wceload.exe
    // stand-in on PATH (stubs/bin after `bash stubs/build.sh`).
    public class UpdaterTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        readonly string log;
        readonly Process running;

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
            log = Path.Combine(dir, "log.txt");
            // Lives 30 s, longer than a test takes, so the tests can assert that the updater ended
            // it.
            running = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
        }

        public void Dispose()
        {
            if (!running.HasExited) running.Kill();
            Directory.Delete(dir, true);
        }

        // A shell script that appends its name to the log after the given delay.
        string Script(string path, string name, string delay = "0")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The script sleeps delay seconds and then appends its name. The log path is
            // single-quoted so the shell takes it as one word.
            File.WriteAllText(path, "#!/bin/sh\nsleep " + delay + "\necho " + name + " >> '" + log + "'\n");
            // Waited for, so the script is executable before the updater can run it.
            Process.Start(new ProcessStartInfo("chmod", "+x '" + path + "'") { UseShellExecute = false }).WaitForExit();
            return path;
        }

        // The form the device's callers use: \tmp\...\x instead of /tmp/.../x.
        static string DevicePath(string path) => path.Replace('/', '\\');

        void RunUpdater(params string[] args)
        {
            // Every argument is wrapped in double quotes and joined with spaces, so a path such as
            // "Software Updates" stays one argument.
            var info = new ProcessStartInfo("mono", string.Join(" ",
                new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe") }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["WCELOAD_LOG"] = log;
            using (var updater = Process.Start(info))
            {
                // Fails if the updater runs over 20 s or exits with a non-zero code.
                Assert.True(updater.WaitForExit(20000));
                Assert.Equal(0, updater.ExitCode);
            }
        }

        // The launcher is started, not waited for: wait until it has written its line.
        List<string> LogUpTo(string last)
        {
            // Polls up to 100 × 100 ms = 10 s for the expected last line, then returns whatever
            // the log holds, or an empty list if it was never written.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains(last)); i++) Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllLines(log).ToList() : new List<string>();
        }

        [Theory]
        [InlineData("yes", false)]
        [InlineData("no", true)]
        public void NewModeClosesProcessRunsInstallerThenStartsLauncher(string deleteFolder, bool folderKept)
        {
            // The installer waits 0.5 s before logging, so the launcher would log first if the
            // updater did not wait for the installer to finish.
            string installer = Script(Path.Combine(dir, "Software_Updates", "setup.sh"), "installer", "0.5");
            string launcher = Script(Path.Combine(dir, "Lorlerix", "Launcher.sh"), "launcher");

            RunUpdater(running.Id.ToString(), DevicePath(installer), DevicePath(launcher), deleteFolder);

            Assert.True(running.WaitForExit(5000));
            Assert.Equal(new[] { "installer", "launcher" }, LogUpTo("launcher"));
            // "yes" is expected to remove the installer's folder and "no" to keep it.
            Assert.Equal(folderKept, Directory.Exists(Path.GetDirectoryName(installer)));
        }

        [Fact]
        public void OldModeLoadsEachCabThenStartsApplicationLauncher()
        {
            string cabs = Path.Combine(dir, "Software Updates");
            Directory.CreateDirectory(cabs);
            // Only the two .CAB files are expected in the log; notes.txt must be skipped.
            File.WriteAllText(Path.Combine(cabs, "a.CAB"), "");
            File.WriteAllText(Path.Combine(cabs, "b c.CAB"), "");
            File.WriteAllText(Path.Combine(cabs, "notes.txt"), "");
            // Remembers whether /Application existed, so the finally block removes only a folder
            // this test created and left empty.
            bool madeFolder = !Directory.Exists("/Application");
            string launcher = Script("/Application/Launcher.exe", "launcher");
            try
            {
                RunUpdater(running.Id.ToString(), cabs);

                Assert.True(running.WaitForExit(5000));
                var lines = LogUpTo("launcher");
                Assert.Equal("launcher", lines.Last());
                // The wceload lines are compared sorted, so their order does not matter. Each line
                // is "wceload.exe", /noaskdest, /noui and the full CAB path, tab-separated.
                Assert.Equal(new[] { "a.CAB", "b c.CAB" }.Select(f => "wceload.exe\t/noaskdest\t/noui\t" + Path.Combine(cabs, f)),
                    lines.Take(lines.Count - 1).OrderBy(l => l));
            }
            finally
            {
                File.Delete(launcher);
                if (madeFolder && !Directory.EnumerateFileSystemEntries("/Application").Any()) Directory.Delete("/Application");
            }
        }
    }
}
