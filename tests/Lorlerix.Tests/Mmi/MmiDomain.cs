using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.LD5.Common;
using Lorlerix.Mmi;
using Lorlerix.Mmi.BaseClasses;
using Xunit;

namespace Lorlerix.Tests.Mmi
{
    /// <summary>
    /// The menu program started as its Main does (hardware variant, UI timer, Home screen), in an
    /// application domain of its own: its screens, drivers, settings and timer clock are static,
    /// one set a domain, and other tests of this process may run a Home screen of their own. Work
    /// is handed in as static methods (their delegates cross the domain) and runs on the
    /// program's UI thread.
    /// </summary>
    public sealed class MmiDomain : MarshalByRefObject
    {
        HomeMenu home;
        ShiftedClock clock;

        /// <summary>The session seen from inside its own domain.</summary>
        public static MmiDomain Here;

        /// <summary>
        /// A new domain with the program's timer clock in it and, when asked, the program started
        /// as its Main does.
        /// </summary>
        public static MmiDomain Start(bool withProgram)
        {
            InstallConfig();
            AppDomain domain = AppDomain.CreateDomain("Lorlerix.Mmi", null, AppDomain.CurrentDomain.SetupInformation);
            var session = (MmiDomain)domain.CreateInstanceAndUnwrap(typeof(MmiDomain).Assembly.FullName, typeof(MmiDomain).FullName);
            session.SetClock();
            if (withProgram)
                session.StartProgram();
            return session;
        }

        /// <summary>
        /// The settings the program reads under \Application\Lorlerix\config, from the tree's
        /// Lorlerix.Mmi/config, as the README puts them in place (files already there stay).
        /// </summary>
        static void InstallConfig()
        {
            string from = FindConfig(AppContext.BaseDirectory) ?? FindConfig(Environment.CurrentDirectory);
            if (from == null)
                return;
            string to = @"\Application\Lorlerix\config";
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target))
                    File.Copy(file, target);
            }
        }

        static string FindConfig(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string config = Path.Combine(dir.FullName, "Lorlerix.Mmi", "config");
                if (Directory.Exists(config))
                    return config;
            }
            return null;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Runs in the new domain: its timers follow a clock the tests can move on.</summary>
        public void SetClock()
        {
            Here = this;
            clock = new ShiftedClock();
            IXMETRA.Timer.SetTimeSource(clock);
        }

        /// <summary>Runs in the program's domain: Main's steps on a UI thread of its own.</summary>
        public void StartProgram()
        {
            var ready = new ManualResetEvent(false);
            Exception failure = null;
            var ui = new Thread(() =>
            {
                try
                {
                    HardwareVariant.Load();
                    IXMETRA.Timer.InitUITimer(Program.UITimerRate);
                    IXMETRA.Timer.StartUI();
                    home = new HomeMenu();
                    home.Shown += (s, e) => ready.Set();
                    Application.Run(home);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    ready.Set();
                }
            });
            ui.IsBackground = true;
            ui.Start();
            if (!ready.WaitOne(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("Home screen not shown");
            if (failure != null)
                throw new InvalidOperationException("Home screen did not start: " + failure);
        }

        /// <summary>Runs a static method on the program's UI thread and returns its result.</summary>
        public object OnUi(Func<object> work)
        {
            object result = null;
            string failure = null;
            home.Invoke(new Action(() =>
            {
                try
                {
                    result = work();
                }
                catch (Exception ex)
                {
                    failure = ex.ToString();
                }
            }));
            if (failure != null)
                throw new InvalidOperationException(failure);
            return result;
        }

        /// <summary>Moves the program's timer clock on, as if that much time had passed.</summary>
        public void PassTime(TimeSpan time)
        {
            clock.Shift += time;
        }

        public HomeMenu Home
        {
            get { return home; }
        }

        /// <summary>Runs a static method in the program's domain on the calling thread.</summary>
        public object Run(Func<object> work)
        {
            return work();
        }

        static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A key on the screen on top, delivered as Form.KeyDown delivers it, and the screen
        /// repainted as the user would see it (call on the UI thread).
        /// </summary>
        public static void Press(KEY key)
        {
            onKeyDown.Invoke(MmiMenu.thisMenu, new object[] { new KeyEventArgs((Keys)key) });
            MmiMenu top = MmiMenu.thisMenu;
            if (top != null && !top.IsDisposed && top.Visible)
                top.Refresh();
        }

        /// <summary>Clock of the program's timers: real time plus a shift the tests set.</summary>
        sealed class ShiftedClock : IXMETRA.ITimeSource
        {
            readonly DateTime reference = DateTime.UtcNow;

            public TimeSpan Shift;

            public double AgeMS
            {
                get { return ConvertToMS(Now); }
            }

            public DateTime Now
            {
                get { return DateTime.UtcNow + Shift; }
            }

            public DateTime ConvertToDateTime(double ageMS)
            {
                return reference + TimeSpan.FromMilliseconds(ageMS);
            }

            public double ConvertToMS(DateTime when)
            {
                return (when - reference).TotalMilliseconds;
            }

            public event EventHandler CalcInfo
            {
                add { }
                remove { }
            }
        }
    }

    /// <summary>The tests that start the program run one at a time.</summary>
    [CollectionDefinition("Mmi")]
    public class MmiCollection
    {
    }
}
