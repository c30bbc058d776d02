/*
 * Drives the launcher's work. A timer calls the current State's run every second after a first
 * delay of ten seconds. The state calls back into this class for checks: the reset flag, install
 * and firmware marker files, configuration scripts and USB mode. It also calls back for actions:
 * reading the startup list, launching, killing and relaunching applications, running the updater,
 * and restarting the device. Event methods forward to the current state, which may call
 * changeState. applicationsInfo is shared with the Launcher built in readApplications, so that
 * method must run before the launch, failure and firmware routines use either.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using brinetro.Modules.ApplicationList;
using brinetro.Modules.ApplicationLauncher;
using Lorlerix.LD5.Common;


namespace brinetro.Modules.StateMachine
{
   class Machine
   {
      #region "Windows System imported Methods"

       /// <summary>
       /// Power call of Windows CE, used only by SoftReset.
       /// </summary>
       [DllImport("coredll.dll")]
       private static extern int SetSystemPowerState(string pState,                int powerStateFlags, int options);

      #endregion

       private const int POWER_STATE_RESET = 0x800000;

       public const string LORLERIX_REGISTRY_KEY = @"Software\Lorlerix";
       public const string USB_MODE_KEY = @"Drivers\USB\FunctionDrivers";
       public const string CAB_FILE_DIRECTORY = @"\Data\Software_Updates";
       public const string FIRMWARE_FILE_DIRECTORY = @"\Application\Lorlerix\Firmware";
       public const string INSTALL_FILE_NAME = @"DoInstall.config";
       public const string CURRENT_FIRMWARE_FILE = @"\Application\Lorlerix\config\FirmwareDetails.XML";
       public const string STARTUP_APPLICATIONS_DIRECTORY = @"\Application\Lorlerix\config\Startup_Applications\";
       public const string UPDATER_PATH = @"\Application\Lorlerix.Updater\Updater.exe";
      private const string MD5_FILE = @"\Application\Lorlerix\config\Version_Information\md5.xml";
      private const string VERSION_FILE = @"\Application\Lorlerix\config\Version_Information\version_information.xml";
      /// <summary>
      /// This is a search pattern, not a bare extension: ConfigurationRequired looks for any .bat
      /// file in the update directory.
      /// </summary>
      private static string CONFIG_FILE_EXTENSION = "*.bat";

      public static int CHECK_DELAY = 1;

      /// <summary>
      /// Entries read from the startup XML chosen by readApplications, indexed by position when
      /// applicationsInfo is built.
      /// </summary>
      private KeyValueList applicationList;
      private Launcher launcher;

      private State currentState;

      /// <summary>
      /// Guard for MachineTimerEventHandler. It is cleared while a state runs, so a tick that finds
      /// it false does nothing.
      /// </summary>
      private bool runAgain = false;
      private System.Threading.Timer stateMachineTimer;
      private System.Threading.TimerCallback timerDelegate;

      /// <summary>
      /// Each event method forwards to the current state. States ignore events they do not
      /// override, so an event raised in another state has no effect.
      /// </summary>
      public void ResetEvent()
      {
         currentState.ResetEvent(this);
      }

      public void SoftwareUpdateEvent()
      {
         currentState.SoftwareUpdateEvent(this);
      }

      public void DeployUnzipEvent()
      {
         currentState.DeployUnzipEvent(this);
      }

      public void FirmwareUpdateEvent()
      {
         currentState.FirmwareUpdateEvent(this);
      }

      public void ConfigurationRequiredEvent()
      {
         currentState.ConfigurationRequiredEvent(this);
      }

      public void ApplicationFailureEvent()
      {
         currentState.ApplicationFailureEvent(this);
      }

      public void StateCompleteEvent()
      {
         currentState.StateCompleteEvent(this);
      }

      /// <summary>
      /// readApplications clears and refills this list in place and hands it to a new Launcher.
      /// </summary>
      private List<ApplicationInfo> applicationsInfo = new List<ApplicationInfo>();

      // Constructor
      public Machine()
      {
         // Starting in StartState means the first tick reads the application list.
         currentState = StartState.Instance;

         HardwareVariant.Load();
      }

      public State CurrentState
      {
         get { return currentState; }
      }

       public void changeState(State state)
      {
         currentState = state;
      }

      /// <summary>
      /// USB mode overrides the hardware variant when picking the list. Enhanced and Beacon share
      /// one list, the three MF variants share another, and any other configuration gets the basic
      /// list. Afterwards applicationsInfo is rebuilt with one NOT_SET entry per list item, and a
      /// new Launcher is built over it.
      /// </summary>
      public void readApplications()
      {
          if (!UsbMode())
          {
              switch (HardwareVariant.Configuration)
              {
                  case HardwareConfiguration.Enhanced:
                  case HardwareConfiguration.Beacon:
                      applicationList = new KeyValueList(brinetro.Modules.StateMachine.Machine.STARTUP_APPLICATIONS_DIRECTORY + @"applications_enhanced.xml");
                      break;

                  case HardwareConfiguration.MF:
                  case HardwareConfiguration.MFE:
                  case HardwareConfiguration.MFBeacon:
                      applicationList = new KeyValueList(brinetro.Modules.StateMachine.Machine.STARTUP_APPLICATIONS_DIRECTORY + @"applications_mfbeacon.xml");
                      break;

                  default:
                      applicationList = new KeyValueList(brinetro.Modules.StateMachine.Machine.STARTUP_APPLICATIONS_DIRECTORY + @"applications_basic.xml");
                      break;
              }
          }
          else
          {
              applicationList = new KeyValueList(brinetro.Modules.StateMachine.Machine.STARTUP_APPLICATIONS_DIRECTORY + @"applications_usb.xml");
          }

		  applicationsInfo.Clear();

		  for(int i=0; i<applicationList.Count; i++)
		  {
			  applicationsInfo.Add(new ApplicationInfo(null, ApplicationInfo.Status.NOT_SET, applicationList[i]));
		  }

		  launcher = new Launcher(applicationsInfo);
      }

       public void launchApplications()
      {
          // Entries exist only after readApplications, which also creates launcher. This check
          // therefore keeps launcher from being used before it is set.
          if (applicationsInfo.Count > 0)
          {
              launcher.launchAll();
          }
      }

      public bool checkForInstallFile()
      {
          // True when the install marker exists in the update directory; StartState then goes to a
          // software update.
          return System.IO.File.Exists(System.IO.Path.Combine(CAB_FILE_DIRECTORY, INSTALL_FILE_NAME));
      }		

     /// <summary>
     /// Both the firmware marker and the current firmware details file must exist. An
     /// ArgumentException from the checks leaves the result false.
     /// </summary>
     public bool checkForFirmwareFile()
     {
         bool result = false;

         if (System.IO.Directory.Exists(FIRMWARE_FILE_DIRECTORY))
         {
             try
             {
                 result = System.IO.File.Exists(System.IO.Path.Combine(FIRMWARE_FILE_DIRECTORY, INSTALL_FILE_NAME)) && System.IO.File.Exists(CURRENT_FIRMWARE_FILE);
             }
             catch (System.ArgumentException ae)
             {
             }
         }

         return result;
     }

      public void performSoftwareUpdate()
      {
          performNewSoftwareUpdate();
      }

      /// <summary>
      /// Kills the launched applications, then picks the installer. The first non-blank line of the
      /// marker names the installer relative to the update directory; otherwise Install.exe is
      /// used. The marker is then deleted. Any exception while reading or deleting it returns
      /// before the updater is run.
      /// </summary>
      public void performNewSoftwareUpdate()
      {
          // stop all the processes
          shutDownAllApplications();

          string install = System.IO.Path.Combine(CAB_FILE_DIRECTORY, "Install.exe");



          try
          {
              string installFileName = System.IO.Path.Combine(CAB_FILE_DIRECTORY, INSTALL_FILE_NAME);

              if (System.IO.File.Exists(installFileName))
              {
                  using (System.IO.StreamReader sReader = new System.IO.StreamReader(installFileName))
                  {
                      string line = sReader.ReadLine();

                      // An empty or all-blank first line, or an empty file, keeps the default
                      // Install.exe.
                      if ((line != null) && (line.Trim().Length > 0))
                      {
                          install = System.IO.Path.Combine(CAB_FILE_DIRECTORY, line);
                      }
                  }

              }
              // File.Delete does not throw for a missing file, so only access or path problems end
              // the update here.
              System.IO.File.Delete(installFileName);
          }
          catch (System.Exception ex)
          {
              return;
          }

          System.Threading.Thread.Sleep(5000);

          string processId = Process.GetCurrentProcess().Id.ToString();
          // RunWinCEApplication waits for the updater to exit, so this blocks the timer callback
          // until the update ends. The arguments are this process id, the installer path, the
          // launcher path and "yes".
          RunWinCEApplication(UPDATER_PATH, processId + " " + install + @" \Application\Lorlerix\Launcher.exe " + "yes");
      }

      /// <summary>
      /// The marker is deleted first. A failed delete therefore returns before anything is stopped,
      /// and a successful one keeps FWUpdateRequired from firing again after the reset.
      /// </summary>
      public void performFirmwareUpdate()
      {
          // perform the delete
          try
          {
              System.IO.File.Delete(System.IO.Path.Combine(FIRMWARE_FILE_DIRECTORY, INSTALL_FILE_NAME));
          }
          catch (System.Exception ex)
          {
              return;
          }

		  // stop all the processes
          shutDownAllApplications();

          // wait for the stop to take effect
          System.Threading.Thread.Sleep(3000);
		  
          // update router
		  foreach(ApplicationInfo info in applicationsInfo)
		  {
              // Matches any path containing "router" in any letter case, e.g. one ending in
              // Router.exe.
              if (info.Path.ToLower().Contains("router"))
              {
                  launcher.launch(info);
              }
		  }

		  // wait for router to start
		  System.Threading.Thread.Sleep(3000);
          
          // do the firmware update
          string processId = Process.GetCurrentProcess().Id.ToString();
          // Blocks until the updater exits, then resets the device whatever the updater's result
          // was.
          RunWinCEApplication(UPDATER_PATH, processId + @" \Application\Lorlerix\FirmwareMgr.exe \Application\Lorlerix\Launcher.exe " + "no");
          SoftReset();
      }

      /// <summary>
      /// Entries never started (null process) or already exited are skipped. Statuses are left as
      /// they were.
      /// </summary>
      private void shutDownAllApplications()
      {
          foreach (ApplicationInfo info in applicationsInfo)
          {
              if(info.ApplicationProcess!=null && !info.ApplicationProcess.HasExited)
              {
                  info.ApplicationProcess.Kill();
              }
          }

      }

      private void shutDownAllApplicationsExceptRouter()
      {
          foreach (ApplicationInfo info in applicationsInfo)
          {
              if (!info.Path.ToLower().Contains("router"))
              {
                 if (info.ApplicationProcess != null)
                 {
                     info.ApplicationProcess.Kill();
                 }
              }
          }

      }

      /// <summary>
      /// Returns the whole file contents untrimmed. A missing file throws from the StreamReader
      /// constructor.
      /// </summary>
      public string ReadMd5FromTextFile(string textfile)
      {
          string returnResult = string.Empty;

          using (System.IO.StreamReader sr = new System.IO.StreamReader(textfile))
          {
              returnResult = sr.ReadToEnd();
          }

          return returnResult;
      }

      /// <summary>
      /// MD5 gives 16 bytes, shown here as 32 lowercase hex digits, two per byte; "x2" turns 10
      /// into "0a".
      /// </summary>
      protected string CalculateMd5HashFromFile(string fileName)
      {
          //open file (as read-only)
          System.IO.FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open);

          //calculate hash
          System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
          byte[] hash = md5.ComputeHash(file);

          //close file
          file.Close();

          //return
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          for (int i = 0; i < hash.Length; i++)
          {
              sb.Append(hash[i].ToString("x2"));
          }
          return sb.ToString();
      }

      /// <summary>
      /// Starts the program without the shell and waits for it to exit. Returns false if starting
      /// or waiting throws, otherwise true whatever the exit code.
      /// </summary>
      public static Boolean RunWinCEApplication(string appName, string args)
      {
          ProcessStartInfo startInfo = new ProcessStartInfo();
          // device paths in the name and the arguments take this system's separator (Mono reads "\" in arguments as an escape)
          startInfo.FileName = appName.Replace('\\', System.IO.Path.DirectorySeparatorChar);
          startInfo.Arguments = args.Replace('\\', System.IO.Path.DirectorySeparatorChar);
          startInfo.UseShellExecute = false;
          try
          {
			  Process p = Process.Start(startInfo);
              p.WaitForExit();
              p.Dispose();
              return true;
          }
          catch
          {
              return false;
          }
        }

      public bool ConfigurationRequired()
      {
          bool result = false;

          if (System.IO.Directory.Exists(CAB_FILE_DIRECTORY))
          {
              try
              {
                  string[] files = System.IO.Directory.GetFiles(CAB_FILE_DIRECTORY, CONFIG_FILE_EXTENSION);
                  if (files.Length > 0)
                  {
                      result = true;
                  }
              }
              catch (System.ArgumentException ae)
              {
              }
          }
          return result;
      }
	  
      /// <summary>
      /// Opens the key writable and stores the value as a number, then runs savereg.exe; that run's
      /// success becomes the result. A missing key gives false with nothing written.
      /// </summary>
      public static Boolean SetRegistryKeyValue(string valueName, int keyValue)
      {
          Boolean returnResult = false;
          Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY, true);

          if (rk != null)
          {
              rk.SetValue(valueName, keyValue);
              rk.Close();
              returnResult = Machine.RunWinCEApplication("savereg.exe", "");
          }

          return returnResult;
      }

      /// <summary>
      /// A missing key leaves keyValue as the caller passed it, and a missing value under an
      /// existing key gives 0. The cast throws if the value is not stored as a number.
      /// </summary>
      public static void GetRegistryKeyValue(string valueName, ref int keyValue)
      {
          Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY);
          if (rk != null)
          {
              keyValue = (int)rk.GetValue(valueName, 0);
              rk.Close();
          }
      }

      public static void GetRegistryKeyValue(string valueName, ref string keyValue)
      {
          Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY);
          if (rk != null)
          {
              keyValue = (string)rk.GetValue(valueName, string.Empty);
              rk.Close();
          }
      }

      /// <summary>
      /// Only a value of exactly 1 asks for a software update. A missing key or value reads as 0.
      /// </summary>
      public bool SWUpdateRequired()
      {
          bool result;

          int softwareUpdate = 0;
          Machine.GetRegistryKeyValue("software_update", ref softwareUpdate);

          if (softwareUpdate == 1)
          {
              result = true;
          }
          else
          {
              result = false;
          }

          return result;
      }

      /// <summary>
      /// Firmware updates are never done in USB mode.
      /// </summary>
      public bool FWUpdateRequired()
      {
          return (!UsbMode() && checkForFirmwareFile());
      }

      /// <summary>
      /// The value's text is compared, so a numeric 1 and a string "1" both count as a reset
      /// request.
      /// </summary>
      public bool ResetRequired()
      {
          bool result = false;
          Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LORLERIX_REGISTRY_KEY);
          if (rk != null)
          {
              string resetValue = rk.GetValue("reset", 0).ToString();
              if (resetValue == "1")
              {
                  result = true;
              }
              rk.Close();
          }

          return result;
      }
	  
      /// <summary>
      /// An empty list counts as OK. Otherwise each entry needs a live process and a status of
      /// RUNNING, STARTED or WAITING_FOR_RESPONSE. Every entry with no process or an exited one is
      /// marked STOPPED, and processApplicationFailure relaunches those.
      /// </summary>
      public bool checkApplicationsOK()
      {
          bool result = true;

          if (applicationsInfo.Count > 0)
          {
              foreach (ApplicationInfo info in applicationsInfo)
              {
                  if(info.ApplicationProcess == null || info.ApplicationProcess.HasExited)
                  {
                      info.ApplicationStatus = ApplicationInfo.Status.STOPPED;
                      result = false;
                  }
                  else if(info.ApplicationStatus != ApplicationInfo.Status.RUNNING &&
                      info.ApplicationStatus != ApplicationInfo.Status.STARTED &&
                      info.ApplicationStatus != ApplicationInfo.Status.WAITING_FOR_RESPONSE)
                  {
                      result = false;
                  }
              }
          }
          else
          {
              result = true;
          }
          return result;
      }

      private static bool checkApplicationResponse(ApplicationInfo info)
      {
          bool result = false;

          // Mono has no Responding (always false): there a process that has not exited is taken as responding
          if (info.ApplicationProcess != null && (Type.GetType("Mono.Runtime") == null ? info.ApplicationProcess.Responding : !info.ApplicationProcess.HasExited))
          {
              result = true;
          }
          else
          {
              result = false;
          }
          return result;
      }

      /// <summary>
      /// Each failed check adds one to the entry's counter. A passing check sets the counter to 0
      /// and marks the entry RUNNING. Once the counter exceeds MAXIMUM_NUMBER_OF_RETRIES_ALLOWED
      /// the entry becomes NOT_RESPONDING; with a limit of 3, the fourth failure in a row does it.
      /// </summary>
      public void queryApplicationResponse()
      {
          foreach (ApplicationInfo info in applicationsInfo)
          {
              if (!checkApplicationResponse(info))
              {
                  info.RetryCounter++;
              }
              else
              {
                  info.ApplicationStatus = ApplicationInfo.Status.RUNNING;
                  info.RetryCounter = 0;
              }

              if (info.RetryCounter > ApplicationInfo.MAXIMUM_NUMBER_OF_RETRIES_ALLOWED)
              {
                    info.ApplicationStatus = ApplicationInfo.Status.NOT_RESPONDING;
              }
          }
      }

      /// <summary>
      /// NOT_RESPONDING entries are killed and marked STOPPED, so the same pass relaunches them
      /// along with entries that were already STOPPED. The result is checkApplicationsOK taken
      /// after the relaunches.
      /// </summary>
      public bool processApplicationFailure()
      {
          foreach (ApplicationInfo info in applicationsInfo)
          {
              if(info.ApplicationStatus == ApplicationInfo.Status.NOT_RESPONDING)
              {
                  info.ApplicationProcess.Kill();
                  info.ApplicationStatus = ApplicationInfo.Status.STOPPED;
              }


              if(info.ApplicationStatus == ApplicationInfo.Status.STOPPED)
              {
                  launcher.launch(info);
              }
          }

          return checkApplicationsOK();
      }
	  
        /// <summary>
        /// 0 becomes 1 and any other value becomes 0, e.g. 5 becomes 0. The result of the write is
        /// not checked.
        /// </summary>
        public void ToggleRegistryKeyValue(string valueName)
        {
            int keyValue = 0;

            Machine.GetRegistryKeyValue(valueName, ref keyValue);

            if (keyValue == 0)
            {
                keyValue = 1;
            }
            else
            {
                keyValue = 0;
            }

            Machine.SetRegistryKeyValue(valueName, keyValue);

        }	
		
      public void SoftReset()
      {
          // Passes no named power state, only the reset flag.
          SetSystemPowerState(null, POWER_STATE_RESET, 0);
      }

      /// <summary>
      /// Fires first after 10000 ms, then every 1000 ms. The timer is kept in a field so it stays
      /// referenced.
      /// </summary>
      public void run()
      {
          runAgain = true;

          // setup timer, fire after 10 seconds, and then on a 1 second basis
          timerDelegate = new System.Threading.TimerCallback(MachineTimerEventHandler);
          stateMachineTimer = new System.Threading.Timer(timerDelegate, null, 10000, 1000);
      }

      /// <summary>
      /// runAgain is set back only after run returns, so a state's run is not started again from a
      /// tick while the flag is down.
      /// </summary>
      public void MachineTimerEventHandler(Object sender)
      {
          if (runAgain)
          {
              runAgain = false;
              currentState.run(this);
              runAgain = true;
          }
      }

      /// <summary>
      /// The software is booted in USB Mode if the value of the registry is "mass_storage_class"
      /// </summary>
      private bool UsbMode()
      {
          string usbMode = "";
          Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(USB_MODE_KEY, true);

          if (rk != null)
          {
              usbMode = rk.GetValue("DefaultClientDriver", "").ToString();
              rk.Close();
          }

          // Case-insensitive match, so "Mass_Storage_Class" also counts as USB mode. A missing key
          // or value gives an empty string, which is not USB mode.
          return (usbMode.ToLower() == "mass_storage_class");
      }
   }
}
