/*
 * Shows a read-only panel of the correction module's display name, firmware version and serial
 * number, read from the IalaDriver proxy each time the form paints. The proxy's channel and
 * display-name events only invalidate the form, so values are pulled at repaint time rather than
 * pushed. CloseMenu detaches both handlers before the base close runs.
 */
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using System;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Mmi.Iala.Status
{
    public class ModuleInfoMenu : DataMenu
    {
        public ModuleInfoMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Iala.Status.ModuleInfo.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            // The order of these names fixes the indexes 0, 1 and 2 that OnPaint writes to.
            DataWidget.SetFieldNames(new string[] { LocaleGetString("DisplayName"), LocaleGetString("FirmwareVersion"), LocaleGetString("SerialNumber") });
            DataWidget.Modifiable = false;

            IalaDriver.Instance.Proxy.ChannelChanged += new IndexedDataUpdateHandler(HandleChannelChanged);
            // CloseMenu can remove these with newly built delegates because C# delegates over the
            // same target and method compare equal.
            IalaDriver.Instance.Proxy.DisplayNameChanged += new DataUpdateHandler(HandleDisplayNameChanged);
        }

        void HandleDisplayNameChanged()
        {
            HandleInitialised(this, EventArgs.Empty);
        }

        public override void CloseMenu()
        {
            IalaDriver.Instance.Proxy.ChannelChanged -= new IndexedDataUpdateHandler(HandleChannelChanged);
            IalaDriver.Instance.Proxy.DisplayNameChanged -= new DataUpdateHandler(HandleDisplayNameChanged);

            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Formatting through "{0}" turns a null property value into an empty string instead of
            // throwing.
            DataWidget.SetFieldValue(0, string.Format("{0}", IalaDriver.Instance.Proxy.DisplayName), false);
            DataWidget.SetFieldValue(1, string.Format("{0}", IalaDriver.Instance.Proxy.FirmwareVersion), false);
            DataWidget.SetFieldValue(2, string.Format("{0}", IalaDriver.Instance.Proxy.SerialNumber), false);

            DrawMenu();
            DataWidget.Draw();

            OffScreen.Instance.DrawImage(e);
        }

        private void HandleChannelChanged(int index)
        {
            Invalidate();
        }

        private void HandleInitialised(object sender, EventArgs e)
        {
            Invalidate();
        }

    }

}
