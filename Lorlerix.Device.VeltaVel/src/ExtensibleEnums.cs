/*
 * Declares RunMode, three ways of interacting with a device, and CompType, numeric codes for
 * component types.
 */
namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Run modes for device interaction.
    /// </summary>
    public enum RunMode
    {
        Direct,
        Threaded,
        Remote
    }

    public enum CompType
    {
        unknown = 0x0,
        gpscard = 0x1,
        controller = 0x2,
        enclosure = 0x3,
        db_heightmodel = 0x3a7a0000,
        db_userapp = 0x3a7a0001,
        db_userappauto = 0x3a7a0005
    }
}
