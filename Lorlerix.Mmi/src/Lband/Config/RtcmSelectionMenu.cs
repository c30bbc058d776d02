using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Lband.Config
{
	/// <summary>
	/// One button per RTCM stream of the demodulator; OK opens the reference station grid of that
	/// stream, where the stations sent on it are chosen.
	/// </summary>
	public class RtcmSelectionMenu : ButtonsPathMenu
	{
		private List<string> streamIDs;

		public RtcmSelectionMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			Resource = new ResourceManager("Lorlerix.Mmi.Lband.Config.RtcmSelection.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			streamIDs = new List<string>(LBandDriver.Instance.Demodulator.StreamIDs);

			SetButtons();
		}

		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			base.MenuKeyDown(sender, e);

			if (Buttons == null) return;

			if ((KEY)e.KeyCode == KEY.OK)
			{
				for (int i = 0; i < streamIDs.Count && i < Buttons.Count; i++)
				{
					if (Buttons[i].Selected)
					{
						MmiMenu menu = new ReferenceStationMenu(this, streamIDs[i]);
						menu.ShowMenu(this);
						Hide();
						break;
					}
				}
			}
		}

		private void SetButtons()
		{
			SetLastButton(streamIDs.Count);

			for (int i = 0; i < streamIDs.Count && i < Buttons.Count; i++)
			{
				Buttons[i].Text = streamIDs[i];
			}
		}
	}
}
