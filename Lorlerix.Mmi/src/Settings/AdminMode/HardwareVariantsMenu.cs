using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.Settings;
namespace Lorlerix.Mmi.Settings.AdminMode
{
    /// <summary>
    /// The menu present when opting to change the active hardware.
    /// </summary>
    public class HardwareVariantsMenu : DataMenu
    {
        private FieldOptions hardwareVariantOptions;
        private VariantList variantList;

        /// <summary>
        /// The menu offers one field, the hardware variant, with choices read from the XML file at
        /// variantsPath. An empty list leaves index 0 selected with no options.
        /// </summary>
        public HardwareVariantsMenu(MmiMenu previousMenu, string variantsPath)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.SystemSoftware.Strings", Assembly.GetExecutingAssembly());
            this.SetName(LocaleGetString("HWName"));
            this.variantList = IXMETRA.Utility.LoadFromXML<VariantList>(variantsPath);
            string[] variantStrings = new string[this.variantList.Count];
            for (int i = 0; i < this.variantList.Count; i++)
            {
                variantStrings[i] = this.variantList.Variants[i].Title;
            }
            this.hardwareVariantOptions = new FieldOptions(variantStrings);
            this.hardwareVariantOptions.SelectedIndex = 0;
            this.DataWidget.SetFieldNames(new[]
            {
                LocaleGetString("HardwareVariant")
            });
            this.DataWidget.Modifiable = true;
            this.DataWidget.FieldSelected += FieldSelected;
            this.PopupWidget.ParentSize = this.DataWidget.PageSize;
            this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;
        }

        public override void CloseMenu()
        {
            this.DataWidget.FieldSelected -= FieldSelected;
            base.CloseMenu();
        }

        /// <summary>
        /// HOME and BACK are swallowed, so the menu can only be left through the apply button.
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            switch ((KEY)e.KeyCode)
            {
                case KEY.HOME:
                case KEY.BACK:
                    break;
                default:
                    base.MenuKeyDown(sender, e);
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Refreshes the field text from the current option on every paint so the field shows
            // the popup's choice after editing.
            this.DataWidget.SetFieldValue(0, this.hardwareVariantOptions.SelectedOption, true);
            this.DrawMenu();
            this.DataWidget.Draw();
            this.PopupWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        private void FieldSelected(object sender, EventArgs e)
        {
            if (this.DataWidget.ApplyButton.Selected)
            {
                if (this.variantList.Count == 0)
                {
                    // nothing to apply; go back to the previous menu
                    DelPath();
                    PreviousMenu.ShowMenu(this);
                    CloseMenu();
                    return;
                }
                var executable = this.variantList.Variants[this.hardwareVariantOptions.SelectedIndex].Executable;
                // Records the chosen variant's executable before closing and rebooting; the reboot
                // is what brings it into use.
                SystemSoftwareMenu.SetSoftwareUpdate(executable);
                Close(); // close this menu (menu manager will go back to the admin menu)
                try
                {
                    // Any failure to reboot is ignored, leaving the menu closed and the update
                    // recorded.
                    RebootNativeMethods.Reboot();
                }
                catch { };
            }
            else
            {
                if (this.DataWidget.SelectedFieldIndex == 0)
                {
                    this.PopupWidget.SetFieldOptions(this.hardwareVariantOptions);
                    this.hardwareVariantOptions.StartEdit();
                }
                this.PopupWidget.ScreenIndex = this.DataWidget.SelectedFieldScreenIndex;
                this.PopupWidget.Visible = true;
            }
        }
    }

    /// <summary>
    /// A list of software variants.
    /// </summary>
    public class VariantList
    {
        /// <summary>
        /// A software variant.
        /// </summary>
        public struct Variant
        {
            /// <summary>
            /// Gets or sets the firmware's filename without extensions.
            /// </summary>
            public string Executable { get; set; }

            /// <summary>
            /// Gets or sets a descriptive title of the variant.
            /// </summary>
            public string Title { get; set; }
        }

        /// <summary>
        /// Initializes a new, empty variant list.
        /// </summary>
        public VariantList()
        {
            this.Variants = new List<Variant>();
        }

        /// <summary>
        /// Gets the number of variants.
        /// </summary>
        public int Count
        {
            get { return this.Variants.Count; }
        }

        /// <summary>
        /// The variants in the list.
        /// </summary>
        public List<Variant> Variants;
    }
}
