/*
 * Holds the L-band demodulator configuration as one live object, built once by the static
 * constructor through LiveSettings.Construct with the Demodulator location and exposed as App. The
 * instance constructor fills every field with a default and then calls PropertyUpdated once. Each
 * property setter stores its value and then calls PropertyUpdated again, so every change passes
 * through that inherited hook. Both save methods go to the same base Save.
 */
using System;

namespace Lorlerix.Mmi.Configuration.LBand
{
    public class Settings : Lorlerix.API.Tools.LiveSettings, Lorlerix.API.CorrectionDevice.ILBandSettings, Lorlerix.API.ILoggingSettings
    {
        /// <summary>
        /// The single shared object returned by App; a static constructor runs once, before the
        /// type is first used, so every read of App yields this same object.
        /// </summary>
        static Settings liveSettings;
        static Settings()
        {
            liveSettings = Lorlerix.API.Tools.LiveSettings.Construct<Settings>(SettingsLocation.Demodulator);
        }
        //custom property values
        private int remotePort;
        private int controlNmr;
        private string controlHost;
        /// <summary>
        /// Kept as text although it holds a port number, so the default is the string "9003",
        /// unlike the int RemotePort.
        /// </summary>
        private string controlPort;
        /// <summary>
        /// A text flag with default "true", not a bool, so readers must compare or parse the
        /// string.
        /// </summary>
        private string controlLogging;
        private string controlType;
        private double lBandErrorAge;
        private double lBandWarningAge;
        private string loggingPath;
        private double reserveDiskSpaceGB;
        private int writeEverySeconds;

        private string rtcmHost;
        private int rtcm1Port;
        private int rtcm2Port;

        private int loggingPort;

        private string lbr1Port;
        private string stationsDBPath;
        private bool demoMode;
        /// <summary>
        /// LD5 Settings ctor
        /// </summary>
        public Settings()
        {
            //set defaults
            remotePort = 7003;
            controlNmr = 1;
            controlHost = "localhost";
            controlPort = "9003";
            controlLogging = "true";
            controlType = "SEPTENTRIO";
            // Defaults of 60 and 40 keep the warning threshold below the error threshold; an age
            // of 50 would pass the warning value but not the error value.
            lBandErrorAge = 60;
            lBandWarningAge = 40;
            rtcmHost = "localhost";
            rtcm1Port = 9001;
            rtcm2Port = 9002;
            // Both default paths start at the root of the current drive and carry no drive letter.
            loggingPath = @"\Data\Logs\EventLog";
            loggingPort = 7080;
            // 0.01 GB is about 10 MB.
            reserveDiskSpaceGB = 0.01;
            // 300 seconds is five minutes between writes.
            writeEverySeconds = 300;
            lbr1Port = "ser1";
            stationsDBPath = @"\Application\Lorlerix\config\COMMON\stations.dat";
            demoMode = false;
            // Called once after all defaults because the fields above are assigned directly,
            // without going through the setters that would each call it.
            PropertyUpdated();
        }
        #region Properties

        ///<summary>Remote Port</summary>
        public virtual int RemotePort
        {
            get { return remotePort; }
            set
            {
                remotePort = value;
                // Every setter follows this order: store the value first, then call
                // PropertyUpdated, so the hook sees the new value.
                PropertyUpdated();
            }
        }

        ///<summary>Station Number</summary>
        public virtual int ControlNmr
        {
            get { return controlNmr; }
            set
            {
                controlNmr = value;
                PropertyUpdated();
            }
        }

        ///<summary>Demodulator TCP/IP host name</summary>
        public virtual string ControlHost
        {
            get { return controlHost; }
            set
            {
                controlHost = value;
                PropertyUpdated();
            }
        }

        ///<summary>Demodulator TCP/IP port number</summary>
        public virtual string ControlPort
        {
            get { return controlPort; }
            set
            {
                controlPort = value;
                PropertyUpdated();
            }
        }


        ///<summary>Determines wheter or not to log messages of demod</summary>
        public virtual string ControlLogging
        {
            get { return controlLogging; }
            set
            {
                controlLogging = value;
                PropertyUpdated();
            }
        }

        ///<summary>Type of Demodulator to use. Valid values are IXMETRA, SEPTENTRIO</summary>
        public virtual string ControlType
        {
            get { return controlType; }
            set
            {
                controlType = value;
                PropertyUpdated();
            }
        }
      

        ///<summary>LBand Error Age Threshold</summary>
        public virtual double LBandErrorAge
        {
            get { return lBandErrorAge; }
            set
            {
                lBandErrorAge = value;
                PropertyUpdated();
            }
        }

        ///<summary>LBand Warning Age Threshold</summary>
        public virtual double LBandWarningAge
        {
            get { return lBandWarningAge; }
            set
            {
                lBandWarningAge = value;
                PropertyUpdated();
            }
        }

        ///<summary>Base folder to store LBand logging</summary>
        public virtual string LoggingPath
        {
            get { return loggingPath; }
            set
            {
                loggingPath = value;
                PropertyUpdated();
            }
        }

        ///<summary>Amount of disk space to reserve in GB.</summary>
        public virtual double ReserveDiskSpaceGB
        {
            get { return reserveDiskSpaceGB; }
            set { reserveDiskSpaceGB = value;
            PropertyUpdated();
            }
        }

        ///<summary>Write Files every specified time periods</summary>
        public virtual int WriteEverySeconds
        {
            get { return writeEverySeconds; }
            set { writeEverySeconds = value; 
            PropertyUpdated();

            }
        }

        ///<summary>Logging TCP/IP port</summary>
        public virtual int LoggingPort
        {
            get { return loggingPort; }
            set
            {
                loggingPort = value;
                PropertyUpdated();
            }
        }

        public string RTCMHost
        {
            get { return rtcmHost; }
            set
            {
                rtcmHost = value; PropertyUpdated();
            }
        }

        public int RTCM1Port
        {
            get { return rtcm1Port; }
            set
            {
                rtcm1Port = value; PropertyUpdated();
            }
        }

        public int RTCM2Port
        {
            get { return rtcm2Port; }
            set
            {
                rtcm2Port = value; PropertyUpdated();
            }
        }
        public string LBR1Port
        {
            get { return lbr1Port; }
            set { lbr1Port = value; PropertyUpdated(); }
        }

        public string StationsDBPath
        {
            get { return stationsDBPath; }
            set { stationsDBPath = value; PropertyUpdated(); }
        }

        public bool DemoMode
        {
            get { return demoMode; }
            set { demoMode = value; PropertyUpdated(); }
        }
        #endregion

        #region Save Functions
        /// <summary>
        /// Saves LD5 Settings
        /// </summary>
        public virtual void SaveLD3()
        {
            // SaveLD3 and SaveFile both end in the same base Save call, and neither adds a step of
            // its own.
            base.Save();
        }

        /// <summary>
        /// Saves LD5 Settings to file.
        /// </summary>
        public virtual void SaveFile()
        {
            base.Save();
        }
        #endregion

        #region Live Object Methods
        /// <summary>
        /// Live LD5 Settings
        /// </summary>
        public static Settings App
        {
            // Returns a reference to the static object, so a change made through App is seen by
            // every other caller of App.
            get { return liveSettings; }
        }
        #endregion
    }
}
