/*
 * Beacon-receiver settings held as fields with built-in defaults and exposed through properties of
 * the same meaning. A setter stores its value unchanged, with no range or format check, and then
 * reports the change. The single shared object is created by a static field initializer and read
 * through App.
 */
using System.Xml.Serialization;


using Lorlerix.API.Tools;


namespace Lorlerix.Mmi.Configuration.Iala
{
    /// <summary>
    /// Connection and operating settings for the beacon receiver; every setter calls
    /// PropertyUpdated so changes are persisted.
    /// </summary>
    public class Settings : LiveSettings
    {   
        /// <summary>
        /// The three host defaults are all localhost, and no two of the five port defaults share a
        /// number.
        /// </summary>
        private string hostName = "localhost";
        private int controlPort = 9033;
        private int data1Port = 9031;
        private string remoteName = "localhost";
        private int remotePort = 7033;
        private int loggingPort = 7070;
        private string ggaHost = "localhost";
        private int ggaPort = 5600;

        /// <summary>
        /// Neither field has an initializer, so mode starts at RunMode's zero value and hasUI at
        /// false.
        /// </summary>
        private RunMode mode;
        private bool hasUI;

        private string stationsDBPath = @"\Application\Lorlerix\config\COMMON\stations.dat";
        /// <summary>
        /// Manual MF frequency, 283.5 by default; the units are not given here.
        /// </summary>
        private double manualMFFreq = 283.5;
        private int manualMFRate = 100;
        /// <summary>
        /// The mode is free text. Any string is stored, and nothing here checks it against a set of
        /// allowed modes.
        /// </summary>
        private string operatingMode = "AUTOMATIC";

        public RunMode Mode
        {
            get { return mode; }
            // PropertyUpdated runs on every assignment, even one that writes the value already
            // held.
            set { mode = value; PropertyUpdated(); }
        }

        public string HostName
        {
            get { return hostName; }
            set { hostName = value; PropertyUpdated(); }
        }

        public int ControlPort
        {
            get { return controlPort; }
            set { controlPort = value; PropertyUpdated(); }
        }

        public int Data1Port
        {
            get { return data1Port; }
            set { data1Port = value; PropertyUpdated(); }
        }

        public string RemoteName
        {
            get { return remoteName; }
            set { remoteName = value; PropertyUpdated(); }
        }

        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; PropertyUpdated(); }
        }

        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; PropertyUpdated(); }
        }
        
        public int LoggingPort
        {
            get { return loggingPort; }
            set { loggingPort = value; PropertyUpdated(); }
        }

        public string GGAHost
        {
            get { return ggaHost; }
            set { ggaHost = value; PropertyUpdated(); }
        }

        public int GGAPort
        {
            get { return ggaPort; }
            set { ggaPort = value; PropertyUpdated(); }
        }

        public string StationsPath
        {
            get { return stationsDBPath; }
            set { stationsDBPath = value; PropertyUpdated(); }
        }

        /// <summary>
        /// The frequency is stored as given, with no rounding or limits applied.
        /// </summary>
        public double ManualMFFreq
        {
            get { return manualMFFreq; }
            set { manualMFFreq = value; PropertyUpdated(); }
        }

        public int ManualMFRate
        {
            get { return manualMFRate; }
            set { manualMFRate = value; PropertyUpdated(); }
        }

        public string OperatingMode
        {
            get { return operatingMode; }
            set { operatingMode = value;  PropertyUpdated(); }
        }

        /// <summary>
        /// Single shared instance built once from the Iala settings location; App always returns
        /// this same object.
        /// </summary>
        static Settings liveSettings = LiveSettings.Construct<Settings>(SettingsLocation.Iala);
        /// <summary>
        /// App only reads the field filled by the static initializer and never builds or replaces
        /// the object, so every caller shares one instance.
        /// </summary>
        public static Settings App { get { return liveSettings; } }
    }

}
