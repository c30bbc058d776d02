using System;
using System.Windows.Forms;
using Lorlerix.LD5.Common;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// The front-panel program: reads the hardware variant, runs the UI timer on the UI thread and
    /// shows the Home screen until it closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Cycles per second of the UI timer. Every socket of the in-process drivers (L-band,
        /// NMEA filter, RTCM merge, licence port) is served from it.
        /// </summary>
        public const double UITimerRate = 20.0;

        [MTAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            try
            {
                HardwareVariant.Load();

                // The drivers bind to the timer of the thread that builds them, so it is set up
                // here, on the UI thread, before the Home screen is built.
                IXMETRA.Timer.InitUITimer(UITimerRate);
                IXMETRA.Timer.StartUI();

                Application.Run(new HomeMenu());

                IXMETRA.Timer.StopUI();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.Error.WriteLine(e.ExceptionObject);
        }
    }
}
