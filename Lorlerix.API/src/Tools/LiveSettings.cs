/*
 * Serves as the base class for settings objects kept in an XML file that save themselves when a
 * property changes. Construct builds an instance either by deserialising the file or by copying
 * same-named properties from a location provider. It then validates the instance and writes it
 * back, and only then turns on automatic saving, so setters run during loading don't save. Derived
 * classes call PropertyUpdated from their setters to save and raise SettingsChanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using IXMETRA;

namespace Lorlerix.API.Tools
{
    public class LiveSettings
    {
        /// <summary>
        /// Starts at the calling assembly's name plus ".cfg"; Construct replaces it with the
        /// provider's path.
        /// </summary>
        protected string settingsPath = DefaultSettingsPath;

        public LiveSettings()
        {
            AutomaticSave = false;
        }

        /// <summary>
        /// Hook for derived classes to correct loaded values; Construct calls it before the first
        /// save.
        /// </summary>
        public virtual void Validate()
        {

        }

        public void Save()
        {
            Utility.WriteToXML(SettingsPath, this);
        }

        public event EventHandler SettingsChanged;

        /// <summary>
        /// Excluded from the XML and false after construction, so property setters running while
        /// the file is deserialised do not write the file back.
        /// </summary>
        [XmlIgnore]
        public bool AutomaticSave { get; set; }

        /// <summary>
        /// Saves only when the path really changes; setting the same path again writes nothing.
        /// </summary>
        protected string SettingsPath
        {
            get { return settingsPath; }
            set
            {
                bool updated = settingsPath != value;
                settingsPath = value;
                if (updated) Save();
            }
        }

        protected void PropertyUpdated()
        {
            if (AutomaticSave) Save();

            // Copying the handler to a local first means an unsubscribe on another thread between
            // the null check and the call cannot cause a null reference.
            EventHandler settingsChanged = SettingsChanged;
            if (settingsChanged != null)
            {
                settingsChanged(this, EventArgs.Empty);
            }
        }

        private class BasicSettings : SettingsBase, ILiveSettingsLocation
        {
            public string LiveSettingsPath
            {
                get { return settingsPath; }
                set { settingsPath = value; }
            }
            private string settingsPath = Assembly.GetCallingAssembly().GetName().Name + ".cfg";
        }

        public static string DefaultSettingsPath
        {
            get { return Assembly.GetCallingAssembly().GetName().Name + ".cfg"; }
        }

        /// <summary>
        /// Uses BasicSettings as the provider, whose LiveSettingsPath defaults to the calling
        /// assembly's name plus ".cfg".
        /// </summary>
        public static LiveSettingsType Construct<LiveSettingsType>() where LiveSettingsType : LiveSettings, new()
        {
            return Construct<LiveSettingsType>(new BasicSettings());
        }

        /// <summary>
        /// Order matters: the file wins over the provider, and Validate runs before anything is
        /// written. Save is called explicitly because the SettingsPath setter saves only when the
        /// path differs. AutomaticSave is switched on last, so the setup steps don't each trigger a
        /// save.
        /// </summary>
        public static LiveSettingsType Construct<LiveSettingsType>(ILiveSettingsLocation locationProvider) where LiveSettingsType : LiveSettings, new()
        {
            LiveSettingsType config = default(LiveSettingsType);

            if (File.Exists(locationProvider.LiveSettingsPath))
            {
                config = LoadConfigurationFromFile<LiveSettingsType>(locationProvider.LiveSettingsPath);
            }

            // With no file, or a null from loading it, the object is built from the provider
            // instead.
            if (config == null)
            {
                config = LoadConfigurationFromProvider<LiveSettingsType>(locationProvider);
            }

            if (config == null)
            {
                throw new ArgumentException("Couldn't construct settings object", "locationProvider");
            }

            config.Validate();

            config.SettingsPath = locationProvider.LiveSettingsPath;

            config.Save();

            config.AutomaticSave = true;

            return config;
        }


        private static LiveSettingsType LoadConfigurationFromFile<LiveSettingsType>(string path)
        {
            return Utility.LoadFromXML<LiveSettingsType>(path);

        }
        /// <summary>
        /// Copies each public instance property of the provider whose name and exact type match one
        /// on the settings type; all other properties keep the values new() gave them. Example: a
        /// provider's string LiveSettingsPath is copied only if the settings type also has a public
        /// string LiveSettingsPath.
        /// </summary>
        private static LiveSettingsType LoadConfigurationFromProvider<LiveSettingsType>(object provider) where LiveSettingsType : LiveSettings, new()
        {
            LiveSettingsType config = new LiveSettingsType();

            PropertyInfo[] objProps = provider.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            Dictionary<string, PropertyInfo> objPropsByName = new Dictionary<string, PropertyInfo>();
            foreach (var prop in objProps) objPropsByName[prop.Name] = prop;
            PropertyInfo[] configProps = typeof(LiveSettingsType).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var prop in configProps)
            {
                if (objPropsByName.ContainsKey(prop.Name))
                {
                    PropertyInfo objProp = objPropsByName[prop.Name];
                    if (objProp.PropertyType == prop.PropertyType)
                        prop.SetValue(config, objProp.GetValue(provider, null), null);
                }
            }


            return config;
        }
    }
}
