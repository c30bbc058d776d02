/*
 * The top-level routing configuration: a list of DataSourceDeviceConfig entries. Devices can be
 * looked up or deleted by source name, or searched across the whole list for a socket. Copy, Clone
 * and the copy constructor deep-copy every device, while SetToDefault resets the devices in place
 * without removing them.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.API{
    public class RoutingConfig: IRegularClass<RoutingConfig>, ICloneable{
        /// <summary>
        /// Fixed device name strings exposed for callers; nothing in this class reads them.
        /// </summary>
        public const string BeaconDevice = "IALA";
        public const string GNSSDevice = "GNSS";
        public const string ExtRTCMSource = "RTCM In";

        private List<DataSourceDeviceConfig> dataSources;
        public RoutingConfig(){
            this.dataSources = new List<DataSourceDeviceConfig>();
        }

        public RoutingConfig(RoutingConfig other){
            this.dataSources = new List<DataSourceDeviceConfig>();
            Copy(other);
        }
        /// <summary>
        /// Returns the first device whose SourceName matches exactly, or null.
        /// </summary>
        public DataSourceDeviceConfig FindDevice(string name){
            foreach (DataSourceDeviceConfig config in dataSources)
            {
                if (config.SourceName == name)
                    return config;
            }
            return null;
        }
        /// <summary>
        /// Unlike FindDevice, this removes every device with the name, not only the first. If
        /// nothing matches, the list is left unchanged.
        /// </summary>
        public void DeleteDevice(string name){
            dataSources.RemoveAll(ds => ds.SourceName == name);
        }
        /// <summary>
        /// Devices are searched in list order and the first device holding the socket wins, so a
        /// socket ID used by two devices resolves to the earlier one.
        /// </summary>
        public DataSourceIOConfig FindSource(int socket){
            foreach (DataSourceDeviceConfig config in dataSources)
            {
                DataSourceIOConfig found = config.FindSource(socket);
                if (found != null)
                    return found;
            }
            return null;
        }
        #region IRegularClass<RoutingConfig> Members

        public RoutingConfig CreateDefault(){
            return new RoutingConfig();
        }

        public RoutingConfig Clone(){
            return new RoutingConfig(this);
        }

        public void SetToDefault(){
            foreach (DataSourceDeviceConfig dev in dataSources)
            {
                dev.SetToDefault();
            }
        }

        public void Copy(RoutingConfig other){
            this.dataSources.Clear();
            foreach (DataSourceDeviceConfig dev in other.dataSources)
            {
                DataSourceDeviceConfig newdev = new DataSourceDeviceConfig();
                newdev.Copy(dev);
    
                dataSources.Add(newdev);
            }
        }
        #endregion
        #region ICloneable Members

        object ICloneable.Clone(){
            return this.Clone();
        }
        #endregion
        public List<DataSourceDeviceConfig> DataSources{
            get{
                return this.dataSources;
            }
        }
    }
}
