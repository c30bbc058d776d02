/*
 * Drives a firmware upgrade of a card over local TCP connections, using one of two message-driven
 * state machines chosen by card type. TransmitFile checks the image path and starts a sequence.
 * After that, the device's MessageReceived callbacks advance lastState on the LBAND path or
 * nextState on the GNSS path, replying with a command whenever the text a stage waits for arrives.
 * Timers pace the resets, the line-by-line sending, the newline prompting and the device polling.
 * ReportProgress carries dots and status text, and UpgradeCompleted carries the final success or
 * failure. The constructor must be given the same card type as TransmitFile, because only the
 * constructor creates the timers each path uses.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.FirmwareMgr.Proxies;
using Lorlerix.API.Device;

namespace Lorlerix.FirmwareMgr
{
    public class UpgradeFileTransmitter
    {
        /// <summary>
        /// Stages of the LBAND sequence, held in lastState. Each received message is tested against
        /// the text the current stage waits for. BEFORE_UPGRADE and UPGRADE_COMPLETE ignore every
        /// message.
        /// </summary>
        private enum State { BEFORE_UPGRADE,
                             REBOOT_CARD,
                             STOP_BOOT,
                             INIT_FILE_TRANSFER,
                             FILE_TRANSFERRING,
                             FILE_TRANSFER_COMPLETE,
                             COMMIT_UPGRADE,
                             SECOND_REBOOT,
                             POST_INSTALL_COMMANDS,
                             UPGRADE_COMPLETE,
                             INSTALL_FAILED };

        /// <summary>
        /// Stages of the GNSS sequence, held in nextState, which starts at INIT as the enum
        /// default. SL_SREC_1 to SL_SREC_3 send the three setup records, and UPGRADING streams the
        /// image.
        /// </summary>
        private enum eFWState { INIT,
                                SL_STATUS,
                                SL_SREC_1,
                                SL_SREC_2,
                                SL_SREC_3,
                                READY_FOR_DATA,
                                SL_RESET,
                                UPGRADING,
                                CHECK_VERS,
                                VALIDATE_FW,
                                UPGRADE_COMPLETE,
                                INSTALL_FAILED };
        
        private string cardType = "";
        private int port = -1;
        private string upgradeFilePath = "";
        /// <summary>
        /// Says only whether the upgrade could be started; the outcome of the sequence itself
        /// arrives through UpgradeCompleted.
        /// </summary>
        private bool transmissionSucceeded = true;
        /// <summary>
        /// Counts consecutive sends that found the connection not open. SendMessage resets it on
        /// any success, and resetSeptentrioCard gives up once it exceeds 100.
        /// </summary>
        private int failedSends;
        private State lastState;
        /// <summary>
        /// Reader over the image during the LBAND line transfer; InitiateFileTransfer opens it and
        /// EndFileTransfer closes it.
        /// </summary>
        private TextReader tr;
        private int lineNumber;
        /// <summary>
        /// Holds a line whose send found the connection not open; the send timer retries it before
        /// anything further is read.
        /// </summary>
        private IMessage unsentLine;
        /// <summary>
        /// Serialises reading from tr with the abort branch of the LBAND handler, which closes it.
        /// </summary>
        private readonly object transferLock = new object();
        private List<string> postInstallCommands;
        /// <summary>
        /// Index of the next post-install command; TransmitFile resets it for each run.
        /// </summary>
        private int commandNumber;
        private DirectCommissionDevice septentrioDeviceDirect;
        private DirectCommissionDevice welteRexDeviceDirect;

        public EventHandler<UpgradeProgressEventArgs> ReportProgress;
        public EventHandler<UpgradeCompleteEventArgs> UpgradeCompleted;
        private Timer cycleTimer;
        /// <summary>
        /// The one-shot timers start disabled (Timeout.Infinite) and are armed with Change as each
        /// stage needs them.
        /// </summary>
        private Timer resetTimer;
        private Timer sendTimer;
        private Timer newlineTimer;
        private eFWState nextState;
        /// <summary>
        /// Carries the raw GNSS image bytes, separate from the command connection; updateWelteRex
        /// replaces this initial unconnected client.
        /// </summary>
        private TcpClient fwSocket = new TcpClient();
        private NetworkStream serverStream;
        /// <summary>
        /// Firmware text sent in the second setup record and looked for in the version reply to
        /// confirm success.
        /// </summary>
        private string _upgradeFw;
        /// <summary>
        /// Last command built by the GNSS helpers; each helper overwrites it before sending.
        /// </summary>
        private IMessage toSend;
        TcpClient bwSocket;
        Timer welteRexResetTimer;

        /// <summary>
        /// Creates only the timers the given card type needs, comparing the type exactly and
        /// case-sensitively. cycleTimer starts polling every 20 ms at once; until TransmitFile
        /// creates a device connection, that polling does nothing. Any other type creates no
        /// timers, so a later LBAND TransmitFile hits a null resetTimer, and its catch reports this
        /// as an update error.
        /// </summary>
        public UpgradeFileTransmitter(string cardType, string upgradeFw)
        {
            switch (cardType)
            {
                case "LBAND":
                    resetTimer = new Timer(resetSeptentrioCard, this, Timeout.Infinite, Timeout.Infinite);
                    sendTimer = new Timer(SendNextLine, this, Timeout.Infinite, Timeout.Infinite);
                    newlineTimer = new Timer(SendNewline, this, Timeout.Infinite, Timeout.Infinite);
                    cycleTimer = new Timer(Cycle, this, 20, 20);
                    return;
                case "GNSS":
                    _upgradeFw = upgradeFw;
                    welteRexResetTimer = new Timer(resetWelteRex, this, Timeout.Infinite, Timeout.Infinite);
                    cycleTimer = new Timer(Cycle, this, 20, 20);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Resets the per-run state, then starts the path chosen by the upper-cased card type. The
        /// return value only says whether the start succeeded. A missing image, an unknown type or
        /// an exception during the start each report progress text and return false. Example:
        /// ("lband", ...) runs updateSeptentrio, which only arms resetTimer, so true comes back
        /// before any command has been sent.
        /// </summary>
        public bool TransmitFile(string cardType, int port, string sourceFolder, string sourceFilename, List<string> postInstallCommands)
        {
            this.cardType = cardType;
            transmissionSucceeded = true;
            upgradeFilePath = Path.Combine(sourceFolder, sourceFilename);
            this.port = port;
            this.postInstallCommands = postInstallCommands;
            commandNumber = 0;
            lastState = State.BEFORE_UPGRADE;

            if (!File.Exists(upgradeFilePath))
            {
                if (ReportProgress != null)
                {
                    ReportProgress(this, new UpgradeProgressEventArgs("Source file does not exist: " + upgradeFilePath));
                }
                transmissionSucceeded = false;
            }
            else
            {
                try
                {
                    // ToUpper lets "gnss" select the GNSS path here, although the constructor's
                    // switch compares the card type exactly.
                    switch (cardType.ToUpper())
                    {
                        case "GNSS":
                            updateWelteRex();
                            break;
                        case "LBAND":
                            updateSeptentrio();
                            break;
                        default:
                            if (ReportProgress != null)
                            {
                                ReportProgress(this, new UpgradeProgressEventArgs("Invalid card type: " + cardType));
                            }
                            transmissionSucceeded = false;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    if (ReportProgress != null)
                    {
                        ReportProgress(this, new UpgradeProgressEventArgs("Error updating: " + ex.Message));
                    }
                    transmissionSucceeded = false;
                }
            }
            // A transfer that could not start is over: it completes as failed, so the run moves on.
            if (!transmissionSucceeded && UpgradeCompleted != null)
            {
                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
            }

            return transmissionSucceeded;
        }
        #region Septentrio
        /// <summary>
        /// Opens the command connection on localhost at the given port and subscribes the LBAND
        /// handler. It then arms resetTimer for 10 ms, so the reset is sent from a timer callback
        /// rather than from TransmitFile.
        /// </summary>
        private void updateSeptentrio()
        {
            septentrioDeviceDirect = new DirectCommissionDevice("localhost", port);
            failedSends = 0;
            septentrioDeviceDirect.MessageReceived += septentrioDeviceDirect_MessageReceived;
            resetTimer.Change(10, Timeout.Infinite);
        }

        /// <summary>
        /// Runs every 20 ms from cycleTimer and calls Cycle on whichever device connections exist.
        /// The sender passed through is the transmitter itself, the state given to the timer.
        /// </summary>
        private void Cycle(object sender)
        {
            if (septentrioDeviceDirect != null)
            {
                septentrioDeviceDirect.Cycle(sender, null);
            }
            if (welteRexDeviceDirect != null)
            {
                welteRexDeviceDirect.Cycle(sender, null);
            }
        }

        /// <summary>
        /// Sends only when the connection reports open. Otherwise the message is dropped,
        /// failedSends is incremented and false is returned, so a caller that needs the message
        /// delivered must retry it itself, as resetSeptentrioCard and SendNextLine do.
        /// </summary>
        private bool SendMessage(DirectCommissionDevice deviceDirect , IMessage msg)
        {
            if (deviceDirect.IsOpen)
            {
                deviceDirect.SendMessage(msg);
                failedSends = 0;
                return true;
            }
            else
            {
                failedSends++;
                return false;
            }
        }

        /// <summary>
        /// Timer callback that sends the hard reset and enters REBOOT_CARD. While the connection is
        /// not open it re-arms itself every 10 ms, and each failure raises failedSends. After 101
        /// failed attempts in a row, about one second, the next callback stops with
        /// UpgradeCompleted(false) instead of sending, unsubscribing the handler first so no later
        /// message restarts the sequence.
        /// </summary>
        private void resetSeptentrioCard(object sender)
        {
            resetTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (failedSends > 100)
            {
                lastState = State.UPGRADE_COMPLETE;
                septentrioDeviceDirect.MessageReceived -= septentrioDeviceDirect_MessageReceived;
                SendProgressReport(string.Format("Failed to communicate with {0} card", cardType));
                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                return;
            }

            SendExtendedProgressReport("Rebooting card");

            Bytes bytes = new Bytes("exeResetReceiver,Hard,None\r\n");
            IMessage Msg = new StdMessage("Power Cycle", bytes);
            if (!SendMessage(septentrioDeviceDirect , Msg))
            {
                resetTimer.Change(10, Timeout.Infinite);
                return;
            }
            // REBOOT_CARD is entered only once the reset has actually been sent.
            lastState = State.REBOOT_CARD;
        }

        /// <summary>
        /// Called from the handler once the device reports it is ready. It opens the image as text
        /// and sends the first line directly; sendTimer paces the rest.
        /// </summary>
        private void InitiateFileTransfer()
        {
            SendExtendedProgressReport("Transferring firmware file");

            // ReadLine strips any line ending, so every line goes out with CRLF whatever its
            // original ending was.
            tr = new StreamReader(upgradeFilePath);

            lineNumber = 0;
            SendNextLine();
        }

        /// <summary>
        /// Reached from the send timer after the transfer has left FILE_TRANSFERRING, from the
        /// abort branch and from FILE_TRANSFER_COMPLETE.
        /// </summary>
        private void EndFileTransfer()
        {
            SendExtendedProgressReport("Firmware file transfer complete");

            tr.Close();
        }

        /// <summary>
        /// newlineTimer callback during SECOND_REBOOT: sends a bare CRLF every 50 ms so the card
        /// shows the prompt the handler waits for. A failed newline is not kept for retry; the next
        /// tick simply sends another.
        /// </summary>
        private void SendNewline(object sender)
        {
            Bytes bytes = new Bytes("\r\n");
            IMessage Msg = new StdMessage("Newline", bytes);
            SendMessage(septentrioDeviceDirect, Msg);
        }

        /// <summary>
        /// Timer callback. A line that found the connection not open is sent again first. Once the
        /// state has left FILE_TRANSFERRING, for example after an abort or at end of file, it
        /// closes the reader instead of sending.
        /// </summary>
        private void SendNextLine(object sender)
        {
            if (unsentLine != null)
            {
                if (SendMessage(septentrioDeviceDirect, unsentLine))
                {
                    unsentLine = null;
                }
                // The retry path always re-arms the timer. Once the pending line has gone out, the
                // next tick either continues the transfer or, if the transfer is over, closes the
                // reader.
                sendTimer.Change(10, Timeout.Infinite);
                return;
            }
            if (lastState != State.FILE_TRANSFERRING)
            {
                EndFileTransfer();
                return;
            }
            SendNextLine();
        }

        /// <summary>
        /// Reads one line of the image, sends it with CRLF appended and re-arms sendTimer for 10
        /// ms, so at most about one line goes out per 10 ms tick. At end of file it sends a bare
        /// CRLF, moves to FILE_TRANSFER_COMPLETE and stops the timer. The handler then waits for
        /// the device before committing.
        /// </summary>
        private void SendNextLine()
        {
            IMessage msg;
            Bytes bytes;
            string line;
            // The abort closes the reader under the same lock, so no line is read once it has.
            lock (transferLock)
            {
                if (lastState != State.FILE_TRANSFERRING)
                {
                    return;
                }
                line = tr.ReadLine();
            }
            lineNumber++;
            if (lineNumber % 50 == 0)
            {
                if (lineNumber % 2500 == 0)
                {
                    SendProgressReport(".");
                }
                else
                {
                    SendProgressReport(".", false);
                }
            }

            if (line != null)
            {
               bytes = new Bytes(line + "\r\n");
            }
            else
            {
                if (ReportProgress != null)
                {
                    SendProgressReport(".");
                }
                // Setting the state before the final send means the re-arm check below leaves the
                // timer stopped.
                lastState = State.FILE_TRANSFER_COMPLETE;
                sendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                bytes = new Bytes("\r\n");
            }

            msg = new StdMessage("Code", bytes);
            // A failed send parks the message in unsentLine. The timer callback resends it before
            // reading on, so the line is neither skipped nor reordered.
            if (!SendMessage(septentrioDeviceDirect, msg))
            {
                unsentLine = msg;
                sendTimer.Change(10, Timeout.Infinite);
            }

            if (lastState != State.FILE_TRANSFER_COMPLETE)
            {
                sendTimer.Change(10, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Advances the LBAND sequence. Each stage waits for a message that contains or matches its
        /// expected text, sends the next command and moves on; messages without that text leave the
        /// stage unchanged. The sequence runs reset, stop boot, start of download, line transfer,
        /// commit, second reset, post-install commands and a version request. INSTALL_FAILED is
        /// reached after an abort or a failed commit.
        /// </summary>
        private void septentrioDeviceDirect_MessageReceived(IMessage message)
        {
            switch (lastState)
            {
                case State.BEFORE_UPGRADE:
                    break;
                case State.REBOOT_CARD:
                    if (MessageContains(message, "is booting"))
                    {
                        Bytes bytes = new Bytes("GARx,saub\r\n");
                        IMessage Msg = new StdMessage("Stop Boot", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);

                        SendExtendedProgressReport("Stopping normal boot sequence");
                        lastState = State.STOP_BOOT;
                    }
                    break;
                case State.STOP_BOOT:
                    if (MessageContains(message, "U-Boot"))
                    {
                        Bytes bytes = new Bytes("loads\r\n");
                        IMessage Msg = new StdMessage("Initiate Download", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);

                        SendExtendedProgressReport("Preparing to transfer firmware file");
                        lastState = State.INIT_FILE_TRANSFER;
                    }
                    break;
                case State.INIT_FILE_TRANSFER:
                    if (MessageContains(message, "Ready for S-Record download"))
                    {
                        // The state must be FILE_TRANSFERRING before InitiateFileTransfer runs,
                        // because SendNextLine reads nothing in any other state.
                        lastState = State.FILE_TRANSFERRING;
                        InitiateFileTransfer();
                    }
                    break;
                case State.FILE_TRANSFERRING:
                    if (MessageContains(message, "S-Record download aborted"))
                    {
                        lock (transferLock)
                        {
                            sendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            EndFileTransfer();

                            // The reset brings the card back to its prompt, which INSTALL_FAILED
                            // waits for before power-cycling and reporting failure.
                            Bytes bytes = new Bytes("reset\r\n");
                            IMessage Msg = new StdMessage("Reboot", bytes);
                            SendMessage(septentrioDeviceDirect, Msg);

                            SendExtendedProgressReport("Firmware file transfer aborted");
                            lastState = State.INSTALL_FAILED;
                        }
                    }
                    break;
                case State.FILE_TRANSFER_COMPLETE:
                    if (MessageContains(message, "U-Boot"))
                    {
                        EndFileTransfer();

                        Bytes bytes = new Bytes("autoscr 0x20000000\r\n");
                        IMessage Msg = new StdMessage("Confirm Update", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);

                        SendExtendedProgressReport("Committing firmware update");
                        lastState = State.COMMIT_UPGRADE;
                    }
                    break;
                case State.COMMIT_UPGRADE:
                    // The failure pattern is tested first, so a message that also contains the
                    // success text still counts as a failed commit.
                    if (MessageMatches(message, @"Bad (magic number|header|data)"))
                    {
                        Bytes bytes = new Bytes("reset\r\n");
                        IMessage Msg = new StdMessage("Reboot", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);

                        SendExtendedProgressReport("Firmware commit failed");
                        lastState = State.INSTALL_FAILED;
                    }
                    else if (MessageContains(message, "U-Boot"))
                    {
                        Bytes bytes = new Bytes("reset\r\n");
                        IMessage Msg = new StdMessage("Reboot", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);

                        SendExtendedProgressReport("Rebooting card");
                        lastState = State.SECOND_REBOOT;
                        // newlineTimer first fires after 250 ms and then every 50 ms, sending
                        // CRLFs until the prompt pattern is seen.
                        newlineTimer.Change(250, 50);
                    }
                    break;
                case State.SECOND_REBOOT:
                    // The unanchored pattern matches a prompt such as "COM1>" or "SER3>". The
                    // state stays SECOND_REBOOT while commands remain, so each new prompt sends
                    // the next command. Example with two commands: prompts 1 and 2 send commands 1
                    // and 2, prompt 3 sends a CRLF and moves to POST_INSTALL_COMMANDS, and prompt
                    // 4 finishes.
                    if (MessageMatches(message, @"(COM|SER)[1-3]>"))
                    {
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // A null command list is treated like an empty one, moving straight on
                        // after the first prompt.
                        if (postInstallCommands != null && commandNumber < postInstallCommands.Count)
                        {
                            Bytes bytes = new Bytes(postInstallCommands[commandNumber] + "\r\n" );
                            IMessage Msg = new StdMessage("Post Install Command", bytes);
                            SendMessage(septentrioDeviceDirect, Msg);

                            SendProgressReport(string.Format("Performing post update action {0} of {1}", commandNumber + 1, postInstallCommands.Count));
                            commandNumber++;
                        }
                        else
                        {
                            lastState = State.POST_INSTALL_COMMANDS;
                            Bytes bytes = new Bytes("\r\n");
                            IMessage Msg = new StdMessage("Carriage Return", bytes);
                            SendMessage(septentrioDeviceDirect, Msg);
                        }
                    }
                    break;
                case State.POST_INSTALL_COMMANDS:
                    if (MessageMatches(message, @"(COM|SER)[1-3]>"))
                    {
                        // The state is set and the handler removed before UpgradeCompleted is
                        // raised, so the version reply is not handled by this sequence.
                        lastState = State.UPGRADE_COMPLETE;

                        Bytes bytes = new Bytes("lstInternalFile,Identification\r\n");
                        IMessage Msg = new StdMessage("Get Firmware Version", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);
                        SendExtendedProgressReport("Get current firmware version");

                        septentrioDeviceDirect.MessageReceived -= septentrioDeviceDirect_MessageReceived;
                        UpgradeCompleted(this, new UpgradeCompleteEventArgs(true));
                    }
                    break;
                case State.INSTALL_FAILED:
                    if (MessageMatches(message, @"(COM|SER)[1-3]>"))
                    {
                        // Recovery after a failed transfer or commit: once the prompt returns, the
                        // card is power-cycled and failure is reported.
                        Bytes bytes = new Bytes("exeResetReceiver,Hard,None\r\n");
                        IMessage Msg = new StdMessage("Power Cycle", bytes);
                        SendMessage(septentrioDeviceDirect, Msg);
                        lastState = State.UPGRADE_COMPLETE;
                        septentrioDeviceDirect.MessageReceived -= septentrioDeviceDirect_MessageReceived;
                        UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                    }
                    break;
                case State.UPGRADE_COMPLETE:
                    break;
            }
        }

        /// <summary>
        /// Plain ordinal substring test over the message content, so it is case-sensitive.
        /// </summary>
        private bool MessageContains(IMessage message, string expectedResponse)
        {
            return message.Content.DirectString().Contains(expectedResponse);
        }

        /// <summary>
        /// Builds a new Regex on every call. Because the patterns are unanchored, a match anywhere
        /// in the message counts.
        /// </summary>
        private bool MessageMatches(IMessage message, string expectedResponseRegex)
        {
            string msgString = message.Content.DirectString();
            Regex regex = new Regex(expectedResponseRegex);

            return regex.IsMatch(msgString);
        }
        #endregion

        private void SendExtendedProgressReport(string message)
        {
        }

        private void SendProgressReport(string message)
        {
            SendProgressReport(message, true);
        }

        /// <summary>
        /// Appends Environment.NewLine unless addNewline is false, which lets dots accumulate on
        /// one row. ReportProgress is raised only if it has subscribers.
        /// </summary>
        private void SendProgressReport(string message, bool addNewline)
        {
            if (addNewline)
            {
                message += Environment.NewLine;
            }
            if (ReportProgress != null)
            {
                ReportProgress(this, new UpgradeProgressEventArgs(message));
            }
        }

        #region Welterex

        /// <summary>
        /// Opens the command connection on the given port and a second TCP connection to localhost
        /// port 9012, which later carries the raw image; the TcpClient constructor connects at
        /// once, so a missing listener throws into TransmitFile's catch. It then subscribes the
        /// GNSS handler, waits 2 s and sends UNLOGALL.
        /// </summary>
        private void updateWelteRex()
        {
            welteRexDeviceDirect = new DirectCommissionDevice("localhost", port);
           
            fwSocket = new TcpClient("localhost",9012);

            welteRexDeviceDirect.MessageReceived += welteRexDeviceDirect_MessageReceived;

            System.Threading.Thread.Sleep(2000);
            unlogAll();

            failedSends = 0;
        }

        /// <summary>
        /// The INIT branch runs on the first message of any kind. Exceptions in the handler are
        /// swallowed, so a failure there leaves the state unchanged and silently stalls the
        /// sequence, except in the upload, where the upgrade then ends as failed.
        /// </summary>
        private void welteRexDeviceDirect_MessageReceived(IMessage msg)
        {
            string msgString = msg.Content.DirectString();
            try
            {
                // Most branches act on the message that arrives while in a state and set the state
                // for the next one. A state's branch therefore runs on the following message,
                // whatever it contains, unless that branch tests the text.
                switch (nextState)
                {
                    // Sends UNLOGALL, the port setup, SAVECONFIG and a soft-load status request in
                    // that order, without waiting for replies between them. The status log then
                    // drives SL_STATUS.
                    case eFWState.INIT:
                        unlogAll();
                        setupPorts();
                        saveConfig();
                        requestSoftLoadStatus();
                        nextState = eFWState.SL_STATUS;
                        break;
                    case eFWState.SL_STATUS:
                        // Not started, ready for setup, or the plain OK prompt lead to a soft-load
                        // reset first. READY_FOR_DATA skips the reset and the three setup records
                        // and goes straight to streaming. Any other text leaves the state
                        // unchanged.
                        if (msgString.Contains("NOT_STARTED") || msgString.Contains("READY_FOR_SETUP") || msgString.Contains("\r\n<OK\r\n[COM3]"))
                        {
                            nextState = eFWState.SL_RESET;
                        }
                        else if (msgString.Contains("READY_FOR_DATA"))
                        {
                            nextState = eFWState.UPGRADING;
                        }
                        break;
                    case eFWState.SL_RESET:
                        // The reset is sent only when a status text is seen; other messages keep
                        // SL_RESET and wait for the next one.
                        if (msgString.Contains("NOT_STARTED") || msgString.Contains("READY_FOR_SETUP") || msgString.Contains("READY_FOR_DATA"))
                        {
                            softLoadReset();
                            nextState = eFWState.SL_SREC_1;
                        }
                        else
                        {
                            nextState = eFWState.SL_RESET;
                        }
                        break;
                    // Each of the three setup records is sent only after the previous command has
                    // been acknowledged with the OK prompt text; the second record carries
                    // _upgradeFw.
                    case eFWState.SL_SREC_1:
                        if (msgString.Contains("READY_FOR_SETUP") || msgString.Contains("\r\n<OK\r\n[COM3]"))
                        {
                            toSend = new StdMessage("SoftLoadData 1", Encoding.ASCII.GetBytes("SOFTLOADSREC \"S0~P~ME4,ME4GIS,OEM628,OEM628R,OEM615,OEM617D,OEM617,OEM628E\"\r\n"));
                            SendMessage(welteRexDeviceDirect, toSend);
                            nextState = eFWState.SL_SREC_2;
                        }
                        else
                        {
                            nextState = eFWState.SL_SREC_1;
                        }
                        break;
                    case eFWState.SL_SREC_2:
                        if (msgString.Contains("\r\n<OK\r\n[COM3]"))
                        {
                            toSend = new StdMessage("SoftLoadData 2", Encoding.ASCII.GetBytes("SOFTLOADSREC \"S0~V~" + _upgradeFw + "\"\r\n"));
                            SendMessage(welteRexDeviceDirect, toSend);
                            nextState = eFWState.SL_SREC_3;
                        }
                        break;
                    case eFWState.SL_SREC_3:
                        if (msgString.Contains("\r\n<OK\r\n[COM3]"))
                        {
                            toSend = new StdMessage("SoftLoadData 3", Encoding.ASCII.GetBytes("SOFTLOADSREC \"S0~T~APP\"\r\n"));
                            SendMessage(welteRexDeviceDirect, toSend);
                            nextState = eFWState.UPGRADING;
                        }
                        break;
                    // Runs on the next message after the state is set and blocks the handler for
                    // the whole upload. After an initial 3 s wait, it streams the image over
                    // fwSocket in 4096-byte blocks with a 100 ms pause after each. Example: a 1
                    // MiB image is 256 blocks, taking about 3 + 25.6 s.
                    case eFWState.UPGRADING:
                        // Stop receiving messages from the device
                        welteRexDeviceDirect.MessageReceived -= welteRexDeviceDirect_MessageReceived;
                        using (var file = new FileStream(upgradeFilePath, FileMode.Open, FileAccess.Read))
                        {
                            try
                            {
                                serverStream = fwSocket.GetStream();
                                int numBytesRead;
                                byte[] toWrite = new byte[4096];
                                int delay = 100;
                                long bytesSent = 0;
                                System.Threading.Thread.Sleep(3000);
                                while ((numBytesRead = file.Read(toWrite, 0, 4096)) > 0)
                                {
                                    serverStream.Write(toWrite, 0, numBytesRead);
                                    bytesSent += numBytesRead;
                                    System.Threading.Thread.Sleep(delay);
                                    SendProgressReport(".", false);

                                }
                            }
                            catch (Exception)
                            {
                                // A failed stream or write ends the upgrade as failed; the handler
                                // stays unsubscribed and the state returns to INIT for a later
                                // run.
                                nextState = eFWState.INIT;
                                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                                return;
                            }
                            // Resubscribes and gives the card 15 s to show its prompt. If
                            // VALIDATE_FW has not disarmed the timer by then, resetWelteRex sends
                            // a soft reset.
                            welteRexDeviceDirect.MessageReceived += welteRexDeviceDirect_MessageReceived;
                            welteRexResetTimer.Change(15000, Timeout.Infinite);
                            nextState = eFWState.VALIDATE_FW;
                        }
                        break;
                    case eFWState.VALIDATE_FW:
                        // Exact equality: the message must be the prompt text alone, with nothing
                        // around it.
                        if (msgString.Equals("[COM3]"))
                        {
                            requestVersion();
                            nextState = eFWState.CHECK_VERS;
                            welteRexResetTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            // Closes the row of upload dots.
                            SendProgressReport("\r\n");
                            break;
                        }
                        break;

                    case eFWState.CHECK_VERS:

                        // Keeps requesting the version until the GPSCARD version log appears;
                        // a bad image CRC ends the upgrade as failed. Success requires that log
                        // to contain the requested firmware string.
                        if (msgString.Contains("COMPLETE"))
                        {
                            SendExtendedProgressReport("Firmware upload verified Ok - Requesting confirmation");
                            requestVersion();
                        }
                        else if (msgString.Contains("BAD_IMAGE_CRC"))
                        {
                            welteRexDeviceDirect.MessageReceived -= welteRexDeviceDirect_MessageReceived;
                            nextState = eFWState.INIT;
                            UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                        }
                        else if (msgString.Contains("GPSCARD"))
                        {
                            // Success needs the version log to contain the _upgradeFw text. In
                            // both outcomes the ECHO command is sent twice before UpgradeCompleted
                            // is raised.
                            if (msgString.Contains(_upgradeFw))
                            {
                                welteRexDeviceDirect.MessageReceived -= welteRexDeviceDirect_MessageReceived;
                                toSend = new StdMessage("Turn Off WelteRex Responses", Encoding.ASCII.GetBytes("ECHO COM3 ON\r\n"));
                                SendMessage(welteRexDeviceDirect, toSend);
                                SendMessage(welteRexDeviceDirect, toSend);
                                UpgradeCompleted(this, new UpgradeCompleteEventArgs(true));
                            }
                            else
                            {
                                toSend = new StdMessage("Turn Off WelteRex Responses", Encoding.ASCII.GetBytes("ECHO COM3 ON\r\n"));
                                SendMessage(welteRexDeviceDirect, toSend);
                                SendMessage(welteRexDeviceDirect, toSend);
                                welteRexDeviceDirect.MessageReceived -= welteRexDeviceDirect_MessageReceived;
                                nextState = eFWState.INIT;
                                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                            }
                        }
                        else
                        {
                            requestVersion();
                        }
                        break;
                    // States with no branch of their own answer every message with a version
                    // request.
                    default:
                        requestVersion();
                        break;
                }
            }
            catch (Exception)
            {
                // The image could not be opened for the upload: the handler is already
                // unsubscribed, so the upgrade ends here as failed.
                if (nextState == eFWState.UPGRADING)
                {
                    nextState = eFWState.INIT;
                    UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                }
            }
        }

        /// <summary>
        /// One-shot callback of welteRexResetTimer, armed for 15 s after the upload; sends RESET
        /// over the command connection.
        /// </summary>
        private void resetWelteRex(object sender)
        {
            toSend = new StdMessage("SoftReset", Encoding.ASCII.GetBytes("RESET\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        /// <summary>
        /// Like the helpers below, builds an ASCII command ending in CRLF, stores it in toSend and
        /// sends it through SendMessage, so it is dropped without retry if the connection is not
        /// open.
        /// </summary>
        private void requestVersion()
        {
            toSend = new StdMessage("Request Version", Encoding.ASCII.GetBytes("LOG VERSION\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        private void requestSoftLoadStatus()
        {
            toSend = new StdMessage("Request SOFTLOADSTATUS", Encoding.ASCII.GetBytes("LOG COM3 SOFTLOADSTATUSA ONCHANGED\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        private void saveConfig()
        {
            toSend = new StdMessage("Save Config", Encoding.ASCII.GetBytes("SAVECONFIG\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        /// <summary>
        /// Sends its three commands back to back without waiting for any reply in between.
        /// </summary>
        private void setupPorts()
        {
            toSend = new StdMessage("Turn Off WelteRex Echo Response", Encoding.ASCII.GetBytes("ECHO COM3 OFF\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
            toSend = new StdMessage("Turn Off WelteRex Echo Response", Encoding.ASCII.GetBytes("ECHO COM2 OFF\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
            toSend = new StdMessage("Turn On WelteRex Command Responses on COM2", Encoding.ASCII.GetBytes("INTERFACEMODE COM2 WELTEREX WELTEREX ON\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        private void unlogAll()
        {
            toSend = new StdMessage("Turn Off WelteRex Output", Encoding.ASCII.GetBytes("UNLOGALL TRUE\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        private void softLoadReset()
        {
            toSend = new StdMessage("SOFTLOADRESET", Encoding.ASCII.GetBytes("SOFTLOADRESET\r\n"));
            SendMessage(welteRexDeviceDirect, toSend);
        }

        #endregion
    }
}
