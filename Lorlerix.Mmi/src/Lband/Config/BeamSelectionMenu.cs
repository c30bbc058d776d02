/*
 * Builds one option per demodulator channel in channel index order, so an option's index is the
 * channel index written back on Apply. The demodulator's active-channel event only invalidates the
 * menu. Each paint works out again whether Apply is enabled and what the field shows, and
 * CloseMenu detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Lband.Config
{
	/// <summary>
	/// Chooses the L-band beam: the popup lists the demodulator's channels by name and Apply makes
	/// the chosen one the active channel. Apply stays disabled while the choice is the beam the
	/// demodulator reports as active, so it clears once the demodulator has switched.
	/// </summary>
	public class BeamSelectionMenu : DataMenu
	{
		private FieldOptions beamOptions;

		public BeamSelectionMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			Resource = new ResourceManager("Lorlerix.Mmi.Lband.Config.BeamSelection.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			IDemodulatorConfig demodulator = LBandDriver.Instance.Demodulator;
			List<string> beams = new List<string>();
			for (int i = 0; i < demodulator.ChannelCount; i++)
			{
				beams.Add(demodulator.GetChannel(i).Name);
			}
			beamOptions = new FieldOptions(beams.ToArray());
			// A negative active index leaves the options' default selection.
			if (demodulator.ActiveChannelIndex >= 0)
			{
				beamOptions.SelectedIndex = demodulator.ActiveChannelIndex;
			}

			DataWidget.SetFieldNames(new string[] { LocaleGetString("Beam") });
			DataWidget.ApplyButton.Enabled = false;
			DataWidget.Modifiable = true;
			DataWidget.FieldSelected += FieldSelected;
			// The popup takes the data widget's page size and location so that it opens over the
			// field.
			PopupWidget.ParentSize = DataWidget.PageSize;
			PopupWidget.ParentLocation = DataWidget.PageLocation;

			demodulator.ActiveChannelChanged += HandleActiveChannelChanged;
		}

		public override void CloseMenu()
		{
			LBandDriver.Instance.Demodulator.ActiveChannelChanged -= HandleActiveChannelChanged;
			DataWidget.FieldSelected -= FieldSelected;
			base.CloseMenu();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DataWidget.ApplyButton.Enabled = DataChanged();
			DataWidget.ApplyButton.Dirty = true;

			// With no channels the field shows "-" and the popup is never opened.
			DataWidget.SetFieldValue(0, beamOptions.Count > 0 ? beamOptions.SelectedOption : "-", beamOptions.Count > 0);

			DrawMenu();
			DataWidget.Draw();
			PopupWidget.Draw();
			OffScreen.Instance.DrawImage(e);
		}

		private void FieldSelected(object sender, EventArgs e)
		{
			if (DataWidget.ApplyButton.Selected)
			{
				if (DataChanged())
				{
					// Only the index is written here; the menu's state follows once the
					// demodulator reports the change and a repaint runs.
					LBandDriver.Instance.Demodulator.ActiveChannelIndex = beamOptions.SelectedIndex;
				}
			}
			else if (DataWidget.SelectedFieldIndex == 0 && beamOptions.Count > 0)
			{
				beamOptions.StartEdit();
				PopupWidget.SetFieldOptions(beamOptions);
				PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
				PopupWidget.Visible = true;
			}
		}

		private bool DataChanged()
		{
			// Returns false when there are no channels, so Apply stays disabled. Example: option 2
			// selected with channel 0 active gives true; once the demodulator reports 2 as active
			// it gives false again.
			return beamOptions.Count > 0 && beamOptions.SelectedIndex != LBandDriver.Instance.Demodulator.ActiveChannelIndex;
		}

		private void HandleActiveChannelChanged()
		{
			Invalidate();
		}
	}
}
