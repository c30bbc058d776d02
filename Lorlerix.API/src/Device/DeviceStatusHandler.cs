/*
 * Turns a correction device's channel events into a single Good, Warning or Error state. The
 * Device setter subscribes to the device's active-channel and channel-change events, and both lead
 * to RefreshDeviceState. That method weighs the active channel's signal-to-noise ratio against
 * optional thresholds, combines it with the state a subclass supplies through DeviceSpecificState,
 * and raises DeviceStateChanged only when the result differs from the stored one.
 */
using System;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Monitors a device and provides a higher level interface to determining if a device is operating
    /// nominally or not.
    /// </summary>
    public abstract class DeviceStatusHandler
    {
        public DeviceStatusHandler(ICorrectionDevice _device)
        {
            if (_device == null)
                throw new ArgumentNullException("_device");

            Device                  =   _device;
            // Runs from the base constructor, so a subclass's DeviceSpecificState override is read
            // before the subclass constructor body. SNRThresholds is still null at this point, so
            // only the device-specific check counts, and no listener can be attached yet to hear a
            // change.
            RefreshDeviceState();       
        }

        public ICorrectionDevice Device
        {
            get { return device; }
            // Detaches from the previous device before attaching to the new one, so a replaced
            // device no longer triggers refreshes and reassigning the same device does not
            // subscribe twice.
            set
            {
                if (device != null)
                {
                    device.ActiveChannelChanged -= new DataUpdateHandler(device_ActiveChannelChanged);
                    device.ChannelChanged       -= new IndexedDataUpdateHandler(device_ChannelChanged);
                }

                device = value;

                if (device != null)
                {
                    device.ActiveChannelChanged += new DataUpdateHandler(device_ActiveChannelChanged);
                    device.ChannelChanged       += new IndexedDataUpdateHandler(device_ChannelChanged);
                }
            }
        }         


       
        /// <summary>
        /// With null thresholds the signal check is skipped. Setting thresholds does not refresh
        /// the state; the new values apply from the next channel event.
        /// </summary>
        public Thresholds SNRThresholds
        {
            get { return snrThresholds; }
            set { snrThresholds = value; }
        }

        public ErrorLevelMode DeviceState
        {
            get { return currentState; }
        }

       

        protected void RefreshDeviceState()
        {

            ErrorLevelMode      state       = ErrorLevelMode.Good;

            if (device.ActiveChannel == null)
                state                       = ErrorLevelMode.Error;
            else{
                ErrorLevelMode  signalState = ErrorLevelMode.Good;

                if (snrThresholds != null)
                {
                    double      snr         = device.ActiveChannel.SNRatio;


                    // The comparisons are strict. With Error 5 and Warning 10, an SNR of 3 gives
                    // Error, 7 gives Warning, and 10 or more stays Good, so a value equal to a
                    // threshold falls into the better level.
                    if (snr < snrThresholds.Error)
                        signalState         = ErrorLevelMode.Error;

                    else if (snr < snrThresholds.Warning)
                        signalState         = ErrorLevelMode.Warning;                        
                }

                ErrorLevelMode deviceState  = DeviceSpecificState;

                // The worse of the two results wins: Error from either side gives Error, otherwise
                // Warning from either side gives Warning.
                if (signalState == ErrorLevelMode.Error || deviceState == ErrorLevelMode.Error)
                    state = ErrorLevelMode.Error;

                else if (signalState == ErrorLevelMode.Warning || deviceState == ErrorLevelMode.Warning)
                    state = ErrorLevelMode.Warning;
            }                                       
                                    

            // Compares before storing, so the event fires only on a real transition and repeated
            // refreshes with the same outcome stay silent.
            bool stateUnchanged = (state == currentState);
            currentState        = state;

            if (!stateUnchanged && onDeviceStateChanged != null)
                onDeviceStateChanged(this);
        }

        /// <summary>
        /// Reports Good here, leaving the decision to the active channel and the SNR. Subclasses
        /// override it, and it is read on every refresh.
        /// </summary>
        protected virtual ErrorLevelMode DeviceSpecificState
        {
            get{ return ErrorLevelMode.Good; }
        }


        private void device_ActiveChannelChanged()
        {
            RefreshDeviceState();
        }
        private void device_ChannelChanged(int index)
        {
            // Changes to a channel other than the active one cannot affect the state, so they are
            // ignored.
            if (index == device.ActiveChannelIndex)
                RefreshDeviceState();
        }



        public event DeviceUpdateHandler DeviceStateChanged
        {
            add     { onDeviceStateChanged += value;    }
            remove  { onDeviceStateChanged -= value;    }
        }

        public delegate void DeviceUpdateHandler(DeviceStatusHandler handler);

        private DeviceUpdateHandler     onDeviceStateChanged;
        private ErrorLevelMode          currentState;
        private ICorrectionDevice       device;
        protected Thresholds            snrThresholds;
    }
}
