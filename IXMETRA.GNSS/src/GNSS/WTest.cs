/*
 * W test result codes, from Pass (0) to NoWTest (4).
 */
namespace IXMETRA.GNSS
{
    public enum WTest
    {
        Pass = 0,
        Fail = 1,
        NearFail = 2,
        FarFail = 3,
        NoWTest = 4,
    }
}
