using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Microsoft.Win32;
using Xunit;

namespace Lorlerix.Tests.UsbMode
{
    // UsbModeMMI.exe as it runs: its Main on a thread of its own, Enter on its one screen. Uses
    // Mono's file registry (MONO_REGISTRY_PATH) and puts the value back; the reboot reaches the
    // coredll stand-in and savereg.exe (stubs/bin on LD_LIBRARY_PATH and PATH).
    [Collection("Registry")]
    public class UsbModeTests
    {
        const string UsbKey = @"Drivers\USB\FunctionDrivers";

        static void Store(object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UsbKey))
            {
                if (value == null) key.DeleteValue("DefaultClientDriver", false);
                else key.SetValue("DefaultClientDriver", value);
                key.Flush();
            }
        }

        [Fact]
        public void EnterSetsSerialClassAndReboots()
        {
            string dir = Path.Combine(Path.GetTempPath(), "usbmode-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string coredllLog = Path.Combine(dir, "coredll.log");
            Environment.SetEnvironmentVariable("COREDLL_LOG", coredllLog);
            Environment.SetEnvironmentVariable("SAVEREG_LOG", Path.Combine(dir, "savereg.log"));

            object before;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UsbKey))
                before = key.GetValue("DefaultClientDriver");
            // SetUsbMode writes only a key that is there: the unit has it, with the disk driver.
            Store("Mass_Storage_Class");

            MethodInfo main = typeof(Lorlerix.UsbModeMMI.Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var program = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
            try
            {
                program.Start();
                Form screen = null;
                for (int i = 0; i < 200 && screen == null; i++)
                {
                    var menu = MmiMenu.thisMenu as Lorlerix.UsbModeMMI.HomeMenu;
                    if (menu != null && menu.IsHandleCreated && menu.Visible)
                        screen = menu;
                    else
                        Thread.Sleep(50);
                }
                Assert.NotNull(screen);

                // Enter, delivered as Form.KeyDown delivers it, on the screen's own thread.
                MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                screen.Invoke(new Action(() => onKeyDown.Invoke(screen, new object[] { new KeyEventArgs(Keys.Enter) })));

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UsbKey))
                    Assert.Equal("Serial_Class", key.GetValue("DefaultClientDriver"));
                Assert.True(File.Exists(coredllLog), "no reboot reached coredll");
                Assert.Equal(new[] { "SetSystemPowerState (null) 8388608 0" }, File.ReadAllLines(coredllLog));

                screen.BeginInvoke(new Action(() => Application.ExitThread()));
                Assert.True(program.Join(5000), "Main did not return after its screen closed");
            }
            finally
            {
                Store(before);
                Directory.Delete(dir, true);
            }
        }
    }
}
