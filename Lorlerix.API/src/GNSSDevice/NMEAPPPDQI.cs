/*
 * Names start with an underscore because identifiers can't begin with a digit; _2 is value 0 and
 * _5 is 1.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum NMEAPPPDQI
    {

        _2,
        _5

    }

}
