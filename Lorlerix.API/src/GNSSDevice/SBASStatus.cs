/*
 * SBAS switch; Enable is value zero, so a default-initialised value means Enable.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum SBASStatus
    {

        Enable,
        Disable

    }

}
