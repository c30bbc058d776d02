/*
 * Drives the launcher's Machine by calling the current state's run directly, one tick at a time,
 * and checks which state it reaches and what it started. Each test stages device paths and HKLM
 * values through Put and SetValue, and both record an undo action. Dispose kills the launched
 * scripts and replays the undo list. The startup applications are shell scripts that append "pid
 * name" to apps.log, and Launched reads the names back in launch order. The Updater, savereg and
 * coredll stubs write their own logs, which the tests read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using brinetro.Modules.ApplicationLauncher;
using brinetro.Modules.StateMachine;
using Microsoft.Win32;
using Xunit;

namespace Lorlerix.Tests
{
    // Drives Launcher.exe's state machine tick by tick (what its timer runs). Machine reads fixed device paths
    // (/Application/..., /Data/... under MONO_IOMAP=all) and HKLM in Mono's file registry: each test puts back what
    // it changed. The startup applications are shell scripts in a temp folder that log their pid and name.
    // SoftReset and savereg.exe need stubs/bin on LD_LIBRARY_PATH and PATH.
    [Collection("Registry")]
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// A config name and ".xml" are appended, such as basic.xml for the "basic" hardware
        /// configuration or usb.xml for USB mode.
        /// </summary>
        const string StartupList = "/Application/Lorlerix/config/Startup_Applications/applications_";
        const string SoftwareMarker = "/Data/Software_Updates/DoInstall.config";
        const string FirmwareMarker = "/Application/Lorlerix/Firmware/DoInstall.config";
        /// <summary>
        /// The spaces keep the launcher path separate from the arguments before and after it on the
        /// updater log line.
        /// </summary>
        const string UpdaterLauncher = " /Application/Lorlerix/Launcher.exe ";

        readonly string dir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Dispose runs these actions in reverse order, so the newest change is undone first.
        /// </summary>
        readonly List<Action> undo = new List<Action>();
        readonly Machine machine;

        public LauncherTests()
        {
            Directory.CreateDirectory(dir);
            // The stubs write to the files named in these variables, and the tests read them to
            // see whether SetSystemPowerState or savereg ran.
            Environment.SetEnvironmentVariable("COREDLL_LOG", Log("coredll"));
            Environment.SetEnvironmentVariable("SAVEREG_LOG", Log("savereg"));
            SetValue(Machine.LORLERIX_REGISTRY_KEY, "hardware_configuration", "basic");
            SetValue(Machine.LORLERIX_REGISTRY_KEY, "reset", 0);
            SetValue(Machine.LORLERIX_REGISTRY_KEY, "software_update", 0);
            SetValue(Machine.USB_MODE_KEY, "DefaultClientDriver", "serial_class");
            // With both markers removed, no update state is chosen unless a test writes a marker
            // again.
            Put(SoftwareMarker, null);
            Put(FirmwareMarker, null);
            // The fake Updater writes its arguments to updater.log so the tests can compare the
            // command line.
            Put("/Application/Lorlerix.Updater/Updater.exe", "#!/bin/sh\necho \"$@\" > " + Log("updater") + "\n");
            machine = new Machine();
        }

        [Fact]
        public void LaunchesTheListInKeyOrderAndLeavesLiveApplicationsAlone()
        {
            Put(StartupList + "basic.xml", List(App("second"), App("first")));

            // One tick reaches RunningState and starts the list.
            Tick();
            Assert.Same(RunningState.Instance, machine.CurrentState);
            // The list gives second a higher key, yet first starts first.
            Assert.Equal(new[] { "first", "second" }, Launched());

            // past the retries a live application that did not answer would be killed and relaunched
            for (int i = 0; i < ApplicationInfo.MAXIMUM_NUMBER_OF_RETRIES_ALLOWED + 3; i++) Tick();
            // Gives any relaunched script time to log before the count is checked.
            System.Threading.Thread.Sleep(300);
            Assert.Same(RunningState.Instance, machine.CurrentState);
            Assert.Equal(2, Launched().Length);
        }

        [Fact]
        public void RelaunchesADeadApplication()
        {
            Put(StartupList + "basic.xml", List(App("app", diesFirst: true)));

            Tick();
            // On the second tick the application that exited is seen as dead.
            Tick();
            Assert.Same(ApplicationFailureState.Instance, machine.CurrentState);

            Tick();
            // Polls for up to 40 × 50 ms, two seconds, until the relaunch has logged.
            for (int i = 0; i < 40 && Launched().Length < 2; i++) System.Threading.Thread.Sleep(50);
            Assert.Equal(new[] { "app", "app" }, Launched());
            Assert.Same(RunningState.Instance, machine.CurrentState);
        }

        [Fact]
        public void ConfigurationGoesOnToRunningWhichStartsTheApplications()
        {
            Put(StartupList + "basic.xml", List(App("app")));
            // When setup.bat is present, the first tick goes to ConfigurationState before Running.
            Put("/Data/Software_Updates/setup.bat", "");

            Tick();
            Assert.Same(ConfigurationState.Instance, machine.CurrentState);
            Tick();
            Assert.Same(RunningState.Instance, machine.CurrentState);
            // The application only starts after more ticks in RunningState.
            Tick();
            Tick();
            for (int i = 0; i < 40 && Launched().Length < 1; i++) System.Threading.Thread.Sleep(50);
            Assert.Equal(new[] { "app" }, Launched());
            Assert.Same(RunningState.Instance, machine.CurrentState);
        }

        [Fact]
        public void InstallFileRunsTheUpdaterWithTheNamedInstaller()
        {
            Put(SoftwareMarker, "MyInstall.exe\n");

            Tick();
            Assert.Same(SoftwareUpdateState.Instance, machine.CurrentState);
            Tick();

            // The expected arguments are the launcher's pid, the installer named in the marker
            // under /Data/Software_Updates, the launcher path, and "yes".
            Assert.Equal(Process.GetCurrentProcess().Id + " /Data/Software_Updates/MyInstall.exe" + UpdaterLauncher + "yes",
                File.ReadAllText(Log("updater")).Trim());
            // The marker is consumed so that the update does not run again.
            Assert.False(File.Exists(SoftwareMarker));
        }

        [Fact]
        public void SoftwareUpdateGoesOnWhenAnApplicationHasAlreadyExited()
        {
            Put(StartupList + "basic.xml", List(App("router"), App("menu", diesFirst: true)));

            Tick();
            Assert.Same(RunningState.Instance, machine.CurrentState);
            for (int i = 0; i < 40 && Launched().Length < 2; i++) System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Sleep(500);

            Put(SoftwareMarker, "MyInstall.exe\n");
            // The update is requested while menu has already exited, and the updater must still
            // run.
            machine.SoftwareUpdateEvent();
            Tick();

            Assert.Equal(Process.GetCurrentProcess().Id + " /Data/Software_Updates/MyInstall.exe" + UpdaterLauncher + "yes",
                File.ReadAllText(Log("updater")).Trim());
        }

        [Fact]
        public void FirmwareMarkerRestartsTheRouterAndRunsTheUpdaterWithFirmwareMgr()
        {
            Put(StartupList + "basic.xml", List(App("router"), App("menu")));
            Put(FirmwareMarker, "");
            Put("/Application/Lorlerix/config/FirmwareDetails.XML", "<OEM-CARDS/>");

            Tick();
            Assert.Same(FirmwareUpdateState.Instance, machine.CurrentState);
            Tick();

            // Only router is started for the firmware update; menu is not.
            Assert.Equal(new[] { "router" }, Launched());
            Assert.Equal(Process.GetCurrentProcess().Id + " /Application/Lorlerix/FirmwareMgr.exe" + UpdaterLauncher + "no",
                File.ReadAllText(Log("updater")).Trim());
            // The coredll stub logged the power-state call.
            Assert.Contains("SetSystemPowerState", File.ReadAllText(Log("coredll")));
            Assert.False(File.Exists(FirmwareMarker));
        }

        [Fact]
        public void ResetAskedInTheRegistryIsClearedSavedAndDone()
        {
            SetValue(Machine.LORLERIX_REGISTRY_KEY, "reset", 1);

            Tick();
            Assert.Same(ResetState.Instance, machine.CurrentState);
            Tick();

            // The reset flag is cleared, the registry is saved through savereg, and the
            // power-state call is made.
            Assert.False(machine.ResetRequired());
            Assert.True(File.Exists(Log("savereg")));
            Assert.Contains("SetSystemPowerState", File.ReadAllText(Log("coredll")));
        }

        [Fact]
        public void UsbModeLaunchesTheUsbList()
        {
            // In mass storage mode, usb.xml is used instead of basic.xml.
            SetValue(Machine.USB_MODE_KEY, "DefaultClientDriver", "mass_storage_class");
            Put(StartupList + "basic.xml", List(App("menu")));
            Put(StartupList + "usb.xml", List(App("usb")));

            Tick();

            Assert.Equal(new[] { "usb" }, Launched());
        }

        // What each timer tick of Machine.run does.
        void Tick()
        {
            // Runs one step of the current state, which may change machine.CurrentState.
            machine.CurrentState.run(machine);
        }

        string Log(string name)
        {
            return Path.Combine(dir, name + ".log");
        }

        // A startup application: logs "pid name", then stays up (or exits the first time it runs).
        string App(string name, bool diesFirst = false)
        {
            string path = Path.Combine(dir, name + ".exe");
            string once = Path.Combine(dir, name + ".ran");
            // $$ is the script's pid, and exec keeps that pid for sleep, so Dispose can kill it.
            // With diesFirst, the first run creates the .ran file and exits 1; later runs stay up.
            File.WriteAllText(path, "#!/bin/sh\necho \"$$ " + name + "\" >> " + Log("apps") + "\n" +
                (diesFirst ? "[ -f " + once + " ] || { touch " + once + "; exit 1; }\n" : "") + "exec sleep 60\n");
            MakeExecutable(path);
            return path;
        }

        // Keys count down, so the list's order is the reverse of the launch order. Paths are written
        // as the unit's lists name them (\Application\...).
        static string List(params string[] paths)
        {
            // For example, List(a, b) gives a the key 2 and b the key 1.
            return "<applications>" + string.Concat(paths.Select((p, i) =>
                "<application key=\"" + (paths.Length - i) + "\">" + p.Replace('/', '\\') + "</application>")) + "</applications>";
        }

        string[] Launched()
        {
            // Takes the name, the second field of each "pid name" line, in the order they were
            // written.
            return File.Exists(Log("apps")) ? File.ReadAllLines(Log("apps")).Select(l => l.Split(' ')[1]).ToArray() : new string[0];
        }

        static void MakeExecutable(string path)
        {
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        // Writes (or, with null, removes) a file at a device path; Dispose puts back what was there.
        void Put(string path, string text)
        {
            var made = new List<string>();
            // Gathers missing ancestor folders, outermost first, and only when writing a file.
            for (string d = Path.GetDirectoryName(path); text != null && !Directory.Exists(d); d = Path.GetDirectoryName(d)) made.Insert(0, d);
            foreach (string d in made)
            {
                Directory.CreateDirectory(d);
                // The folder is removed on undo only if it is empty by then.
                undo.Add(() => { if (!Directory.EnumerateFileSystemEntries(d).Any()) Directory.Delete(d); });
            }
            byte[] before = File.Exists(path) ? File.ReadAllBytes(path) : null;
            // Restores the earlier bytes, or deletes the file if none existed before.
            undo.Add(() => { if (before != null) File.WriteAllBytes(path, before); else File.Delete(path); });
            if (text == null) File.Delete(path);
            else
            {
                File.WriteAllText(path, text);
                // .exe paths are run as scripts, so they need the execute bit.
                if (path.EndsWith(".exe")) MakeExecutable(path);
            }
        }

        void SetValue(string key, string name, object value)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                object before = rk.GetValue(name);
                // Restores the earlier value, or deletes the value if none existed before.
                undo.Add(() =>
                {
                    using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                    {
                        if (before == null) k.DeleteValue(name, false);
                        else k.SetValue(name, before);
                    }
                });
                rk.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            // Kills every logged pid; pids that have already exited throw, and the error is
            // ignored.
            if (File.Exists(Log("apps")))
                foreach (string line in File.ReadAllLines(Log("apps")))
                    try { Process.GetProcessById(int.Parse(line.Split(' ')[0])).Kill(); } catch { }
            // Reverse order restores files before removing the folders that Put created.
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            Directory.Delete(dir, true);
        }
    }
}
