/*
 * Runs a command script from a file and reports on it. The monitor side raises start, progress and
 * complete events and counts commands. The commissioner adds running, stopping and a kill
 * threshold.
 */
using System;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools
{

    public interface ICommissioner : ICommissioningMonitor
    {

        TimeSpan KillThreshold { get; set; }

        void RunScript(string filePath);
        void StopScript();

    }

    public interface ICommissioningMonitor
    {

        event EventHandler CommissioningStarting;
        event EventHandler CommissioningComplete;
        event CommissioningProgressHandler ScriptProgress;

        /// <summary>
        /// The original and executed command counts are kept separately, so progress can be read as
        /// executed against original.
        /// </summary>
        int OriginalCommandCount { get; }
        int ExecutedCommandCount { get; }

    }

    /// <summary>
    /// Progress handlers receive the monitor, the message concerned, and whether it succeeded.
    /// </summary>
    public delegate void CommissioningProgressHandler( ICommissioningMonitor commissioner, IMessage message, bool successful );

}
