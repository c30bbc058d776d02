/*
 * Holds the menu program's unit settings in one shared object, built on first use of Instance. The
 * constructor fills every field with a default: network fallbacks, file paths derived from the
 * config folder, RTCM ports, dimmer, antenna supply levels, receiver firmware and the software
 * version read from the executing assembly. The properties read and write these fields. A private
 * helper reads a single string value under the Lorlerix key in the local machine registry.
 */
using System;
using System.Windows.Forms;
using Lorlerix.API.Tools;
using Lorlerix.Mmi.Configuration.Iala;
using Lorlerix.Mmi.GPIO;

namespace Lorlerix.Mmi.Configuration
{
    /// <summary>
    /// Holds the unit's stored defaults. Each setter calls PropertyUpdated so a changed value
    /// reaches the live settings store.
    /// </summary>
    public partial class Settings : LiveSettings
    {
        private const string cBasePath = "";

        /// <summary>
        /// Has a single member, so OperatingMode can only hold LD5 and the constructor's default is
        /// also the only possible value.
        /// </summary>
        public enum LD5Mode
        {
            LD5
        }

        // Network
        public const string LORLERIX_REGISTRY_KEY = @"Software\Lorlerix";

        /// <summary>
        /// The network fallbacks are dotted-quad strings. Nothing here parses or validates them, so
        /// any text set through the properties is kept as given.
        /// </summary>
        private string lanIpFallback;
        private string lanSubnetMaskFallback;
        private string lanGatewayFallback;
        private string configFileLocation;
        private string routingFilePath;
        private string operatingModeScriptPath;

        // RTCM Port
        private string externalRtcmPort;
        /// <summary>
        /// The RTCM source, version, interface mode and all three port numbers are kept as text
        /// rather than numbers. Their setters apply no range or format check.
        /// </summary>
        private string rtcmSource;
        private string rtcmVersion;
        private string mergedRtcmPort;
        private string switchDebugPort;
        private string interfaceMode;
		private LD5Mode operatingMode;

        // Dimmer
        private string dimmerDelay;
        /// <summary>
        /// True by default, so the unit starts in the day style until another value is applied.
        /// </summary>
        private bool dayStyle;

        // Software version
        private string softwareVersion;

        // Operating Modes
        private GpioNativeMethods.PIN_LEVEL_ENUM lbandAntennaVoltage;
        /// <summary>
        /// Typed with the GPIO pin level enum, so PIN_LOW and PIN_LO store the same value here.
        /// </summary>
        private GpioNativeMethods.PIN_LEVEL_ENUM mfAntennaVoltage;

        /// <summary>
        /// The firmware string and model flag are defaults held for the receiver, and nothing in
        /// this class reads them back from the device.
        /// </summary>
        private string oemSixFirmwareVersion;
        private bool oemSixMCModel;

        /// <summary>
        /// Built once, on first use of Instance, through LiveSettings.Construct for the Mmi location.
        /// Instance returns this shared object.
        /// </summary>
        private static Settings liveSettings;

        /// <summary>
        /// The constructor supplies defaults. Any value held in the live settings store is applied
        /// by LiveSettings, not here.
        /// </summary>
        public Settings()
        {
            // Defaults are plain assignments that call no setter, so building the object raises no
            // PropertyUpdated call.
            lanIpFallback = "192.168.2.5";
            lanGatewayFallback = "192.168.2.1";
            lanSubnetMaskFallback = "255.255.255.0";
			// Must be assigned before the two paths below, which append to it. The trailing
			// separator is what lets the file names join without one: routingFilePath becomes
			// "\Application\Lorlerix\config\mmi\routing.cfg".
			configFileLocation    = "\\Application\\Lorlerix\\config\\";
            // The path is derived from configFileLocation at construction time only. Changing
            // ConfigFileLocation later does not update it.
            routingFilePath       = configFileLocation + "mmi\\routing.cfg";
            // Unlike the routing path, this value has no extension and no trailing separator.
            operatingModeScriptPath  = configFileLocation + "OperatingMode";

            externalRtcmPort = "19013";            
            rtcmSource = "Lorlerix";
            rtcmVersion = "2.2";
            mergedRtcmPort = "29013";
            switchDebugPort = "29014";
            interfaceMode = "LORLERIX_RTCM";
            operatingMode = LD5Mode.LD5;
            dimmerDelay = "10";
            dayStyle = true;
            lbandAntennaVoltage = GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI;
            // Both antenna supplies default to on. AntennaVoltageCommand overwrites
            // MFAntennaVoltage with the read-back pin level whenever a change completes.
            mfAntennaVoltage = GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI;
            oemSixFirmwareVersion = "OEM060700SN0062";
            oemSixMCModel = true;

            // The assembly read is the one holding this class, so the version reflects the menu
            // program's build, not the caller's.
            Version tempVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Four parts, taken from the executing assembly, for example 1.2.3.4.
            softwareVersion = tempVer.ToString(4);
        }

        #region "Public Methods"
        /// <summary>
        /// Like every setter below, this one stores the value and calls PropertyUpdated without
        /// comparing it with the old value, so setting an unchanged value still raises the update.
        /// </summary>
        public string LanIpFallback
        {
            get { return lanIpFallback; }
            set 
            {
                lanIpFallback = value;
                PropertyUpdated();
            }
        }

        public string LanGatewayFallback
        {
            get { return lanGatewayFallback; }
            set 
            {
                lanGatewayFallback = value;
                PropertyUpdated();
            }
        }

        public string LanSubnetMaskFallback
        {
            get { return lanSubnetMaskFallback; }
            set 
            {
                lanSubnetMaskFallback = value;
                PropertyUpdated();
            }
        }

        public string ConfigFileLocation
        {
            get { return configFileLocation; }
            set 
            {
                configFileLocation = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// This path is set on its own. A caller that moves the config folder has to update this
        /// path and the script path separately.
        /// </summary>
        public string RoutingFilePath
        {
            get { return routingFilePath; }
            set 
            {
                routingFilePath = value;
                PropertyUpdated();
            }
        }

        public string OperatingModeScriptPath
        {
            get { return operatingModeScriptPath; }
            set 
            {
                operatingModeScriptPath = value;
                PropertyUpdated();
            }
        }
        
        public string ExternalRtcmPort
        {
            get { return externalRtcmPort; }
            set 
            {
                externalRtcmPort = value;
                PropertyUpdated();
            }
        }

        public string RtcmSource
        {
            get { return rtcmSource; }
            set 
            {
                rtcmSource = value;
                PropertyUpdated();
            }
        }

        public string RtcmVersion
        {
            get { return rtcmVersion; }
            set 
            {
                rtcmVersion = value;
                PropertyUpdated();
            }
        }

        public string MergedRtcmPort
        {
            get { return mergedRtcmPort; }
            set 
            {
                mergedRtcmPort = value;
                PropertyUpdated();
            }
        }

        public string SwitchDebugPort
        {
            get { return switchDebugPort; }
            set 
            {
                switchDebugPort = value;
                PropertyUpdated();
            }
        }

        public string InterfaceMode
        {
            get { return interfaceMode; }
            set 
            {
                interfaceMode = value;
                PropertyUpdated();
            }
        }

        public string DimmerDelay
        {
            get { return dimmerDelay; }
            set 
            {
                dimmerDelay = value;
                PropertyUpdated();
            }
        }

        public bool DayStyle
        {
            get { return dayStyle; }
            set 
            {
                dayStyle = value;
                PropertyUpdated();
            }
        }

        public GpioNativeMethods.PIN_LEVEL_ENUM LBandAntennaVoltage
        {
            get { return lbandAntennaVoltage; }
            set 
            {
                lbandAntennaVoltage = value;
                PropertyUpdated();
            }
        }

        public GpioNativeMethods.PIN_LEVEL_ENUM MFAntennaVoltage
        {
            get { return mfAntennaVoltage; }
            set
            {
                mfAntennaVoltage = value;
                PropertyUpdated();
            }
        }

        public string OemSixFirmwareVersion
        {
            get { return oemSixFirmwareVersion; }
            set
            {
                oemSixFirmwareVersion = value;
                PropertyUpdated();
            }
        }

        public bool OemSixMCModel
        {
            get { return oemSixMCModel; }
            set
            {
                oemSixMCModel = value;
                PropertyUpdated();
            }
        }
        
        /// <summary>
        /// A value set here replaces the assembly-derived version held by this object. The
        /// constructor recomputes it only when a new object is built.
        /// </summary>
        public string SoftwareVersion
        {
            get { return softwareVersion; }
            set
            {
                softwareVersion = value;
                PropertyUpdated();
            }
        }

	    /// <summary>
	    /// Since LD5Mode has one member, any value cast from another number is stored unchecked.
	    /// </summary>
	    public LD5Mode OperatingMode
        {
            get { return operatingMode; }
            set 
            {
                operatingMode = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// Always the same object, built on first use.
        /// </summary>
        public static Settings Instance
        {
            // Each call after the first returns the same reference without touching LiveSettings
            // again.
            get
            {
                // SettingsLocation's static fields read Instance, so SettingsLocation is set up
                // first; if that already built the settings, they are not built twice.
                if (liveSettings == null)
                {
                    SettingsLocation location = SettingsLocation.Mmi;
                    if (liveSettings == null)
                        liveSettings = LiveSettings.Construct<Settings>(location);
                }
                // Callers share this object, so a change made through any reference is seen by all
                // of them.
                return liveSettings;
            }
        }

        #region Reg Key getters and setters
        /// <summary>
        /// Leaves keyValue unchanged when the key cannot be opened. An existing key with no such
        /// value sets it to an empty string.
        /// </summary>
        private void GetRegistryKeyValue(string valueName, ref string keyValue)
        {
            // Reads only; the key is opened with write access, and the value is never written
            // through it.
            Microsoft.Win32.RegistryKey rk;
            // OpenSubKey returns null when the key does not exist, which the check below turns
            // into leaving keyValue as passed in.
            rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY, true);
            if (rk != null)
            {
                // The empty-string default covers a missing value. A value stored as a non-string
                // registry type fails this cast with an InvalidCastException.
                keyValue = (string)rk.GetValue(valueName, string.Empty);
                // Close runs only after a successful read, releasing the handle opened above.
                rk.Close();
            }
        }

        #endregion Reg Key getters and setters

        #endregion Getter/Setter Functions
    }
}
