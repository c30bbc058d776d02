/*
 * Defines the mode names shared by the controller and the status monitors, plus status and datum
 * codes. The receiver reports AUTODIST as M.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.Device.HemisphereSBX4
{
    public static class SBX4Mode
    {
        public const string Manual = "MANUAL";
        public const string Automatic = "AUTOMATIC";
        public const string Distance = "AUTODIST";
    }

    public enum SBX4Status
    {
        Operational = 0,
        Undefined = 1,
        NoInformation = 2,
        DoNotUse = 3
    }

    public enum SBX4Datum
    {
        WGS84 = 0,
        NAD83 = 1,
        NotDefined = 2
    }
}
