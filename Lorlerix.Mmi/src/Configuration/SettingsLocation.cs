using System;
using System.Reflection;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Lorlerix.API.Tools;


namespace Lorlerix.Mmi.Configuration
{
    /// <summary>
    /// Live settings location instances for MMI modules
    /// </summary>
    public class SettingsLocation : ILiveSettingsLocation
    {
        /// <summary>
        /// Each constant is the application name; the two-argument constructor appends ".exe.cfg",
        /// so LBand yields "Lorlerix.Compact.Demod.exe.cfg".
        /// </summary>
        public const string LBand = "Lorlerix.Compact.Demod";
        public const string AsteRx = "Lorlerix.Compact.AsteRx";
        public const string SBX4 = "Lorlerix.Compact.SBX4";
        public const string Oem6 = "Lorlerix.Compact.Oem6";
        public const string LoggerApp = "Lorlerix.Compact.Logger";
        public const string EventLoggerApp = "Lorlerix.Compact.EventLogger";

        /// <summary>
        /// Current values
        /// </summary>
        private string liveSettingsPath;

        // No application settings because it's within:
        // .\Source\Configuration\Directory.settings
        [SuppressMessage("Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "This class must be instantiated from a Lorlerix application")]
        public SettingsLocation()
        {
            // GetCallingAssembly names the assembly that called this constructor, so the static
            // Mmi field resolves to this assembly's own module, not to the running executable.
            string assembly = Assembly.GetCallingAssembly().ManifestModule.FullyQualifiedName;
            string directory = Path.Combine(
                                        Path.GetDirectoryName(assembly),
                                        "config");
            // GetFileName keeps the extension, so "Mmi.exe" becomes "config\Mmi.exe.cfg" beside
            // the assembly.
            string applicationName = Path.GetFileName(assembly);
            liveSettingsPath = Path.Combine(directory, applicationName) + ".cfg";
        }

        /// <summary>
        /// Creates an instance of the live path, from the name passed in
        /// </summary>
        /// <param name="name">Name</param>
        public SettingsLocation(string name)
        {
            string assembly = Assembly.GetCallingAssembly().ManifestModule.FullyQualifiedName;

            // assembly path
            int lastBackslash = assembly.LastIndexOf('\\');
            // With no backslash the path falls back to the root, so the file becomes
            // "\name.exe.cfg".
            if (lastBackslash < 0)
            {
                // no backslash, set it all to \
                assembly = "\\";
            }
            else
            {
                // trim off the assembly name at the end
                assembly = assembly.Substring(0, lastBackslash + 1);
            }

            // The directory keeps its trailing backslash; Path.Combine then adds no separator of
            // its own.
            liveSettingsPath = Path.Combine(assembly, name + ".exe.cfg");
        }

        /// <summary>
        /// Creates an instance of the live path, from the name name, and the location
        /// </summary>
        /// <param name="name">name of application</param>
        /// <param name="location">Path</param>
        public SettingsLocation(string name, string location)
        {
            // The location is taken as given; the file name is always the name plus ".exe.cfg".
            liveSettingsPath = Path.Combine(location, name + ".exe.cfg");
        }

        /// <summary>
        /// Full path name 
        /// </summary>
        public string LiveSettingsPath
        {
            get { return liveSettingsPath; }
        }

        /// <summary>
        /// Mmi SettingsLocation
        /// </summary>
        public static readonly SettingsLocation Mmi = new SettingsLocation();

        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.Demod)
        /// </summary>
        public static readonly SettingsLocation Demodulator
            = new SettingsLocation(LBand, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "LBR1"));

        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.AsteRx)
        /// </summary>
        public static readonly SettingsLocation GNSSDeviceAsteRx
            = new SettingsLocation(AsteRx, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "AsteRx"));

        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.SBX4)
        /// </summary>
        public static readonly SettingsLocation Iala
            = new SettingsLocation(SBX4, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "SBX4"));
        
        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.Oem6)
        /// </summary>
        public static readonly SettingsLocation GNSSDeviceNova
            = new SettingsLocation(Oem6, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "OEM6"));

        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.Logger)
        /// </summary>
        public static readonly SettingsLocation Logger
            = new SettingsLocation(LoggerApp, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "Logger"));

        /// <summary>
        /// Included path into Device folder
        /// (Lorlerix.Compact.EventLogger)
        /// </summary>
        public static readonly SettingsLocation EventLogger
            = new SettingsLocation(EventLoggerApp, Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "EventLogger"));
    }
}
