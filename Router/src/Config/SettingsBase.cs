/*
 * Maps a settings subclass's public instance properties to key/value entries in one Configuration
 * file shared by every instance. The first construction picks the file path, and each constructor
 * then runs Initialise for defaults before LoadAll overwrites them from the file. If any property
 * could not be loaded, Save writes all current values back, so a missing or incomplete file gets
 * filled in. Load and save both derive each key from the property name with
 * Utility.RemoveCamelCase, so the keys they use match.
 */
using System;
using System.IO;
using System.Reflection;

namespace Router.Config
{
    /// <summary>
    /// A settings class with dynamic properties
    /// </summary>
    public class SettingsBase
    {
        #region Members

        private static Configuration config;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SettingsBase()
        {
            // The field is static, so the path picked by the first instance is reused by all later
            // ones, including those of other subclasses.
            if (config == null)
            {
                Module module = Assembly.GetCallingAssembly().ManifestModule;
                string tmpPath = module.FullyQualifiedName;
                // For a module at \App\Router.exe this gives \App\config\Router.exe, and
                // Configuration then appends ".config", giving \App\config\Router.exe.config.
                string folder = Path.Combine(Path.GetDirectoryName(tmpPath), "config");
                string fileName = Path.GetFileName(tmpPath);
                string cfgPath = Path.Combine(folder, fileName);

                config = Configuration.Create(cfgPath);
            }

            Initialise();

            // LoadAll returns false when the file is absent or when any property is missing or
            // fails to parse.
            if (!LoadAll())
            {
                Save();
            }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Initialisation of values
        /// </summary>
        public virtual void Initialise()
        {

        }

        /// <summary>
        /// Load properties from config file
        /// </summary>
        /// <returns>Success flag</returns>
        public bool LoadAll()
        {
            Type t = this.GetType();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;

            PropertyInfo[] properties = t.GetProperties(flags);

            int setCount = 0;
            foreach (PropertyInfo p in properties)
            {
                string key = Utility.RemoveCamelCase(p.Name, '_');

                // The AppSettings indexer returns null for a missing key, so missing entries are
                // skipped here rather than throwing.
                if (config.AppSettings[key] != null)
                {
                    string valStr = config.AppSettings[key];

                    if (p.PropertyType == typeof(string))
                    {
                        p.SetValue(this, valStr, null);
                        setCount++;
                    }
                    else if (p.PropertyType == typeof(int))
                    {
                        try
                        {
                            int val = Int32.Parse(valStr);
                            p.SetValue(this, val, null);
                            setCount++;
                        }
                        catch (Exception) { }
                    }
                    else if (p.PropertyType == typeof(double))
                    {
                        try
                        {
                            double val = Double.Parse(valStr);
                            p.SetValue(this, val, null);
                            setCount++;
                        }
                        catch (Exception) { }
                    }
                    else if (p.PropertyType == typeof(bool))
                    {
                        try
                        {
                            bool val = Boolean.Parse(valStr);
                            p.SetValue(this, val, null);
                            setCount++;
                        }
                        catch (Exception) { }
                    }
                    else if (p.PropertyType.BaseType == typeof(Enum))
                    {
                        try
                        {
                            object obj = Enum.Parse(p.PropertyType, valStr, true);
                            p.SetValue(this, obj, null);
                            setCount++;
                        }
                        catch (Exception) { }
                    }
                }
            }

            // A property of a type not handled above never counts, so any such property makes this
            // false and triggers a Save on every construction.
            return (setCount == properties.Length);
        }

        /// <summary>
        /// Saves all properties to configuration file
        /// </summary>
        public void Save()
        {
            try
            {
                Type t = this.GetType();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;

                PropertyInfo[] properties = t.GetProperties(flags);
                foreach (PropertyInfo p in properties)
                {
                    string key = Utility.RemoveCamelCase(p.Name, '_');
                    // A null property value makes ToString throw, and the outer catch then drops
                    // the whole save, including config.Save.
                    object val = p.GetValue(this, null);
                    string valStr = val.ToString();

                    // Add throws on a duplicate key, so existing keys are updated through the
                    // indexer instead.
                    if (config.AppSettings[key] == null)
                    {
                        config.AppSettings.Add(key, valStr);
                    }
                    else
                    {
                        config.AppSettings[key] = valStr;
                    }
                }

                // This writes the file, creating the config folder first if it is missing.
                config.Save();
            }
            catch (Exception) { }
        }

        #endregion Methods

    }
}
