/*
 * Read-only file settings: folder and file paths, an internal-almanac flag and a SaveFile call.
 * These build on logging settings, which add a logging path, reserved disk space in gigabytes and
 * a write interval in seconds.
 */
namespace Lorlerix.API
{
    public interface IFileSettings : ILoggingSettings
    {
        string AlmanacPath { get; }
        string EventPath { get; }
        string StationListPath { get; }
        string VesselShapeFile { get; }
        string ArchivePath { get; }
        string IniFilePath { get; }
        string IniFileName { get; }
        string AlgorithmService { get; }

        bool UseInternalAlmanac { get; }

        void SaveFile();
    }

    public interface ILoggingSettings
    {
        string LoggingPath { get; }
        double ReserveDiskSpaceGB { get; }
        int WriteEverySeconds { get; }
    }
}
