/*
 * Holds the configuration for one data source device: a source name and a list of per-socket
 * DataSourceIOConfig entries. Copying and cloning build new IO entries, so a clone never shares
 * entries with the object it came from. FindSource scans the list and returns the first match, or
 * null if nothing matches.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using System.Xml.Serialization;


namespace Lorlerix.API{
    public class DataSourceDeviceConfig: IRegularClass<DataSourceDeviceConfig>, ICloneable
    {
        private string sourceName;
        private List<DataSourceIOConfig> ioSources;
        public DataSourceDeviceConfig()
        {
            sourceName = "";
            ioSources = new List<DataSourceIOConfig>();
        }
        public DataSourceDeviceConfig(DataSourceDeviceConfig toCopy)
        {
            sourceName = toCopy.sourceName;
            ioSources = new List<DataSourceIOConfig>();
            Copy(toCopy);
        }
        /// <summary>
        /// Uses an exact, case-sensitive comparison. If two entries have the same display name,
        /// only the first in list order is returned.
        /// </summary>
        public DataSourceIOConfig FindSource(string name)
        {
            foreach (DataSourceIOConfig config in ioSources)
            {
                if (config.DisplayName == name)
                    return config;
            }
            return null;
        }
        public DataSourceIOConfig FindSource(int socket)
        {
            foreach (DataSourceIOConfig config in ioSources)
            {
                if (config.SocketID == socket)
                    return config;
            }
            return null;
        }
        #region IRegularClass<DataSourceDeviceConfig> Members

        public DataSourceDeviceConfig CreateDefault()
        {
            return new DataSourceDeviceConfig();
        }

        public DataSourceDeviceConfig Clone()
        {
            return new DataSourceDeviceConfig(this);
        }

        /// <summary>
        /// Clears the name but keeps every IO entry, resetting each one in place instead of
        /// emptying the list.
        /// </summary>
        public void SetToDefault()
        {
            sourceName = "";
            foreach (DataSourceIOConfig io in ioSources)
            {
                io.SetToDefault();
            }

        }

        /// <summary>
        /// Replaces the current list rather than merging into it. Each source entry is copied into
        /// a new DataSourceIOConfig, which also gets its own copy of the baud rate list.
        /// </summary>
        public void Copy(DataSourceDeviceConfig toCopy)
        {
            sourceName = toCopy.sourceName;
            ioSources.Clear();
            foreach (DataSourceIOConfig source in toCopy.ioSources)
            {
                DataSourceIOConfig newsource = new DataSourceIOConfig();
                newsource.Copy(source);
                ioSources.Add(newsource);
            }

        }
        #endregion
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }
        #endregion
        public string SourceName{
            get{return sourceName;}
            set{sourceName = value;}
        }
        /// <summary>
        /// Returns the live list with no setter, so callers that add or remove entries change this
        /// configuration directly.
        /// </summary>
        public List<DataSourceIOConfig> IoSources{
            get { return ioSources; }
        }
    }
}
