using System.IO;
using System.Windows.Forms;
using Lorlerix.LD5.Common;

namespace Router.Config
{
    /// <summary>
    /// A settings class with
    /// specialisation for this application
    /// </summary>
    public class Settings : SettingsBase
    {
        #region Members

        /// <summary>
        /// Base path
        /// </summary>
        private const string basePath = "";

        /// <summary>
        /// Router private app (singleton)
        /// </summary>
        private static Settings app;

        /// <summary>
        /// Port control GUI is accessed on
        /// </summary>
        private int controlPort;

        /// <summary>
        /// Indicate whether known flag COM ports
        /// need to be protected (set to 38400 i.e.)
        /// </summary>
        private bool isProtected;
        
        #endregion Members

        #region Constructor

        /// <summary>
        /// Default constructor, setup defaults
        /// </summary>
        public Settings() 
        { 
        }

        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Initialise defaults
        /// </summary>
        public override void Initialise()
        {
            // These defaults hold only when the config file does not supply the matching keys.
            controlPort = 6060;

            isProtected = true;
        }

        #endregion Overrides

        #region Methods

        /// <summary>
        /// Access the router file being used
        /// </summary>
        /// <returns>File being accessed</returns>
        public string GetConfigFile()
        {
            // The MF check comes first, so a unit with both MF and GNSS hardware uses the MFBeacon
            // file.
            if (HardwareVariant.MFPresent)
            {
                return @"\Application\Lorlerix\config\Router\MFBeacon_Router.cfg";
            }
            else if (HardwareVariant.GnssPresent)
            {
                return @"\Application\Lorlerix\config\Router\Enhanced_Router.cfg";
            }
            else
            {
                return @"\Application\Lorlerix\config\Router\Basic_Router.cfg";
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Router ethernet control port, e.g. Rmc
        /// </summary>
        public int ControlPort
        {
            get { return controlPort; }
            set { controlPort = value; }
        }

        /// <summary>
        /// Indicate whether known Com ports
        /// need to be protected (38400 default)
        /// </summary>
        public bool IsProtected
        {
            get { return isProtected; }
            set { isProtected = value; }
        }

        /// <summary>
        /// Static instance
        /// </summary>
        public static Settings App
        {
            get
            {
                // This lazy creation has no lock. Two threads arriving first at the same time
                // could each build an instance and load the file twice.
                if(app == null) { app = new Settings(); }

                return app;
            }
        }

        #endregion Properties
    }
}
