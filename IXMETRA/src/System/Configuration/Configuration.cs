/*
 * Keeps string settings in a dictionary and stores them in an XML file named by the given base
 * name plus ".config". The file has a configuration root holding an appSettings element with add
 * entries that carry key and value attributes. Construction loads the file at once. If the file is
 * missing, unreadable, or lacks that root or an appSettings element, the settings start empty.
 * Save writes them back and replaces the file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace System.Configuration
{
public class SettingsList 
{
    private Dictionary<string, string> settings;

    public SettingsList()
    {
        settings = new Dictionary<string, string>();
    }

    public string this [string str] {
        get {
            // A missing or null key reads as null because the exception is caught. Setting with a
            // null key is silently ignored, and setting an existing key overwrites it.
            try {
                return settings[str];
            }
            catch (Exception) {
                return null;
            }
        }
        set {
            try {
                settings[str] = value;
            }
            catch (Exception) {
            }
        }
    }

    public void Add(string name, string value)
    {
        // Unlike the indexer, this throws when the key already exists.
        settings.Add(name, value);
    }

    public void WriteTo(XmlNode node)
    {
        XmlDocument doc = node.OwnerDocument;
        Dictionary<string, string>.KeyCollection keys = 
              settings.Keys;
        XmlNode newNode;
        XmlAttribute attr;
        // One add element for each entry, in the dictionary's enumeration order.
        foreach (string key in keys) {
            newNode = doc.CreateNode(XmlNodeType.Element,
                                     "add", "");
            attr = doc.CreateAttribute("key");
            attr.Value = key;
            newNode.Attributes.Append(attr);
            attr = doc.CreateAttribute("value");
            attr.Value = settings[key];
            newNode.Attributes.Append(attr);
            node.AppendChild(newNode);
        }
    }
} // class

public class AppSettingsSection
{
    private SettingsList settings;
    public AppSettingsSection()
    {
        settings = new SettingsList();
    }

    public SettingsList Settings
    {
        get { return settings; }
    }
} // class

public class Configuration
{
    private AppSettingsSection appSettings;
    private string fileName;

    public Configuration(string _fileName)
    {
        fileName = _fileName;
        appSettings = new AppSettingsSection();
        Load();
    }

    public AppSettingsSection AppSettings
    {
        get { return appSettings; }
    }

    public static Configuration Create(string fileName)
    {
        return new Configuration(fileName);
    }

    public void Save()
    {
// The whole document is rebuilt from the settings, so any other content in an existing file is not
// kept.
string path = String.Format("{0}.config", fileName);
        XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        writer.WriteStartDocument();

        XmlDocument doc = new XmlDocument();
        XmlElement docRoot = doc.CreateElement("configuration");
        doc.AppendChild(docRoot);
        XmlNode appSettingsNode = doc.CreateNode(XmlNodeType.Element,
                                     "appSettings", "");
        doc.DocumentElement.AppendChild(appSettingsNode);
        appSettings.Settings.WriteTo(appSettingsNode);

        doc.WriteTo(writer);
        writer.Close();
    }

    private bool Load()
    {
        string path = String.Format("{0}.config", fileName);
        XmlDocument doc = new XmlDocument();
        // With no resolver, loading fetches no external resources such as referenced DTDs.
        doc.XmlResolver = null;
        try {
            doc.Load(path);
        }
        catch (Exception) {
            return false;
        }

        XmlElement root = doc.DocumentElement;
        if (root.Name != "configuration") {
            return false;
        }

        XmlNodeList appSettingsSections =
               doc.GetElementsByTagName("appSettings", "");
        if (appSettingsSections.Count < 1) {
            return false;
        }
        // Collects add elements from the whole document, not only those inside appSettings, and
        // skips any entry that lacks either attribute.
        XmlNodeList addNodes =
               doc.GetElementsByTagName("add");
        foreach (XmlNode node in addNodes) {
            XmlNode keyNode = node.Attributes.GetNamedItem("key");
            XmlNode valueNode = node.Attributes.GetNamedItem("value");
            if (keyNode != null && valueNode != null) {
                // A repeated key replaces the earlier value.
                appSettings.Settings[keyNode.InnerText] =
                                          valueNode.InnerText;
            }
        }
        return true;
    }
} // class

} // namespace
