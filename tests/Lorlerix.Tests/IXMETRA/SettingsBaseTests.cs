/*
 * Checks that SettingsBase still saves the other settings when one string property is null. It
 * points the base's static SysConfig field at a temporary file through reflection, then lets a new
 * settings object save itself there.
 */
using System;
using System.IO;
using System.Reflection;
using IXMETRA;
using Xunit;

namespace Lorlerix.Tests
{
    public class SettingsBaseTests
    {
        class NullSettings : SettingsBase
        {
            public string Name { get; set; }
            public int Port { get; set; }
            /// <summary>
            /// Port becomes 5, the value expected in the file, and Name is left null.
            /// </summary>
            public override void Initialise() { Port = 5; }
        }

        // A property holding null is saved as empty, and the other properties are saved with it.
        [Fact]
        public void SaveWritesTheOtherSettingsWhenOneIsNull()
        {
            // SysConfig is a non-public static field, so the test can reach it only through
            // reflection.
            FieldInfo config = typeof(SettingsBase).GetField("SysConfig", BindingFlags.NonPublic | BindingFlags.Static);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The path has no extension, and the saved file appears with ".config" added.
            config.SetValue(null, Activator.CreateInstance(config.FieldType, file));
            try
            {
                new NullSettings();     // nothing stored yet, so the constructor saves
                string text = File.ReadAllText(file + ".config");
                Assert.Contains("key=\"Port\" value=\"5\"", text);
                Assert.Contains("key=\"Name\" value=\"\"", text);
            }
            finally
            {
                // The field is set back to null so that no later test writes to the deleted file.
                config.SetValue(null, null);
                File.Delete(file + ".config");
            }
        }
    }
}
