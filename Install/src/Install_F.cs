/*
 * Hosts the installer's window. On load it connects the installer's progress and completion events
 * and the log event to this form. It then runs the script load and the installation on a separate
 * thread, so the window stays responsive. Progress and log callbacks arrive on that worker thread,
 * so each one re-posts itself to the UI thread with BeginInvoke before touching any control.
 * Progress rows go into the list newest first, log lines are appended to the text box, and the
 * completion callback logs the overall result and exits the application.
 */
using System.Threading;
using System;
using System.Collections.Generic;


using System.IO;

namespace Install
{
    public partial class Install : System.Windows.Forms.Form
    {
        private String inputScript;
        private String inputFolder;

        private Thread myThread;
        /// <summary>
        /// Set in Install_Load before the thread starts and read by RunInstallerAsyncCF on the
        /// worker thread, because the thread routine takes no arguments.
        /// </summary>
        private Object installerParameter;

        /// <summary>
        /// Constructor for Install
        /// </summary>
        /// <param name="inputScript">Transaction instructions XML</param>
        /// <param name="inputFolder">Location of previously downloaded content</param>
        public Install(String inputScript, String inputFolder)
        {
            // Both paths are made absolute here, so later use on the worker thread and in the log
            // display does not depend on the current directory.
            this.inputScript = Path.GetFullPath(inputScript);
            this.inputFolder = Path.GetFullPath(inputFolder);

            InitializeComponent();
        }

        private void Install_Load(object sender, EventArgs e)
        {
            logLocation.Text = Utils.LogFile;
            scriptName.Text = inputScript;

            // Handlers are attached before the worker thread starts, so no early progress or log
            // event is raised without a listener.
            Installer installer = new Installer();
            installer.ProgressUpdate += new Installer.ProgressHandler(installer_ProgressUpdate);
            installer.Completed += new Installer.CompletionHandler(installer_Completed);
            Utils.LogEntry += new Utils.LogHandler(LogMessage);

            installerParameter = installer;
            myThread = new Thread(RunInstallerAsyncCF);
            myThread.Start();

        }

        /// <summary>
        /// Running row number shown in the ID column. It is only read and incremented on the UI
        /// thread, because installer_ProgressUpdate re-posts itself there first.
        /// </summary>
        int progressID = 1;

        // We have to pass parameters into a thread start routine by wrapping them in an Object - this method allows us
        // to name the routine used when calling Thread constructor and pass the thread our object
        void RunInstallerAsyncCF()
        {
            RunInstallerAsync(installerParameter);
        }

        // Install process runs on a worker thread, reporting progress back into the main UI thread
        private void RunInstallerAsync(Object installerParam)
        {
            try
            {
                Installer installer = (Installer)installerParam;

                Loader loader = new Loader();
                List<Transaction> transactions = loader.LoadScript(inputScript);

                // With an empty script, or if loading throws, Installer.Install is never called.
                // Completed is then not raised, Application.Exit is not reached, and the window
                // stays open behind the message box.
                if (transactions.Count > 0)
                {
                    Utils.LogVerbosity = LogVerbosity.Detailed;
                    // Logging is configured only once the script has yielded transactions. The
                    // second argument is the script's file name without extension, e.g.
                    // "C:\setup\main.xml" gives "main".
                    Utils.PrepareLog(inputFolder, Path.GetFileNameWithoutExtension(inputScript), inputScript);
                    installer.Install(transactions, this.inputFolder);
                }
                else
                    System.Windows.Forms.MessageBox.Show("No transactions found in input script", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("An error occurred:\n\n" + e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        delegate void ProgressUpdate(Installer installer, Transaction transaction, String progress);

        void installer_ProgressUpdate(Installer installer, Transaction transaction, String progress)
        {
            // When called from the worker thread, this posts itself back to the UI thread with the
            // same arguments and returns without waiting. The posted call then skips this branch.
            if (this.InvokeRequired)
            {
                ProgressUpdate updater = new ProgressUpdate(installer_ProgressUpdate);
                this.BeginInvoke(updater, new Object[] { installer, transaction, progress });
                return;
            }

            // A null transaction marks installer-wide messages such as unwinding or stopping.
            String transName = "Installer (general)";
            if (transaction != null) transName = transaction.Name;

            System.Windows.Forms.ListViewItem newItem = new System.Windows.Forms.ListViewItem(progressID.ToString());
            // Inserting at index 0 keeps the newest update at the top of the list. The two
            // subitems fill the Transaction Name and Action columns.
            installResults.Items.Insert(0, newItem);
            newItem.SubItems.Add(transName);
            newItem.SubItems.Add(progress);

            progressID++;
        }

        void installer_Completed(Installer installer, Installer.Result result)
        {
            // Log the overall installation result, then leave
            String installResult = "Installation was successful";

            // Successful keeps the default text; only the two failure results replace it.
            switch(result)
            {
                case Installer.Result.Unwound:
                    installResult = "Installation failed but was successfully unwound";
                    break;
                case Installer.Result.FailedToUnwind:
                    installResult = "Installation failed and could not be unwound";
                    break;
            }

            // Completed is raised on the worker thread, and LogMessage marshals to the UI thread
            // itself, so it can be called directly here.
            LogMessage(installResult);

            System.Windows.Forms.Application.Exit();
        }

        private delegate void LogMessageUpdate(String formattedMessage);
        private void LogMessage(String formattedMessage)
        {
            if (this.InvokeRequired)
            {
                LogMessageUpdate invokee = new LogMessageUpdate(LogMessage);
                this.BeginInvoke(invokee, new Object[] { formattedMessage } );
                return;
            }

            try // Ignore errors raised while updating the log display
            {
                // Appends one line, then moves the caret to the end and scrolls to it so the
                // latest entry is visible. Any exception from the control is swallowed by the
                // empty catch.
                this.logOutput.Text = this.logOutput.Text + formattedMessage + Environment.NewLine;
                this.logOutput.SelectionStart = this.logOutput.Text.Length;
                this.logOutput.ScrollToCaret();
            }
            catch { }
        }
    }
}
