/*
 * Publishes a local IWatchDog's status over a telegram channel for a WatchDogProxy on the other
 * end. It answers each InitRequest telegram with an Init telegram holding the current status and
 * status codes, and sends a Status telegram on each StatusUpdated event of the watchdog. Both
 * sends need a TelegramDevice and a watchdog to be set; otherwise they do nothing.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /*==============================================================================*\
    |   WatchDogStub                                                                |
    |                                                                               |
    |   - make sure SetFilter is called with the appropriate one/two ID values      |
    |      - default is set to 0x42, 0x32 (?)                                       |
    \*==============================================================================*/
    public class WatchDogStub
    {
        /// <summary>
        /// Default filter IDs, also used by WatchDogProxy, so both ends agree unless SetFilter
        /// changes one side.
        /// </summary>
        public const int OneID = 0x42;
        public const int TwoID = 0x32;

        private TelegramDevice  teleDevice;
        private TelegramFilter  filter;
        private IWatchDog       watchDog;

        public WatchDogStub()
        {
            teleDevice = null;
            watchDog = null;
            filter = new TelegramFilter(OneID, TwoID);
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        public IWatchDog WatchDog
        {
            get
            {
                return watchDog;
            }
            set
            {
                SetWatchDog(value);
            }
        }

        private void SetWatchDog(IWatchDog value)
        {
            // Reassigning the same watchdog is a no-op, which keeps the StatusUpdated handler from
            // being attached twice.
            if (watchDog == value)
            {
                return;
            }
            if (watchDog != null)
            {
                watchDog.StatusUpdated -= HandleWatchDogStatusChanged;
            }
            watchDog = value;
            if (watchDog != null)
            {
                watchDog.StatusUpdated += HandleWatchDogStatusChanged;
            }
        }

        /// <summary>
        /// Runs for every StatusUpdated event, whatever changed, so each update produces one Status
        /// telegram.
        /// </summary>
        private void HandleWatchDogStatusChanged(object sender, EventArgs e)
        {
            SendStatusChangedTelegram();
        }

        public TelegramDevice TelegramDevice
        {
            get
            {
                return teleDevice;
            }
            set
            {
                SetTeleDevice(value);
            }
        }

        private void SetTeleDevice(TelegramDevice value)
        {
            // Same pattern for the channel: detach from the old device before attaching to the new
            // one, so each received telegram is handled once.
            if (teleDevice == value)
            {
                return;
            }
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived -= HandleTelegramReceived;
            }
            teleDevice = value;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }
            // Only InitRequest is answered; any other type passing the filter is dropped.
            RemoteWatchDogMessageType type = (RemoteWatchDogMessageType)telegram.Head.three;
            switch (type)
            {
                case RemoteWatchDogMessageType.InitRequest:
                    HandleInitRequest(telegram);
                    break;
                default:
                    break;
            }
        }

        private void HandleInitRequest(Telegram telegram)
        {
            SendInitTelegram();
        }

        /// <summary>
        /// Size hint for the Init writer: 2 bytes for the count plus each code's flattened size;
        /// null codes give 0.
        /// </summary>
        private int GetInitRequiredBytes()
        {
            if (watchDog.StatusCodes == null)
            {
                return 0;
            }
            int length = 2;

            foreach (string code in watchDog.StatusCodes)
            {
                length += StringFlattener.BytesRequired(code);
            }
            return length;
        }
        
        private void SendInitTelegram()
        {
            if (teleDevice == null)
            {
                return;
            }
            // These checks must come before GetInitRequiredBytes, which reads watchDog.StatusCodes
            // directly.
            if (watchDog == null)
            {
                return;
            }
            Telegram tele = filter.Create((int) RemoteWatchDogMessageType.Init);
            using (System.IO.BinaryWriter writer = tele.GetWriter(GetInitRequiredBytes()))
            {
                // Field order must match WatchDogProxy.HandleInit: status, then a ushort count,
                // then each code; a null code array is sent as count 0, which the proxy reads as
                // an empty list.
                writer.Write(watchDog.Status);
                if (watchDog.StatusCodes != null)
                {
                    writer.Write((ushort) watchDog.StatusCodes.Length);
                    foreach(string code in watchDog.StatusCodes)
                    {
                        writer.Write(code);
                    }
                }
                else
                {
                    writer.Write((ushort) 0);
                }
                teleDevice.SendTelegram(tele);
            }
        }

        private void SendStatusChangedTelegram()
        {
            if (teleDevice == null)
            {
                return;
            }
            if (watchDog == null)
            {
                return;
            }
            Telegram tele = filter.Create((int) RemoteWatchDogMessageType.Status);
            // The status telegram carries only the status value, which
            // WatchDogProxy.HandleStatusReceived reads as a ushort.
            System.IO.BinaryWriter writer = tele.Writer;
            writer.Write(watchDog.Status);
            teleDevice.SendTelegram(tele);
        }
    } // End of class WatchDogStub
} // End of namespace
