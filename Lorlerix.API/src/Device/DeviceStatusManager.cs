/*
 * Keeps one status handler per correction device in a dictionary keyed by the device. Each Add
 * method for a device kind builds the matching handler subclass, registers it and returns it.
 * Because a handler's constructor refreshes its state, the returned handler already holds a state.
 */
using System.Collections.Generic;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    public class DeviceStatusManager
    {

        public void AddStatusHandler(ICorrectionDevice device, DeviceStatusHandler handler)
        {
            // Indexer assignment replaces any handler already stored for the same device instead
            // of throwing as Dictionary.Add would. The replaced handler keeps its own
            // subscriptions on the device.
            handlers[device] = handler;
        }

        public DeviceStatusHandler FindStatusHandler(ICorrectionDevice device)
        {

            // Returns null rather than throwing when the device was never added.
            if (handlers.ContainsKey(device))
                return handlers[device];

            return null;
        }

        public void RemoveStatusHandler(ICorrectionDevice device)
        {
            // Removing a device that is not present does nothing.
            handlers.Remove(device);
        }

        public LBandDeviceStatusHandler AddLBand(IDemodulator lband)
        {
            LBandDeviceStatusHandler handler = new LBandDeviceStatusHandler(lband);                        
            AddStatusHandler(lband, handler);
            return handler;
        }

        public HFDeviceStatusHandler AddHF(ICorrectionDevice hf)
        {
            HFDeviceStatusHandler handler    = new HFDeviceStatusHandler(hf);                      
            AddStatusHandler(hf, handler);
            return handler;
        }

        public IALADeviceStatusHandler AddIALA(ICorrectionDevice iala)
        {
            IALADeviceStatusHandler handler  = new IALADeviceStatusHandler(iala);                      
            AddStatusHandler(iala,handler);
            return handler;
        }
        public UHFDeviceStatusHandler AddUHF(ICorrectionDevice uhf)
        {
            UHFDeviceStatusHandler handler  = new UHFDeviceStatusHandler(uhf);                      
            AddStatusHandler(uhf, handler);
            return handler;
        }


        private Dictionary<ICorrectionDevice, DeviceStatusHandler> handlers = new Dictionary<ICorrectionDevice, DeviceStatusHandler>();
    }
}
