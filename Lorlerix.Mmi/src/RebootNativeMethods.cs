using System;
using System.Runtime.InteropServices;
using IXMETRA;
using System.Diagnostics;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Methods to perform the PocketPC reboot
    /// </summary>
    public class RebootNativeMethods
    {
        /// <summary>
        /// Reboot simulator mode
        /// </summary>
        private const int POWER_STATE_RESET = 0x00800000;
        
        /// <summary>
        /// External DLL function to perform the reboot
        /// </summary>
        /// <param name="psState">NULL String, not used</param>
        /// <param name="StateFlags">Flag to indicate reboot mode</param>
        /// <param name="Options">Not used</param>
        /// <returns>6 error code</returns>
        [DllImport("coredll.dll")]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Performs the reboot of the pocket PC
        /// </summary>
        /// <returns>6 error code</returns>
        public static int Reboot()
        {
            ProcessStartInfo processstart = new ProcessStartInfo();
            // The registry is saved before the reset so that its state survives the reboot.
            processstart.FileName = "savereg.exe";
            processstart.UseShellExecute = false;
            // Any failure to run the save is ignored, and the reboot goes ahead regardless.
            try
            {
                Process p = Process.Start(processstart);
                // The reset is issued only after the save process has exited.
                p.WaitForExit();
                p.Dispose();
            }
            catch
            {
            }

            // A reset cuts the running application off, so the return value is only seen if the
            // call does not reboot.
            return SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }
    }
}
