/*
 * Converts a status monitor's ErrorLevelMode into the logging EventType used to record it.
 */
using Lorlerix.API.Logging;

namespace Lorlerix.API.Tools.StatusMonitor
{
    static class Utils
    {
        public static EventType ModeToType(ErrorLevelMode mode)
        {
            switch (mode)
            {
                case ErrorLevelMode.Error:
                    return EventType.Error;
                case ErrorLevelMode.Unknown:
                    return EventType.Unknown;
                // Disabled and Warning share Warning; Good and any other value fall through to
                // Info.
                case ErrorLevelMode.Disabled:
                case ErrorLevelMode.Warning:
                    return EventType.Warning;
                default:
                    return EventType.Info;
            }
        }
    }
}
