/*
 * Months numbered one to twelve, so a value casts directly to and from DateTime.Month; Jan is an
 * alias of January.
 */
namespace IXMETRA
{
    /// <summary>
    /// Description of Month.
    /// </summary>
    public enum Month
    {
        January = 1,
        Jan     = January,
        February= 2,
        March   = 3,
        April   = 4,
        May     = 5,
        June    = 6,
        July    = 7,
        August  = 8,
        September=9,
        October =10,
        November=11,
        December=12
    }
}
