/*
 * Shows a single On/Off field for the L-band antenna supply. The saved settings level is the
 * reference, not the live pin: the constructor preselects the option from it, and DataChanged
 * compares against it on every paint to enable Apply. Selecting Apply drives LBR_LNA_EN and stores
 * the new level. Selecting the field opens the popup list.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.GPIO;

namespace Lorlerix.Mmi.Lband.Config
{
	/// <summary>
	/// Switches the L-band antenna supply (LNA) on or off. Apply drives the LBR_LNA_EN pin and
	/// keeps the level in the settings, from which the Home menu sets the pin at start.
	/// </summary>
	public class ReceiverMenu : DataMenu
	{
		private FieldOptions antennaVoltageOptions;

		public ReceiverMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			Resource = new ResourceManager("Lorlerix.Mmi.Lband.Config.Receiver.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			antennaVoltageOptions = new FieldOptions(new string[] { "On", "Off" });
			antennaVoltageOptions.SelectedIndex = antennaVoltageOptions.IndexOf(IsOn() ? "On" : "Off");

			DataWidget.SetFieldNames(new string[] { LocaleGetString("AntennaVoltage") });
			// Apply starts disabled because the preselected choice matches the setting. OnPaint
			// enables it once the choice differs.
			DataWidget.ApplyButton.Enabled = false;
			DataWidget.Modifiable = true;
			DataWidget.FieldSelected += FieldSelected;
			PopupWidget.ParentSize = DataWidget.PageSize;
			PopupWidget.ParentLocation = DataWidget.PageLocation;
		}

		public override void CloseMenu()
		{
			// Detaches the handler added in the constructor before the base close runs.
			DataWidget.FieldSelected -= FieldSelected;
			base.CloseMenu();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DataWidget.ApplyButton.Enabled = DataChanged();
			DataWidget.ApplyButton.Dirty = true;

			DataWidget.SetFieldValue(0, antennaVoltageOptions.SelectedOption, true);

			DrawMenu();
			DataWidget.Draw();
			PopupWidget.Draw();
			OffScreen.Instance.DrawImage(e);
		}

		private void FieldSelected(object sender, EventArgs e)
		{
			if (DataWidget.ApplyButton.Selected)
			{
				// Pressing Apply with no change does nothing.
				if (DataChanged())
				{
					GpioNativeMethods.PIN_LEVEL_ENUM level = (antennaVoltageOptions.SelectedOption == "On") ?
						GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI : GpioNativeMethods.PIN_LEVEL_ENUM.PIN_LO;

					// The setting is written only when the pin call returns OK. After a failure,
					// DataChanged stays true and Apply remains enabled for another try.
					if (GpioNativeMethods.SetPinLevel(GpioNativeMethods.LD5_NETNAME.LBR_LNA_EN, level) == GpioNativeMethods.RETVAL.OK)
					{
						Mmi.Configuration.Settings.Instance.LBandAntennaVoltage = level;
					}
				}
			}
			else if (DataWidget.SelectedFieldIndex == 0)
			{
				// Editing starts on the options before they are handed to the popup, which opens
				// at the selected field's screen position.
				antennaVoltageOptions.StartEdit();
				PopupWidget.SetFieldOptions(antennaVoltageOptions);
				PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
				PopupWidget.Visible = true;
			}
		}

		private static bool IsOn()
		{
			// Any stored level other than PIN_HI counts as off.
			return Mmi.Configuration.Settings.Instance.LBandAntennaVoltage == GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI;
		}

		private bool DataChanged()
		{
			// Example: the setting is PIN_LO and the choice is "On", so true != false gives true
			// and Apply is enabled.
			return (antennaVoltageOptions.SelectedOption == "On") != IsOn();
		}
	}
}
