using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Router.Config
{
    /// <summary>
    /// Container for config settings extracted
    /// from file
    /// </summary>
    public class ConfigurationSettings
    {
        #region Members

        /// <summary>
        /// <key,value> pair for names and settings strings
        /// </summary>
        private Dictionary<string, string> settings;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ConfigurationSettings()
        {
            settings = new Dictionary<string, string>();
        }

        #endregion Constructor

        #region Accessors

        /// <summary>
        /// Access config settings via [] operator
        /// </summary>
        /// <param name="str">str, e.g. cfg["port"]</param>
        /// <returns>Reply as string</returns>
        public string this[string str]
        {
            get
            {
                try
                {
                    // A missing key throws inside the try and is returned as null, and callers
                    // rely on this as the absent marker.
                    return settings[str];
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    // Setting through the indexer both adds new keys and overwrites existing ones.
                    settings[str] = value;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Add a new <key,value> pair
        /// </summary>
        /// <param name="name">Name of property</param>
        /// <param name="value">Retrieved value</param>
        public void Add(string name, string value)
        {
            // Unlike the indexer, this throws on a duplicate key.
            settings.Add(name, value);
        }

        #endregion Accessors

        #region File I/O

        /// <summary>
        /// Write into an XmlNode
        /// </summary>
        /// <param name="node">Target node</param>
        public void WriteTo(XmlNode node)
        {
            XmlDocument doc = node.OwnerDocument;

            Dictionary<string, string>.KeyCollection keys = settings.Keys;

            foreach (string key in keys)
            {
                XmlNode setting = doc.CreateNode(XmlNodeType.Element, "add", "");

                XmlAttribute keyAttr = doc.CreateAttribute("key");
                keyAttr.Value = key;
                setting.Attributes.Append(keyAttr);

                XmlAttribute valAttr = doc.CreateAttribute("value");
                valAttr.Value = settings[key];
                setting.Attributes.Append(valAttr);

                node.AppendChild(setting);
            }
        }

        #endregion File I/O
    }

    /// <summary>
    /// A utility class to read and write
    /// configuration files based on the
    /// property names in the app.config file
    /// </summary>
    public class Configuration
    {
        #region Members

        /// <summary>
        /// Settings
        /// </summary>
        private ConfigurationSettings appSettings;

        /// <summary>
        /// File Name
        /// </summary>
        private string fileName;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="_fileName">Config file name</param>
        public Configuration(string _fileName)
        {
            fileName = _fileName;

            appSettings = new ConfigurationSettings();

            Load();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Settings interface
        /// </summary>
        public ConfigurationSettings AppSettings
        {
            get { return appSettings; }
        }

        #endregion Properties

        #region Static Methods

        /// <summary>
        /// Create a configuration based on the
        /// specified file name
        /// </summary>
        /// <param name="fileName">Config file name</param>
        /// <returns>Configuration</returns>
        public static Configuration Create(string fileName)
        {
            return new Configuration(fileName);
        }

        #endregion Static Methods

        #region File I/O

        /// <summary>
        /// Save the settings down to Xml
        /// </summary>
        public void Save()
        {
            // The ".config" suffix is added here and in Load, so the two always use the same path.
            string fname = String.Format("{0}.config", fileName);
            string dir = Path.GetDirectoryName(fname);
            if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The writer is not in a using block, so an exception before Close leaves the file
            // open.
            XmlTextWriter writer = new XmlTextWriter(fname, System.Text.Encoding.UTF8);

            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();

            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement("configuration");
            doc.AppendChild(root);

            XmlNode node = doc.CreateNode(XmlNodeType.Element, "appSettings", "");
            doc.DocumentElement.AppendChild(node);

            appSettings.WriteTo(node);

            doc.WriteTo(writer);
            writer.Close();
        }

        /// <summary>
        /// Load settings based on Configuration file
        /// </summary>
        /// <returns>Success</returns>
        private bool Load()
        {
            string fname = String.Format("{0}.config", fileName);

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities in the file are never fetched.
            doc.XmlResolver = null;
            try
            {
                doc.Load(fname);
            }
            catch (Exception)
            {
                // A missing or malformed file leaves the settings empty, and SettingsBase then
                // writes defaults.
                return false;
            }

            XmlElement root = doc.DocumentElement;
            if (root.Name != "configuration")
            {
                return false;
            }

            XmlNodeList nodeList = doc.GetElementsByTagName("appSettings", "");
            if (nodeList.Count < 1)
            {
                return false;
            }

            // This search covers the whole document, so any "add" element with key and value
            // attributes is loaded, even one outside appSettings.
            XmlNodeList settingList = doc.GetElementsByTagName("add");

            foreach (XmlNode node in settingList)
            {
                XmlNode key = node.Attributes.GetNamedItem("key");
                XmlNode value = node.Attributes.GetNamedItem("value");

                if (key != null && value != null)
                {
                    appSettings[key.InnerText] = value.InnerText;
                }
            }

            return true;
        }

        #endregion File I/O
    }
}
