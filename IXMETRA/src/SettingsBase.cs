/*
 * Binds the public instance properties of a derived settings class to entries in one configuration
 * file shared by every instance. A constructor opens that file once into the static SysConfig and
 * calls the virtual Initialise to set defaults. It then calls LoadAll to overwrite each property
 * from its stored text. If any property was not loaded, Save writes the full current set back, so
 * the file gains the missing keys. The static helpers build install-relative paths and pull fields
 * out of comma-separated parameter strings.
 */
namespace IXMETRA
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;

    public class SettingsBase
    {
        /// <summary>
        /// Opened by whichever constructor runs first; later instances reuse it even when they come
        /// from another assembly or pass another file name.
        /// </summary>
        private static Configuration SysConfig;
        private static string TheInstallDir;

        public SettingsBase()
        {
            // The configuration is tied to the calling assembly's module path, so the first caller
            // fixes which file every settings object reads.
            if (SysConfig == null)
            {
                Module manifestModule = Assembly.GetCallingAssembly().ManifestModule;
                string fileName = manifestModule.FullyQualifiedName;
                SysConfig = Configuration.Create(fileName);
            }
            // Initialise runs before LoadAll, so its values are defaults that survive for any key
            // that is missing or fails to parse. As a virtual call from the base constructor, it
            // runs before the derived constructor body.
            this.Initialise();
            if (!this.LoadAll())
            {
                this.Save();
            }
        }

        public SettingsBase(string filename)
        {
            if (SysConfig == null)
            {
                string actual = Assembly.GetCallingAssembly().ManifestModule.FullyQualifiedName;
                // Keeps the directory part with its trailing backslash: a module at C:\App\x.dll
                // with filename "Tool" gives C:\App\Tool.exe.
                int index = actual.LastIndexOf('\\');
                if (index < 0)
                {
                    actual = "\\";
                }
                else
                {
                    actual = actual.Substring(0, index + 1);
                }
                string fileName = Path.Combine(actual, filename + ".exe");
                SysConfig = Configuration.Create(fileName);
            }
            this.Initialise();
            if (!this.LoadAll())
            {
                this.Save();
            }
        }

        public virtual void Initialise()
        {
        }

        public bool LoadAll()
        {
            Type type = base.GetType();
            // LoadAll and Save walk the same property set, so each property maps to one key made
            // by Utility.RemoveCamelCase with an underscore.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            int loaded = 0;
            foreach (PropertyInfo info in properties)
            {
                string name = Utility.RemoveCamelCase(info.Name, '_');
                if (SysConfig.AppSettings.Settings[name] != null)
                {
                    string actual = SysConfig.AppSettings.Settings[name];
                    int intValue = 0;
                    double doubleValue = 0.0;
                    bool boolValue = false;
                    object enumValue = null;
                    // Only string, int, double, bool and enum properties are read. A value that
                    // fails to parse is skipped and leaves the Initialise value in place.
                    if (info.PropertyType == typeof(string))
                    {
                        info.SetValue(this, actual, null);
                        loaded++;
                    }
                    else if (info.PropertyType == typeof(int))
                    {
                        try
                        {
                            intValue = int.Parse(actual);
                            info.SetValue(this, intValue, null);
                            loaded++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (info.PropertyType == typeof(double))
                    {
                        try
                        {
                            doubleValue = double.Parse(actual);
                            info.SetValue(this, doubleValue, null);
                            loaded++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (info.PropertyType == typeof(bool))
                    {
                        try
                        {
                            boolValue = bool.Parse(actual);
                            info.SetValue(this, boolValue, null);
                            loaded++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (info.PropertyType.BaseType == typeof(Enum))
                    {
                        // Enums are recognised by their base type, and name matching ignores case.
                        try
                        {
                            enumValue = Enum.Parse(info.PropertyType, actual, true);
                            info.SetValue(this, enumValue, null);
                            loaded++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // True only when every property was set. A property of any other type, or any missing
            // or bad key, makes the constructors call Save.
            return (loaded == properties.Length);
        }

        public void Save()
        {
            // A null property value is written as an empty string. A failure to write the file is
            // dropped, since the constructors save and must not throw.
            try
            {
                Type type = base.GetType();
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo info in properties)
                {
                    string name = Utility.RemoveCamelCase(info.Name, '_');
                    string text = Convert.ToString(info.GetValue(this, null));
                    // Keys not yet in the file are added and existing ones are overwritten; the
                    // file is written once, after the loop.
                    if (SysConfig.AppSettings.Settings[name] == null)
                    {
                        SysConfig.AppSettings.Settings.Add(name, text);
                    }
                    else
                    {
                        SysConfig.AppSettings.Settings[name] = text;
                    }
                }
                SysConfig.Save();
            }
            catch (Exception)
            {
            }
        }

        public static string InstallPlus(string actual, string defValue)
        {
            // When actual is null or empty, the default is placed under InstallDir, with a
            // backslash added only if defValue lacks a leading one. Any non-empty actual is
            // returned as is.
            if (string.IsNullOrEmpty(actual))
            {
                if ((defValue.Length > 0) && (defValue[0] == '\\'))
                {
                    return (InstallDir + defValue);
                }
                return (InstallDir + @"\" + defValue);
            }
            return actual;
        }

        public static string SwitchFile(string path, string file)
        {
            // Replaces the part after the last backslash with file: C:\a\b.txt and c.ini give
            // C:\a\c.ini. A path with no backslash gives file alone, and a null or empty path is
            // returned unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                int index = path.LastIndexOf('\\');
                if (index < 0)
                {
                    return file;
                }
                return (path.Substring(0, index + 1) + file);
            }
            return path;
        }

        public static string InstallDir
        {
            get
            {
                // An unset or empty install directory becomes a single backslash on first read.
                if (string.IsNullOrEmpty(TheInstallDir))
                {
                    TheInstallDir = @"\";
                }
                return TheInstallDir;
            }
        }

        public static int GetIntParam(string _params, int index)
        {
            string[] parts = _params.Split(new char[] { ',' });
            int value = -1;
            int length = parts.Length;
            // Split always returns at least one element, so an index past the end is clamped to
            // the last field. For example, "5,7" with index 3 reads "7" and returns 7. A field
            // that does not parse as an int gives -1.
            if (length > 0)
            {
                if (index >= length)
                {
                    index = length - 1;
                }
                try
                {
                    value = int.Parse(parts[index]);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            return value;
        }

        public static string GetStringParam(string _params, int index)
        {
            string[] parts = _params.Split(new char[] { ',' });
            int length = parts.Length;
            if (length > 0)
            {
                if (index >= length)
                {
                    index = length - 1;
                }
            }
            else
            {
                return string.Empty;
            }
            // Fields are returned untrimmed: "a, b" with index 1 gives " b".
            return parts[index];
        }

        public static bool GetBoolParam(string _params, int index)
        {
            string[] parts = _params.Split(new char[] { ',' });
            int length = parts.Length;
            if (length > 0)
            {
                if (index >= length)
                {
                    index = length - 1;
                }
            }
            else
            {
                return false;
            }
            // The field is upper-cased but not trimmed, so "true" and "True" give true, while "
            // true" or "1" give false.
            return (parts[index].ToUpper() == "TRUE");
        }
    }
}
