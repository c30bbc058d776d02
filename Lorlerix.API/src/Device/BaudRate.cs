/*
 * Serial rates whose numeric values equal the rate, so (int)BaudRate.b9600 gives 9600; bUnknown is
 * zero and is the default.
 */
namespace Lorlerix.API.Device
{
    public enum BaudRate
    {

        bUnknown = 0,
        b1200 = 1200,
        b2400 = 2400,
        b4800 = 4800,
        b9600 = 9600,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200,
        b230400 = 230400,
        b460800 = 460800

    }

}
