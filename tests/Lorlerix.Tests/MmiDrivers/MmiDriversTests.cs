/*
 * Runs driver checks of the menu program inside an application domain of its own. DriversFixture
 * creates that domain once for the test class, and DriversDomain.Start takes
 * SharedMmiUnit.Instance there. Each xUnit test passes the name of a DriverChecks method to
 * DriversDomain.Run, which calls it by reflection and hands back any failure as a string instead
 * of an exception. Each DriverChecks instance first brings the unit back to the Home screen. The
 * checks drive screens by key presses, query the card over its ports, run a RouterHarness, or
 * change registry values, settings and files, and they restore what they change in finally blocks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.Mmi;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Tests.MmiScreens;
using Xunit;

namespace Lorlerix.Tests.MmiDrivers
{
    /// <summary>
    /// The menu program with its receiver stand-ins (MmiUnit), in an application domain of its own:
    /// its drivers (LBandDriver, GnssDriver, IalaDriver, RouterProxy) are singletons, one set a
    /// domain, so other tests of this process may run a Home screen of their own.
    /// </summary>
    public sealed class DriversDomain : MarshalByRefObject
    {
        /// <summary>
        /// Set by Start inside the new domain and disposed by Stop; it is null before Start and
        /// after Stop.
        /// </summary>
        MmiUnit unit;

        /// <summary>Runs in the new domain.</summary>
        public void Start()
        {
            // Statics belong to their domain, so this Instance is the unit of the new domain and
            // not one of the test runner's domain.
            unit = SharedMmiUnit.Instance;
        }

        /// <summary>Runs one check of DriverChecks in the new domain; its failure as text, or null.</summary>
        public string Run(string check)
        {
            try
            {
                // GetMethod looks up the public instance method by name; an unknown name gives
                // null, and the Invoke call that follows then throws into the last catch.
                typeof(DriverChecks).GetMethod(check).Invoke(new DriverChecks(unit), null);
                return null;
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps whatever the check throws, assertion failures included, in
                // TargetInvocationException; the inner exception carries the real message and
                // stack.
                return ex.InnerException.ToString();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        public void Stop()
        {
            // The null check lets Stop run even if Start never set the unit, and clearing the
            // field makes a second Stop do nothing.
            if (unit != null)
                unit.Dispose();
            unit = null;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remote object alive as long as its domain lives, so the
            // fixture's proxy does not expire between tests.
            return null;
        }
    }

    /// <summary>Starts the program's domain for the test class and ends its program and stand-ins.</summary>
    public sealed class DriversFixture : IDisposable
    {
        /// <summary>
        /// A proxy to the DriversDomain in the other domain; every call on it runs there.
        /// </summary>
        public readonly DriversDomain Session;

        public DriversFixture()
        {
            // The new domain takes this domain's setup information, so it resolves the same
            // assemblies and configuration file.
            AppDomain domain = AppDomain.CreateDomain("Lorlerix.Mmi.Drivers", null, AppDomain.CurrentDomain.SetupInformation);
            Session = (DriversDomain)domain.CreateInstanceAndUnwrap(typeof(DriversDomain).Assembly.FullName, typeof(DriversDomain).FullName);
            Session.Start();
        }

        public void Dispose()
        {
            Session.Stop();
        }
    }

    /// <summary>
    /// The menu program's drivers against the receiver stand-ins and the Router: through the Home
    /// screen and the screens that use them.
    /// </summary>
    [Collection("Registry")]
    public class MmiDriversTests : IClassFixture<DriversFixture>
    {
        readonly DriversFixture fixture;

        public MmiDriversTests(DriversFixture fixture)
        {
            this.fixture = fixture;
        }

        void Check(string check)
        {
            // Run returns null on success, which passes the assertion; otherwise its text from the
            // other domain becomes the failure message.
            string failure = fixture.Session.Run(check);
            Assert.True(failure == null, failure);
        }

        /// <summary>
        /// Each test names its check with nameof, so renaming a DriverChecks method keeps the name
        /// passed to Run in step with it.
        /// </summary>
        [Fact]
        public void PositionOfTheCardReachesHome() { Check(nameof(DriverChecks.PositionOfTheCardReachesHome)); }

        [Fact]
        public void SbasSetInItsScreenReachesTheCard() { Check(nameof(DriverChecks.SbasSetInItsScreenReachesTheCard)); }

        [Fact]
        public void GnssBaudRateCompletesWhenTheCardReportsIt() { Check(nameof(DriverChecks.GnssBaudRateCompletesWhenTheCardReportsIt)); }

        [Fact]
        public void ComSettingMadeInRoutingReachesTheRouter() { Check(nameof(DriverChecks.ComSettingMadeInRoutingReachesTheRouter)); }

        [Fact]
        public void AdministrationOpensOnlyWithTheUnitsPassword() { Check(nameof(DriverChecks.AdministrationOpensOnlyWithTheUnitsPassword)); }

        [Fact]
        public void NoPasswordSetOpensNothing() { Check(nameof(DriverChecks.NoPasswordSetOpensNothing)); }

        [Fact]
        public void LicenceNotMatchingTheLbandSerialIsRefused() { Check(nameof(DriverChecks.LicenceNotMatchingTheLbandSerialIsRefused)); }

        [Fact]
        public void FactoryResetRestoresFilesAndNetworkAndReboots() { Check(nameof(DriverChecks.FactoryResetRestoresFilesAndNetworkAndReboots)); }

        [Fact]
        public void DataLoggerStartedAtTheFirstPositionLogsItsInputs() { Check(nameof(DriverChecks.DataLoggerStartedAtTheFirstPositionLogsItsInputs)); }
    }

    /// <summary>The checks, run inside the program's domain.</summary>
    public class DriverChecks
    {
        readonly MmiUnit unit;

        public DriverChecks(MmiUnit unit)
        {
            this.unit = unit;
            // Every check starts on the Home screen.
            if (unit.Current != unit.Home)
                unit.Press(KEY.HOME);
            // If Home is not reached, the message names the screen that is shown instead.
            Assert.True(unit.WaitFor(() => unit.Current == unit.Home), "not on Home: " + unit.Current);
        }

        public void PositionOfTheCardReachesHome()
        {
            // The card holds SBAS on: Home shows corrected positions only. The GNSS stand-in
            // reports 52° N 4.5° E by default.
            MmiUnit.Ask(unit.GnssPort, "SBASCONTROL ENABLE", "[COM");
            // Latitude and longitude appear in degrees and minutes: 52° N shows as "52° 00'" and
            // 4.5° E as "004° 30'", because 0.5° is 30 minutes.
            Assert.True(unit.WaitFor(() => unit.Value(0).StartsWith("52° 00'") && unit.Value(1).StartsWith("004° 30'"), 60),
                "Home shows " + unit.Value(0) + " / " + unit.Value(1));
        }

        public void SbasSetInItsScreenReachesTheCard()
        {
            unit.OpenFromHome("buttonGnss");
            unit.Shows<Lorlerix.Mmi.Gnss.GnssMenu>();
            // Each step moves right once and presses OK, and Shows confirms every screen before
            // the next keys are sent.
            unit.Press(KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.ConfigMenu>();
            unit.Press(KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.Config.SBASConfigMenu>();

            // The wanted setting is the opposite of the one shown, so the check works from either
            // starting state.
            bool wasOn = unit.Value(0) == "On";
            // OK opens the field's options, Down steps to the other value and OK takes it, and the
            // field must show the flipped value.
            unit.Press(KEY.OK, KEY.DOWN, KEY.OK);
            Assert.Equal(wasOn ? "Off" : "On", unit.Value(0));
            unit.Press(KEY.DOWN, KEY.OK);

            // SBASCONTROL log (id 652) body: the first 32-bit word is 1 while SBAS is enabled. The card
            // also sends the logs of its saved configuration, so other frames are skipped.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            // enabled starts at the old state, so the loop runs until the card reports the new
            // state or 20 s pass.
            uint enabled = wasOn ? 1u : 0u;
            while (DateTime.UtcNow < end && enabled == (wasOn ? 1u : 0u))
            {
                // Each pass opens a new connection, asks for the log once and reads the first word
                // of its body.
                enabled = FirstBodyWord(AskBinary(unit.GnssPort, "LOG SBASCONTROLB ONCE", SbasControlId), SbasControlId);
                Thread.Sleep(200);
            }
            Assert.Equal(wasOn ? 0u : 1u, enabled);
        }

        public void GnssBaudRateCompletesWhenTheCardReportsIt()
        {
            // As Setup -> Routing queues it for the card's COM1 (Data1 stream).
            var command = unit.OnUi(() =>
            {
                // The command is built and started through OnUi, which hands it back so this
                // thread can poll its State.
                var baud = new Lorlerix.Mmi.Settings.Routing.BaudRateSettingCommand(IXMETRA.Timer.UI,
                    Lorlerix.Mmi.Proxies.Oem6OptionsMessageControl.ControlInstance, true, "baud38400");
                baud.Start();
                return baud;
            });
            // The card takes the rate and reports it in its SERIALCONFIGB log, well before the time-out.
            Assert.True(unit.WaitFor(() => command.State == Command.CommandState.Success, 10), command.State.ToString());
        }

        public void ComSettingMadeInRoutingReachesTheRouter()
        {
            // The using block disposes the harness even when an assertion fails, after the finally
            // below has put the settings back.
            using (var router = new RouterHarness())
            {
                router.Start();
                // The Data1 port from the Router's L-band configuration is the stream that the
                // routing file offers as "RTCM A".
                int stream = router.Config.LBand.Data1.Port;
                string routingFile = Path.Combine(router.Dir, "routing.cfg");
                // The routing file lists a single L-band source on that stream with four baud
                // rates, and the COM screen reads it through RoutingFilePath.
                var routing = new RoutingConfig();
                var device = new DataSourceDeviceConfig();
                device.SourceName = "LBand";
                var source = new DataSourceIOConfig();
                source.SocketID = stream;
                source.DisplayName = "RTCM A";
                source.ValidBaudRates.AddRange(new[] { 4800, 9600, 19200, 38400 });
                device.IoSources.Add(source);
                routing.DataSources.Add(device);
                IXMETRA.Utility.WriteToXML(routingFile, routing);

                var settings = Lorlerix.Mmi.Configuration.Settings.Instance;
                var lband = Lorlerix.Mmi.Configuration.LBand.Settings.App;
                string oldRouting = settings.RoutingFilePath;
                // The old values are kept so that the finally block can restore all three.
                int oldControlPort = settings.RouterControlPort, oldRtcm1 = lband.RTCM1Port;
                try
                {
                    unit.OnUi(() =>
                    {
                        settings.RoutingFilePath = routingFile;
                        settings.RouterControlPort = router.ControlPort;
                        lband.RTCM1Port = stream;
                    });

                    unit.OpenFromHome("buttonSetup");
                    unit.Shows<SettingsMenu>();
                    unit.Press(KEY.OK);
                    unit.Shows<Lorlerix.Mmi.Settings.RoutingMenu>();
                    unit.Press(KEY.OK);
                    unit.Shows<Lorlerix.Mmi.Settings.Routing.ComMenu>();
                    // "RTCM A" in the first field shows that the screen read the routing file
                    // written above.
                    Assert.Equal("RTCM A", unit.Value(0));

                    // Stream page: Next; line page: baud 9600 -> 19200, then Apply.
                    unit.Press(KEY.DOWN, KEY.OK);
                    // The line page must show 9600 before it is changed.
                    Assert.True(unit.WaitFor(() => unit.Value(1) == "9600"), "baud " + unit.Value(1));
                    // Down, OK opens the baud options, and Down, OK picks the next rate in the
                    // file's list: 9600 becomes 19200.
                    unit.Press(KEY.DOWN, KEY.OK, KEY.DOWN, KEY.OK);
                    Assert.Equal("19200", unit.Value(1));
                    // With the Router gone, Apply gives up on clearing the bridge and queues nothing.
                    router.Stop();
                    // Two Ups lead from the baud field to Apply.
                    unit.Press(KEY.UP, KEY.UP, KEY.OK);
                    unit.Shows<Lorlerix.Mmi.Settings.Routing.ComMenu>();
                    Assert.Null(Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find(
                        Lorlerix.Mmi.Settings.Routing.ComSettingCommand.ExternalIdent));
                    router.Start();
                    // Back on the COM screen with the Router running again, OK applies the setting
                    // once more.
                    unit.Press(KEY.OK);

                    var ttp = new RouterHarness.TtpClient(router.ControlPort);
                    string reply = null;
                    DateTime end = DateTime.UtcNow.AddSeconds(20);
                    // The Router is asked over TTP every 200 ms for up to 20 s, until COM3 reports
                    // 19200 baud.
                    while (DateTime.UtcNow < end && (reply == null || !reply.Contains("baud19200")))
                    {
                        reply = ttp.Request("GetOutputStreamInfo,COM3");
                        Thread.Sleep(200);
                    }
                    Assert.Contains("SerialExt, COM3, baud19200, bits8, stop1, none", reply);
                    // The bridge must join the L-band stream to the first external COM port in the
                    // Router's configuration.
                    Assert.Contains("Bridge, " + stream + ", " + router.Config.ExtCom.ExternalComs[0].Port, reply);
                    ttp.Dispose();
                    // The queued command must also leave CommandManager once the Router has taken
                    // the setting.
                    Assert.True(unit.WaitFor(() => Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find(
                        Lorlerix.Mmi.Settings.Routing.ComSettingCommand.ExternalIdent) == null), "command still waiting");
                }
                finally
                {
                    // The settings are put back whatever the outcome, because they are shared by
                    // every check that runs in this domain.
                    unit.OnUi(() =>
                    {
                        settings.RoutingFilePath = oldRouting;
                        settings.RouterControlPort = oldControlPort;
                        lband.RTCM1Port = oldRtcm1;
                    });
                }
            }
        }

        public void AdministrationOpensOnlyWithTheUnitsPassword()
        {
            var settings = Lorlerix.Mmi.Configuration.Settings.Instance;
            string old = settings.AdminPassword;
            // A two-letter password lets the check enter a wrong second letter and then the right
            // one.
            unit.OnUi(() => settings.AdminPassword = "ab");
            try
            {
                unit.OpenFromHome("buttonSetup");
                unit.Shows<SettingsMenu>();
                // Right three times selects Setup's fourth button, which opens the password
                // screen.
                unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.OK);
                unit.Shows<PasswordMenu>();

                // "aa": refused.
                EnterLetter(0);
                // Right moves on to the second letter before it is picked.
                unit.Press(KEY.RIGHT);
                EnterLetter(0);
                unit.Press(KEY.DOWN, KEY.OK);
                // The pause lets a wrongly opened screen appear before Shows checks that the
                // password screen is still on top.
                Thread.Sleep(300);
                unit.Shows<PasswordMenu>();

                // "ab": Administration.
                unit.Press(KEY.UP);
                // Up returns to the second letter, and index 1 of the letter grid turns "a" into
                // "b".
                EnterLetter(1);
                unit.Press(KEY.DOWN, KEY.OK);
                unit.Shows<Lorlerix.Mmi.Settings.AdminModeMenu>();
            }
            finally
            {
                unit.OnUi(() => settings.AdminPassword = old);
            }
        }

        public void NoPasswordSetOpensNothing()
        {
            var settings = Lorlerix.Mmi.Configuration.Settings.Instance;
            string old = settings.AdminPassword;
            // With a null password no entry can match, so Passed must be false and OK must leave
            // the password screen up.
            unit.OnUi(() => settings.AdminPassword = null);
            try
            {
                unit.OpenFromHome("buttonSetup");
                unit.Shows<SettingsMenu>();
                unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.OK);
                unit.Shows<PasswordMenu>();
                Assert.False(unit.OnUi(() => Password.Instance.Passed()));
                unit.Press(KEY.DOWN, KEY.OK);
                Thread.Sleep(300);
                unit.Shows<PasswordMenu>();
            }
            finally
            {
                unit.OnUi(() => settings.AdminPassword = old);
            }
        }

        public void LicenceNotMatchingTheLbandSerialIsRefused()
        {
            var settings = Lorlerix.Mmi.Configuration.Settings.Instance;
            string old = settings.AdminPassword;
            // A single "a", which is the password OpenAdministration enters.
            unit.OnUi(() => settings.AdminPassword = "a");
            try
            {
                OpenAdministration();
                // Right four times from Administration's first button opens the licence screen.
                unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.OK);
                unit.Shows<Lorlerix.Mmi.Settings.AdminMode.LicenseMenu>();

                // Six digits picked from the grid's first entry, then Apply.
                for (int i = 0; i < License.NumberOfDigits; i++)
                {
                    // For each digit, OK opens the digit grid, OK takes its first entry, and Right
                    // moves on to the next digit.
                    unit.Press(KEY.OK);
                    unit.Shows<LicenseDigitMenu>();
                    unit.Press(KEY.OK);
                    unit.Shows<Lorlerix.Mmi.Settings.AdminMode.LicenseMenu>();
                    unit.Press(KEY.RIGHT);
                }
                unit.Press(KEY.DOWN, KEY.OK);
                Thread.Sleep(300);
                unit.Shows<Lorlerix.Mmi.Settings.AdminMode.LicenseMenu>();
                // The licence stays invalid and no LicenseCommand is queued, so nothing was sent
                // for the refused number.
                Assert.False(License.Instance.isValid);
                Assert.Null(CommandManager.Instance.Find(Lorlerix.Mmi.Settings.AdminMode.LicenseCommand.Ident));
            }
            finally
            {
                unit.OnUi(() => settings.AdminPassword = old);
            }
        }

        public void FactoryResetRestoresFilesAndNetworkAndReboots()
        {
            // The registry key of the TCP/IP settings the reset must rewrite; finally deletes it.
            const string tcpIp = @"COMM\FEC1\Parms\TcpIp";
            // The factory folder holds a file that the reset must copy into the config folder
            // under the same name.
            const string factory = "/Application/Lorlerix/factory.config", restored = "/Application/Lorlerix/config/factory-reset-check.txt";
            string marker = HomeMenu.COMMISSIONING_MARKER_FILE;
            // A fresh folder for each run receives the two log files named below.
            string dir = Path.Combine(Path.GetTempPath(), "factory-reset-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The assertions read the files these variables name: savereg.log must exist, and
            // coredll.log must hold exactly one SetSystemPowerState line.
            Environment.SetEnvironmentVariable("COREDLL_LOG", Path.Combine(dir, "coredll.log"));
            Environment.SetEnvironmentVariable("SAVEREG_LOG", Path.Combine(dir, "savereg.log"));
            Directory.CreateDirectory(factory);
            File.WriteAllText(Path.Combine(factory, "factory-reset-check.txt"), "factory");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(tcpIp))
            {
                key.SetValue("IpAddress", "10.9.9.9");
                key.SetValue("EnableDHCP", 1);
                key.Flush();
            }
            var settings = Lorlerix.Mmi.Configuration.Settings.Instance;
            string old = settings.AdminPassword;
            unit.OnUi(() => settings.AdminPassword = "a");
            try
            {
                // No first message may start a script while the marker is away.
                unit.WaitForAllCards();
                OpenAdministration();
                // Right twice from Administration's first button selects factory reset.
                unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.OK);
                unit.Shows<Lorlerix.Mmi.Settings.AdminMode.FactoryResetMenu>();
                // The results are checked right after this press, with no wait.
                unit.Press(KEY.RIGHT, KEY.OK);

                Assert.Equal("factory", File.ReadAllText(restored));
                // The reset must remove the commissioning marker file.
                Assert.False(File.Exists(marker));
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tcpIp))
                {
                    Assert.Equal("192.168.2.5", key.GetValue("IpAddress"));
                    Assert.Equal(0, key.GetValue("EnableDHCP"));
                }
                Assert.True(File.Exists(Path.Combine(dir, "savereg.log")), "savereg.exe did not run");
                Assert.Equal(new[] { "SetSystemPowerState (null) 8388608 0" }, File.ReadAllLines(Path.Combine(dir, "coredll.log")));
            }
            finally
            {
                unit.OnUi(() => settings.AdminPassword = old);
                // The marker is written back if the reset removed it, leaving the unit as it was
                // before the check.
                if (!File.Exists(marker))
                    File.WriteAllText(marker, DateTime.UtcNow.ToString());
                Directory.Delete(factory, true);
                File.Delete(restored);
                // With false, DeleteSubKeyTree does not throw when the key is already gone.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(tcpIp, false);
                Directory.Delete(dir, true);
            }
        }

        public void DataLoggerStartedAtTheFirstPositionLogsItsInputs()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mmi-logger-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            // The feeder thread accepts one client on this free loopback port and writes a line
            // every 100 ms while feeding stays true.
            bool feeding = true;
            var feeder = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        byte[] data = Encoding.ASCII.GetBytes("logged-input-data\r\n");
                        while (feeding)
                        {
                            client.GetStream().Write(data, 0, data.Length);
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            // listener.Stop in finally ends an accept still pending with an exception that the
            // empty catch absorbs.
            feeder.IsBackground = true;
            feeder.Start();

            // The logger's settings and its input list, as the unit keeps them.
            var config = new Lorlerix.NBFLogger.Config();
            // A single binary-mode input on the feeder's port, which the logger reaches at
            // HostName.
            config.Add(new Lorlerix.NBFLogger.InputConfig { Port = port, Mode = Lorlerix.NBFLogger.InputMode.Binary });
            string configPath = Path.Combine(dir, "LoggerConfig.xml");
            IXMETRA.Utility.WriteToXML(configPath, config);
            // The logger settings at their Logger location; the old path, log path and host are
            // kept for finally.
            var settings = Lorlerix.API.Tools.LiveSettings.Construct<Lorlerix.NBFLogger.Settings>(Lorlerix.Mmi.Configuration.SettingsLocation.Logger);
            string oldConfig = settings.ConfigPath, oldLog = settings.LogPath, oldHost = settings.HostName;
            settings.ConfigPath = configPath;
            settings.LogPath = Path.Combine(dir, "logs");
            settings.HostName = "127.0.0.1";

            // A unit with the data logger (GNSS, status): the next position starts it.
            SetVariant("StandardGNSSStatus");
            try
            {
                string logged = null;
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                // Every 500 ms for up to 30 s, each file under LogPath is searched for the
                // feeder's text.
                while (DateTime.UtcNow < end && logged == null)
                {
                    Thread.Sleep(500);
                    if (!Directory.Exists(settings.LogPath))
                        continue;
                    foreach (string file in Directory.GetFiles(settings.LogPath, "*", SearchOption.AllDirectories))
                    {
                        // FileShare.ReadWrite lets the check read a log file that the logger still
                        // holds open for writing.
                        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var reader = new StreamReader(stream, Encoding.ASCII))
                        {
                            if (reader.ReadToEnd().Contains("logged-input-data"))
                                logged = file;
                        }
                    }
                }
                Assert.True(logged != null, "nothing logged in " + settings.LogPath);
            }
            finally
            {
                // The logger is stopped and the variant set back to MFBeacon_Mod1 before the
                // settings are restored.
                unit.OnUi(() => Lorlerix.Mmi.Logger.App.Stop());
                SetVariant("MFBeacon_Mod1");
                settings.ConfigPath = oldConfig;
                settings.LogPath = oldLog;
                settings.HostName = oldHost;
                // Clearing feeding ends the feeder's loop, and stopping the listener ends any
                // accept still pending.
                feeding = false;
                listener.Stop();
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        /// <summary>The hardware variant in the registry, read by the program as at its start.</summary>
        void SetVariant(string variant)
        {
            // CreateSubKey opens the key or creates it if missing, and Flush writes the value out
            // before Load reads it.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Lorlerix.LD5.Common.HardwareVariant.LORLERIX_REGISTRY_KEY))
            {
                key.SetValue("hardware_configuration", variant);
                key.Flush();
            }
            // Load runs on the UI thread and reads the variant as the program does at its start.
            unit.OnUi(() => Lorlerix.LD5.Common.HardwareVariant.Load());
        }

        /// <summary>Setup -> Administration with the password "a", which the caller has set.</summary>
        void OpenAdministration()
        {
            unit.OpenFromHome("buttonSetup");
            unit.Shows<SettingsMenu>();
            unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<PasswordMenu>();
            // Index 0 picks "a", the grid's first letter.
            EnterLetter(0);
            unit.Press(KEY.DOWN, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Settings.AdminModeMenu>();
        }

        /// <summary>Opens the letter grid on the selected letter and picks the letter at index.</summary>
        void EnterLetter(int index)
        {
            // OK on the selected letter opens the grid, Right steps index times to the wanted
            // letter, and OK picks it and returns to the password screen.
            unit.Press(KEY.OK);
            unit.Shows<PasswordDigitMenu>();
            for (int i = 0; i < index; i++)
                unit.Press(KEY.RIGHT);
            unit.Press(KEY.OK);
            unit.Shows<PasswordMenu>();
        }

        /// <summary>
        /// The message id of the SBASCONTROL log, searched for in the card's binary replies.
        /// </summary>
        const ushort SbasControlId = 652;

        /// <summary>Sends a command to the card stand-in and returns its reply bytes, up to the whole
        /// frame of the given message id.</summary>
        static byte[] AskBinary(int port, string command, ushort messageId)
        {
            // Each request uses a new connection, and the 5000 ms ReadTimeout makes a silent card
            // end the read with an IOException instead of hanging.
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", port))
            {
                var stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(request, 0, request.Length);
                stream.ReadTimeout = 5000;
                var answer = new MemoryStream();
                var buffer = new byte[4096];
                while (true)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    // A read of 0 means the card closed the connection, and the bytes received so
                    // far are returned.
                    if (n <= 0) break;
                    answer.Write(buffer, 0, n);
                    // Reading stops once a whole frame of the wanted id has arrived; each pass
                    // rescans the reply from its start.
                    if (BodyOf(answer.ToArray(), messageId) >= 0)
                        break;
                }
                return answer.ToArray();
            }
        }

        /// <summary>Where the body of the first whole frame of the given message id starts, or -1. A frame:
        /// sync AA 44 12, header length at byte 3, message id at bytes 4-5, body length at bytes 8-9, CRC.</summary>
        static int BodyOf(byte[] bytes, ushort messageId)
        {
            // i + 10 <= length keeps the body length at bytes 8-9 inside the array.
            for (int i = 0; i + 10 <= bytes.Length; i++)
            {
                if (bytes[i] != 0xAA || bytes[i + 1] != 0x44 || bytes[i + 2] != 0x12)
                    continue;
                // Byte 3 holds the header length, so the body starts that many bytes after the
                // sync.
                int body = i + bytes[i + 3];
                // Frame length is header plus body plus a 4-byte CRC: a 28-byte header with a
                // 4-byte body gives 36.
                int length = bytes[i + 3] + BitConverter.ToUInt16(bytes, i + 8) + 4;
                // A frame cut short means the reply is incomplete, so -1 makes the caller read
                // more.
                if (i + length > bytes.Length)
                    return -1;
                if (BitConverter.ToUInt16(bytes, i + 4) == messageId)
                    return body;
                // A whole frame of another id is skipped in one step: for a 36-byte frame at 0, i
                // becomes 35 and the loop's i++ lands on 36.
                i += length - 1;
            }
            return -1;
        }

        /// <summary>The first 32-bit word of the body of the frame of the given message id in the reply.</summary>
        static uint FirstBodyWord(byte[] bytes, ushort messageId)
        {
            int body = BodyOf(bytes, messageId);
            // uint.MaxValue marks a reply without a whole frame of that id; BitConverter reads the
            // word in the machine's byte order.
            return body >= 0 && body + 4 <= bytes.Length ? BitConverter.ToUInt32(bytes, body) : uint.MaxValue;
        }
    }
}
