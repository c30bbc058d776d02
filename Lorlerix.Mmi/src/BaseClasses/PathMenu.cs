/*
 * Abstract base for menus that keeps a breadcrumb path shared by every menu through static fields,
 * and draws a common header on each repaint. The header holds the L-band serial number, a UTC
 * clock, S and E status boxes, three signal-strength bars, and an optional second row with the
 * module name and menu title. Constructors subscribe to L-band status events and, except on
 * L-band-only hardware, to GNSS position events and UI timers; each handler only calls Invalidate,
 * so all drawing happens in DrawMenu through OnPaint. Key presses change the backlight and, when
 * there is a previous menu, unwind the menu chain for HOME or BACK. The first draw with valid
 * firmware strings also writes the card details to an XML file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Mmi.Proxies;
using Lorlerix.LD5.Common;
using static IXMETRA.Timer;
namespace Lorlerix.Mmi.BaseClasses
{
	public abstract class PathMenu : MmiMenu
	{
		#region Fields
		/// <summary>
		/// Breadcrumb of menu names joined by backslashes, shared by every PathMenu. AddPath
		/// appends a name, DelPath trims the last one, and HOME resets it to "Home".
		/// </summary>
		private static string menuPath = string.Empty;
		/// <summary>
		/// Static, so once any menu has written the card file, no menu writes it again.
		/// </summary>
		private static bool cardDetailsSaved = false;

        /// <summary>
        /// Recomputed on every DrawMenu call from the fix state and the system clock.
        /// </summary>
        private static string timeString = string.Empty;
        /// <summary>
        /// Starts true so the clock shows the mask until the first position arrives. Being static,
        /// a position received by any menu clears it for all of them.
        /// </summary>
        private static bool positionTimedOut = true;
		#region Constants

		#region Header bar Constants
		private const string cSyncStatusText		= "S";
		private const string cIdStatusText			= "E";
		/// <summary>
		/// Default x positions of the S box (70) and E box (110). The signal bars start 80 pixels
		/// past the S box, at 150.
		/// </summary>
		private const int cSyncStatusXPos			= 70;
		private const int cIdStatusXPos				= 110;
		private const int cSignalStrengthXPos		= cSyncStatusXPos + 80;
		private const int cSignalStrengthBarWidth	= 5;
        private const int cSignalStrengthBarGap     = 2;	
		/// <summary>
		/// Bars share this bottom edge: each bar is placed at y = 24 minus its height, so the 8, 12
		/// and 16 pixel bars sit at y 16, 12 and 8.
		/// </summary>
		private const int cSignalStrengthBottom		= 24;// -2 from bitmap height
		/// <summary>
		/// Extra right shift applied to the status boxes and bars when the serial string is exactly
		/// 8 characters long.
		/// </summary>
		private const int cSerial8Offset			= 35;
		#endregion


		/// <summary>
		/// Mask String to display when the position mode is NONE.
		/// </summary>
		private const string cTimeMask = "--:--:--";

		#endregion

		/// <summary>
		/// Depth counter: AddPath increments it and DelPath decrements it only when a segment is
		/// actually removed.
		/// </summary>
		private static int menuNumber;
		/// <summary>
		/// Drawn on the second header row followed by a colon when DrawPath is true.
		/// </summary>
		private static string moduleName;
		private bool disposed = false;
		private string titleString;
		private string pathString;

        /// <summary>
        /// Show the whole path or just title
        /// </summary>
        private bool drawPath;

		/// <summary>
		/// Refreshed from the demodulator on every draw; its length selects the header layout.
		/// </summary>
		private string lbandDeviceNumber;

		/// <summary>
		/// Properties for the header bar of the display.
		/// </summary>
		#region Header Bar Properties
		private Bitmap headerBitmap;
		private MmiButton buttonLBandDeviceNumber;
		private MmiButton buttonTime;
        private MmiButton buttonSyncStatus;
		private MmiButton buttonIdStatus;
		private MmiButton buttonSignalStrength1;
		private MmiButton buttonSignalStrength2;
		private MmiButton buttonSignalStrength3;
		private MmiButton buttonPath;
		private MmiButton buttonModule;
		private MmiButton buttonTitle;
		#endregion

		/// <summary>
		/// Last name passed to AddPath; drawn right after the module name.
		/// </summary>
		private string title;



		#endregion

		#region Constructors
		/// <summary>
		/// InitializeMenu builds the header buttons and hooks KeyDown, InitialisePageTick adds the
		/// position subscriptions, and the two L-band events repaint the S and E boxes. CloseMenu
		/// removes all of these.
		/// </summary>
		public PathMenu():base()
		{
			InitializeMenu();
            InitialisePageTick();

            // assign event handlers
            Proxies.LBandDriver.Instance.Demodulator.FrameSyncChanged += new DataUpdateHandler(LBandStatusChanged);
            Proxies.LBandDriver.Instance.Demodulator.AccessEnabledChanged += new DataUpdateHandler(LBandStatusChanged);

		}

		/// <summary>
		/// Same setup as the parameterless constructor, but keeps previousMenu so that BACK and
		/// HOME have somewhere to go.
		/// </summary>
		public PathMenu(MmiMenu previousMenu):base(previousMenu)
		{
			InitializeMenu();
            InitialisePageTick();

            // assign event handlers
            Proxies.LBandDriver.Instance.Demodulator.FrameSyncChanged += new DataUpdateHandler(LBandStatusChanged);
            Proxies.LBandDriver.Instance.Demodulator.AccessEnabledChanged += new DataUpdateHandler(LBandStatusChanged);
		}

        /// <summary>
        /// Setup for the position updates.
        /// </summary>
        private void InitialisePageTick()
        {
            // Subscribe to incoming position events if position-capable hardware is present
            if (HardwareVariant.Configuration != HardwareConfiguration.Lband)
            {
                // Position events and both timers are set up only when the hardware is not L-band
                // only. On L-band hardware the header is repainted only by L-band status changes
                // and other invalidations.
                Proxies.GnssDriver.Instance.GNSSDevice.Observation.PositionReceived += new PositionHandler(HandlePositionReceived);

                // Set timer to update to if NO position received for more than 5 seconds. Resets on position event.
                UI.SetToFireAfter(new EventHandler(OnPositionTimeout), TimeSpan.FromSeconds(5));

                // Set timer to update screen every second for refreshing all info texts. 
                UI.FireEvery(TimeSpan.FromSeconds(1), new EventHandler(HandleSystemClockUpdate));
            }
        }

        /// <summary>
        /// Read by DrawMenu to decide between the live time and the mask.
        /// </summary>
        public bool PositionTimedOut
        {
            get { return positionTimedOut; }
        }
		#endregion
		#region Properties
		public static String MenuPath
		{
			get {return menuPath;}
			set {menuPath = value;}
		}

		public static String ModuleName
		{
			get {return moduleName;}
			set {moduleName = value;}
		}

		public static int MenuNumber
		{
			get {return menuNumber;}
			set {menuNumber = value;}
		}

		/// <summary>
		/// True after InitializeMenu. When false, the header bitmap covers one row instead of two
		/// and the module and title row is not drawn.
		/// </summary>
		public bool DrawPath
		{
			get {return drawPath;}
			set {drawPath = value;}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Handlers are removed with new delegate instances; this works because delegate equality
		/// compares target and method. Subscriptions are dropped before base.CloseMenu and Dispose
		/// so that later events do not invalidate a disposed control.
		/// </summary>
		public override void CloseMenu()
		{
            // remove subscriptions
            Proxies.GnssDriver.Instance.GNSSDevice.Observation.PositionReceived -= new PositionHandler(HandlePositionReceived);
            UI.Remove(new EventHandler(HandleSystemClockUpdate));
            Proxies.LBandDriver.Instance.Demodulator.FrameSyncChanged -= new DataUpdateHandler(LBandStatusChanged);
            Proxies.LBandDriver.Instance.Demodulator.AccessEnabledChanged -= new DataUpdateHandler(LBandStatusChanged);
            this.KeyDown -= new KeyEventHandler(MenuKeyDown);

            // close UI
			base.CloseMenu();
			this.Dispose(true);
        }

		/// <summary>
		/// Add a path record for a sub menu
		/// </summary>
		/// <param name="newName"></param>
		public void AddPath(string newName)
		{
			// Example: menuPath "Home" and AddPath("Setup") give "Home\Setup", and menuNumber goes
			// up by one. Calling it twice with one name appends that name twice.
			title = newName;
			menuPath += @"\" + newName;
			menuNumber++;
		}
		/// <summary>
		/// Delete a path record when exiting a sub menu
		/// </summary>
		public void DelPath()
		{
			// Example: "Home\Setup\Radio" becomes "Home\Setup". If there is no backslash (-1) or
			// it is at index 0, nothing changes, so the first segment is never removed. The title
			// field is not restored.
			int pointer = menuPath.LastIndexOf('\\');
			if(pointer >0)
			{
				menuPath = menuPath.Substring(0,pointer);
				menuNumber--;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes child disposal run once, while base.Dispose is still called on every
			// call.
			if(!disposed)
			{
                if (headerBitmap != null)
                {
                    headerBitmap.Dispose();
                    headerBitmap = null;
                }
                if (buttonLBandDeviceNumber != null)
                {
                    buttonLBandDeviceNumber.Dispose();
                    buttonLBandDeviceNumber = null;
                }
                if (buttonTime != null)
                {
                    buttonTime.Dispose();
                    buttonTime = null;
                }
                if (buttonSyncStatus != null)
                {
                    buttonSyncStatus.Dispose();
                    buttonSyncStatus = null;
                }
                if (buttonIdStatus != null)
                {
                    buttonIdStatus.Dispose();
                    buttonIdStatus = null;
                }
                if (buttonSignalStrength1 != null)
                {
                    buttonSignalStrength1.Dispose();
                    buttonSignalStrength1 = null;
                }
                if (buttonSignalStrength2 != null)
                {
                    buttonSignalStrength2.Dispose();
                    buttonSignalStrength2 = null;
                }
                if (buttonSignalStrength3 != null)
                {
                    buttonSignalStrength3.Dispose();
                    buttonSignalStrength3 = null;
                }
                if (buttonPath != null)
                {
                    buttonPath.Dispose();
                    buttonPath = null;
                }
                if (buttonModule != null)
                {
                    buttonModule.Dispose();
                    buttonModule = null;
                }
                if (buttonTitle != null)
                {
                    buttonTitle.Dispose();
                    buttonTitle = null;
                }
                disposed = true;
            }
			base.Dispose(disposing);
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Sets the control name and pushes it onto the shared path, which also sets the title that
		/// the header draws.
		/// </summary>
		protected void SetName(string name)
		{
			base.Name = name;
            AddPath(name);

            titleString = name;
            pathString = MenuPath;
        }

		#region Menu Initialisation
		protected void InitializeMenu()
		{
			this.SuspendLayout();
			//
			// PathMenu
			//
			this.Name = "PathMenu";
			this.Text = "PathMenu";
			this.drawPath = true;

			// The matching removal is in CloseMenu; without it a closed menu would keep reacting
			// to keys.
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(MenuKeyDown);
			this.ResumeLayout(false);

			System.Resources.ResourceManager rm= new System.Resources.ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", System.Reflection.Assembly.GetExecutingAssembly());
			// Source image for the header background; DrawMenu stretches it to the full screen
			// width.
			headerBitmap = (Bitmap)rm.GetObject("darkgrey_panel");

            // L-band serial number in header menu.
			this.buttonLBandDeviceNumber = new MmiButton();
			this.buttonLBandDeviceNumber.Location = new Point(0, 0);
			this.buttonLBandDeviceNumber.FontSize = Style.Instance.SmallFontSize;
			this.buttonLBandDeviceNumber.TextAlign = MmiButton.Align.Left;
            // Initial text only; DrawMenu replaces it each time with the masked serial string.
            this.buttonLBandDeviceNumber.Text = Proxies.LBandDriver.Instance.Demodulator.SerialNumber;
			this.buttonLBandDeviceNumber.DrawUnselectedBorder = false;
            this.buttonLBandDeviceNumber.Fill = false;
            this.buttonLBandDeviceNumber.TransParent = true;

			this.buttonTime = new MmiButton();
			this.buttonTime.Location = new Point(210, 0);
			this.buttonTime.FontSize = Style.Instance.SmallFontSize;
			this.buttonTime.TextAlign = MmiButton.Align.Right;
			this.buttonTime.DrawUnselectedBorder = false;
            // Right-aligned box 110 pixels wide starting at x 210, so the time ends at x 320.
            this.buttonTime.Size = new Size(cIdStatusXPos, buttonTime.StandardHeight);
            this.buttonTime.Fill = false;
            this.buttonTime.TransParent = true;

			this.buttonSyncStatus = new MmiButton();
			// These locations are overwritten on every draw according to the serial length; the
			// values here apply only until the first paint.
			this.buttonSyncStatus.Location = new Point(cSyncStatusXPos, 0);
			this.buttonSyncStatus.FontSize = Style.Instance.SmallFontSize;
			this.buttonSyncStatus.TextAlign = MmiButton.Align.Centre;
            this.buttonSyncStatus.DrawUnselectedBorder = true;
            this.buttonSyncStatus.Size = new Size(30, this.buttonSyncStatus.StandardHeight);
            this.buttonSyncStatus.Fill = true;
            this.buttonSyncStatus.TransParent = false;
			this.buttonSyncStatus.Text = cSyncStatusText;

			this.buttonIdStatus = new MmiButton();
			this.buttonIdStatus.Location = new Point(cIdStatusXPos, 0);
			this.buttonIdStatus.FontSize = Style.Instance.SmallFontSize;
			this.buttonIdStatus.TextAlign = MmiButton.Align.Centre;
			this.buttonIdStatus.DrawUnselectedBorder = true;
            this.buttonIdStatus.Size = new Size(30, this.buttonIdStatus.StandardHeight);
            this.buttonIdStatus.Fill = true;
            this.buttonIdStatus.TransParent = false;
			this.buttonIdStatus.Text = cIdStatusText;
			
			this.buttonSignalStrength1 = new MmiButton();
			// The rising heights 8, 12 and 16 give the stepped signal icon. Its y position of 0 is
			// replaced in DrawMenu by the bottom-aligned position.
			this.buttonSignalStrength1.Location = new Point(cSignalStrengthXPos, 0);
			this.buttonSignalStrength1.FontSize = Style.Instance.SmallFontSize;
			this.buttonSignalStrength1.TextAlign = MmiButton.Align.Centre;
			this.buttonSignalStrength1.DrawUnselectedBorder = false;
            this.buttonSignalStrength1.Size = new Size(cSignalStrengthBarWidth, 8);
            this.buttonSignalStrength1.Fill = true;
            this.buttonSignalStrength1.TransParent = false;
			this.buttonSignalStrength1.Text = "";
	
			this.buttonSignalStrength2 = new MmiButton();
			// x = 150 + 5 + 2 = 157, and the third bar is at 164. DrawMenu recomputes both from
			// the first bar's x.
			this.buttonSignalStrength2.Location = new Point(cSignalStrengthXPos + cSignalStrengthBarWidth + cSignalStrengthBarGap, 0);
			this.buttonSignalStrength2.FontSize = Style.Instance.SmallFontSize;
			this.buttonSignalStrength2.TextAlign = MmiButton.Align.Centre;
			this.buttonSignalStrength2.DrawUnselectedBorder = false;
            this.buttonSignalStrength2.Size = new Size(cSignalStrengthBarWidth, 12);
            this.buttonSignalStrength2.Fill = true;
            this.buttonSignalStrength2.TransParent = false;
			this.buttonSignalStrength2.Text = "";

			this.buttonSignalStrength3 = new MmiButton();
			this.buttonSignalStrength3.Location = new Point(cSignalStrengthXPos + (2 * (cSignalStrengthBarWidth + cSignalStrengthBarGap)), 0);
			this.buttonSignalStrength3.FontSize = Style.Instance.SmallFontSize;
			this.buttonSignalStrength3.TextAlign = MmiButton.Align.Centre;
			this.buttonSignalStrength3.DrawUnselectedBorder = false;
            this.buttonSignalStrength3.Size = new Size(cSignalStrengthBarWidth, 16);
            this.buttonSignalStrength3.Fill = true;
            this.buttonSignalStrength3.TransParent = false;
			this.buttonSignalStrength3.Text = "";

			this.buttonPath = new MmiButton();
			this.buttonPath.FontSize = Style.Instance.SmallFontSize;
			this.buttonPath.TextAlign = MmiButton.Align.Left;
			this.buttonPath.DrawUnselectedBorder = false;
			this.buttonPath.Location = new Point(0, buttonPath.StandardHeight);
			this.buttonPath.Size = new Size(ScreenWidth, buttonPath.StandardHeight);
            this.buttonPath.Fill = false;
			
			this.buttonModule = new MmiButton();
			this.buttonModule.FontSize = Style.Instance.SmallFontSize;
			this.buttonModule.TextAlign = MmiButton.Align.Left;
			this.buttonModule.DrawUnselectedBorder = false;
			// On the second row at x 0. The title button is moved to the right of this button at
			// draw time.
			this.buttonModule.Location = new Point(0, buttonModule.StandardHeight);
            this.buttonModule.Fill = false;
            this.buttonTime.TransParent = true;
			
			this.buttonTitle = new MmiButton();
			this.buttonTitle.FontSize = Style.Instance.SmallFontSize;
			this.buttonTitle.TextAlign = MmiButton.Align.Left;
			this.buttonTitle.DrawUnselectedBorder = false;
			this.buttonTitle.Location = new Point(0, buttonTitle.StandardHeight);
            this.buttonTitle.Fill = false;
        }
		#endregion
        #endregion

        #region Private/Protected UI Update Methods

        /// <summary>
        /// Rescheduling the 5 second timer on every position means the timeout handler runs only
        /// after 5 seconds with no position events.
        /// </summary>
        protected virtual void HandlePositionReceived(IPosition position)
        {
            // Reset Position timeout attributes.
            positionTimedOut = false;
            UI.SetToFireAfter(new EventHandler(OnPositionTimeout), TimeSpan.FromSeconds(5));

            // The path menu does not receive page ticks, so trigger an invalidate on the event instead.
            Invalidate();
        }

        /// <summary>
        /// Position timeout timer event. The time display should now be masked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnPositionTimeout(object sender, EventArgs args)
        {
            // The clock is masked only if the receiver also reports no fix. A timeout while a fix
            // mode is still reported leaves the flag false.
            if (Proxies.GnssDriver.Instance.GNSSDevice.Position.FixInfo.Mode == PositionMode.None)
            {
                positionTimedOut = true;

                Invalidate();
            }
        }

        /// <summary>
        /// Invokes Invalidate (OnPaint) which refreshes the time display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void HandleSystemClockUpdate(object sender, EventArgs args)
        {
            Invalidate();
        }

        /// <summary>
        /// Raised for frame sync and access changes; repainting re-reads both flags for the S and E
        /// colours.
        /// </summary>
        protected virtual void LBandStatusChanged()
        {
            Invalidate();
        }

        #endregion

        #region Drawing and Rendering Event Handlers

        /// <summary>
        /// Leaving this empty stops the base background erase; DrawMenu clears the off-screen
        /// surface itself when RedrawAll is set.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
		{
			// draw menu - overridden to inhibit Windows background drawing (which causes flicker)
		}

		/// <summary>
		/// The paint arguments are not used: all drawing goes to the shared OffScreen surface.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
            DrawMenu();
		}


		/// <summary>
		/// Builds the header in a fixed order: clock text, shortened path, background, layout of
		/// the status row, the buttons, and the optional module and title row. Card details are
		/// saved last.
		/// </summary>
		protected void DrawMenu()
		{
			//Strings		
			if (HardwareVariant.Configuration != HardwareConfiguration.Lband)
			{
                // The displayed value is the system UTC clock after Time.CheckTime has been given
                // the GNSS UTC time, not the GNSS time itself. Format example: 14:05:09.
                if (!PositionTimedOut && Proxies.GnssDriver.Instance.GNSSDevice.Position.FixInfo.Mode != PositionMode.None)
                {
                    // Checks whether the Current System Time is VOP-synchronised with the GPS Time.
                    Time.CheckTime(Proxies.GnssDriver.Instance.GNSSDevice.Position.FixInfo.UTCTime);
                    timeString = string.Format("{0:HH:mm:ss}", DateTime.UtcNow);
                }
                else
                {
                    timeString = cTimeMask;
                }
			}
			else
			{
				// On L-band-only hardware the time button is drawn with empty text.
				timeString = string.Empty;
			}
	
			// Example: if "Home\Setup\Radio" is too wide, the text up to the first backslash is
			// dropped, giving "...?Setup\Radio", then "...?Radio". Using '?' instead of a
			// backslash keeps the prefix from being the next cut point. The loop stops when no
			// backslash remains, even if the text is still too wide.
			string tempPath = menuPath;				
			using (Font font = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
			{
				while (OffScreen.Instance.MmiMeasureString(tempPath, font).Width > ScreenWidth)
				{
					int pointer = tempPath.IndexOf('\\');
					if (pointer < 0)
					{
						break;
					}
					tempPath = tempPath.Substring(pointer +1);
					tempPath = "...?" + tempPath;
				}
			}

			// Turns the placeholder into a real separator, so the example becomes "...\Radio".
			tempPath = tempPath.Replace('?', '\\');
			
			// The background and header bitmap are painted only when a full redraw is requested;
			// the buttons below are redrawn on every call.
			if (OffScreen.Instance.RedrawAll)
			{
				OffScreen.Instance.Gx.Clear(Style.Instance.GetBackgroundColor());

				// Line 1
				if (drawPath)
				{
					OffScreen.Instance.Gx.DrawImage(headerBitmap, new Rectangle(0, 0, ScreenWidth, buttonTime.StandardHeight * 2),
						new Rectangle(0, 0, headerBitmap.Width, headerBitmap.Height), GraphicsUnit.Pixel);
				}
				else
				{
					OffScreen.Instance.Gx.DrawImage(headerBitmap, new Rectangle(0, 0, ScreenWidth, buttonTime.StandardHeight),
						new Rectangle(0, 0, headerBitmap.Width, headerBitmap.Height), GraphicsUnit.Pixel);
				}
			}

            lbandDeviceNumber = GetLBandDeviceNumberString();
            // A serial string of exactly 8 characters moves the boxes and bars 35 pixels right, to
            // x 105, 145 and 185. The "-----" mask, with 5 characters, keeps the default
            // positions.
            if (lbandDeviceNumber.Length != 8)
            {
                buttonSyncStatus.Location = new Point(cSyncStatusXPos, 0);
                buttonIdStatus.Location = new Point(cIdStatusXPos, 0);
                buttonSignalStrength1.Location = new Point(cSignalStrengthXPos, (cSignalStrengthBottom - buttonSignalStrength1.Height));
            }
            else
            {
                buttonSyncStatus.Location = new Point(cSyncStatusXPos + cSerial8Offset, 0);
                buttonIdStatus.Location = new Point(cIdStatusXPos + cSerial8Offset, 0);
                buttonSignalStrength1.Location = new Point(cSignalStrengthXPos + cSerial8Offset, (cSignalStrengthBottom - buttonSignalStrength1.Height));
            }

            // Bars 2 and 3 follow bar 1 at steps of width plus gap (7 pixels) and are
            // bottom-aligned on cSignalStrengthBottom.
            buttonSignalStrength2.Location = new Point(buttonSignalStrength1.Location.X + (buttonSignalStrength1.Width + cSignalStrengthBarGap), (cSignalStrengthBottom - buttonSignalStrength2.Height));
            buttonSignalStrength3.Location = new Point(buttonSignalStrength2.Location.X + (buttonSignalStrength2.Width + cSignalStrengthBarGap), (cSignalStrengthBottom - buttonSignalStrength3.Height));

            buttonLBandDeviceNumber.Text = lbandDeviceNumber;
            buttonLBandDeviceNumber.Draw();
            
			buttonTime.Text = timeString;
			buttonTime.Draw();

            // Set text colour on the S button.
            buttonSyncStatus.BackgroundColor = GetSyncStatusButtonTextColour;
            buttonSyncStatus.Draw();
            
            // Set text colour on the E button.
            buttonIdStatus.BackgroundColor = GetIdStatusButtonTextColour;
            buttonIdStatus.Draw();

            // Each bar gets a colour delegate chosen from the active channel's signal-to-noise
            // ratio; see GetColourDelegateForSignalStrength.
            buttonSignalStrength1.BackgroundColor = GetColourDelegateForSignalStrength(1);
            buttonSignalStrength1.Draw();

            buttonSignalStrength2.BackgroundColor = GetColourDelegateForSignalStrength(2);
            buttonSignalStrength2.Draw();

            buttonSignalStrength3.BackgroundColor = GetColourDelegateForSignalStrength(3);
            buttonSignalStrength3.Draw();

			// Line 2
			if (drawPath)
			{
				// The title is placed right after the module button's width, so both share the
				// second row.
				buttonModule.Text = moduleName + @":";
				buttonModule.Draw();

				// Line 3
				Point p = buttonModule.Location;
				p.X += buttonModule.Width;
				buttonTitle.Location = p;
				buttonTitle.Text = title;
				buttonTitle.Draw();
			}
            
			// Save off the oem card information.
			if(!cardDetailsSaved)
			{
				// Tried on every draw until a write succeeds; each early return in SaveCardDetails
				// leaves the flag false, so the next paint tries again.
				SaveCardDetails();
			}
		}	
        
		/// <summary>
		/// Writes an OEM-CARDS root with one OEM-CARD element per card: L-band always, GNSS when
		/// GnssPresent is set, and MF when MFPresent is set. All attribute values are trimmed. Any
		/// exception is rethrown unchanged, so it leaves DrawMenu and the paint call.
		/// </summary>
		private void SaveCardDetails()
		{
			// Make sure the firmware strings are valid before we attempt to write to the XML file.
			try
			{
				// Trim is called on the returned string, so a null firmware string raises
				// NullReferenceException here rather than being treated as empty.
				if(string.IsNullOrEmpty(Proxies.LBandDriver.Instance.Demodulator.FirmwareVersion.Trim()))
				{
					// l-band firmware version is invalid - return.
					return;
				}

				// The GNSS firmware is checked only when the hardware is not L-band only, while
				// the GNSS element below depends on GnssPresent.
				if (Lorlerix.LD5.Common.HardwareVariant.Configuration != HardwareConfiguration.Lband)
                {
					if (string.IsNullOrEmpty(Proxies.GnssDriver.Instance.GNSSDevice.Module.FirmwareVersion.Trim()))
					{
						// gps firmware version is invalid - return.
						return;
					}
				}

				string filePath = null;
				filePath = @"\Application\Lorlerix\config";
				
				filePath += @"\FirmwareDetails.XML";

                System.Xml.XmlWriterSettings xmlSettings = new System.Xml.XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.IndentChars = "  ";
                // XmlWriter.Create with a path creates the file or overwrites an existing one, so
                // each write replaces the earlier contents.
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filePath, xmlSettings))
                {

                    // Write the "Root" element
                    xmlWriter.WriteStartElement("OEM-CARDS");

                    // Write the L-band card sub-section.
                    xmlWriter.WriteStartElement("OEM-CARD");
                    // Only the L-band card also records a DecoderVersion attribute.
                    xmlWriter.WriteAttributeString("CardType", "LBAND");
                    xmlWriter.WriteAttributeString("CardName", Proxies.LBandDriver.Instance.Demodulator.DisplayName.Trim());
                    xmlWriter.WriteAttributeString("SerialNumber", Proxies.LBandDriver.Instance.Demodulator.SerialNumber.Trim());
                    xmlWriter.WriteAttributeString("FirmwareVersion", Proxies.LBandDriver.Instance.Demodulator.FirmwareVersion.Trim());
                    xmlWriter.WriteAttributeString("BootloaderVersion", Proxies.LBandDriver.Instance.Demodulator.BootloaderVersion.Trim());
                    xmlWriter.WriteAttributeString("DecoderVersion", Proxies.LBandDriver.Instance.Demodulator.DecoderVersion.Trim());
                    xmlWriter.WriteEndElement();

                    if (Lorlerix.LD5.Common.HardwareVariant.GnssPresent)
                    {
                        // Write the GNSS card sub-section.
                        xmlWriter.WriteStartElement("OEM-CARD");
                        xmlWriter.WriteAttributeString("CardType", "GNSS");
                        xmlWriter.WriteAttributeString("CardName", Proxies.GnssDriver.Instance.GNSSDevice.Module.DisplayName.Trim());
                        xmlWriter.WriteAttributeString("SerialNumber", Proxies.GnssDriver.Instance.GNSSDevice.Module.SerialNumber.Trim());
                        xmlWriter.WriteAttributeString("FirmwareVersion", Proxies.GnssDriver.Instance.GNSSDevice.Module.FirmwareVersion.Trim());
                        xmlWriter.WriteAttributeString("BootloaderVersion", Proxies.GnssDriver.Instance.GNSSDevice.Module.BootloaderVersion.Trim());
                        xmlWriter.WriteEndElement();
                    }

                    if (Lorlerix.LD5.Common.HardwareVariant.MFPresent)
                    {
                        // Write the MF card sub-section.
                        xmlWriter.WriteStartElement("OEM-CARD");
                        xmlWriter.WriteAttributeString("CardType", "MF");
                        xmlWriter.WriteAttributeString("CardName", Proxies.IalaDriver.Instance.Proxy.DisplayName.Trim());
                        xmlWriter.WriteAttributeString("SerialNumber", Proxies.IalaDriver.Instance.Proxy.SerialNumber.Trim());
                        xmlWriter.WriteAttributeString("FirmwareVersion", Proxies.IalaDriver.Instance.Proxy.FirmwareVersion.Trim());
                        xmlWriter.WriteAttributeString("BootloaderVersion", Proxies.IalaDriver.Instance.Proxy.BootloaderVersion.Trim());
                        xmlWriter.WriteEndElement();
                    }

                    // Write the close tag for the root element
                    xmlWriter.WriteEndElement();

                    xmlWriter.Flush();
                }
				// Set only after the writer has been flushed and disposed without an exception.
				cardDetailsSaved = true;
			}
			catch
			{
                throw;
            }
		}

        private Color GetSyncStatusButtonTextColour()
        {
            if (Proxies.LBandDriver.Instance.Demodulator.FrameSync)
                return Color.FromArgb(67, 161, 0);    // Includes alpha byte value used for dithering etc.
            else
                return Color.FromArgb(255, 4, 4);
        }

        /// <summary>
        /// Same green and red scheme as the S box, driven by the AccessEnabled flag.
        /// </summary>
        private Color GetIdStatusButtonTextColour()
        {
            if (Proxies.LBandDriver.Instance.Demodulator.AccessEnabled)
                return Color.FromArgb(67, 161, 0);    // Includes alpha byte value used for dithering etc.
            else
                return Color.FromArgb(255, 4, 4);
        }

        /// <summary>
        /// Middle abstraction of this functionality, for a given band. This first evaluates whether
        /// the supplied band number is valid or not, then returns the corresponding colouring should
        /// there not have been a channel object created in this menu.
        /// </summary> 
        /// <param name="band">The band to colour</param>
        /// <returns>The delegate that returns the colour for that band's button.</returns>
        private GetColorDelegate GetColourDelegateForSignalStrength(int band)
        {
            GetColorDelegate dgReturn = delegate() { return Color.DarkGray; };

            // Without an active channel, or for a band outside 1 to 3, the grey delegate is
            // returned before the SNR is read.
            if (Proxies.LBandDriver.Instance.Demodulator.ActiveChannel == null || band < 1 || band > 3)
                return dgReturn;

            double dSignalBand = Proxies.LBandDriver.Instance.Demodulator.ActiveChannel.SNRatio;

            if (dSignalBand < 32.5 && dSignalBand > 0)
            {
                if(band == 1)
                    return new GetColorDelegate(Style.Instance.GetButtonErrorColor);
                else
                    dgReturn = delegate() { return Color.DarkGray; };
            }
            else if (dSignalBand >= 32.5 && dSignalBand <= 36.5)
            {
                if (band <= 2)
                    return new GetColorDelegate(Style.Instance.GetButtonWarningColor);
                else
                    dgReturn = delegate() { return Color.DarkGray; };
            }
            else if (dSignalBand > 36.5)
                return new GetColorDelegate(Style.Instance.GetButtonGoodColor);

            return dgReturn;
        }

        /// <summary>
		/// Return the LBand serial number and if the returned string is invalid data, 
		/// just return the masking string of "-----"
		/// </summary>
		/// <returns></returns>
        private static string GetLBandDeviceNumberString()
        {
            string result = Proxies.LBandDriver.Instance.Demodulator.SerialNumber;

            if (!string.IsNullOrEmpty(result))
                return result;
            else
                return "-----";
        }
		#endregion

		#region Internal Methods
		/// <summary>
		/// Casts the key code to Keys and runs the same handler as a real key press, so backlight
		/// changes and navigation behave identically.
		/// </summary>
		internal void SendKeyPress(KEY keyPress)
		{
			this.MenuKeyDown(this,new KeyEventArgs((Keys)keyPress));
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The first switch runs for every menu. HOME and BACK are handled only when there is a
		/// previous menu, so the root menu ignores them. Every key ends by restarting the auto-dim
		/// countdown.
		/// </summary>
		protected virtual void MenuKeyDown(object sender, KeyEventArgs e) 
		{
			// Casting to byte keeps only the low 8 bits of the key data, so modifier flags are
			// dropped before the comparison.
			switch((KEY)(byte)e.KeyCode)
			{
				case (KEY.PLUS):
					Lorlerix.Mmi.Backlight.Backlight.Instance.Increase();
					break;

				case (KEY.MINUS):
					Lorlerix.Mmi.Backlight.Backlight.Instance.Decrease();				
					break;

				default:
					break;
			}
			if(PreviousMenu != null)
			{
				switch((KEY)(byte)e.KeyCode)
				{
					case (KEY.HOME):

						// Closes each menu between this one and the home menu, walking backwards
						// through PreviousMenu. The path is then reset to "Home", the home menu is
						// shown and made current, and this menu is closed last.
						MmiMenu next = PreviousMenu;
						while(next != MmiMenu.HomeMenu)
						{
							MmiMenu current = next;
							next = current.PreviousMenu;
							current.CloseMenu();
						}
						PathMenu.menuPath = "Home";
						MmiMenu.HomeMenu.ShowMenu(this);
						MmiMenu.thisMenu = MmiMenu.HomeMenu; 
						CloseMenu();
						break;

					case (KEY.BACK):
						// The path is trimmed before the previous menu is shown, so its header
						// paints the shorter breadcrumb.
						this.DelPath();
						PreviousMenu.ShowMenu(this);
						CloseMenu();
						break;

					default:
						break;
				}
			}
			Lorlerix.Mmi.Backlight.Backlight.Instance.ResetAutoDimCountdown();
		}
		#endregion

		public delegate string GetStringDelegate();
    }
}
