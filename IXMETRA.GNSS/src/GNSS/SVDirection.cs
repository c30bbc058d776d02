/*
 * Whether a satellite is setting or rising; Unknown is 255.
 */
namespace IXMETRA.GNSS
{
    public enum SVDirection
    {
        Setting,
        Rising,
        Unknown = 255
    }
}
