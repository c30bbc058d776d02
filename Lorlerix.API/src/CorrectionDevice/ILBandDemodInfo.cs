namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Interface for the ILBand Demodulator Info, one of a number of message
    /// formats from the LBand (some may not provide this information).
    /// </summary>
    public interface ILBandDemodInfo : ILBandMessage{
            /// <summary>
            /// A string describing the serial number of the device.
            /// </summary>
            string SerialNumber { get; }
            
            /// <summary>
            /// The current decoder version.
            /// </summary>
            string DecoderVersion { get; }
            
            /// <summary>
            /// The firmware version on the device.
            /// </summary>
            string FirmwareVersion { get; }

            /// <summary>
            /// The bootloader version on the device.
            /// </summary>
            string BootloaderVersion { get; }
    }
}
