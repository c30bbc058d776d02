/*
 * Holds the driver's configuration as live settings: each field gets a default from its
 * initializer or the constructor, and every property setter stores the new value and then calls
 * PropertyUpdated. Create builds an instance through the inherited Construct, passing the file
 * path wrapped in a SettingsLocation. Oem6Driver reads Mode, RemoteName, RemotePort and
 * PositionOutPort to decide which application to build and which server sockets to open.
 */
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Tools;

namespace Lorlerix.Device.VeltaVel
{
	//
	// live settings backed by a file
	//
	public class Settings :
		LiveSettings
	{
		/// <summary>
		/// commissionAtStartup has neither an initializer nor a constructor assignment, so it
		/// starts false, the C# default for a bool field.
		/// </summary>
		RunMode mode;
		string hostName;
		int hostPort;
		string remoteName;
		int remotePort;
		int positionOutPort;
		bool hasUI;
		int loggingPort;
		int wdTimeout = 30;
		int data1Port, data2Port, nmeaaPort, nmeabPort;
		/// <summary>
		/// data1PortName keeps its initializer "COM1" because the constructor never assigns it; the
		/// constructor assigns data2PortName twice, and it ends at "COM2".
		/// </summary>
		string data1PortName = "COM1", data2PortName = "COM2", nmeaaPortName = "NMEAa", nmeabPortName = "NMEAb";
		bool data2Listener;
		string svTrackingStream = "Stream9";
		string extEventStream = "Stream4";
		bool commissionAtStartup;
		string logSource = "GNSS oem6";
        string eventLogHost = "localhost";
        int eventLogPort = 9101;
		string almanacPath = ".\\almanac.data";
        bool pollForData;
		bool outputLorlerixPositionService = true;
        PPPSolutionType pppType = PPPSolutionType.eVARIPOS;
		bool pppSolutionSupported = true;
		string stationsDBPath = @"\Application\Lorlerix\Config\COMMON\stations.dat";

		/// <summary>
		/// These defaults select Threaded mode, so a driver built from fresh settings runs a local
		/// threaded application, serves GNSS telegrams on port 7013 (RemotePort) and positions on
		/// port 6788.
		/// </summary>
		public Settings()
		{
			mode = RunMode.Threaded;
			hostName = "localhost";
			hostPort = 9013;
			remoteName = "localhost";
			remotePort = 7013;
			positionOutPort = 6788;
			hasUI = false;
			loggingPort = 9015;
			wdTimeout = 30;
			data1Port = 9011;
			data2PortName = "COM1";
			data2Port = 9012;
			data2PortName= "COM2";
			nmeaaPort = 29016;
			nmeabPort = 29017;
			nmeaaPortName = "NMEAa";
			nmeabPortName = "NMEAb";
			data2Listener = true;
			pollForData = false;
            pppType = PPPSolutionType.eVARIPOS;
			pppSolutionSupported = true;
			stationsDBPath = @"\Application\Lorlerix\Config\COMMON\stations.dat";
		}

        //////////////// Drive Runmode and behaviour /////////////////

		/// <summary>
		/// Selects the mode to run the driver (local or remote)
		/// </summary>
        public RunMode Mode
        {
            // Oem6Driver reads this only in its constructor: Direct and Threaded build a local
            // application with output sockets, and Remote builds a remote one with no outputs.
            get { return mode; }
            set { mode = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Name of the remote host to poll when in remote runmode
        /// </summary>
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Socket on the remote host to poll when in remote runmode
        /// </summary>
        public int HostPort
        {
            get { return hostPort; }
            set { hostPort = value; PropertyUpdated(); }
        }

		/// <summary>
		/// Name of the remotedriverif to poll for WatchdogInfoOut 
		/// </summary>
		public string RemoteName
		{
			// In Remote mode the driver passes this host name, together with RemotePort, to
			// RemoteOem6App.
			get { return remoteName; }
			set { remoteName = value; PropertyUpdated(); }
		}

		/// <summary>
		/// Socket on the remotedriver to poll for WatchdogInfoOut 
		/// </summary>
		public int RemotePort
		{
			// Oem6Driver uses this port two ways: in Remote mode it is the port to reach on
			// RemoteName, and in Direct and Threaded modes it is the local server socket for GNSS
			// telegrams, which the watchdog stub shares.
			get { return remotePort; }
			set { remotePort = value; PropertyUpdated(); }
		}

        /// <summary>
        /// Server socket used to output 'PositionOut'. 
        /// </summary>
        public int PositionOutPort
        {
            // This socket is opened only in Direct and Threaded modes; the default is 6788.
            get { return positionOutPort; }
            set { positionOutPort = value; PropertyUpdated(); }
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

		public int WatchDogDataTimeout
        {
            // Defaults to 30, which is set both by the initializer and by the constructor.
            get { return wdTimeout; }
            set { wdTimeout = value; PropertyUpdated(); }
        }

		public bool CommissionAtStartup
		{
			get { return commissionAtStartup; }
			set { commissionAtStartup = value; PropertyUpdated(); }
		}

		/// <summary>
		/// tracking status specified stream
		/// </summary>
		public string SVTrackingStream
		{
			get { return svTrackingStream; }
			set { svTrackingStream = value; PropertyUpdated(); }
		}

		/// <summary>
		/// external even input specified stream
		/// </summary>
		public string ExtEventStream
		{
			get { return extEventStream; }
			set { extEventStream = value; PropertyUpdated(); }
		}

		public int Data1Port
		{
			get { return data1Port; }
			set { data1Port = value; PropertyUpdated(); }
		}
		public string Data1PortName
		{
			get { return data1PortName; }
			set { data1PortName = value; PropertyUpdated(); }
		}

		public int Data2Port
		{
			get { return data2Port; }
			set { data2Port = value; PropertyUpdated(); }
		}
		public string Data2PortName
		{
			get { return data2PortName; }
			set { data2PortName = value; PropertyUpdated(); }
		}

		public bool Data2Listener
		{
			get { return data2Listener; }
			set { data2Listener = value; PropertyUpdated(); }
		}

		public int NmeaaPort
		{
			get { return nmeaaPort; }
			set { nmeaaPort = value; PropertyUpdated(); }
		}
		public string NmeaaPortName
		{
			get { return nmeaaPortName; }
			set { nmeaaPortName = value; PropertyUpdated(); }
		}

		public int NmeabPort
		{
			get { return nmeabPort; }
			set { nmeabPort = value; PropertyUpdated(); }
		}
		public string NmeabPortName
		{
			get { return nmeabPortName; }
			set { nmeabPortName = value; PropertyUpdated(); }
		}

		// for importing into the event logger
		public string LogSource
		{
			get { return logSource; }
			set { logSource = value; PropertyUpdated(); }
		}

        // for importing into the event logger
        public string EventLogHost
        {
            get { return eventLogHost; }
            set { eventLogHost = value; PropertyUpdated(); }
        }

        // for importing into the event logger
        public int EventLogPort
        {
            get { return eventLogPort; }
            set { eventLogPort = value; PropertyUpdated(); }
        }
		
		public string AlmanacPath
        {
            get { return almanacPath; }
            set { almanacPath = value; PropertyUpdated(); }
        }

        public bool PollForData
        {
            get { return pollForData; }
            set { pollForData = value; PropertyUpdated(); }
        }
        
        public bool OutputLorlerixPositionService
		{
			// The default true comes only from the field initializer; the constructor does not
			// assign this field.
			get { return outputLorlerixPositionService; }
			set { outputLorlerixPositionService = value; PropertyUpdated(); }
		}
        
        public PPPSolutionType PPPType
		{
			get { return pppType; }
			set { pppType = value; PropertyUpdated(); }
		}

		public bool PPPSolutionSupported
		{
			get { return pppSolutionSupported; }
			set { pppSolutionSupported = value; PropertyUpdated(); }
		}

		public string StationsPath
		{
			get { return stationsDBPath; }
			set { stationsDBPath = value; PropertyUpdated(); }
		}

		/// <summary>
		/// The path goes into a SettingsLocation that Construct receives; any reading of the file
		/// happens in the inherited Construct, not in this class.
		/// </summary>
		public static Settings Create(string path)
		{
			return Construct<Settings>( new SettingsLocation(path) );
		}
	}

	public class SettingsLocation : ILiveSettingsLocation
	{
		/// <summary>
		/// Set once by the constructor and never changed; the path is stored as given, with no
		/// check for null or empty.
		/// </summary>
		string liveSettingsPath;
		public string LiveSettingsPath { get { return liveSettingsPath; } }
		public SettingsLocation(string path)
		{
			liveSettingsPath = path;
		}
	}

}
