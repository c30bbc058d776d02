using Lorlerix.LD5.Common;
using Microsoft.Win32;
using Xunit;

namespace Lorlerix.Tests
{
    // Uses Mono's file registry (MONO_REGISTRY_PATH, else Mono's default folder) and puts the
    // value back afterwards.
    [Collection("Registry")]
    public class HardwareVariantTests
    {
        // Mono drops every open handle of a key when one of them is closed, so each change is
        // written out and closed before Load opens the key.
        static object Store(object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(HardwareVariant.LORLERIX_REGISTRY_KEY))
            {
                object before = key.GetValue("hardware_configuration");
                if (value == null) key.DeleteValue("hardware_configuration", false);
                else key.SetValue("hardware_configuration", value);
                key.Flush();
                return before;
            }
        }

        [Theory]
        [InlineData("MFBeacon_Mod1", HardwareConfiguration.MFBeacon_Mod1, true, true)]
        [InlineData("StandardIALAStatus", HardwareConfiguration.StandardIALAStatus, true, true)]
        [InlineData("nonsense", HardwareConfiguration.Basic, false, false)]
        public void LoadReadsStoredConfiguration(string stored, HardwareConfiguration expected, bool mf, bool gnss)
        {
            object before = Store(stored);
            try
            {
                HardwareVariant.Load();

                Assert.Equal(expected, HardwareVariant.Configuration);
                Assert.Equal(mf, HardwareVariant.MFPresent);
                Assert.Equal(gnss, HardwareVariant.GnssPresent);
            }
            finally
            {
                Store(before);
            }
        }
    }
}
