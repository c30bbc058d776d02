/*
 * Exposes a remote demodulator proxy through the ILBandDriver interface. Queries go straight to
 * the proxy. Beam and station edits are built as StdChannel or StdStation copies that carry the
 * change, then sent back through UpdateChannel or UpdateStation. Messages the proxy raises are
 * forwarded out through InfoOut. The proxy is wired in through the Demodulator property, which
 * moves the message subscription from the old proxy to the new one. Station-list and channel
 * requests start a channel monitor on the proxy and schedule a stop ten seconds later on the
 * shared timer.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    //*************************************************************************
    //*************************************************************************
    /// <summary>
    /// Class practically implements the Lorlerix.API.ILBandDriver interface
    /// by reflecting public properties to the demodulator proxy which sits one-
    /// to-one with it.  Really this class is a thin shim that integrates the
    /// proxy with the factory mechanism.
    /// </summary>

    public class RemoteDriverComponent : LBandComponent, ILBandDriver
    {
        /// <summary>
        /// Count number of active channel monitors.  We aim to enable the
        /// expensive station list message from wsub only when required by
        /// the dll client or related status displays.
        /// </summary>

        int channelMonCount = 0;

        /// <summary>
        /// Assigned only in SetDemod, so the LBandMessageReceived subscription follows whichever
        /// proxy is held here.
        /// </summary>
        DemodulatorProxy demodulatorProxy;

        /// <summary>
        /// Optional; when present it is pumped along with the proxy in CycleComponent, and a null
        /// device is skipped there.
        /// </summary>
        IXMETRA.IO.Device device;


        //*********************************************************************

        public RemoteDriverComponent(DemodulatorProxy proxy, IXMETRA.IO.Device device) 
            : base(10002)
        {
            // Goes through the property setter rather than the field so that the message handler
            // is registered on the proxy.
            Demodulator = proxy;
            this.device = device;
        }
        #region ILBandDriver Members

        //*********************************************************************

        public string Description
        {
            get { return demodulatorProxy.DisplayName; }
        }

        //*********************************************************************

        public bool IsInitialized
        {
            // Both IsInitialized and IsActive are fixed at true for this remote driver.
            get { return true; }
        }


        //*********************************************************************

        public bool IsActive
        {
            get { return true; }
        }

        //*********************************************************************

        public ICollection<string> StreamIDs
        {
            get { return Demodulator.StreamIDs; }
        }

        //*********************************************************************

        public ICollection<string> UserConfigurableBeams
        {
            get { return Demodulator.UserConfigurableBeams; }
        }

        //*********************************************************************

        public void CycleComponent()
        {
            // Pumps the proxy first and then the device, each time the owner cycles this
            // component.
            Demodulator.Cycle(this, EventArgs.Empty);
            if (device != null)
            {
                device.Cycle();
            }
        }

        public void RequestBeams()
        {
            // Monitors the channel at index 0, whichever channel is active.
            TriggerChannelMonitor(0);
        }

        //*********************************************************************

        public void RequestBeamChange(string beamID)
        {
            // An unknown beam ID makes FindBeam return -1, and the request is dropped without
            // notice.
            int nIndex = FindBeam(beamID);
            if (nIndex > -1)
            {
                demodulatorProxy.ActiveChannelIndex = nIndex;
            }
        }

        //*********************************************************************

        public void RequestBeamChange(Beam beam)
        {
            RequestBeamChange(beam.ChannelID);
        }

        private int FindBeam(string beamID)
        {
            // Linear search by exact ID match over the proxy's channels; the first match wins and
            // -1 means none, which every caller here tests for.
            int nBeamCount = demodulatorProxy.ChannelCount;
            
            for (int i = 0; i < nBeamCount; i++)
            {
                if (demodulatorProxy.GetChannel(i).ChannelID.Equals(beamID))
                {
                    return i;
                }
            }

            return -1;
        }

        //*********************************************************************

        public void RequestStationChange(string streamID, int stationID, bool selected)
        {
            // Without an active channel there is nothing to search, so the request is dropped.
            if (demodulatorProxy.ActiveChannel == null)
            {
                return;
            }

            IStation stationFound = null;
            foreach (IStation station in demodulatorProxy.ActiveChannel.AllStations)
            {
                if (station.StationID == stationID)
                {
                    stationFound = station;
                    break;
                }
            }

            if (stationFound == null)
            {
                return;
            }

            // The change is made on a copy of the found station and handed to the proxy, so the
            // new selection takes effect only through UpdateStation.
            StdStation stdStation = new StdStation(stationFound);
            stdStation.SetSelectionForStream(streamID, selected);
            demodulatorProxy.UpdateStation(stdStation);
        }


        //*********************************************************************

        public void RequestStationList()
        {
            // Station-list and station-access requests both monitor the currently active channel
            // index.
            TriggerChannelMonitor(demodulatorProxy.ActiveChannelIndex);
        }

        public void RequestStationAccess()
        {
            TriggerChannelMonitor(demodulatorProxy.ActiveChannelIndex);
        }

        //*********************************************************************

        public void RequestDemodInfo()
        {
            demodulatorProxy.RequestDemodInfo();
        }

        //*********************************************************************

        public void RequestStatusInfo()
        {
            demodulatorProxy.RequestStatusInfo();
        }

        public void RequestAccessInfo()
        {
            demodulatorProxy.RequestAccessInfo();
        }


        public void RequestCurrentChannel()
        {
            // Passes the index one past the active channel, unlike the station requests, which
            // pass the active index itself.
            TriggerChannelMonitor(demodulatorProxy.ActiveChannelIndex + 1);
        }

        //*********************************************************************

        public void UpdateBeam(string beamID, string name, string region, double freq, int dataRate)
        {
            StdChannel stdchannel = null;
            int nIndex = FindBeam(beamID);
            // For an unknown ID a fresh channel is built and flagged with channeladd so the proxy
            // treats the update as an addition; a known ID starts from a copy of the existing
            // channel.
            if (nIndex < 0)  // channel not found, create new channel
            {
                stdchannel = new StdChannel(beamID);
                stdchannel.ChannelExtrasConfig["channeladd"] = "true";
            }
            else
            {
                stdchannel = new StdChannel(demodulatorProxy.GetChannel(nIndex));
            }

            // Null strings and non-positive numbers leave that value as it is: UpdateBeam(id,
            // null, null, 0, 1200) on an existing beam sends it back with only TransmissionRate
            // changed, to 1200.
            if (name != null)
            {
                stdchannel.ChannelExtrasConfig["channelname"] = name;
            }
            if (region != null)
            {
                stdchannel.ChannelExtrasConfig["regionid"] = region;
            }
            if (freq > 0)
            {
                stdchannel.Frequency = freq;
            }
            if (dataRate > 0)
            {
                stdchannel.TransmissionRate = dataRate;
            }

            demodulatorProxy.UpdateChannel(stdchannel);
        }

        //*********************************************************************

        public void DeleteBeam(string beamID)
        {
            int nIndex = FindBeam(beamID);
            if (nIndex < 0)  // channel not found
            {
                return;
            }

            // Deletion is sent as an ordinary update of a copy marked channeldelete; an unknown ID
            // sends nothing.
            StdChannel template = new StdChannel(demodulatorProxy.GetChannel(nIndex));
            template.ChannelExtrasConfig ["channeldelete"] = "true";
            demodulatorProxy.UpdateChannel (template);
        }

        public void SaveToNonVolMemory()
        {
            // not supported by remote object
        }
        #endregion

        #region RemoteDriverComponent View/Sub Role

        public DemodulatorProxy Demodulator
        {
            get
            {
                return demodulatorProxy;
            }
            set
            {
                SetDemod(value);
            }
        }

        //*********************************************************************

        private void SetDemod(DemodulatorProxy proxy)
        {
            // Returning early for the same proxy keeps the handler from being added twice.
            if (demodulatorProxy == proxy)
            {
                // no change.
                return;
            }

            // Unsubscribing from the old proxy first stops its messages from still reaching
            // InfoOut after the switch.
            if (demodulatorProxy != null)
            {
                // deregister from current demod
                demodulatorProxy.LBandMessageReceived -= new LBandMessageHandler(HandleLBandMessage);
            }

            demodulatorProxy = proxy;

            if (demodulatorProxy != null)
            {
                // register with new demod
                demodulatorProxy.LBandMessageReceived += new LBandMessageHandler(HandleLBandMessage);
            }
        }

        //*********************************************************************
        /// <summary>
        /// Handles a received ILBandMessage and broadcasts it via the InfoOut
        /// mechanism.
        /// </summary>
        
        private void HandleLBandMessage(object sender, ILBandMessage message)
        {
            InfoOut.Send(message);
        }

        #endregion // RemoteDriverComponent View/Sub Role

        /// <summary>
        /// Each call counts one more monitor, starts one on the given index and arms a ten-second
        /// timer; its StopChannelMonitor callback brings the count back down and asks the proxy to
        /// stop its monitors.
        /// </summary>
        private void TriggerChannelMonitor(int index)
        {
            channelMonCount++;
            demodulatorProxy.StartChannelMonitor(index);
            // stop when no more listeners
            IXMETRA.Timer.Current.SetToFireAfter(StopChannelMonitor, TimeSpan.FromSeconds(10));
        }

        private void StopChannelMonitor(object sender, EventArgs args)
        {
            channelMonCount--;
            demodulatorProxy.StopChannelMonitors();
        }

        public void ResetTCXO()
        {
            // Not available through the remote driver; any call throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
