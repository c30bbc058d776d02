/*
 * Two-level precision setting; High is zero, so an unset value reads as High.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum Precision
    {

        High,
        Low

    }

}
