/*
 * Identity of a hardware module: a slot, a display name and serial, firmware, bootloader and
 * decoder strings, each string read-only with its own change event.
 */
namespace Lorlerix.API.Device
{
    public interface IModuleInformation
    {

        /// <summary>
        /// Slot is the only settable member here and has no change event.
        /// </summary>
        int Slot { get; set; }

        string DisplayName { get; }
        event DataUpdateHandler DisplayNameChanged;

        string SerialNumber { get; }
        event DataUpdateHandler SerialNumberChanged;

        string FirmwareVersion { get; }
        event DataUpdateHandler FirmwareVersionChanged;

        string BootloaderVersion { get; }
        event DataUpdateHandler BootloaderVersionChanged;

        string DecoderVersion { get; }
        event DataUpdateHandler DecoderVersionChanged;

    }

}
