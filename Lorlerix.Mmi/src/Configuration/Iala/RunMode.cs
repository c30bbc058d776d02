/*
 * Enumerates three Iala run modes, numbered 0 to 2 like the GNSS enum.
 */
namespace Lorlerix.Mmi.Configuration.Iala
{
    public enum RunMode
    {
        Direct = 0,
        Threaded = 1,
        Remote = 2,
    }
}
