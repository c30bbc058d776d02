using System;
using Lorlerix.LD5.Common;

namespace Router.Config
{
    /// <summary>
    /// Class gathers together all 
    /// configuration required to
    /// configure Lorlerix Router
    /// 
    /// This is a pure data holder
    /// with no UI or console process 
    /// excess on top
    /// </summary>
    public class RouterConfig
    {
        #region Members

        /// <summary>
        /// LBand configuration
        /// </summary>
        private BuiltInDeviceConfig lband;

        /// <summary>
        /// GNSS configuration
        /// </summary>
        private BuiltInDeviceConfig gnss;

        /// <summary>
        /// Beacon configuration
        /// </summary>
        private BuiltInDeviceConfig iala;

        /// <summary>
        /// External Com configuration
        /// </summary>
        private ExternalComConfig extCom;

        /// <summary>
        /// TCP Bridge configuration
        /// </summary>
        private TCPBridgeSetConfig bridges;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public RouterConfig()
        {
            // Every section is created here so that Copy, SetToDefault and Init can always
            // dereference them without null checks.
            lband = new BuiltInDeviceConfig();
            gnss = new BuiltInDeviceConfig();
            iala = new BuiltInDeviceConfig();
            extCom = new ExternalComConfig();
            bridges = new TCPBridgeSetConfig();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="config">Configuration to base new one on</param>
        public RouterConfig(RouterConfig config)
        {
            // The members must exist before Copy runs, because Copy writes into them rather than
            // replacing them.
            lband = new BuiltInDeviceConfig();
            gnss = new BuiltInDeviceConfig();
            iala = new BuiltInDeviceConfig();
            extCom = new ExternalComConfig();
            bridges = new TCPBridgeSetConfig();

            // Copy fills the existing objects from the source, so the clone does not share any
            // section object with the original.
            Copy(config);
        }

        #endregion Constructors

        #region File Input/Output Methods

        /// <summary>
        /// Loads configuration from XML file
        /// </summary>
        /// <param name="configPath">Path to XML configuration file</param>
        /// <returns></returns>
        public static RouterConfig Load(string configPath)
        {
            // An XML file that holds no section keeps the defaults that the constructor built.
            return Utility.LoadFromXML<RouterConfig>(configPath);
        }

        /// <summary>
        /// Saves Configuration to XML file
        /// </summary>
        /// <param name="configPath">Path to XML configuration file</param>
        public void Save(string configPath)
        {
            // A null or empty path writes nothing, and the caller is not told that no file was
            // written.
            if (!String.IsNullOrEmpty(configPath))
            {
                Utility.WriteToXML(configPath, this);
            }
        }

        #endregion File Input/Output Methods

        #region Other Methods

        /// <summary>
        /// Creates a new default Router configuration
        /// </summary>
        /// <returns>Default configuration</returns>
        public RouterConfig CreateDefault()
        {
            // This returns a new instance and leaves this one unchanged, so the result must be
            // used by the caller.
            return new RouterConfig();
        }

        /// <summary>
        /// Creates a copy of this configuration
        /// </summary>
        /// <returns>Clone of configuration</returns>
        public RouterConfig Clone()
        {
            return new RouterConfig(this);
        }

        /// <summary>
        /// Sets the configuration to defaults
        /// </summary>
        public void SetToDefault()
        {
            // Each section is reset where it stands, so references held elsewhere to these section
            // objects stay valid.
            lband.SetToDefault();
            gnss.SetToDefault();
            iala.SetToDefault();
            extCom.SetToDefault();
            bridges.SetToDefault();
        }

        /// <summary>
        /// Copies Configuration
        /// </summary>
        /// <param name="toCopy">Configuration to copy settings from</param>
        public void Copy(RouterConfig toCopy)
        {
            // Each section copies into the object it already owns, so a null source or null source
            // section throws here.
            lband.Copy(toCopy.lband);
            gnss.Copy(toCopy.gnss);
            iala.Copy(toCopy.iala);
            extCom.Copy(toCopy.extCom);
            bridges.Copy(toCopy.bridges);
        }

        /// <summary>
        /// Initialise Configuration
        /// </summary>
        public void Init()
        {
            // Set up LBand 
            lband.Data1.Port = 9001;
            // LBand uses TCP ports 9001 to 9003 and COM ports 9, 8 and 7. Each port is unique, so
            // no two endpoints collide.
            lband.Data1.ComPort = 9;
            lband.Data1.BaudRate = StandardParam.BaudRates.b115200;
            lband.Data2.Port = 9002;
            lband.Data2.ComPort = 8;
            lband.Data2.BaudRate = StandardParam.BaudRates.b115200;
            lband.Config.Port = 9003;
            lband.Config.ComPort = 7;
            lband.Config.BaudRate = StandardParam.BaudRates.b115200;

            // Set up GNSS
            gnss.Data1.Port = 9011;
            // GNSS uses TCP ports 9011 to 9013 with COM ports 11 to 13, in step with the last
            // digit of each TCP port.
            gnss.Data1.ComPort = 11;
            gnss.Data1.BaudRate = StandardParam.BaudRates.b115200;
            gnss.Data2.Port = 9012;
            gnss.Data2.ComPort = 12;
            gnss.Data2.BaudRate = StandardParam.BaudRates.b115200;
            // Only the GNSS config channel is marked protected in these defaults.
            gnss.Config.IsProtected = true;
            gnss.Config.Port = 9013;
            gnss.Config.ComPort = 13;
            gnss.Config.BaudRate = StandardParam.BaudRates.b115200;

            // Set up IALA
            iala.Data1.Port = 9031;
            // The beacon runs at 4800 baud, slower than the 115200 used by the other built-in
            // devices.
            iala.Data1.ComPort = 10;
            iala.Data1.BaudRate = StandardParam.BaudRates.b4800;

            // The beacon has no Data2 channel, so that channel keeps the defaults from
            // SetToDefault.
            iala.Config.Port = 9033;
            iala.Config.ComPort = 14;
            iala.Config.BaudRate = StandardParam.BaudRates.b4800;

            // Init adds to these lists and never clears them. Calling it twice, or after loading a
            // file, leaves duplicate entries.
            extCom.ExternalComs.Add(new ExtComPortParam(9071, Control.ComPortMode.RS232, 3, StandardParam.BaudRates.b9600));
            extCom.ExternalComs.Add(new ExtComPortParam(9072, Control.ComPortMode.RS232, 4, StandardParam.BaudRates.b9600));
            extCom.ExternalComs.Add(new ExtComPortParam(9073, Control.ComPortMode.RS232, 5, StandardParam.BaudRates.b9600));

            // The first external port (9071) is always bridged to LBand Data1 (9001), whatever the
            // hardware variant.
            bridges.Bridges.Add(new TCPBridgeConfig(9001, 9071, true));

            if (HardwareVariant.GnssPresent)
            {
                // The second external port is bridged to GNSS Data1 only when GNSS hardware is
                // fitted. Otherwise 9072 stays unbridged.
                bridges.Bridges.Add(new TCPBridgeConfig(9011, 9072, true));
            }

            if (HardwareVariant.MFPresent)
            {
                // The third external port is bridged to the beacon Data1 only on the MF variant.
                bridges.Bridges.Add(new TCPBridgeConfig(9031, 9073, true));
            }
        }

        #endregion Other Methods

        #region Properties
        
        /// <summary>
        /// LBand Configuration
        /// </summary>
        public BuiltInDeviceConfig LBand
        {
            get { return lband; }
            set { lband = value; }
        }

        /// <summary>
        /// Get or set GNSS configuration
        /// </summary>
        public BuiltInDeviceConfig GNSS
        {
            get { return gnss; }
            set { gnss = value; }
        }

        /// <summary>
        /// Get/Set MF configuration
        /// </summary>
        public BuiltInDeviceConfig IALA
        {
            get { return iala; }
            set { iala = value; }
        }

        /// <summary>
        /// Get/Set External Com Ports configuration
        /// </summary>
        public ExternalComConfig ExtCom
        {
            get { return extCom; }
            set { extCom = value;}
        }

        /// <summary>
        /// Get/Set TCPBridgeSet configuration
        /// </summary>
        public TCPBridgeSetConfig Bridges
        {
            get { return bridges; }
            set { bridges = value; }
        }

        #endregion Properties
    }
}
