/*
 * Runs a change of operating mode by sending device configuration scripts taken from a scripts
 * folder, and reports progress and completion through two events. ExecuteModeChange picks the
 * scripts by hardware configuration and mode. An OEM6 script is streamed line by line over a local
 * TCP connection, and a router script is handed to a Commissioner whose progress and completion
 * events drive the state. After the OEM6 stage, the router stage follows when its script exists,
 * and a run finishes in CompleteProcess, which releases the commissioner, settles CurrentState and
 * raises Complete. Once a step reports failure, the run stays Failed.
 */
using System;
using System.IO;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using System.Net.Sockets;
using System.Text;

namespace Lorlerix.Mmi.Settings
{
    class OperatingModeManager
    {
        public enum State { Inactive, Failed, Executing };

        public delegate void ProgressHandler(OperatingModeManager sender, string message, bool starting, bool successful);

        public event ProgressHandler Progress;

        public event ProgressHandler Complete;

        private const string cAsterx = "asterx";
        private const string cRouter = "router";
        //OEM6 FW 
        private const string cOEM6 = "oem6";

        private string stage = "";
        private string baseFolder;
        private string asterxScript;
        private string routerScript;
        //OEM6 update
        private string oem6Script;

        private Commissioner commissioner;
        //OEM6 update
        private TcpClient bwSocket;
        private NetworkStream serverStream;

        /// <summary>
        /// Fails at once when the folder is missing, because every script path is built under it.
        /// </summary>
        public OperatingModeManager(string scriptsFolder)
        {
            if (!Directory.Exists(scriptsFolder))
            {
                throw new DirectoryNotFoundException("Configured scripts folder not present: " + scriptsFolder);
            }

            baseFolder = scriptsFolder;

            TargetMode = Configuration.Settings.LD5Mode.LD5;
            CurrentState = State.Inactive;

            // LD5 is the only mode offered.
            AvailableModes = new Configuration.Settings.LD5Mode[] {
                Configuration.Settings.LD5Mode.LD5};
        }

        public Configuration.Settings.LD5Mode[] AvailableModes { get; private set; }

        public State CurrentState { get; private set; }

        public Configuration.Settings.LD5Mode TargetMode { get; private set; }

        public string LastMessage { get; private set; }

        public string AsterxScriptPath(Configuration.Settings.LD5Mode mode)
        {
            // Paths take the form folder\configuration-mode.extension, so for mode LD5 the router
            // script ends in "-LD5.router".
            string prefix = Path.Combine(baseFolder, Lorlerix.LD5.Common.HardwareVariant.Configuration.ToString() + "-" + mode.ToString() + ".");

            return prefix + cAsterx;
        }
        //OEM6 update
        public string oem6ScriptPath(Configuration.Settings.LD5Mode mode)
        {
            string prefix = Path.Combine(baseFolder, Lorlerix.LD5.Common.HardwareVariant.Configuration.ToString() + "-" + mode.ToString() + ".");

            return prefix + cOEM6;
        }

        public string RouterScriptPath(Configuration.Settings.LD5Mode mode)
        {
            string prefix = Path.Combine(baseFolder, Lorlerix.LD5.Common.HardwareVariant.Configuration.ToString() + "-" + mode.ToString() + ".");

            return prefix + cRouter;
        }

        /// <summary>
        /// Executes a mode change to the target mode.
        /// </summary>
        /// <param name="newMode">The mode to change to.</param>
        public State ExecuteModeChange(Configuration.Settings.LD5Mode newMode)
        {
            TargetMode = newMode;
            CurrentState = State.Executing;

            asterxScript = AsterxScriptPath(newMode);
            routerScript = RouterScriptPath(newMode);

            //OEM6 update
            oem6Script = oem6ScriptPath(newMode);

            // The OEM6 script takes priority, and the router script then runs from
            // OnOEM6CommissioningComplete. With neither script present, the change completes at
            // once as Inactive and reports success.
            if (File.Exists(oem6Script))
            {
                StartOEM6Update();
            }
            else if (File.Exists(routerScript))
            {
                StartRouterUpdate();
            }
            else
            {
                CompleteProcess(State.Inactive);
            }

            // Returns the state reached so far; while a router commissioner is still running this
            // can still be Executing, and the result arrives later through Complete.
            return CurrentState;
        }

        private void StartAsterxUpdate()
        {
            try
            {
                CreateCommissioner(Proxies.GnssDriver.Instance.GNSSDevice.Control.Device, "GNSS");

                commissioner.CommissioningComplete += OnAsterxCommissioningComplete;

                NMEACommissioningScript newScript = new NMEACommissioningScript();
                CommandScript cmdScript = newScript.LoadFromXML(asterxScript);

                commissioner.StartScript(cmdScript);
            }
            catch (Exception ex)
            {
                LastMessage = "GNSS: " + ex.Message;
                CompleteProcess(State.Failed);
            }
        }

        private void StartOEM6Update()
        {
          
            try
            {
                //aggressive way to get this started, OEM6 only knows TCP
                bwSocket = new TcpClient("localhost", 9013);

                // Sends the mode script and then the shared finish script, in that order, over one
                // connection.
                SendModeScript();
                SendFinishScript();
            }
            catch (Exception ex)
            {
                LastMessage = "GNSS: " + ex.Message;
                CompleteProcess(State.Failed);
            }
            // The socket is closed whether or not the sending failed.
            if (bwSocket != null)
            {
                bwSocket.Close();
            }

            // This is skipped after a failure has been caught above, since Complete has already
            // reported the failure.
            if (CurrentState != State.Failed)
            {
                OnOEM6CommissioningComplete(this, new EventArgs());
            }
        }

        private void StartRouterUpdate()
        {
            try
            {
                CreateCommissioner(Proxies.RouterProxy.Instance, "Router");

                commissioner.CommissioningComplete += OnRouterCommissioningComplete;

                NMEACommissioningScript newScript = new NMEACommissioningScript();
                CommandScript cmdScript = newScript.LoadFromXML(routerScript);

                commissioner.StartScript(cmdScript);
            }
            catch (Exception ex)
            {
                LastMessage = "Router: " + ex.Message;
                CompleteProcess(State.Failed);
            }
        }

        private void CompleteProcess(State finalState)
        {
            // Unsubscribes from the commissioner first, so its router and progress events no
            // longer reach this object.
            DestroyCommissioner();

            CurrentState = finalState;

            string message = (CurrentState == State.Failed ? "Update failed" : "Update complete");

            FireEvent(Complete, message, false, CurrentState != State.Failed);
        }

        private void OnRouterCommissioningComplete(object sender, EventArgs e)
        {
            // Keeps Failed if any earlier step reported failure; otherwise the run ends as
            // Inactive, which counts as success.
            if (CurrentState != State.Failed)
            {
                CurrentState = State.Inactive;
            }

            CompleteProcess(CurrentState);
        }

        private void OnAsterxCommissioningComplete(object sender, EventArgs e)
        {
            if (File.Exists(routerScript))
            {
                StartRouterUpdate();
            }
            else
            {
                CompleteProcess(State.Inactive);
            }
        }
        //OEM6 update
        private void OnOEM6CommissioningComplete(object sender, EventArgs e)
        {
            if (File.Exists(routerScript))
             
            {
                StartRouterUpdate();
            }
            else
            {
                CompleteProcess(State.Inactive);
            }
        }

        private void OnRecoveryComplete(object sender, EventArgs e)
        {
            CompleteProcess(State.Failed);
        }

        private void OnScriptProgress(ICommissioningMonitor commissioner, Lorlerix.API.Device.IMessage message, bool successful)
        {
            // Failure sticks: a later successful step never clears Failed.
            if (!successful)
            {
                CurrentState = State.Failed;
            }
            else if (CurrentState != State.Failed)
            {
                CurrentState = State.Executing;
            }

            // Example progress text: "Router: 3/10 complete", built from the stage name and the
            // commissioner's executed and original command counts.
            FireEvent(Progress, string.Format("{0}: {1}/{2} {3}", stage, commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount, successful ? "complete" : "failed"), false, successful);
        }

        private void CreateCommissioner(Lorlerix.API.Device.IDeviceDirect device, string stageName)
        {
            // Drops any previous commissioner first, so only one at a time has these handlers
            // attached.
            DestroyCommissioner();

            stage = stageName;
            commissioner = new Commissioner(device, stage + " commissioner");
            commissioner.ScriptProgress += OnScriptProgress;
        }

        private void DestroyCommissioner()
        {
            if (commissioner != null)
            {
                commissioner.CommissioningComplete -= OnOEM6CommissioningComplete;
                commissioner.CommissioningComplete -= OnRouterCommissioningComplete;
                commissioner.CommissioningComplete -= OnRecoveryComplete;
                commissioner.ScriptProgress -= OnScriptProgress;

                commissioner = null;
            }
        }

        private void FireEvent(ProgressHandler handler, string message, bool starting, bool successful)
        {
            // LastMessage is updated even when nobody is subscribed, and the handler is copied to
            // a local variable before the null check.
            LastMessage = message;

            ProgressHandler eventHandler = handler;

            if (eventHandler != null)
            {
                eventHandler(this, message, starting, successful);
            }
        }
            //OEM6 update
            private void SendModeScript()
        {
            // Each non-null command goes out as ASCII ending in CR LF, is flushed, and is followed
            // by a 100 ms pause. A failing write is swallowed so the remaining commands are still
            // sent, but errors while loading the script reach StartOEM6Update.
            NMEACommissioningScript newScript = new NMEACommissioningScript();
            CommandScript cmdScript = newScript.LoadFromXML(oem6Script);

            serverStream = bwSocket.GetStream();
            foreach (var CMD in cmdScript)
            {
                if (CMD != null)
                {
                    try
                    {
                        Byte[] CMD_in_bytes = Encoding.ASCII.GetBytes(CMD + "\r\n");
                        serverStream.Write(CMD_in_bytes, 0, CMD_in_bytes.Length);

                        serverStream.Flush();
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        private void SendFinishScript()
        {
            // Uses the same sending loop as SendModeScript, but with one fixed finish script in
            // the base folder for every configuration and mode.
            string FinishFile = Path.Combine(baseFolder, "Finish-LD5.oem6");
            NMEACommissioningScript newScript = new NMEACommissioningScript();
            CommandScript cmdScript = newScript.LoadFromXML(FinishFile);

            serverStream = bwSocket.GetStream();
            foreach (var CMD in cmdScript)
            {
                if (CMD != null)
                {
                    try
                    {
                        Byte[] CMD_in_bytes = Encoding.ASCII.GetBytes(CMD + "\r\n");
                        serverStream.Write(CMD_in_bytes, 0, CMD_in_bytes.Length);

                        serverStream.Flush();
                        System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
