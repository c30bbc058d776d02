/*
 * Runs a one-pass firmware update over every card listed in a version configuration and then
 * resets the device. On the form's first activation it loads the cards' current versions and the
 * available updates, and performUpdate walks the cards by currentCardIndex and each card's
 * components by sourceFileIndex. Each component is sent by an UpgradeFileTransmitter on a worker
 * thread. Its completion event advances the indices and calls performUpdate again, so the run is a
 * chain of callbacks rather than a loop. Progress text builds up in a text box through LogMessage,
 * and SaveLog appends it to a log file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;


namespace Lorlerix.FirmwareMgr
{
    public class FirmwareMgr : Form
    {
        // Definitions
        private const int POWER_STATE_RESET = 0x800000;
        private static string logFileFolder = @"\data\Logs\Firmware";
        private static string logFile = @"\data\Logs\Firmware\FMupdate.log";
        // Imports
        [DllImport("coredll.dll")]
        static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        // Delegates
        private delegate void LogMessageUpdate(string formattedMessage);
        private delegate void SaveLogUpdate();
        // Variables and constants
        private string configFile;
        private string updateVersionsFile;
        private string sourceFolder;
        /// <summary>
        /// Set when any card completes all of its components successfully; finishUpdate checks it
        /// before deleting the commission date file.
        /// </summary>
        private bool anyCardUpgraded = false;
        /// <summary>
        /// Guards FirmwareMgr_Activated so the update run starts only on the first activation,
        /// since Activated fires again each time the form regains focus.
        /// </summary>
        private bool activated = false;
        /// <summary>
        /// The transmitter for the component being sent; RunInstallerAsyncCF reads it from the
        /// field because a ThreadStart delegate takes no arguments.
        /// </summary>
        private UpgradeFileTransmitter installerParameter = null;
        /// <summary>
        /// Counts failures of the current card and is reset to 0 when the run moves to another
        /// card. One failure restarts the card from its first component, and a second failure
        /// abandons the card.
        /// </summary>
        private int cardFailCount;
        private int currentCardIndex;
        private int sourceFileIndex;
        private string sourceFilename;
        /// <summary>
        /// Holds the card's post-install commands only while its last component is being sent, and
        /// is null otherwise, so the commands go with the final file only.
        /// </summary>
        private List<string> postInstallCommands;
        private UpdatesInfoList.UpdatesInfo firmwareUpdateDetails = null;
        private VersionInfoList versionInfoList = null;
        private UpdatesInfoList updatesInfoList = null;
        private Thread myThread = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label scriptName;
        private TextBox logOutput;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label logLocation;

        public FirmwareMgr(string ConfigFile, string UpdateVersionsFile, string SourceFolder)
        {
            configFile = ConfigFile;
            updateVersionsFile = UpdateVersionsFile;
            sourceFolder = SourceFolder;
            // Create the log folder if it does not exist
            if (!Directory.Exists(logFileFolder))
            {
                Directory.CreateDirectory(logFileFolder);
            }
            InitializeComponent();            
        }
        
        private void FirmwareMgr_Activated(object sender, EventArgs e)
        {
            if (activated) return;
            activated = true;
            versionInfoList = new VersionInfoList(configFile);
            updatesInfoList = new UpdatesInfoList(updateVersionsFile);
            // Setup to start updates
            currentCardIndex = 0;
            sourceFileIndex = 0;
            cardFailCount = 0;
            performUpdate();
        }

        private void performUpdate()
        {
            // Any exception here is only logged and the log saved; no further card is started and
            // finishUpdate is not reached.
            try
            {
                VersionInfoList.VersionInfo ver = versionInfoList[currentCardIndex];
                // A card with no matching entry in the updates list is skipped through nextCard.
                firmwareUpdateDetails = updatesInfoList.Find(ver.cardType, ver.cardName);
                // Check if this cards firmware version is OK
                if (firmwareUpdateDetails != null)
                {
                    // If there is a decoder, we check the decoder as well
                    bool decoderVersionOK = true;
                    // The decoder version is compared only when both the update entry and the card
                    // report one; otherwise it counts as OK.
                    if (firmwareUpdateDetails.decoderVersion != null && ver.currentDecoderVersion != null)
                    {
                        decoderVersionOK = firmwareUpdateDetails.decoderVersion == ver.currentDecoderVersion;
                    }
                    // The following MUST be false to launch a new firmware update
                    bool firmwareVersionOK = (firmwareUpdateDetails.firmwareVersion == ver.currentFirmwareVersion);
                    // Check if we should start a firmware update for the selected card
                    if (!firmwareVersionOK || !decoderVersionOK)
                    {
                        // The introductory messages are logged only at component 0, which includes
                        // the restart after a first failure.
                        if (sourceFileIndex == 0)
                        {
                            LogMessage(String.Format("{0} card firmware version is incompatible{1}", ver.cardType, Environment.NewLine));
                            LogMessage(String.Format("Starting firmware update of {0} card{1}", ver.cardType, Environment.NewLine));
                        }
                        // Once the index reaches the component count, for example when sourceFiles
                        // is empty, the card is passed over.
                        if (sourceFileIndex < firmwareUpdateDetails.sourceFiles.Count)
                        {
                            LogMessage(String.Format("Updating component {0} of {1}{2}", (sourceFileIndex+1), firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));
                            sourceFilename = firmwareUpdateDetails.sourceFiles[sourceFileIndex];
                            // For example, with three source files only index 2 carries
                            // postInstallCommands.
                            if (sourceFileIndex == (firmwareUpdateDetails.sourceFiles.Count - 1)) 
                            {
                                postInstallCommands = firmwareUpdateDetails.postInstallCommands;
                            }
                            else 
                            {
                                postInstallCommands = null;
                            }
                            // Invoke the installer - running it in a thread
                            UpgradeFileTransmitter installer = new UpgradeFileTransmitter(ver.cardType, firmwareUpdateDetails.firmwareVersion);
                            // installer_Completed drives the next step of the run and unsubscribes
                            // itself each time it runs.
                            installer.ReportProgress += new EventHandler<UpgradeProgressEventArgs>(installer_ProgressUpdate);
                            installer.UpgradeCompleted += new EventHandler<UpgradeCompleteEventArgs>(installer_Completed);
                            installerParameter = installer;
                            // The transmit call runs on its own thread, and results come back
                            // through the two handlers subscribed above.
                            myThread = new Thread(new ThreadStart(RunInstallerAsyncCF));
                            myThread.Start();
                        }
                        else
                        {
                            nextCard();
                        }
                    }
                    else
                    {
                        LogMessage(String.Format("{0} card firmware version is OK{1}", ver.cardType, Environment.NewLine));
                        nextCard();
                    }
                }
                else
                {
                    nextCard();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Error: " + ex.Message + Environment.NewLine);
                SaveLog();
            }
        }
        
        void RunInstallerAsyncCF()
        {
            try
            {
                // A bad port number or a transmit exception is logged and the run moves on to the next card.
                installerParameter.TransmitFile(firmwareUpdateDetails.cardType, Int32.Parse(firmwareUpdateDetails.portNumber), sourceFolder, sourceFilename, postInstallCommands);
            }
            catch(Exception ex)
            {
                LogMessage("An error occurred:\n\n" + ex.Message + Environment.NewLine);
                // Unsubscribing here stops a completion event raised after this failure from also
                // advancing to another card.
                installerParameter.UpgradeCompleted -= new EventHandler<UpgradeCompleteEventArgs>(installer_Completed);
                nextCard();
            }
        }

        private void installer_ProgressUpdate(object sender, UpgradeProgressEventArgs e)
        {
            LogMessage(e.Message);
        }

        private void installer_Completed(object sender, UpgradeCompleteEventArgs e)
        {
            // Read before the indices change, so the messages name the card whose component just
            // finished.
            VersionInfoList.VersionInfo ver = versionInfoList[currentCardIndex];
            installerParameter.UpgradeCompleted -= new EventHandler<UpgradeCompleteEventArgs>(installer_Completed);
            if (!e.Success)
            {
                cardFailCount++;
                LogMessage(String.Format("Update of component {0} of {1} failed{2}", (sourceFileIndex+1), firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));
                LogMessage(String.Format("Firmware update of {0} card failed{1}", ver.cardType, Environment.NewLine));
                // If the update failed, try once again from the first component. If this fails, we are done.
                if (cardFailCount == 1)
                {
                    // With the index at -1, the increment below yields 0, so the same card
                    // restarts from its first component. On the second failure, when cardFailCount
                    // is 2, nextCard is called instead.
                    sourceFileIndex = -1; 
                }
                else 
                {
                    nextCard(); 
                    return;
                }
            }
            else
            {
                LogMessage(String.Format("Update of component {0} of {1} was successful{2}", (sourceFileIndex+1), firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));
                // The card counts as upgraded only after its last component succeeds, for example
                // index 2 of 3.
                if ((sourceFileIndex+1) >= firmwareUpdateDetails.sourceFiles.Count)
                {
                    anyCardUpgraded = true;
                    LogMessage(String.Format("Firmware update of {0} card was successful{1}", ver.cardType, Environment.NewLine));
                    LogMessage(String.Format("{0} card firmware version now OK{1}", ver.cardType, Environment.NewLine));
                }
            }
            sourceFileIndex++;
            // Moving past the last component resets the per-card counters and selects the next
            // card, the same steps nextCard takes.
            if (sourceFileIndex >= firmwareUpdateDetails.sourceFiles.Count)
            {
                sourceFileIndex = 0;
                cardFailCount = 0;
                currentCardIndex++;
            }
            // Either continues the chain with the next component or card, or ends the run.
            if (currentCardIndex < versionInfoList.Count)
            {
                performUpdate();
            }
            else
            {
                finishUpdate();
            }
        }

        /// <summary>
        /// Leaves the current card, whether it was up to date, unmatched, finished or failed twice,
        /// and continues with the next card or ends the run.
        /// </summary>
        private void nextCard()
        {
            sourceFileIndex = 0;
            cardFailCount = 0;
            currentCardIndex++;
            if (currentCardIndex < versionInfoList.Count)
            {
                performUpdate();
            }
            else
            {
                finishUpdate();
            }
        }
        
        private void finishUpdate()
        {
            // Remove commission date file to force a re-commission
            if (anyCardUpgraded)
            {
                if (File.Exists(@"\Application\Lorlerix\config\Commission.date"))
                {
                    File.Delete(@"\Application\Lorlerix\config\Commission.date");
                }
            }
            // Finished. Save log file.
            SaveLog();
            // The message box blocks until dismissed, so the reset below happens only after the
            // user acknowledges it.
            MessageBox.Show("Updates have been completed", "Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        private void LogMessage(string formattedMessage)
        {
            // Any exception is swallowed, so a logging failure never interrupts the update chain.
            try
            {
                // Called from both the installer thread and the UI thread. Off the UI thread it
                // re-invokes itself synchronously through Invoke.
                if (logOutput.InvokeRequired || InvokeRequired)
                {
                    this.Invoke(new LogMessageUpdate(LogMessage), new object[] { formattedMessage });
                }
                else
                {
                    logOutput.Text += formattedMessage;
                    // Moving the caret to the end and scrolling keeps the newest message in view.
                    logOutput.SelectionStart = logOutput.Text.Length;
                    logOutput.ScrollToCaret();
                }
            }
            catch { }
        }

        private void SaveLog()
        {
            // Marshals to the UI thread the same way as LogMessage, because it reads the text box.
            if (logOutput.InvokeRequired || InvokeRequired)
            {
                this.Invoke(new SaveLogUpdate(SaveLog), null);
            }
            else
            {
                // Each save appends the whole text box contents after "Progress: ", so
                // finishUpdate and the Closed handler can each write a copy.
                using (StreamWriter writer = File.AppendText(logFile))
                {
                    writer.Write("Progress: " + logOutput.Text);
                }
            }
        }

        private void FirmwareMgr_Closed(object sender, EventArgs e)
        {
            SaveLog();
        }

        protected override void Dispose(bool disposing) 
        {
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() 
        {
            this.scriptName = new System.Windows.Forms.Label();
            this.logOutput = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.logLocation = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // scriptName
            // 
            this.scriptName.Location = new System.Drawing.Point(83, 9);
            this.scriptName.Name = "scriptName";
            this.scriptName.Size = new System.Drawing.Size(0, 13);
            //
            // logOutput
            //
            this.logOutput.Dock = DockStyle.Bottom;
            this.logOutput.Location = new System.Drawing.Point(0, 16);
            this.logOutput.Multiline = true;
            this.logOutput.Name = "logOutput";
            this.logOutput.ScrollBars = ScrollBars.Both;
            this.logOutput.Size = new System.Drawing.Size(318, 199);
            this.logOutput.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.Text = "Log contents:";
            // 
            // logLocation
            // 
            this.logLocation.Location = new System.Drawing.Point(89, 208);
            this.logLocation.Name = "logLocation";
            this.logLocation.Size = new System.Drawing.Size(0, 13);
            // 
            // FirmwareMgr
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(318, 215);
            this.Controls.Add(this.logLocation);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.logOutput);
            this.Controls.Add(this.scriptName);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareMgr";
            this.Text = "Lorlerix Firmware Manager";
            this.Closed += new System.EventHandler(this.FirmwareMgr_Closed);
            this.Activated += new System.EventHandler(this.FirmwareMgr_Activated);
            this.ResumeLayout(false);            
        }        
    }
}
