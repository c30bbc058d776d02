using System;


namespace Lorlerix.FirmwareMgr
{
    /// <summary>
    /// Used to pass parameters to the event handler in UpgradeFileTransmitter which reports on progress of an upgrade.
    /// </summary>
    public class UpgradeProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The message is appended to the log unchanged, so it should carry its own newline.
        /// </summary>
        public UpgradeProgressEventArgs(string msg)
        {
            Message = msg;
        }
        public string Message { get; private set; }
    }
}
