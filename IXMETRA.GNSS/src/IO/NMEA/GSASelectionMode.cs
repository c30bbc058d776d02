/*
 * GSA selection mode; each value is the character code of its letter, A or M.
 */
namespace IXMETRA.IO.NMEA
{
    public enum GSASelectionMode
    {
        NotPresent = 0,
        Automatic = 'A',
        Manual = 'M'
    }
}
