using System;
using IXMETRA;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Thread-safe implementation of IDataItemConfig<T>
    /// </summary>
    /// <typeparam name="T">The type of data item</typeparam>
    public class ThreadedDataItemConfig<T> : DataItem<T>
    {
        /// <summary>
        /// Only this constructor subscribes to local changes, so the read-only overload never
        /// pushes values back to the device. Only values set from outside (Value) go to the device.
        /// </summary>
        public ThreadedDataItemConfig(IDataItemConfig<T> _dataItem, Timer deviceTimer, Timer localTimer)
            : this((IDataItem<T>)_dataItem, deviceTimer, localTimer)
        {
            dataItemConfig  = _dataItem;  

            ChangedFromOutside += new EventHandler(HandleLocalValueChanged);
        }

        public ThreadedDataItemConfig(IDataItem<T> _dataItem, Timer deviceTimer, Timer localTimer)
            : base( _dataItem.CloneValue(), _dataItem.Units)
        {
            dataItem = _dataItem;
            IsSupported = dataItem.IsSupported;

            localThread  = localTimer;
            deviceThread = deviceTimer;

            dataItem.ValueChanged += new EventHandler(HandleDeviceValueChanged);
        }

        /// <summary>
        /// CloneValue returns the stored value itself unless a subclass overrides it, so reference
        /// types are shared across threads.
        /// </summary>
        private void HandleLocalValueChanged(object sender, EventArgs args)
        {
            deviceThread.Call<T>(UpdateDeviceValue, CloneValue());
        }

        private void HandleDeviceValueChanged(object sender, EventArgs args)
        {
            localThread.Call<T>(UpdateLocalValue, dataItem.CloneValue());
        }

        private void UpdateDeviceValue(T update)
        {
            dataItemConfig.Value = update;
        }

        /// <summary>
        /// Raises ValueChanged only, so a value that came from the device is not sent back to it.
        /// </summary>
        private void UpdateLocalValue(T update)
        {
            InternalSetValue(update);
        }

        private IDataItem<T>       dataItem;
        private IDataItemConfig<T> dataItemConfig;
        private Timer              localThread;
        private Timer              deviceThread;
    }
}
