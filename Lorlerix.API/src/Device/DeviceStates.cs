/*
 * Three device states, declared in the order green, amber, red.
 */
namespace Lorlerix.API.Device
{
    public enum DeviceStates
    {
        GREEN,
        AMBER,
        RED
    }
}
