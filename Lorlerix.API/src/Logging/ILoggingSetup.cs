/*
 * Holds the logger in use, which can be read or replaced.
 */
namespace Lorlerix.API.Logging
{
    public interface ILoggingSetup
    {

        ILogger Logger { get; set; }

    }

}
