using Lorlerix.API.Tools;

namespace Lorlerix.NBFLogger
{
    /// <summary>
    /// Data logger settings: where its input list is, where the inputs are read from and where the
    /// log files go. Every setter calls PropertyUpdated so changes are persisted.
    /// </summary>
    public class Settings : LiveSettings
    {
        private string configPath = @"\Application\Lorlerix\config\Logger\LoggerConfig.xml";
        private string hostName = "localhost";
        private string logPath = @"\Data\Logs\Data";
        private int fileSizeLimit = 1048576;
        private int reserveDiskMB = 10;

        public string ConfigPath
        {
            get { return configPath; }
            set { configPath = value; PropertyUpdated(); }
        }

        public string HostName
        {
            get { return hostName; }
            set { hostName = value; PropertyUpdated(); }
        }

        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; PropertyUpdated(); }
        }

        /// <summary>
        /// A new log file is started once a file holds this many bytes.
        /// </summary>
        public int FileSizeLimit
        {
            get { return fileSizeLimit; }
            set { fileSizeLimit = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Free space kept on the log disk; the oldest log files are deleted to keep it.
        /// </summary>
        public int ReserveDiskMB
        {
            get { return reserveDiskMB; }
            set { reserveDiskMB = value; PropertyUpdated(); }
        }
    }
}
