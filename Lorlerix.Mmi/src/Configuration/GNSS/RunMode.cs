/*
 * Enumerates three GNSS run modes, numbered 0 to 2: Direct, Threaded, Remote.
 */
namespace Lorlerix.Mmi.Configuration.GNSS
{
    public enum RunMode
    {
        Direct = 0,
        Threaded = 1,
        Remote = 2,
    }
}
