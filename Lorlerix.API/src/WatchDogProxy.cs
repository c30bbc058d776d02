/*
 * Tracks a remote watchdog's status received over a telegram channel and passes it to
 * SetStatusCodes, SetStatus and SetConnected. After a TelegramDevice is attached, Cycle must be
 * called repeatedly: while no Init reply has arrived it sends an InitRequest once more than two
 * seconds have passed since the last one. An Init telegram supplies the status codes and first
 * status and sets isInit; Status telegrams are ignored until then. Closing the underlying device
 * clears isInit, so Cycle starts requesting again.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /*==============================================================================*\
    |   WatchDogProxy                                                               |
    |                                                                               |
    |   - make sure SetFilter is called with the appropriate one/two ID values      |
    |      - default is set to 0x42, 0x32 (?)                                       |
    |   - don't forget cycle! (or you won't be able to re-init...)                  |
    \*==============================================================================*/
    public class WatchDogProxy : WatchDogBase
    {
        const int InitRequestInterval = 2000;   // 2 seconds
        const int StatusReceivedTimeOut = 10000;  // 10 seconds

        private IDevice         theDevice;
        private TelegramDevice  teleDevice;
        private TelegramFilter  filter;
        private bool            isInit;
        private double          lastInitRequestSentTime;

        public WatchDogProxy() 
            : base(false)
        {
            // Defaults to WatchDogStub's IDs so proxy and stub match without a SetFilter call;
            // only telegrams passing this filter are handled, and outgoing requests are created
            // from it.
            filter = new TelegramFilter(WatchDogStub.OneID, WatchDogStub.TwoID);
            teleDevice = null;
            // Starting at 0.0 means the first request goes out once Timer.AgeMS exceeds 2000.
            lastInitRequestSentTime = 0.0;
        }

        public void Cycle(object sender, EventArgs args)
        {
            // Millisecond comparison against the last send time; e.g. AgeMS 5000 with a last send
            // at 2500 gives 2500 > 2000 and a new request, while AgeMS 4000 would not.
            if ((!isInit) && 
                ((Timer.AgeMS - lastInitRequestSentTime) > InitRequestInterval))
            {
                SendInitRequest();
            }
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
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
            if (teleDevice == value)
            {
                return;
            }
            // Before switching, unhook from the old channel and from its current inner device, so
            // events from a replaced device no longer reach this proxy.
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice.DeviceChanged -= HandleDeviceChanged;
                theDevice = teleDevice.Device;
                if (theDevice != null)
                {
                    theDevice.IsOpenChanged -= HandleDeviceIsOpenChanged;
                }
            }
            teleDevice = value;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived += HandleTelegramReceived;
                teleDevice.DeviceChanged += HandleDeviceChanged;
                theDevice = teleDevice.Device;
                if (theDevice != null)
                {
                    theDevice.IsOpenChanged += HandleDeviceIsOpenChanged;
                    // Connection state is set immediately from IsOpen, since no IsOpenChanged
                    // event will report a device that was already open or closed.
                    if (theDevice.IsOpen)
                    {
                        SetConnected(true);
                    }
                    else
                    {
                        SetConnected(false);
                    }
                }
            }
        }

        /// <summary>
        /// The channel swapped its inner device: move the IsOpenChanged subscription from the old
        /// device to the new one held in theDevice.
        /// </summary>
        private void HandleDeviceChanged(object sender, EventArgs e)
        {
            if (theDevice != null)
            {
                theDevice.IsOpenChanged -= HandleDeviceIsOpenChanged;
            }
            theDevice = teleDevice.Device;
            if (theDevice != null)
            {
                theDevice.IsOpenChanged += HandleDeviceIsOpenChanged;
            }
        }

        private void HandleDeviceIsOpenChanged(object sender, EventArgs e)
        {
            // On close, isInit is cleared as well so that Cycle resends InitRequest and the status
            // codes are refreshed after reconnection.
            if (!teleDevice.Device.IsOpen)
            {
                SetConnected(false);
                isInit = false;
                return;
            }
            SetConnected(true);
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }
            // Head.three carries the message type; types other than Init and Status are ignored.
            RemoteWatchDogMessageType type = (RemoteWatchDogMessageType)telegram.Head.three;
            switch (type)
            {
                case RemoteWatchDogMessageType.Init:
                    HandleInit(telegram);
                    break;
                case RemoteWatchDogMessageType.Status:
                    HandleStatusReceived(telegram);
                    break;
                default:
                    break;
            }
        }

        private void HandleInit(Telegram telegram)
        {
            OrderedBinaryReader reader;
            ushort status;
            string[] codes;

            reader = telegram.Reader;
            try
            {
                // Layout, matching WatchDogStub.SendInitTelegram: a ushort status, a ushort count,
                // then count strings.
                status = reader.ReadUInt16();
                ushort count = reader.ReadUInt16();
                codes = new string[count];
                for (int i = 0; i < count; ++i)
                {
                    codes[i] = reader.ReadString();
                }
                // State changes only after the whole payload has been read; a truncated telegram
                // throws, is swallowed, and leaves isInit false so Cycle keeps asking.
                isInit = true;
                SetStatusCodes(codes);
                SetStatus(status);
            }
            catch (Exception)
            {
            }
        }

        private void HandleStatusReceived(Telegram telegram)
        {
            if (isInit == false)
            {
                return;
            }
            OrderedBinaryReader reader;
            ushort status;
            reader = telegram.Reader;
            try
            {
                status = reader.ReadUInt16();
            }
            catch (Exception)
            {
                return;
            }
            SetStatus(status);
        }

        private void SendInitRequest()
        {
            if (teleDevice == null)
            {
                return;
            }
            Telegram tele = filter.Create((int) RemoteWatchDogMessageType.InitRequest);
            teleDevice.SendTelegram(tele);
            // Recorded only when a telegram was actually sent, so without a device Cycle retries
            // on every call.
            lastInitRequestSentTime = Timer.AgeMS;
        }

    } // End of class WatchDogProxy
} // End of namespace
