namespace Lorlerix.API.Logging
{
    public class DemodLogger : CorrectionDeviceLogger
    {
        // CONSTRUCTORS
        public DemodLogger(IXMETRA.Timer timer)
            : base(timer)
        { }
        /// <summary>
        /// Casts the base CorrectionDevice to IDemodulatorConfig, so reading throws
        /// InvalidCastException if any other kind of device is stored.
        /// </summary>
        public CorrectionDevice.IDemodulatorConfig Demodulator { get { return (CorrectionDevice.IDemodulatorConfig)CorrectionDevice; } set { CorrectionDevice = value; } }
    }
}
