using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.LD5.Common;
using Lorlerix.Mmi;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using Microsoft.Win32;
using Xunit;
using static Lorlerix.Tests.ApiTests.Link;

namespace Lorlerix.Tests.MmiScreens
{
    /// <summary>
    /// The menu program as it runs: the Home screen on its own UI thread, its drivers talking to
    /// the receiver stand-ins (stubs/lband, stubs/gnss-card, stubs/mf-beacon) on free ports.
    /// </summary>
    public sealed class MmiUnit : IDisposable
    {
        readonly List<Process> standIns = new List<Process>();
        readonly Thread uiThread;
        /// <summary>
        /// The hardware_configuration value found before it is overwritten; null when there was
        /// none, which makes Dispose delete the value instead of restoring it.
        /// </summary>
        readonly object registryBefore;
        /// <summary>
        /// True only when this instance wrote the commissioning marker, so Dispose deletes a marker
        /// it made and leaves one that was already there.
        /// </summary>
        readonly bool madeCommissionMarker;
        public readonly int LbandPort, GnssPort, MfPort;
        public HomeMenu Home;

        public MmiUnit()
        {
            string stubs = FindStubs();
            LbandPort = FreePort();
            GnssPort = FreePort();
            MfPort = FreePort();
            int gnssData = FreePort(), gnssData2 = FreePort(), mfData = FreePort();

            StartStandIn(Path.Combine(stubs, "lband", "lband.py"), "--port", LbandPort.ToString());
            // A commissioned card: its saved configuration logs the solution and the tracking status.
            StartStandIn(Path.Combine(stubs, "gnss-card", "gnss_card.py"), "--port", GnssPort.ToString(),
                         "--port", gnssData.ToString(), "--port", gnssData2.ToString(),
                         "--logs", "LORLERIXBESTSOLUTIONB:1,LORLERIXTRACKSTATB:1");
            StartStandIn(Path.Combine(stubs, "mf-beacon", "mf_beacon.py"), "--port", MfPort.ToString(),
                         "--port", mfData.ToString());

            // GNSS and MF cards fitted.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HardwareVariant.LORLERIX_REGISTRY_KEY))
            {
                registryBefore = key.GetValue("hardware_configuration");
                key.SetValue("hardware_configuration", "MFBeacon_Mod1");
                // The value is flushed before the UI thread runs HardwareVariant.Load, which reads
                // the fitted cards.
                key.Flush();
            }

            // Already commissioned: no commissioning scripts at start.
            string marker = HomeMenu.COMMISSIONING_MARKER_FILE;
            // An existing marker is kept as it is and is not removed at the end.
            if (!File.Exists(marker))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(marker));
                File.WriteAllText(marker, DateTime.UtcNow.ToString());
                madeCommissionMarker = true;
            }

            Lorlerix.Mmi.Configuration.Settings.Instance.AutomaticSave = false;
            var lband = Lorlerix.Mmi.Configuration.LBand.Settings.App;
            lband.AutomaticSave = false;
            lband.ControlHost = "127.0.0.1";
            lband.ControlPort = LbandPort.ToString();
            lband.RemotePort = FreePort();

            var gnss = Lorlerix.Mmi.Configuration.GNSS.Settings.App;
            gnss.AutomaticSave = false;
            gnss.HostName = "127.0.0.1";
            gnss.HostPort = GnssPort;
            gnss.Data1Port = gnssData;
            gnss.Data2Port = gnssData2;
            gnss.RemotePort = FreePort();

            var iala = Lorlerix.Mmi.Configuration.Iala.Settings.App;
            iala.AutomaticSave = false;
            iala.HostName = "127.0.0.1";
            iala.ControlPort = MfPort;
            iala.Data1Port = mfData;
            iala.RemotePort = FreePort();

            // ready is set by the form's Load or by a failure, so the wait below ends either way.
            var ready = new ManualResetEvent(false);
            Exception failure = null;
            uiThread = new Thread(() =>
            {
                try
                {
                    HardwareVariant.Load();
                    IXMETRA.Timer.InitUITimer(20.0);
                    IXMETRA.Timer.StartUI();
                    Home = new HomeMenu();
                    Home.Load += (s, e) => ready.Set();
                    Application.Run(Home);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    ready.Set();
                }
            });
            // Windows Forms needs a single-threaded apartment thread for its message loop.
            uiThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive at exit.
            uiThread.IsBackground = true;
            uiThread.Start();
            // The failure is stored before ready is set, so it is visible here and rethrown as the
            // inner exception.
            ready.WaitOne(TimeSpan.FromSeconds(30));
            if (failure != null)
                throw new InvalidOperationException("Home screen did not start", failure);
        }

        static string FindStubs()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up the parent directories from the output folder until one holds stubs/lband.
            while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs", "lband")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs");
        }

        void StartStandIn(string script, params string[] args)
        {
            // The stand-in ends by itself once this process is gone (its parent changes), should
            // Dispose not run at exit.
            const string watchParent = "import os,sys,threading,time,runpy;p=os.getppid();" +
                "threading.Thread(target=lambda:(all(time.sleep(1) is None for _ in iter(lambda:os.getppid()==p,False)),os._exit(0)),daemon=True).start();" +
                "sys.argv=sys.argv[1:];runpy.run_path(sys.argv[0],run_name='__main__')";
            // With python3 -c, sys.argv starts with "-c"; the wrapper cuts that entry off, so for
            // "script --port 5000" the script sees [script, "--port", "5000"] and runs as
            // __main__, as if started directly.
            var info = new ProcessStartInfo("python3", "-c \"" + watchParent + "\" \"" + script + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process process = Process.Start(info);
            // The process is recorded before its readiness is checked, so Dispose kills it even
            // when the Assert below fails.
            standIns.Add(process);
            // Each prints "<name> ready" once it listens.
            string line = process.StandardOutput.ReadLine();
            Assert.Contains("ready", line ?? "");
        }

        /// <summary>Runs on the UI thread, as the form's own events do.</summary>
        public T OnUi<T>(Func<T> work)
        {
            // Already on the UI thread, the work runs at once; a BeginInvoke here would wait on
            // the very thread that has to run it.
            if (!Home.InvokeRequired)
                return work();
            IAsyncResult call = Home.BeginInvoke(work);
            // A 30 s limit turns a UI thread blocked elsewhere into a TimeoutException instead of
            // a hung test.
            if (!call.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("UI thread busy");
            return (T)Home.EndInvoke(call);
        }

        public void OnUi(Action work)
        {
            OnUi<object>(() => { work(); return null; });
        }

        /// <summary>Waits until the screen on top is a T and returns it, repainted.</summary>
        public T Shows<T>() where T : MmiMenu
        {
            // The type is checked on the UI thread through Current, and the screen is repainted so
            // its fields hold current values before the caller reads them.
            Assert.True(WaitFor(() => Current is T), "expected " + typeof(T).Name + ", on " + Current.GetType().Name);
            OnUi(() => Current.Refresh());
            return (T)Current;
        }

        /// <summary>The value field at index of the data screen on top.</summary>
        public string Value(int index)
        {
            return OnUi(() =>
            {
                // The cast requires the screen on top to be a DataMenu; it is refreshed first so
                // the field value is the one drawn.
                DataMenu menu = (DataMenu)Current;
                menu.Refresh();
                return menu.DataWidget.GetFieldValue(index);
            });
        }

        /// <summary>A private field of the Home screen: a button (buttonGnss) or CurrentlyCommissioning.</summary>
        public T HomeField<T>(string name)
        {
            // Reads a private instance field of the Home screen by reflection; the name has to
            // match the field exactly.
            return (T)typeof(HomeMenu).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Home);
        }

        /// <summary>Moves the Home selection with RIGHT onto the named button once its card has reported, then OK.</summary>
        public void OpenFromHome(string button)
        {
            // The button is fetched anew at each call, so every check sees its current Enabled and
            // Selected state.
            Func<MmiButton> get = () => HomeField<MmiButton>(button);
            // The keys work once Setup is lit (all cards reported, or 10 s).
            Assert.True(WaitFor(() => get().Enabled && HomeField<MmiButton>("buttonSetup").Enabled, 60),
                        button + " not enabled; " + OnUi(() => HomeState()));
            // At most six RIGHT presses, each followed by a check on the UI thread; the loop stops
            // as soon as the button is selected.
            for (int i = 0; i < 6 && !OnUi(() => get().Selected); i++)
                Press(KEY.RIGHT);
            Assert.True(OnUi(() => get().Selected), button + " not selected; " + OnUi(() => HomeState()));
            Press(KEY.OK);
        }

        /// <summary>Home's buttons (enabled/selected) and commissioning state, for a failure message.</summary>
        string HomeState()
        {
            string state = "";
            foreach (string name in new[] { "buttonLband", "buttonGnss", "buttonMf", "buttonSetup", "CurrentlyCommissioning" })
            {
                object value = HomeField<object>(name);
                MmiButton b = value as MmiButton;
                // Buttons show as Enabled/Selected and other fields by their text, giving for
                // example "buttonGnss=True/False CurrentlyCommissioning=False ".
                state += name + "=" + (b != null ? b.Enabled + "/" + b.Selected : "" + value) + " ";
            }
            return state;
        }

        /// <summary>Waits until every fitted card has reported (its Home button lit): its first message has been handled.</summary>
        public void WaitForAllCards()
        {
            // A card's Home button turns enabled once that card has reported; all three have up to
            // 60 s together.
            Assert.True(WaitFor(() => HomeField<MmiButton>("buttonLband").Enabled && HomeField<MmiButton>("buttonGnss").Enabled && HomeField<MmiButton>("buttonMf").Enabled, 60), "cards not reported");
        }

        /// <summary>The screen on top, as the user sees it.</summary>
        public MmiMenu Current
        {
            // Top is evaluated on the UI thread, which owns Application.OpenForms and the forms'
            // state.
            get { return OnUi(() => Top); }
        }

        /// <summary>The menu shown last that is still on screen (a menu hides the one it opens from).</summary>
        static MmiMenu Top
        {
            get
            {
                // The last visible menu in OpenForms wins: with Home hidden and SettingsMenu
                // shown, the result is SettingsMenu.
                MmiMenu top = null;
                foreach (Form form in Application.OpenForms)
                {
                    if (form is MmiMenu && form.Visible && !form.IsDisposed)
                        top = (MmiMenu)form;
                }
                return top;
            }
        }

        /// <summary>
        /// OnKeyDown is protected on Control, so it is fetched once by reflection to feed keys
        /// through the form's own handler without a keyboard.
        /// </summary>
        static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Presses keys on the screen on top, the way Form.KeyDown delivers them.</summary>
        public void Press(params KEY[] keys)
        {
            // Each key is its own call on the UI thread and looks Top up again, so a key that
            // opens a screen sends the next key to the new screen.
            foreach (KEY key in keys)
            {
                OnUi(() =>
                {
                    onKeyDown.Invoke(Top, new object[] { new KeyEventArgs((Keys)key) });
                    // The user sees the screen repainted before the next key.
                    Top.Refresh();
                });
            }
        }

        /// <summary>Waits until the condition, checked on the UI thread, holds.</summary>
        public bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 100 ms for up to the given seconds; an exception in the condition counts
            // as false, so a screen still changing or a failed cast does not end the wait.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (OnUi(() => { try { return condition(); } catch (Exception) { return false; } }))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>Sends one command line to a stand-in on a connection of its own and returns what it answers.</summary>
        public static string Ask(int port, string command, string until)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                // Every command is sent as one line ending CR LF.
                byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                stream.ReadTimeout = 5000;
                var answer = new StringBuilder();
                var buffer = new byte[4096];
                // Reads until the answer holds the until text or the stream closes; Ask(GnssPort,
                // "SBASCONTROL ENABLE AUTO", "[COM") returns as soon as "[COM" arrives.
                while (!answer.ToString().Contains(until))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    answer.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                return answer.ToString();
            }
        }

        public void Dispose()
        {
            try
            {
                // ExitThread is posted to the UI thread to end Application.Run there, and only
                // when the form has a handle for BeginInvoke to use.
                if (Home != null && Home.IsHandleCreated)
                    Home.BeginInvoke(new Action(() => Application.ExitThread()));
                uiThread.Join(5000);
                IXMETRA.Timer.StopUI();
            }
            catch (Exception)
            {
            }
            foreach (Process process in standIns)
            {
                try
                {
                    // Each process is killed and awaited for up to 2 s on its own, so one failure
                    // does not leave the others running.
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit(2000);
                }
                catch (Exception)
                {
                }
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HardwareVariant.LORLERIX_REGISTRY_KEY))
            {
                // DeleteValue with false does not throw when the value is already gone.
                if (registryBefore == null) key.DeleteValue("hardware_configuration", false);
                else key.SetValue("hardware_configuration", registryBefore);
                key.Flush();
            }
            if (madeCommissionMarker)
                File.Delete(HomeMenu.COMMISSIONING_MARKER_FILE);
        }
    }

    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and this class is in the "Registry"
    /// collection.
    /// </summary>
    [Collection("Registry")]
    public class MmiScreensTests : IDisposable
    {
        readonly MmiUnit unit;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the walk back to
        /// Home.
        /// </summary>
        public MmiScreensTests()
        {
            // The drivers are singletons: one menu program for the whole test process.
            unit = Lorlerix.Tests.MmiDrivers.SharedMmiUnit.Instance;
            BackHome();
        }

        /// <summary>Every test starts and ends on the Home screen (a screen waiting for its device takes no keys).</summary>
        void BackHome()
        {
            // Up to 150 HOME presses 200 ms apart, about 30 s, which leaves time for a screen that
            // is waiting for its device; the loop ends once Current is the Home form itself.
            for (int i = 0; i < 150 && unit.Current != unit.Home; i++)
            {
                unit.Press(KEY.HOME);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            BackHome();
        }

        [Fact]
        public void LbandScreensSelectBeamStationsAndAntenna()
        {
            // The demodulator is taken from the driver singleton so its channels and stations can
            // be waited for while the screens are driven.
            var demod = Lorlerix.Mmi.Proxies.LBandDriver.Instance.Demodulator;
            unit.OpenFromHome("buttonLband");
            unit.Shows<LbandMenu>();
            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.StatusMenu>();
            // BACK returns to the L-band menu, RIGHT moves to its next button and OK opens that
            // screen.
            unit.Press(KEY.BACK, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.ConfigMenu>();

            // Beam: the popup lists the stand-in's beams; the next one is applied.
            Assert.True(unit.WaitFor(() => demod.ChannelCount > 1 && demod.ActiveChannelIndex >= 0, 30), "no beams");
            unit.Press(KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.Config.BeamSelectionMenu>();
            string before = unit.Value(0);
            // OK opens the beam list, DOWN moves to the next beam and OK picks it; DOWN and OK
            // then apply the choice.
            unit.Press(KEY.OK, KEY.DOWN, KEY.OK);
            string beam = unit.Value(0);
            Assert.NotEqual(before, beam);
            unit.Press(KEY.DOWN, KEY.OK);
            Assert.True(StandInHas(unit.LbandPort, "getLBandSelectMode", "SER", a => a.Contains("manual, Lorlerix, " + beam)), "beam not selected");

            // RTCM reference: stream RTCMa, the first station of the beam is switched on for it.
            unit.Press(KEY.BACK, KEY.LEFT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.Config.RtcmSelectionMenu>();
            Assert.True(unit.WaitFor(() => demod.ActiveChannel != null && demod.ActiveChannel.AllStations.Count > 0, 30), "no stations");
            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.Config.ReferenceStationMenu>();
            unit.Press(KEY.OK);
            Assert.True(StandInHas(unit.LbandPort, "getLorlerixReferenceStations", "SER", a => Array.Exists(a.Split('\n'), l => l.Contains("RTCMa") && l.Contains("+"))), "station not selected");

            // Receiver: the antenna supply is switched off.
            unit.Press(KEY.BACK, KEY.BACK);
            unit.Shows<Lorlerix.Mmi.Lband.ConfigMenu>();
            unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Lband.Config.ReceiverMenu>();
            Assert.Equal("On", unit.Value(0));
            // After the choice is applied the LNA enable pin is read directly and must be low.
            unit.Press(KEY.OK, KEY.DOWN, KEY.OK, KEY.DOWN, KEY.OK);
            Assert.Equal(Lorlerix.Mmi.GPIO.GpioNativeMethods.PIN_LEVEL_ENUM.PIN_LO,
                         Lorlerix.Mmi.GPIO.GpioNativeMethods.GetPinLevel(Lorlerix.Mmi.GPIO.GpioNativeMethods.LD5_NETNAME.LBR_LNA_EN));
        }

        [Fact]
        public void GnssScreensShowTheCardAndOpenItsSettings()
        {
            // An SBAS-corrected fix (the driver reads an uncorrected one as no fix).
            Assert.Contains("OK", MmiUnit.Ask(unit.GnssPort, "SBASCONTROL ENABLE AUTO", "[COM"));
            unit.OpenFromHome("buttonGnss");
            unit.Shows<Lorlerix.Mmi.Gnss.GnssMenu>();
            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.StatusMenu>();

            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.Status.ModuleInfoMenu>();
            // Values come from the card asynchronously, so the field is polled rather than read
            // once.
            Assert.True(ValueShows(2, v => v.Contains("BMHR00000001A")), "serial number: " + unit.Value(2));

            unit.Press(KEY.BACK, KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.Status.PositionInfoMenu>();
            // The failure message also shows field 3, read at the time of the failure.
            Assert.True(ValueShows(0, v => v.StartsWith("52")), "latitude: " + unit.Value(0) + ", mode: " + unit.Value(3));

            unit.Press(KEY.BACK, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.Status.DopValuesMenu>();
            double hdop;
            Assert.True(ValueShows(0, v => double.TryParse(v, out hdop) && hdop > 0), "HDOP: " + unit.Value(0));

            unit.Press(KEY.BACK, KEY.BACK, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Gnss.ConfigMenu>();
            Type[] pages = { typeof(Lorlerix.Mmi.Gnss.Config.NmeaMenu), typeof(Lorlerix.Mmi.Gnss.Config.SBASConfigMenu),
                             typeof(Lorlerix.Mmi.Gnss.Config.PPSMenu), typeof(Lorlerix.Mmi.Gnss.Config.HeadingConfigMenu),
                             typeof(Lorlerix.Mmi.Gnss.Config.ChannelConfig) };
            // For each page OK opens the selected button, BACK returns and RIGHT moves on, so the
            // array must follow the button order of the GNSS configuration screen.
            foreach (Type page in pages)
            {
                unit.Press(KEY.OK);
                Assert.True(unit.WaitFor(() => page.IsInstanceOfType(unit.Current)), page.Name + " not opened");
                unit.Press(KEY.BACK, KEY.RIGHT);
            }
        }

        [Fact]
        public void SentenceFilterBEditsOutputB()
        {
            // Subscribers 0 and 1 are outputs A and B; their type lists are kept so the finally
            // block can put them back.
            var outputA = NMEAFilterProxy.Instance.GetSubscriber(0);
            var outputB = NMEAFilterProxy.Instance.GetSubscriber(1);
            var typesA = outputA.types;
            var typesB = outputB.types;
            // Set on the UI thread, A gets only GGA and B only ZDA, so the filter screen opens in
            // a known state.
            unit.OnUi(() => { outputA.types = new List<NMEAType> { NMEAType.GGA }; outputB.types = new List<NMEAType> { NMEAType.ZDA }; });
            try
            {
                unit.OpenFromHome("buttonGnss");
                unit.Shows<Lorlerix.Mmi.Gnss.GnssMenu>();
                unit.Press(KEY.RIGHT, KEY.OK);
                unit.Shows<Lorlerix.Mmi.Gnss.ConfigMenu>();
                unit.Press(KEY.OK);
                unit.Shows<Lorlerix.Mmi.Gnss.Config.NmeaMenu>();
                unit.Press(KEY.RIGHT, KEY.OK);
                unit.Shows<Lorlerix.Mmi.Gnss.Config.NmeaFilterMenu>();

                // Output B's sentences (GGA off, ZDA on); GGA switched on and applied.
                Assert.Equal("Off", unit.Value(0));
                Assert.Equal("On", unit.Value(3));
                // The key sequence switches GGA on for output B and applies it, and the change
                // reaches the subscriber later, hence the wait.
                unit.Press(KEY.OK, KEY.DOWN, KEY.OK, KEY.UP, KEY.OK);
                Assert.True(unit.WaitFor(() => outputB.types.Contains(NMEAType.GGA)), "output B not changed");
                // Output A still holds exactly one type, GGA; Assert.Single returns that one
                // element.
                Assert.Equal(NMEAType.GGA, Assert.Single(outputA.types));
            }
            finally
            {
                // Output A gets its old list back directly; output B is restored through
                // UpdateSubscription with a Subscriber holding its old types.
                var before = new Subscriber { types = typesB };
                unit.OnUi(() => { outputA.types = typesA; outputB.UpdateSubscription(before); });
            }
        }

        [Fact]
        public void MfScreensSetManualModeAndTune()
        {
            unit.OpenFromHome("buttonMf");
            unit.Shows<Lorlerix.Mmi.Iala.IalaMenu>();
            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Iala.StatusMenu>();
            unit.Press(KEY.BACK, KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Iala.Help>();
            unit.Press(KEY.BACK, KEY.LEFT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Iala.ConfigMenu>();

            // Mode: AUTOMATIC -> MANUAL.
            unit.Press(KEY.OK);
            unit.Shows<Lorlerix.Mmi.Iala.Config.ModeMenu>();
            // The mode is read from the card, so the field is polled until it shows AUTOMATIC.
            Assert.True(ValueShows(0, v => v == "AUTOMATIC"), "mode: " + unit.Value(0));
            unit.Press(KEY.OK, KEY.DOWN, KEY.DOWN, KEY.OK);
            Assert.Equal("MANUAL", unit.Value(0));
            unit.Press(KEY.DOWN, KEY.OK);
            // The answer to "$PCSI,1" is read to its first newline and split on commas; field 5
            // must be "M".
            Assert.True(StandInHas(unit.MfPort, "$PCSI,1", "\n", a => a.Split(',').Length > 5 && a.Split(',')[5] == "M"), "not manual");

            // Channel (enabled in manual mode): a new transmission rate.
            unit.Press(KEY.BACK);
            unit.Shows<Lorlerix.Mmi.Iala.ConfigMenu>();
            // The driver's own mode has to be MANUAL before its channel screen can be opened.
            Assert.True(unit.WaitFor(() => Lorlerix.Mmi.Proxies.IalaDriver.Instance.Proxy.OperatingMode == "MANUAL"));
            unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Iala.Config.ManualTune>();
            string rate = unit.Value(2);
            // Two DOWN and OK pairs pick a different rate in field 2; DOWN and OK then apply it.
            unit.Press(KEY.DOWN, KEY.OK, KEY.DOWN, KEY.OK);
            string newRate = unit.Value(2);
            Assert.NotEqual(rate, newRate);
            unit.Press(KEY.DOWN, KEY.OK);
            Assert.True(StandInHas(unit.MfPort, "$PCSI,1", "\n", a => a.Split(',').Length > 6 && a.Split(',')[6] == newRate), "rate not tuned");
        }

        [Fact]
        public void MiscellaneousSwitchesToNightColours()
        {
            unit.OpenFromHome("buttonSetup");
            unit.Shows<SettingsMenu>();
            // Four RIGHT presses from the first button of the settings screen reach Miscellaneous.
            unit.Press(KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.RIGHT, KEY.OK);
            unit.Shows<Lorlerix.Mmi.Settings.MiscellaneousMenu>();
            Assert.Equal("Day", unit.Value(0));
            try
            {
                unit.Press(KEY.OK, KEY.DOWN, KEY.OK, KEY.DOWN, KEY.DOWN, KEY.OK);
                // Both the drawing style and the stored setting must have switched to night.
                Assert.False(Style.Instance.Day);
                Assert.False(Lorlerix.Mmi.Configuration.Settings.Instance.DayStyle);
            }
            finally
            {
                // Both are set back to day on the UI thread, so later tests on the shared program
                // start in day colours.
                unit.OnUi(() => { Style.Instance.Day = true; Lorlerix.Mmi.Configuration.Settings.Instance.DayStyle = true; });
            }
        }

        // The marker that ends first-start commissioning waits for every fitted card: the L-band
        // script can end before the GNSS card has sent its first message, whose commissioning is
        // then still to run.
        [Fact]
        public void CommissioningIsMarkedDoneOnlyOnceEveryCardHasReported()
        {
            string marker = HomeMenu.COMMISSIONING_MARKER_FILE;
            // CompleteCommissioning is private, so it is invoked by reflection on the running Home
            // screen.
            MethodInfo complete = typeof(HomeMenu).GetMethod("CompleteCommissioning", BindingFlags.Instance | BindingFlags.NonPublic);
            MmiButton gnss = unit.HomeField<MmiButton>("buttonGnss");
            // No first message may start a script while the marker is away.
            unit.WaitForAllCards();
            File.Delete(marker);
            try
            {
                // With the GNSS button disabled, as for a card not yet reported, the call must not
                // write the marker; once enabled, the same call must.
                unit.OnUi(() => { gnss.Enabled = false; complete.Invoke(unit.Home, null); });
                Assert.False(File.Exists(marker));
                unit.OnUi(() => { gnss.Enabled = true; complete.Invoke(unit.Home, null); });
                Assert.True(File.Exists(marker));
            }
            finally
            {
                // The button and the marker are restored whatever happened, so later tests find
                // the program commissioned, as the MmiUnit constructor left it.
                unit.OnUi(() => gnss.Enabled = true);
                if (!File.Exists(marker))
                    File.WriteAllText(marker, DateTime.UtcNow.ToString());
            }
        }

        /// <summary>
        /// Polls the data field at index until the check holds, for WaitFor's default of 20 s.
        /// </summary>
        bool ValueShows(int index, Func<string, bool> check)
        {
            return unit.WaitFor(() => check(unit.Value(index)));
        }

        /// <summary>Waits until the stand-in answers the query with text holding the expected part.</summary>
        static bool StandInHas(int port, string query, string until, Func<string, bool> check)
        {
            // Asks again every 200 ms for up to 20 s, each time on a new connection through Ask.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < end)
            {
                if (check(MmiUnit.Ask(port, query, until)))
                    return true;
                Thread.Sleep(200);
            }
            return false;
        }
    }
}
