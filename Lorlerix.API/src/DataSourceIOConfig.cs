/*
 * Describes one IO socket of a data source: a socket ID, a display name, a list of valid baud
 * rates, and three settings (configurable-once, default baud rate and output-only). Each of the
 * three settings is stored separately for LD5, QC and Maint. Each setting also has a combined
 * property that writes all three ports at once, and a flag that records whether the last write was
 * combined or per-port. XmlSerializer calls the ShouldSerialize methods, which read that flag so
 * the XML holds either the single combined element or the three per-port elements for a setting,
 * never both.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using System.Xml.Serialization;

namespace Lorlerix.API
{
    public class DataSourceIOConfig:IRegularClass<DataSourceIOConfig>, ICloneable{
        
        private int socketID;
        private string displayName;

        /// <summary>
        /// True when the last write went through ConfigurableOnce; any per-port setter clears it.
        /// The baud rate and output-only flags below follow the same pattern.
        /// </summary>
        private bool globalConfigurableOnceSet;
        private bool configurableOnceLD5;
        private bool configurableOnceQC;
        private bool configurableOnceMaint;
        
        private bool globalDefaultBaudRateSet;
        private int defaultBaudRateLD5;
        private int defaultBaudRateQC;
        private int defaultBaudRateMaint;

        private bool globalOutputOnlySet;
        private bool outputOnlyLD5;
        private bool outputOnlyQC;
        private bool outputOnlyMaint;

        /// <summary>
        /// Baud rates accepted for this socket. The list starts empty, and Copy replaces it with a
        /// new list rather than sharing one.
        /// </summary>
        private List<int> validBaudRates;

        /// <summary>
        /// A new instance starts with socket ID -1, an empty name, configurable-once off, 9600 baud
        /// on all three ports and an empty baud list. The combined form is selected for
        /// configurable-once and for baud rate.
        /// </summary>
        public DataSourceIOConfig(){
            this.socketID = -1;
            this.displayName = "";
            
            this.globalConfigurableOnceSet = true;
            this.configurableOnceLD5 = false;
            this.configurableOnceQC = false;
            this.configurableOnceMaint = false;
            
            this.globalDefaultBaudRateSet = true;
            this.defaultBaudRateLD5 = 9600;
            this.defaultBaudRateMaint = 9600;
            this.defaultBaudRateQC = 9600;
            
            this.validBaudRates = new List<int>();
            
            this.globalDefaultBaudRateSet = true;
            this.outputOnlyLD5 = false;
            this.outputOnlyMaint = false;
            this.outputOnlyLD5 = false;
        }

        /// <summary>
        /// Runs Copy on the fresh instance, so every field, including the baud list, comes from the
        /// source.
        /// </summary>
        public DataSourceIOConfig(DataSourceIOConfig toCopy)
        {
            Copy(toCopy);
        }

        #region IRegularClass<DataSourceIOConfig> Members

        public DataSourceIOConfig CreateDefault()
        {
            return new DataSourceIOConfig();
        }

        public DataSourceIOConfig Clone()
        {
            return new DataSourceIOConfig(this);
        }

        /// <summary>
        /// Resets every setting to the values the default constructor gives.
        /// </summary>
        public void SetToDefault()
        {
            Copy(new DataSourceIOConfig());
        }

        /// <summary>
        /// Copies the socket, the name, every per-port setting, the global flags and a new copy of
        /// the baud list.
        /// </summary>
        public void Copy(DataSourceIOConfig config)
        {
            // Copies the fields directly rather than through the properties, so the global flags
            // arrive exactly as they are in the source instead of being recomputed by the setters.
            this.socketID = config.socketID;
            this.displayName = config.displayName;
            this.globalConfigurableOnceSet = config.globalConfigurableOnceSet;
            this.configurableOnceLD5 = config.configurableOnceLD5;
            this.configurableOnceQC = config.configurableOnceQC;
            this.configurableOnceMaint = config.configurableOnceMaint;
            this.globalDefaultBaudRateSet = config.globalDefaultBaudRateSet;
            this.defaultBaudRateLD5 = config.defaultBaudRateLD5;
            this.defaultBaudRateQC = config.defaultBaudRateQC;
            this.defaultBaudRateMaint = config.defaultBaudRateMaint;
            this.globalOutputOnlySet = config.globalOutputOnlySet;
            this.outputOnlyLD5 = config.outputOnlyLD5;
            this.outputOnlyQC = config.outputOnlyQC;
            this.outputOnlyMaint = config.outputOnlyMaint;
            // Builds a new list so that later edits to either object's baud rates leave the other
            // object unchanged.
            this.validBaudRates = new List<int>();
            foreach (int rate in config.ValidBaudRates)
            {
                validBaudRates.Add(rate);
            }
        }
        #endregion
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }
        #endregion
        public int SocketID{
            get{ return socketID;}
            set{this.socketID = value;}
        }
        public string DisplayName{
            get { return displayName; }
            set { displayName = value; }
        }
        /// <summary>
        /// The getter reports only the LD5 value, so after per-port writes that differ it does not
        /// reflect QC or Maint.
        /// </summary>
        public bool ConfigurableOnce{
            get{ 
                return this.configurableOnceLD5;
            }
            set{
                this.globalConfigurableOnceSet = true;
                this.configurableOnceLD5 = value;
                this.configurableOnceQC = value;
                this.configurableOnceMaint = value;
            }
        }
        /// <summary>
        /// Writing one port leaves the other two ports untouched and switches serialization to the
        /// per-port form.
        /// </summary>
        public bool ConfigurableOnceLD5{
            get{ 
                return this.configurableOnceLD5;
            }
            set{
                this.configurableOnceLD5 = value;
                this.globalConfigurableOnceSet = false;

                }
        }
 
        public bool ConfigurableOnceQC{
            get{ 
                return this.configurableOnceQC;
            }
            set{
                this.configurableOnceQC = value;
                this.globalConfigurableOnceSet = false;
            }
        }
        
        public bool ConfigurableOnceMaint{
            get{ 
                return this.configurableOnceMaint;
            }
            set{
                this.configurableOnceMaint = value;
                this.globalConfigurableOnceSet = false;
            }
        }

        /// <summary>
        /// Example: setting 19200 puts 19200 on all three ports and marks the combined form. A
        /// later DefaultBaudRateQC = 4800 clears that mark, leaving LD5 at 19200, QC at 4800 and
        /// Maint at 19200.
        /// </summary>
        public int DefaultBaudRate{
            get{
                return this.defaultBaudRateLD5;
            }
            set{
                this.globalDefaultBaudRateSet = true;
                this.defaultBaudRateLD5 = value;
                this.defaultBaudRateQC = value;
                this.defaultBaudRateMaint = value;
            }
        }
        
        public int DefaultBaudRateLD5{
            get{
                return this.defaultBaudRateLD5;
            }
            set{
                this.defaultBaudRateLD5 = value;
                this.globalDefaultBaudRateSet = false;
            }
        }
        
        public int DefaultBaudRateQC{
            get{
                return this.defaultBaudRateQC;
            }
            set{
                this.defaultBaudRateQC = value;
                this.globalDefaultBaudRateSet = false;
            }
        }
        
        public int DefaultBaudRateMaint{
            get{
                return this.defaultBaudRateMaint;
            }
            set{
                this.defaultBaudRateMaint = value;
                this.globalDefaultBaudRateSet = false;
            }
        }

        /// <summary>
        /// The getter hands out the live list, and the setter stores the caller's list as given.
        /// </summary>
        public List<int> ValidBaudRates{
            get{ return validBaudRates;}
            set{ validBaudRates = value;}
        }

        public bool OutputOnly{
            get{
                return this.outputOnlyLD5;
            }
            set{
                this.globalOutputOnlySet = true;
                this.outputOnlyLD5 = value;
                this.outputOnlyQC = value;
                this.outputOnlyMaint = value;
            }
        }
        public bool OutputOnlyLD5{
            get{
                return this.outputOnlyLD5;
            }
            set{
                this.outputOnlyLD5 = value;
                globalOutputOnlySet = false;
            }
        }
        public bool OutputOnlyQC{
            get{
                return this.outputOnlyQC;
            }
            set{
                this.outputOnlyQC = value;
                globalOutputOnlySet = false;
            }
        }
        public bool OutputOnlyMaint{
            get{
                return this.outputOnlyMaint;
            }
            set{
                this.outputOnlyMaint = value;
                globalOutputOnlySet = false;
            }
        }

        /// <summary>
        /// Continuing the baud rate example, after the per-port write XmlSerializer omits
        /// DefaultBaudRate and writes the LD5, QC and Maint values instead. When XML is read back,
        /// the order of the elements decides the final flag, because each setter overwrites it.
        /// </summary>
        public bool ShouldSerializeConfigurableOnce(){
        
            return globalConfigurableOnceSet;
        }
        public bool ShouldSerializeConfigurableOnceLD5(){
        
            return !globalConfigurableOnceSet;
        }
        public bool ShouldSerializeConfigurableOnceQC(){
        
            return !globalConfigurableOnceSet;
        }
        public bool ShouldSerializeConfigurableOnceMaint(){
        
            return !globalConfigurableOnceSet;
        }

        public bool ShouldSerializeDefaultBaudRate(){

            return globalDefaultBaudRateSet;
        }
        public bool ShouldSerializeDefaultBaudRateLD5(){

            return !globalDefaultBaudRateSet;
        }
        public bool ShouldSerializeDefaultBaudRateQC(){

            return !globalDefaultBaudRateSet;
        }
        public bool ShouldSerializeDefaultBaudRateMaint(){

            return !globalDefaultBaudRateSet;
        }

        /// <summary>
        /// Output-only makes the same choice, driven by globalOutputOnlySet.
        /// </summary>
        public bool ShouldSerializeOutputOnly(){
        
            return globalOutputOnlySet;
        }
        public bool ShouldSerializeOutputOnlyLD5(){
        
            return !globalOutputOnlySet;
        }
        public bool ShouldSerializeOutputOnlyQC(){
        
            return !globalOutputOnlySet;
        }
        public bool ShouldSerializeOutputOnlyMaint(){
        
            return !globalOutputOnlySet;
        }
    }
}
