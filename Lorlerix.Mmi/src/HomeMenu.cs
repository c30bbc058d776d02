/*
 * Runs the device's home screen: it powers the antenna feeds, builds one status button per fitted
 * receiver card plus a Setup button, and paints position and L-Band signal fields above them. Each
 * card button stays disabled until that card sends its first message, and is then coloured from
 * watchdog, status-monitor or SNR data. While the commissioning marker file is absent, the card
 * scripts run first and the MMI script waits for them, all counted in CurrentlyCommissioning.
 * CompleteCommissioning re-enables the UI, restores the selection and recreates the marker once
 * the count reaches zero and every fitted card has reported. Script progress arrives from worker
 * threads, so UI updates are marshalled with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using IXMETRA.IO;
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.LD5.Common;
using Lorlerix.Mmi.Backlight;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Configuration;
using Lorlerix.Mmi.GPIO;
using Lorlerix.Mmi.Iala;
using Lorlerix.Mmi.Proxies;
using Ionic.Zip;

namespace Lorlerix.Mmi
{
  public partial class HomeMenu : DataMenu
  {
    /// <summary>
    /// Commissioning runs at start-up whenever this file is absent; CompleteCommissioning recreates
    /// it as an empty file.
    /// </summary>
    public const string COMMISSIONING_MARKER_FILE = @"\Application\Lorlerix\config\Commission.date";

    /// <summary>
    /// SNR threshold for the MF button: a value must be strictly above 7 to turn the button green,
    /// so exactly 7.0 shows red.
    /// </summary>
    const double SnrMinLim = 7;

    /// <summary>
    /// Stays false until the IALA device first reports the operating mode held in the settings;
    /// until then IalaOperatingModeChanged pushes the settings value to the device instead of
    /// copying back.
    /// </summary>
    bool mfOperatingModeReceived = false;
    bool disposed = false;

    /// <summary>
    /// Button that was selected before commissioning began; SaveCurrentSelection sets it and
    /// RestoreCurrentSelection reselects it.
    /// </summary>
    MmiButton selectedButton = null;
    /// <summary>
    /// The GNSS and MF buttons stay null when HardwareVariant reports that card absent, so every
    /// use checks for null or goes through IsButtonActive.
    /// </summary>
    MmiButton buttonGnss = null;
    MmiButton buttonLband = null;
    MmiButton buttonMf = null;
    MmiButton buttonSetup = null;

    Commissioner mmiCommissioner = null;
    Commissioner oem6Commissioner = null;
    /// <summary>
    /// True from the start of the OEM6 script until OnOem6InitializeComplete; while it is set,
    /// UpdateButton keeps the GNSS button yellow.
    /// </summary>
    bool oem6Commissioning = false;
    Commissioner lbandCommissioner = null;
    Commissioner mfCommissioner = null;
    WatchDogMonitor gnssWatchDogMonitor = null;
    LBandStatusMonitor lbandStatusMonitor = null;
    CorrectionDeviceStatusMonitor mfStatusMonitor = null;

    /// <summary>
    /// Shared button images loaded once from the bitmap resources: red means fault or no data,
    /// green nominal, yellow busy or stale, black the idle Setup button.
    /// </summary>
    Bitmap redButton = null;
    Bitmap greenButton = null;
    Bitmap yellowButton = null;
    Bitmap blackButton = null;

    /// <summary>
    /// Number of commissioning scripts still outstanding. Each StartCommissioning* method raises it
    /// and each completion handler lowers it. Key input, the MMI script, the RTCM switch and
    /// constellation handling all wait while it is above zero.
    /// </summary>
    private int CurrentlyCommissioning;
    private Oem6OptionsMessageControl controlInstance;

    private ServerSocketDevice quantumLicenceSocket = null;

    Thread commissionThread = null;
    Thread LoggingThread = null;
    Thread nmeaFilterThread = null;

    /// <summary>
    /// Home Maunu Constructor.
    /// Uses the resouce manager to set all button text from the resources
    /// </summary>
    public HomeMenu()
      : base()
    {
      // Settings are applied first so the style and dimmer delay are in place before any button is
      // built or drawn.
      TopMost = true;
      EnableRestoreFocus(true);

      DrawPath = false;
      HideTaskBar.Instance.Hide();
      Cursor.Hide();

      Style.Instance.Day = Configuration.Settings.Instance.DayStyle;
      Backlight.Backlight.Instance.DimmerDelay = Configuration.Settings.Instance.DimmerDelay;

      MmiMenu.HomeMenu = this;
      SetName("Home");

      EventLogger.TheEventLog.ReportEvent("Test", "message", EventType.Error);

      // The L-Band LNA level is written only if the pin was first switched to output successfully.
      bool ret = GpioNativeMethods.SetPinDirection(GpioNativeMethods.LD5_NETNAME.LBR_LNA_EN, GpioNativeMethods.PIN_DIR_ENUM.DIR_OUT)
                  == GpioNativeMethods.RETVAL.OK;
      if (ret)
      {
        // Set the antenna power LNA/LBand
        ret = GpioNativeMethods.SetPinLevel(GpioNativeMethods.LD5_NETNAME.LBR_LNA_EN, Lorlerix.Mmi.Configuration.Settings.Instance.LBandAntennaVoltage)
                           == GpioNativeMethods.RETVAL.OK;
      }

      if (HardwareVariant.MFPresent)
      {
        ret = GpioNativeMethods.SetPinDirection(GpioNativeMethods.LD5_NETNAME.SBX_LNA_EN, GpioNativeMethods.PIN_DIR_ENUM.DIR_OUT)
                    == GpioNativeMethods.RETVAL.OK;
        if (ret)
        {
					// On these three configurations the MF LNA enable pin is always driven low,
					// and the MFAntennaVoltage setting is ignored.
					if (HardwareVariant.Configuration == HardwareConfiguration.LD520D || HardwareVariant.Configuration == HardwareConfiguration.LD524E || HardwareVariant.Configuration == HardwareConfiguration.LD524HR)
					{
						GpioNativeMethods.SetPinLevel(GpioNativeMethods.LD5_NETNAME.SBX_LNA_EN, GpioNativeMethods.PIN_LEVEL_ENUM.PIN_LO);
					}
					else
					{
						GpioNativeMethods.SetPinLevel(GpioNativeMethods.LD5_NETNAME.SBX_LNA_EN, Lorlerix.Mmi.Configuration.Settings.Instance.MFAntennaVoltage);
					}
        }
      }

      PathMenu.MenuPath = this.Name;

      Time.SetTimeZoneToUTC();

      // One manager reads the localised button captions and the other reads the button bitmaps.
      ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
      ResourceManager rmpB = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

      redButton = (Bitmap)(rmpB.GetObject("red_button"));
      greenButton = (Bitmap)(rmpB.GetObject("green_button"));
      yellowButton = (Bitmap)(rmpB.GetObject("yellow_button"));
      blackButton = (Bitmap)(rmpB.GetObject("black_button"));

      // The four buttons are 70 by 50 and share y 185, with x at 5, 85, 165 and 245, so their left
      // edges are 80 pixels apart. Each starts disabled.
      buttonLband = new MmiButton();
      buttonLband.Enabled = false;
      buttonLband.Location = new Point(5, 185);
      buttonLband.Size = new Size(70, 50);
      buttonLband.FontSize = Style.Instance.SmallFontSize;
      buttonLband.Text = rmp.GetString("LBand", CultureInfo.CurrentCulture);
      buttonLband.RegularBitmap = redButton;
      buttonLband.SelectedBitmap = redButton;
      buttonLband.TextAlign = MmiButton.Align.Centre;
      buttonLband.DrawUnselectedBorder = true;
      buttonLband.SelectedBorderWidth = 5;
      buttonLband.UnselectedBorderWidth = 2;
      // This one-shot handler enables the L-Band button when the demodulator produces its first
      // message.
      LBandDriver.Instance.Demodulator.MessageReceived += HandleFirstLBandMessageReceived;

      if (HardwareVariant.GnssPresent)
      {
        buttonGnss = new MmiButton();
        buttonGnss.Enabled = false;
        buttonGnss.Location = new Point(85, 185);
        buttonGnss.Size = new Size(70, 50);
        buttonGnss.FontSize = Style.Instance.SmallFontSize;
        buttonGnss.Text = rmp.GetString("GNSS", CultureInfo.CurrentCulture);
        buttonGnss.RegularBitmap = redButton;
        buttonGnss.SelectedBitmap = redButton;
        buttonGnss.TextAlign = MmiButton.Align.Centre;
        buttonGnss.DrawUnselectedBorder = true;
        buttonGnss.SelectedBorderWidth = 5;
        buttonGnss.UnselectedBorderWidth = 2;

        this.controlInstance = Oem6OptionsMessageControl.ControlInstance;        

        // The first GNSS message enables this button and may start OEM6 commissioning, through
        // HandleFirstGnssMessageReceived.
        GnssDriver.Instance.GNSSDevice.Device.MessageReceived += HandleFirstGnssMessageReceived;
      }

      if (HardwareVariant.MFPresent)
      {
        buttonMf = new MmiButton();
        buttonMf.Enabled = false;
        buttonMf.Location = new Point(165, 185);
        buttonMf.Size = new Size(70, 50);
        buttonMf.FontSize = Style.Instance.SmallFontSize;
        buttonMf.Text = rmp.GetString("MF", CultureInfo.CurrentCulture);
        buttonMf.RegularBitmap = redButton;
        buttonMf.SelectedBitmap = redButton;
        buttonMf.TextAlign = MmiButton.Align.Centre;
        buttonMf.DrawUnselectedBorder = true;
        buttonMf.SelectedBorderWidth = 5;
        buttonMf.UnselectedBorderWidth = 2;
        IalaDriver.Instance.Proxy.MessageReceived += HandleFirstIalaMessageReceived;
      }

      // Enables Setup after 10 seconds even if some card never reports; RunPostCardInitChecks
      // cancels it once commissioning starts.
      UI.SetToFireAfter(StartupTimeout, TimeSpan.FromSeconds(10));

      buttonSetup = new MmiButton();
      buttonSetup.Enabled = false;
      buttonSetup.Location = new Point(245, 185);
      buttonSetup.Size = new Size(70, 50);
      buttonSetup.FontSize = Style.Instance.SmallFontSize;
      buttonSetup.Text = rmp.GetString("Setup", CultureInfo.CurrentCulture);
      buttonSetup.RegularBitmap = blackButton;
      buttonSetup.SelectedBitmap = blackButton;
      buttonSetup.TextAlign = MmiButton.Align.Centre;
      buttonSetup.DrawUnselectedBorder = true;
      buttonSetup.SelectedBorderWidth = 5;
      buttonSetup.UnselectedBorderWidth = 2;

      // The field names must be set before the data widget's page size is copied into the popup's
      // parent size and location.
      SetFieldNames();
      DataWidget.Modifiable = false;
      PopupWidget.ParentSize = DataWidget.PageSize;
      PopupWidget.ParentLocation = DataWidget.PageLocation;
      LBandDriver.Instance.Demodulator.ChannelChanged += HandleChannelChanged;
      LBandDriver.Instance.Initialised += HandleInitialised;

      EventReport.TheApp = "MMI";

	  	// LD520D has no position display, so the RTCM switch and the first-position hook are set
	  	// up only on other configurations.
	  	if (HardwareVariant.Configuration != HardwareConfiguration.LD520D)
	  	{
				// StartRTCMSwitch keeps postponing itself by 15 seconds while any commissioning
				// script is outstanding.
				UI.SetToFireAfter(StartRTCMSwitch, TimeSpan.FromSeconds(30d));

				try
				{
					GnssDriver.Instance.GNSSDevice.Observation.PositionReceived += HandleInitialPosition;
				}
				catch (Exception ex)
				{
					EventLogger.TheEventLog.ReportEvent("Service failed to initialise", ex.ToString(), EventType.Fatal);
				}
			}
      Backlight.Backlight.Instance.ResetAutoDimCountdown();
      // Every 1000 the UI timer calls HandleDimmerCountdown, which advances the backlight auto-dim
      // countdown reset just above.
      UI.AddRepeat(1000, HandleDimmerCountdown);

      // The NMEA filter runs on its own named thread, started before the licence socket and the
      // licence polling.
      NMEAFilterThreadWrapper ct = new NMEAFilterThreadWrapper();
      nmeaFilterThread = new Thread(new ThreadStart(ct.doWork));
      nmeaFilterThread.Name = "NMEA Filter";
      nmeaFilterThread.Start();

      StartQuantumLicenceMan();

      // checkLicense polls every second and removes itself once the licence check reports
      // complete.
      UI.FireEvery(TimeSpan.FromSeconds(1), checkLicense);

    }

    /// <summary>
    /// Until the device's mode matches the stored mode, each call pushes the stored mode and
    /// returns. The first call that finds them equal sets the flag, and from then on the device's
    /// mode is copied into the settings.
    /// </summary>
    private void IalaOperatingModeChanged()
    {
      if (!this.mfOperatingModeReceived)
      {
        if (Configuration.Iala.Settings.App.OperatingMode != IalaDriver.Instance.Proxy.OperatingMode)
        {
          IalaDriver.Instance.Proxy.OperatingMode = Configuration.Iala.Settings.App.OperatingMode;
          return;
        }
        this.mfOperatingModeReceived = true;
      }

      Configuration.Iala.Settings.App.OperatingMode = IalaDriver.Instance.Proxy.OperatingMode;
      // In MANUAL mode the active channel is rebuilt with the stored manual frequency and rate, so
      // the device keeps the user's manual tuning.
      if (IalaDriver.Instance.Proxy.OperatingMode == "MANUAL")
      {
        StdChannel activeChannel = new StdChannel(IalaDriver.Instance.Proxy.ActiveChannel);
        activeChannel.Frequency = Configuration.Iala.Settings.App.ManualMFFreq;
        activeChannel.TransmissionRate = Configuration.Iala.Settings.App.ManualMFRate;
        IalaDriver.Instance.Proxy.UpdateChannel(activeChannel);
      }
    }

    /// <summary>
    /// Pairs with IalaOperatingModeChanged: when the active channel changes in MANUAL mode, its
    /// frequency and rate are stored as the manual values for later reuse.
    /// </summary>
    private void IalaChannelChanged(int channelIndex)
    {
      if (channelIndex == IalaDriver.Instance.Proxy.ActiveChannelIndex
          && IalaDriver.Instance.Proxy.OperatingMode == "MANUAL")
      {
        Configuration.Iala.Settings.App.ManualMFFreq = IalaDriver.Instance.Proxy.ActiveChannel.Frequency;
        Configuration.Iala.Settings.App.ManualMFRate = IalaDriver.Instance.Proxy.ActiveChannel.TransmissionRate;
      }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself, so later GNSS messages do not rebuild the watchdog
    /// monitor.
    /// </summary>
    private void HandleFirstGnssMessageReceived(IMessage message)
    {
      buttonGnss.Enabled = true;
      GnssDriver.Instance.GNSSDevice.Device.MessageReceived -= HandleFirstGnssMessageReceived;

      // The monitor must exist before StartCommissioningOEM6 runs, because that method removes
      // this handler from it. It flags the watchdog after 5 seconds of silence and is polled by
      // the UI every 1000.
      gnssWatchDogMonitor = new WatchDogMonitor();
      gnssWatchDogMonitor.WatchDog = GnssDriver.Instance.GNSSDevice.WatchDog;
      gnssWatchDogMonitor.TimeOut = TimeSpan.FromSeconds(5);
      gnssWatchDogMonitor.WatchStatusChanged += HandleGnssWatchDogStatusChanged;

      gnssWatchDogMonitor.Init(UI, 1000);

		  RunPostCardInitChecks(StartCommissioningOEM6);

	    // Fires a second later, but commissionMMI waits until the OEM6 script started just above
	    // has finished.
	    if (IsCommissioningRequired)
	    {
		    UI.SetToFireAfter(commissionMMI, TimeSpan.FromSeconds(1));
	    }
    }

    /// <summary>
    /// Once commissioning has started, StartupTimeout is removed because CompleteCommissioning
    /// enables Setup instead. Otherwise Setup is enabled here only when every fitted card has
    /// reported its first message.
    /// </summary>
    private void RunPostCardInitChecks(CommissioningInit initMethod)
    {
      if (IsCommissioningRequired)
      {
        initMethod();
        // We have started commissioning so cancel the reset timeout
        UI.Remove(StartupTimeout);
      }
      else
      {
        // We need to check the status of all cards to see if we can show the startup screen
        if (AreAllCardsEnabled())
        {
          ActivateMmi();
        }
      }
    }

    bool IsCommissioningRequired
    {
      get
      {
        // Commissioning is needed exactly when the marker file is missing; a failed File.Create in
        // CompleteCommissioning therefore repeats commissioning on the next start.
        return !File.Exists(COMMISSIONING_MARKER_FILE);
      }
    }

    void StartupTimeout(object sender, EventArgs args)
    {
      ActivateMmi();
    }

    private bool AreAllCardsEnabled()
    {
      // All the fitted buttons are ANDed, so the result is true only when L-Band and every
      // non-null GNSS and MF button are enabled. For example, with no GNSS card, an enabled L-Band
      // and a disabled MF give false.
      bool isAnyEnabled = buttonLband.Enabled;

      if (buttonGnss != null)
      {
        isAnyEnabled &= buttonGnss.Enabled;
      }

      if (buttonMf != null)
      {
        isAnyEnabled &= buttonMf.Enabled;
      }

      return isAnyEnabled;
    }

    /// <summary>
    /// Activates the buttons within the UI
    /// </summary>
    private void ActivateMmi()
    {
      // Setup is enabled and selected only the first time; later calls from the timeout or from
      // commissioning do nothing.
      if (!buttonSetup.Enabled)
      {
        buttonSetup.Enabled = true;
        buttonSetup.Selected = true;
        Invalidate();
      }
    }

    /// <summary>
    /// Marks Setup yellow straight away, then retries every 2 seconds until the count is zero, so
    /// the MMI script never overlaps a card script.
    /// </summary>
    private void commissionMMI(object sender, EventArgs args)
    {
      buttonSetup.RegularBitmap = yellowButton;
      buttonSetup.SelectedBitmap = yellowButton;

      if (CurrentlyCommissioning > 0)
      {
        UI.SetToFireAfter(commissionMMI, TimeSpan.FromSeconds(2));
        return;
      }

      StartCommissioningMMI();
    }

    /// <summary>
    /// Check to see if the screen needs to be dimmed every second
    /// </summary>
    private void HandleDimmerCountdown(object sender, EventArgs args)
    {
      Backlight.Backlight.Instance.DimmerCountdown();
    }

	  /// <summary>
	  /// Monitors that were never created, because a receiver never reported, are skipped when
	  /// unsubscribing.
	  /// </summary>
	  public override void CloseMenu()
	  {
		  // Every subscription made in this menu is removed before disposal, so the driver
		  // singletons no longer call into a disposed form.
		  IalaDriver.Instance.Proxy.MessageReceived -= HandleFirstIalaMessageReceived;
		  LBandDriver.Instance.Demodulator.MessageReceived -= HandleFirstLBandMessageReceived;
		  GnssDriver.Instance.GNSSDevice.Device.MessageReceived -= HandleFirstGnssMessageReceived;
		  LBandDriver.Instance.Demodulator.ChannelChanged -= HandleChannelChanged;
		  LBandDriver.Instance.Initialised -= HandleInitialised;
		  GnssDriver.Instance.GNSSDevice.Observation.PositionReceived -= HandleInitialPosition;
		  IalaDriver.Instance.Proxy.OperatingModeChanged -= IalaOperatingModeChanged;
		  IalaDriver.Instance.Proxy.ChannelChanged -= IalaChannelChanged;
		  if (gnssWatchDogMonitor != null)
		  {
			  gnssWatchDogMonitor.WatchStatusChanged -= HandleGnssWatchDogStatusChanged;
		  }
		  if (lbandStatusMonitor != null)
		  {
			  lbandStatusMonitor.StatusChange -= HandleLBandStatusChanged;
		  }
		  if (mfStatusMonitor != null)
		  {
			  mfStatusMonitor.StatusChange -= HandleMfStatusChanged;
		  }

		  base.CloseMenu();
		  // Dispose runs right after the base menu closes, releasing the buttons, the bitmaps and
		  // the off-screen buffer.
		  this.Dispose(true);
	  }

    /// <summary>
    /// Starts a Commissioning of all of the devices within the system
    /// </summary>
    public void StartCommissioning()
    {
      // The count is reset so the device scripts started below are counted from zero. Each start
      // method returns without counting if its card is absent or has not yet reported.
      CurrentlyCommissioning = 0; // reset commissioning process count

      // Deselects the current button so nothing shows as selected while scripts run;
      // CompleteCommissioning restores it.
      SaveCurrentSelection();

      StartCommissioningOEM6();

      StartCommissioningLBand();

      StartCommissioningMF();

      // The MMI script is queued last, and commissionMMI holds it back until all device scripts
      // have finished.
      UI.SetToFireAfter(commissionMMI, TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Clear up unneeded resources
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The disposed flag makes a second call skip straight to base.Dispose, so the shared bitmaps
      // and the off-screen buffer are freed only once.
      if (!this.disposed)
      {
        if (this.buttonGnss != null)
        {
          this.buttonGnss.Dispose();
          this.buttonGnss = null;
        }
        if (this.buttonLband != null)
        {
          this.buttonLband.Dispose();
          this.buttonLband = null;
        }
        if (this.buttonMf != null)
        {
          this.buttonMf.Dispose();
          this.buttonMf = null;
        }
        if (this.buttonSetup != null)
        {
          this.buttonSetup.Dispose();
          this.buttonSetup = null;
        }
        if (this.redButton != null)
        {
          this.redButton.Dispose();
          this.redButton = null;
        }
        if (this.greenButton != null)
        {
          this.greenButton.Dispose();
          this.greenButton = null;
        }
        if (this.yellowButton != null)
        {
          this.yellowButton.Dispose();
          this.yellowButton = null;
        }
        if (this.blackButton != null)
        {
          this.blackButton.Dispose();
          this.blackButton = null;
        }
        OffScreen.Instance.Bitmap.Dispose();
        this.disposed = true;
      }
      base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      try
      {
        // The field names are set again on every paint, so the layout always matches the hardware
        // configuration.
        DataWidget.Location = new Point(0, 35);
        this.SetFieldNames();

        bool isBeamSelected = LBandDriver.Instance != null
          && LBandDriver.Instance.Demodulator.ActiveChannel != null;

        // Index of the L-Band signal strength field: 3 after latitude, longitude and height, or 1
        // on LD520D, where field 0 shows the beam name.
        int fieldNamesIdx = 3;
        if (HardwareVariant.Configuration == HardwareConfiguration.LD520D)
        {
          fieldNamesIdx = 1;
          DataWidget.SetFieldValue(0, isBeamSelected ? LBandDriver.Instance.Demodulator.ActiveChannel.Name : "No Beam", false);
        }
        else if (!this.PositionTimedOut && HardwareVariant.Configuration != HardwareConfiguration.LD520D && GnssDriver.Instance != null && GnssDriver.Instance.GNSSDevice.Position.FixInfo.Mode != PositionMode.NoPosition)
        {
          DataWidget.SetFieldValue(0, string.Format("{0:dms4}", GnssDriver.Instance.GNSSDevice.Position.Geog.Latitude), false);
          DataWidget.SetFieldValue(1, string.Format("{0:dms4}", GnssDriver.Instance.GNSSDevice.Position.Geog.Longitude), false);
          DataWidget.SetFieldValue(2, string.Format("{0:f2} {1}", GnssDriver.Instance.GNSSDevice.Position.Geog.Height, "m"), false);
        }
        else
        {
          DataWidget.SetFieldValue(0, String.Format(@"--° --' --.----"" -"), false);
          DataWidget.SetFieldValue(1, String.Format(@"---° --' --.----"" -"), false);
          DataWidget.SetFieldValue(2, String.Format(@"-.-- {0}", "m"), false);
        }

        // SNR is shown with two decimals, for example 45.678 becomes "45.68 dB/Hz", or "No Beam"
        // when no channel is active.
        string signalStrength = isBeamSelected ? 
          string.Format("{0:f2} {1}", LBandDriver.Instance.Demodulator.ActiveChannel.SNRatio, "dB/Hz") : "No Beam";

        DataWidget.SetFieldValue(fieldNamesIdx, signalStrength, false);

        DrawMenu();
        DataWidget.Draw();
        PopupWidget.Draw();
        buttonLband.Draw();
        if (buttonGnss != null)
        {
          // The GNSS colour is recomputed on every paint, so a watchdog that goes stale turns the
          // button yellow or red even without a status event.
          GnssChanged();
          buttonGnss.Draw();
        }
        if (buttonMf != null)
        {
          buttonMf.Draw();
        }
        buttonSetup.Draw();

        // Everything above draws into the off-screen bitmap, which is copied to the screen in one
        // step here.
        OffScreen.Instance.DrawImage(e);
      }
      catch (Exception ex)
      {
        // Any exception while painting is shown in a message box instead of being thrown out of
        // the paint handler.
        MessageBox.Show("MMI Error: " + ex.Message);
      }
    }

    protected override void MenuKeyDown(object sender, KeyEventArgs e)
    {
      // Keys are ignored while any commissioning script is outstanding.
      if (CurrentlyCommissioning > 0)
      {
        return;
      }

      base.MenuKeyDown(sender, e);

      MmiMenu subMenu;

      if (e.KeyCode == (Keys)(KEY.ENTER))
      {
        subMenu = null;

        // Enter opens the submenu of the selected button. Card buttons count only when fitted and
        // enabled, and the current menu is hidden after the submenu is shown.
        if (IsButtonActive(buttonGnss) && buttonGnss.Selected)
        {
          subMenu = new Gnss.GnssMenu(this);
          PathMenu.ModuleName = "GNSS";
          PathMenu.MenuNumber = 1;
        }
        else if (IsButtonActive(buttonLband) && buttonLband.Selected)
        {
          subMenu = new LbandMenu(this);
          PathMenu.ModuleName = "L-Band";
          PathMenu.MenuNumber = 1;
        }
        else if (IsButtonActive(buttonMf) && buttonMf.Selected)
        {
          subMenu = new Lorlerix.Mmi.Iala.IalaMenu(this);
          PathMenu.ModuleName = "MF";
          PathMenu.MenuNumber = 1;
        }
        else if (buttonSetup.Selected)
        {
          subMenu = new SettingsMenu(this);
          PathMenu.ModuleName = "Config";
          PathMenu.MenuNumber = 1;
        }

        if (subMenu != null)
        {
          subMenu.ShowMenu(this);
          this.Hide();
        }

      }

      // Left and Right move around the ring Setup, L-Band, GNSS, MF and back to Setup, skipping
      // buttons that are missing or disabled. The else-if chain lets each key press move the
      // selection only once.
      if (buttonGnss != null && buttonGnss.Selected)
      {
        switch ((KEY)e.KeyCode)
        {
          case KEY.LEFT:
            {
              if (IsButtonActive(buttonLband))
              {
                buttonLband.Selected = true;
              }
              else
              {
                buttonSetup.Selected = true;
              }
              buttonGnss.Selected = false;
              Invalidate();
            }
            break;
          case KEY.RIGHT:
            {
              buttonGnss.Selected = false;
              if (IsButtonActive(buttonMf))
              {
                buttonMf.Selected = true;
              }
              else
              {
                buttonSetup.Selected = true;
              }
              Invalidate();
            }
            break;
        }
      }
      else if (buttonLband != null && buttonLband.Selected)
      {
        switch ((KEY)e.KeyCode)
        {
          case KEY.LEFT:
            {
              buttonSetup.Selected = true;
              buttonLband.Selected = false;
              Invalidate();
            }
            break;
          case KEY.RIGHT:
            {
              if (IsButtonActive(buttonGnss))
              {
                buttonGnss.Selected = true;
              }
              else if (IsButtonActive(buttonMf))
              {
                buttonMf.Selected = true;
              }
              else
              {
                buttonSetup.Selected = true;
              }

              buttonLband.Selected = false;
              Invalidate();
            }
            break;
        }
      }
      else if (buttonMf != null && buttonMf.Selected)
      {
        switch ((KEY)e.KeyCode)
        {
          case KEY.LEFT:
            {
              if (IsButtonActive(buttonGnss))
              {
                buttonGnss.Selected = true;
              }
              else if (IsButtonActive(buttonLband))
              {
                buttonLband.Selected = true;
              }
              else
              {
                buttonSetup.Selected = true;
              }
              buttonMf.Selected = false;
              Invalidate();
            }
            break;
          case KEY.RIGHT:
            {
              buttonSetup.Selected = true;
              buttonMf.Selected = false;
              Invalidate();
            }
            break;
        }
      }
      else if (buttonSetup != null && buttonSetup.Selected)
      {
        // From Setup, Right tries L-Band, then GNSS, then MF, and Left tries the reverse order; if
        // no card is active, Setup stays selected.
        switch ((KEY)e.KeyCode)
        {
          case KEY.RIGHT:
            {
              bool selected = true;
              if (IsButtonActive(buttonLband))
              {
                buttonLband.Selected = true;
                selected = false;
              }
              else if (IsButtonActive(buttonGnss))
              {
                buttonGnss.Selected = true;
                selected = false;
              }
              else if (IsButtonActive(buttonMf))
              {
                buttonMf.Selected = true;
                selected = false;
              }
              buttonSetup.Selected = selected;
              Invalidate();
            }
            break;
          case KEY.LEFT:
            {
              bool selected = true;
              if (IsButtonActive(buttonMf))
              {
                buttonMf.Selected = true;
                selected = false;
              }
              else if (IsButtonActive(buttonGnss))
              {
                buttonGnss.Selected = true;
                selected = false;
              }
              else if (IsButtonActive(buttonLband))
              {
                buttonLband.Selected = true;
                selected = false;
              }
              buttonSetup.Selected = selected;
              Invalidate();
            }
            break;
        }
      }
    }

    /// <summary>
    /// The name count sets the field layout: two names on LD520D and four elsewhere, matching the
    /// indices OnPaint writes.
    /// </summary>
    private void SetFieldNames()
    {
      if (HardwareVariant.Configuration == HardwareConfiguration.LD520D)
      {
        DataWidget.SetFieldNames(new string[] { "LBand beam", "LBand SS" });
      }
      else
      {
        DataWidget.SetFieldNames(new string[] { "Latitude", "Longitude", "Height", "LBand SS" });
      }
    }

    private bool IsButtonActive(MmiButton button)
    {
      return button != null && button.Enabled;
    }

    /// <summary>
    /// Called from CompleteCommissioning; if no button was saved, the selection is left unchanged.
    /// </summary>
    private void RestoreCurrentSelection()
    {
      if (selectedButton == null)
      {
        return;
      }
      
      selectedButton.Selected = true;
    }

    /// <summary>
    /// Priority order is GNSS, MF, L-Band, Setup; the first active, selected button is saved and
    /// then deselected.
    /// </summary>
    private void SaveCurrentSelection()
    {
      if (IsButtonActive(buttonGnss) && buttonGnss.Selected)
      {
        selectedButton = buttonGnss;
      }
      else if (IsButtonActive(buttonMf) && buttonMf.Selected)
      {
        selectedButton = buttonMf;
      }
      else if (IsButtonActive(buttonLband) && buttonLband.Selected)
      {
        selectedButton = buttonLband;
      }
      else if (IsButtonActive(buttonSetup) && buttonSetup.Selected)
      {
        selectedButton = buttonSetup;
      }

      selectedButton.Selected = false;
    }

    /// <summary>
    /// Cause the date and time to used the position
    /// </summary>
    private void HandleInitialPosition(IPosition position)
    {
      if (position != null)
      {
        Time.CheckTime(GnssDriver.Instance.GNSSDevice.Position.FixInfo.UTCTime);
      }

      // Setup the Logger
      Logger.App.InitDataLogger();
      Logger.App.Start();

      GnssDriver.Instance.GNSSDevice.Observation.PositionReceived -= HandleInitialPosition;
    }

    private void HandleChannelChanged(int index)
    {
      Invalidate();
    }

    private void HandleInitialised(object sender, EventArgs e)
    {
      Invalidate();
    }

    void OnOem6CommissioningComplete(object sender, EventArgs args)
    {
      // Detaches from the commissioner and drops it, then reconnects the watchdog handler that
      // StartCommissioningOEM6 removed.
      oem6Commissioner.ScriptProgress -= OnCommissioningProgress;
      oem6Commissioner.CommissioningComplete -= OnOem6CommissioningComplete;
      oem6Commissioner = null;

      gnssWatchDogMonitor.WatchStatusChanged += HandleGnssWatchDogStatusChanged;

      int status = GnssDriver.Instance.GNSSDevice.WatchDog.Status;
      string[] codes = GnssDriver.Instance.GNSSDevice.WatchDog.StatusCodes;

      if (codes == null)
      {
        return;
      }

      // The count is lowered only after the watchdog has status codes; with null codes this
      // handler returns first, so the count stays raised.
      this.CurrentlyCommissioning--;

      ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
      buttonGnss.Text = rmp.GetString("GNSS", CultureInfo.CurrentCulture);

      UpdateButton(status, codes, buttonGnss, GnssDriver.Instance.GNSSDevice.Position.FixInfo);

      // Cleared after commissioning so NMEA messages buffered during the script are not processed
      // afterwards.
      Lorlerix.Mmi.Proxies.NMEAFilterProxy.Instance.clearNMEAMessages();

      CompleteCommissioning();
    }

    /// <summary>
    /// Called from the worker thread; if the watchdog has no status codes the count is lowered and
    /// the button update is skipped.
    /// </summary>
    void OnOem6InitializeComplete(object sender, EventArgs args)
    {
      // This handler is reached from CommissioningThreadWrapper on its worker thread, which is why
      // the button update runs only when no invoke is required and CompleteCommissioning marshals
      // its UI calls.
      gnssWatchDogMonitor.WatchStatusChanged += HandleGnssWatchDogStatusChanged;

      int status = GnssDriver.Instance.GNSSDevice.WatchDog.Status;
      string[] codes = GnssDriver.Instance.GNSSDevice.WatchDog.StatusCodes;

      this.CurrentlyCommissioning--;
      this.oem6Commissioning = false;

      if (codes == null)
      {
        CompleteCommissioning();
        return;
      }

      ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
      buttonGnss.Text = rmp.GetString("GNSS", CultureInfo.CurrentCulture);
      if (!InvokeRequired)
      {
        UpdateButton(status, codes, buttonGnss, GnssDriver.Instance.GNSSDevice.Position.FixInfo);
      }
      CompleteCommissioning();
    }

    /// <summary>
    /// Each commissioner property is true while its Commissioner object is held, that is, between
    /// the start of its script and its completion handler.
    /// </summary>
    bool IsMMICommissioning
    {
      get
      {
        return this.mmiCommissioner != null;
      }
    }

    bool IsLBandCommissioning
    {
      get
      {
        return this.lbandCommissioner != null;
      }
    }

    bool IsMFCommissioning
    {
      get
      {
        return this.mfCommissioner != null;
      }
    }

    bool isOem6Commissioning
    {
      get
      {
        return this.oem6Commissioner != null;
      }
    }

    /// <summary>
    /// Runs once every outstanding script has reported; any caller with the count still above zero,
    /// or before every fitted card has reported, returns without touching the marker file.
    /// </summary>
    void CompleteCommissioning()
    {
      if (this.CurrentlyCommissioning > 0)
      {
        return;
      }

      // Completion handlers can run on worker threads, so the UI calls go through BeginInvoke when
      // needed.
      if (InvokeRequired)
      {
        BeginInvoke((Action)(() => ActivateMmi()));
      }
      else
      {
        ActivateMmi();
      }
      RestoreCurrentSelection();

      if (InvokeRequired)
      {
        BeginInvoke((Action)(() => { this.Invalidate(); }));
      }
      else
      {
        Invalidate();
      }

      // A fitted card that has not reported yet is still to be commissioned when it does.
      if (!AreAllCardsEnabled())
      {
        return;
      }

      // Delete commissioning marker file if it exists
      if (File.Exists(COMMISSIONING_MARKER_FILE))
      {
        // The marker is deleted and then created again, so its file time records the latest
        // completed commissioning.
        File.Delete(COMMISSIONING_MARKER_FILE);
      }

      // Recreate marker file
      FileStream fs = null;
      try
      {
        // Try to create and open the file.
        fs = File.Create(COMMISSIONING_MARKER_FILE);
      }
      catch
      {
        // Do nothing here
      }
      finally
      {
        if (fs != null)
        {
          fs.Close();
        }
      }
    }

    /// <summary>
    /// Puts back both L-Band status handlers removed at start, restores the caption, colours from
    /// the frame-sync level, then lowers the count.
    /// </summary>
    void OnLBandCommissioningComplete(object sender, EventArgs args)
    {
      lbandCommissioner.ScriptProgress -= OnCommissioningProgress;
      lbandCommissioner.CommissioningComplete -= OnLBandCommissioningComplete;
      lbandCommissioner = null;

      lbandStatusMonitor.FrameSyncMonitor.StatusChange += HandleLBandStatusChanged;
      lbandStatusMonitor.SignalLockMonitor.StatusChange += HandleLBandStatusChanged;

      ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
      buttonLband.Text = rmp.GetString("LBand", CultureInfo.CurrentCulture);
      UpdateButton(lbandStatusMonitor.FrameSyncMonitor.ErrorLevel, buttonLband);

      this.CurrentlyCommissioning--;

      CompleteCommissioning();
    }

    /// <summary>
    /// Puts back the MF status handler, restores the caption, colours from the monitor's error
    /// level, then lowers the count.
    /// </summary>
    void OnIalaCommissioningComplete(object sender, EventArgs args)
    {
      mfCommissioner.ScriptProgress -= OnCommissioningProgress;
      mfCommissioner.CommissioningComplete -= OnIalaCommissioningComplete;
      mfCommissioner = null;

      mfStatusMonitor.StatusChange += HandleMfStatusChanged;

      ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
      buttonMf.Text = rmp.GetString("MF", CultureInfo.CurrentCulture);

      UpdateButton(mfStatusMonitor.ErrorLevel, buttonMf);

      this.CurrentlyCommissioning--;

      CompleteCommissioning();
    }

    /// <summary>
    /// The MMI path raises the count twice, once for this script and once for the one
    /// setBeidouTracking starts later, and both call this handler. With only the MMI path running,
    /// the first call sees 2 and shows "Wait", and the second sees 1 and restores the black Setup
    /// button before the count reaches 0.
    /// </summary>
    private void OnMmiCommissioningComplete(object sender, EventArgs ea)
    {
      // Once the process count reaches 1, due to the delay and reset, only the current value is commissioning, hence it will have completed
      if (this.CurrentlyCommissioning == 1)
      {
        ResourceManager rmp = new ResourceManager("Lorlerix.Mmi.HomeMenu.Strings", Assembly.GetExecutingAssembly());
        buttonSetup.Text = rmp.GetString("Setup", CultureInfo.CurrentCulture);
        buttonSetup.RegularBitmap = blackButton;
        buttonSetup.SelectedBitmap = blackButton;
      }
      else
      {
        buttonSetup.Text = "Wait";
      }
      this.CurrentlyCommissioning--;
      CompleteCommissioning();
    }

    void OnCommissioningProgress(ICommissioningMonitor commissioner, IMessage message, bool successful)
    {
      // Integer percentage of commands sent: 3 of 8 gives 37.5, truncated to 37, shown as "37%".
      int progress = (int)(100.0 * commissioner.ExecutedCommandCount / commissioner.OriginalCommandCount);
      string progressStr = progress.ToString() + "%";
      MmiButton button = null;

      // Matches the commissioner reference to pick a button; anything not matched falls through to
      // the MF button.
      if (commissioner == mmiCommissioner)
      {
        button = buttonSetup;
      }
      else if (commissioner == lbandCommissioner)
      {
        button = buttonLband;
      }
      else if (commissioner == oem6Commissioner)
      {
        button = buttonGnss;
      }
      else
      {
        // Due to CandC support, IALA (Proxy) is supported in MF Commissioning
        button = buttonMf;
      }

      button.Text = progressStr;
      button.DrawImmediate(this);
      Invalidate();
    }

    /// <summary>
    /// Joins the strings with a comma after each one, so {"a","b"} gives "a,b,". Null gives an
    /// empty string.
    /// </summary>
    private string stringify(string[] inStr)
    {
      string output = "";

      if (inStr != null)
      {
        foreach (string str in inStr)
        {
          output = output + str + ",";
        }
      }
      return output;
    }

    void HandleGnssWatchDogStatusChanged(object sender, EventArgs e)
    {
      GnssChanged();
      Invalidate();
    }

    /// <summary>
    /// Null status codes leave the GNSS button as it is.
    /// </summary>
    private void GnssChanged()
    {
      int status = GnssDriver.Instance.GNSSDevice.WatchDog.Status;
      string[] codes = GnssDriver.Instance.GNSSDevice.WatchDog.StatusCodes;
      if (codes == null)
      {
        return;
      }

      UpdateButton(status, codes, buttonGnss, GnssDriver.Instance.GNSSDevice.Position.FixInfo);
    }

    void HandleLBandStatusChanged(IStatusMonitor monitor)
    {
      UpdateButton(monitor.ErrorLevel, buttonLband);
    }

    void HandleMfStatusChanged(IStatusMonitor monitor)
    {
      UpdateButton(monitor.ErrorLevel, buttonMf);
    }

    /// <summary>
    /// Acts only on messages containing "CRMSS" and reads the third comma-separated field as the
    /// SNR. Fewer than three fields, or a non-numeric field, make this method throw.
    /// </summary>
    void HandleIalaSnrChanged(IMessage message)
    {
      string text = message.Content.DirectString();

      if (text.Contains("CRMSS"))
      {
        UpdateButton(Convert.ToDouble(text.Split(',')[2]), buttonMf);
      }
    }

    /// <summary>
    /// The status is an index into the codes. An index outside the array, or a code of "Not
    /// Connected" or "No Data", means disconnected. For example, status 2 with two codes gives
    /// false.
    /// </summary>
    private bool ConnectionStatus(int status, string[] codes)
    {
      bool ret = true;

      if (status >= 0 && status < codes.Length)
      {
        switch (codes[status])
        {
          case "Not Connected":
          case "No Data":
            ret = false;
            break;
          default:
            break;
        }
      }
      else
      {
        ret = false;
      }

      return ret;
    }

    /// <summary>
    /// True only when the indexed code contains "POSN"; an out-of-range index leaves the code empty
    /// and gives false.
    /// </summary>
    private static bool PositionStatus(int status, string[] codes)
    {
      bool ret = false;
      string code = String.Empty;
      if (status >= 0 && status < codes.Length)
      {
        code = codes[status];
      }
      if (code.Contains("POSN"))
      {
        ret = true;
      }

      return ret;
    }

    private void StartCommissioningOEM6()
    {
      // Skipped when GNSS is not fitted or has not yet sent its first message. The watchdog
      // monitor therefore already exists when it is used below.
      if (!HardwareVariant.GnssPresent || !buttonGnss.Enabled)
      {
        return;
      }

      CurrentlyCommissioning++;

      // Stop the monitor as it will interfere with the commissioner
      gnssWatchDogMonitor.WatchStatusChanged -= HandleGnssWatchDogStatusChanged;

      NMEACommissioningScript script = new NMEACommissioningScript();
	  string cfgLocation = System.IO.Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "OEM6");
	  string oem6CommScriptFile = System.IO.Path.Combine(cfgLocation, "Oem6CommissionerScript.xml");
	  CommandScript startScript = script.LoadFromXML(oem6CommScriptFile);

	  CommandScript cs = new CommandScript();
	  cs.AppendScript(startScript);

      TimeSpan timeout = TimeSpan.FromMilliseconds(15000);

      // Set the baud rate for the Corrections port
      ComPort com = new ComPort();
      // The baud rate is read for router port 11 ("gnss"). The first four characters of the
      // Baudrate string are dropped, and the rest becomes the rate in the SERIALCONFIG command,
      // whose expected reply text is the same string.
      com.Number = 11;
      RouterProxy.Instance.GetCom(com, "gnss");
      string command = "SERIALCONFIG COM1 " + com.Baudrate.Remove(0, 4) + " N 8 1 N OFF";
      cs.AddCommand(new StdDeviceCommand(command, "SERIALCONFIG COM1 " + com.Baudrate.Remove(0, 4) + " N 8 1 N OFF", timeout));

      // Set the baud rate for the Aux port
      com.Number = 12;
      RouterProxy.Instance.GetCom(com, "gnss");
      command = "SERIALCONFIG COM2 " + com.Baudrate.Remove(0, 4) + " N 8 1 N OFF";
      cs.AddCommand(new StdDeviceCommand(command, "SERIALCONFIG COM2 " + com.Baudrate.Remove(0, 4) + " N 8 1 N OFF", timeout));

      // Set the OEM6 defaults
      // Enabling Dual-Antenna Alignment
      command = string.Format("DUALANTENNAALIGN {0}", License.Instance.isValid ? "ENABLE 1 1" : "DISABLE");
      cs.AddCommand(new StdDeviceCommand(command, command, timeout));

      // Set the RTCM receive version
      command = "SETRTCMRXVERSION V22";
      cs.AddCommand(new StdDeviceCommand(command, command, timeout));

      string cfgFinLocation = System.IO.Path.Combine(cfgLocation, "FinishCommissioning.xml");
      CommandScript finishCommand = script.LoadFromXML(cfgFinLocation);

	  cs.AppendScript(finishCommand);

	  // Unlike the L-Band and MF paths, this script goes through CommissioningThreadWrapper, and
	  // its completion reaches OnOem6InitializeComplete from the worker thread.
	  CommissioningThreadWrapper ct = new CommissioningThreadWrapper(cs, this, "OEMSIX");
	  this.commissionThread = new Thread(new ThreadStart(ct.SendScript));
	  this.commissionThread.Start();

      buttonGnss.RegularBitmap = yellowButton;
      buttonGnss.SelectedBitmap = yellowButton;
      buttonGnss.Text = "0%";
      this.oem6Commissioning = true;

      // Default NMEA subscriptions are set while the OEM6 script is running.
      Lorlerix.Mmi.Proxies.NMEAFilterProxy.Instance.setDefualtSubscriptions();

      Invalidate();
    }

    private void StartCommissioningMMI()
    {
      // This is the first of two increments on the MMI path; see OnMmiCommissioningComplete.
      this.CurrentlyCommissioning++;

      CommandScript script = new CommandScript();

      NMEACommissioningScript commissionScript = new NMEACommissioningScript();
      string cfgLocation = System.IO.Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, "OEM6");
      string mmiCommScriptFile = System.IO.Path.Combine(cfgLocation, "MmiCommissionerScript.xml");
      CommandScript startScript = commissionScript.LoadFromXML(mmiCommScriptFile);

      script.AppendScript(startScript);

      // If D2SY is fitted, license files need to be checked and applied accordingly.
      if (GnssDriver.Instance.GNSSDevice.Module.DisplayName.Contains("OEM617D"))
      {
        if (License.Instance.isValid)
        {
          script.AddCommand(new StdDeviceCommand("HEADINGOFFSETB 0", "HEADINGOFFSETB 0"));
          script.AddCommand(new StdDeviceCommand("DUALANTENNAALIGN ENABLE 1 1", "DUALANTENNAALIGN ENABLE 1 1"));
        }
      }

      // Loging now occurs here so that it is always occuring
      script.AddCommand(new StdDeviceCommand("LOG LORLERIXTRACKSTATB ONTIME 5", "LOG LORLERIXTRACKSTATB ONTIME 5", TimeSpan.FromSeconds(15)));
      script.AddCommand(new StdDeviceCommand("LOG LORLERIXBESTSOLUTIONB ONTIME 5", "LOG LORLERIXBESTSOLUTIONB ONTIME 5", TimeSpan.FromSeconds(15)));

      script.AddCommand(new StdDeviceCommand("SAVECONFIG", "SAVECONFIG"));

      // MMI to SELECTCHANCONFIG 2 only once selected DR chanenl is persisted over power cycle
      script.AddCommand(new StdDeviceCommand("SELECTCHANCONFIG 2", "SELECTCHANCONFIG 2", TimeSpan.FromSeconds(15)));

	  // The BeiDou tracking script starts after a delay of 20000 and is the second MMI script that
	  // calls OnMmiCommissioningComplete.
	  UI.SetToFireAfter(setBeidouTracking, 20000);

	  CurrentlyCommissioning++;

	  CommissioningThreadWrapper ct = new CommissioningThreadWrapper(script, this, "MMI");
	  this.commissionThread = new Thread(new ThreadStart(ct.SendScript));
	  this.commissionThread.Start();

      buttonSetup.RegularBitmap = yellowButton;
      buttonSetup.SelectedBitmap = yellowButton;
      buttonSetup.Text = "0%";

      Invalidate();
    }

	  /// <summary>
	  /// Turns off tracking of BeiDou satellites 1 to 5 and requests the channel config log,
	  /// through the same "MMI" wrapper. It adds nothing to the count because StartCommissioningMMI
	  /// already counted it.
	  /// </summary>
	  void setBeidouTracking(object sender, EventArgs ea)
	  {
		  CommandScript script = new CommandScript();

		  TimeSpan timeout = TimeSpan.FromSeconds(15);

			script.AddCommand(new StdDeviceCommand("TRACKSV BEIDOU 1 NEVER", "TRACKSV BEIDOU 1 NEVER", timeout));
		  script.AddCommand(new StdDeviceCommand("TRACKSV BEIDOU 2 NEVER", "TRACKSV BEIDOU 2 NEVER", timeout));
		  script.AddCommand(new StdDeviceCommand("TRACKSV BEIDOU 3 NEVER", "TRACKSV BEIDOU 3 NEVER", timeout));
		  script.AddCommand(new StdDeviceCommand("TRACKSV BEIDOU 4 NEVER", "TRACKSV BEIDOU 4 NEVER", timeout));
		  script.AddCommand(new StdDeviceCommand("TRACKSV BEIDOU 5 NEVER", "TRACKSV BEIDOU 5 NEVER", timeout));
		  script.AddCommand(new StdDeviceCommand("LOG CHANCONFIGLISTB", "LOG CHANCONFIGLISTB", timeout));

		  CommissioningThreadWrapper ct = new CommissioningThreadWrapper(script, this, "MMI");
		  this.commissionThread = new Thread(new ThreadStart(ct.SendScript));
		  this.commissionThread.Start();

		  buttonSetup.RegularBitmap = yellowButton;
		  buttonSetup.SelectedBitmap = yellowButton;
		  buttonSetup.Text = "0%";

		  Invalidate();
	  }

    /// <summary>
    /// Skipped unless MF is fitted and has reported; mfStatusMonitor must already be set, because
    /// its handler is removed here and added back in OnIalaCommissioningComplete.
    /// </summary>
    private void StartCommissioningMF()
    {
      if (!HardwareVariant.MFPresent || !buttonMf.Enabled)
      {
        return;
      }

      CurrentlyCommissioning++;

      mfStatusMonitor.StatusChange -= HandleMfStatusChanged;
      mfCommissioner = new Commissioner(IalaDriver.Instance.Proxy, "MF Device");
      mfCommissioner.ScriptProgress += new CommissioningProgressHandler(OnCommissioningProgress);
      mfCommissioner.CommissioningComplete += new EventHandler(OnIalaCommissioningComplete);
      NMEACommissioningScript commissionScript = new NMEACommissioningScript();
      string cfgLocation = System.IO.Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, @"SBX4\IALACommissionerScript.xml");
      mfCommissioner.StartScript(commissionScript.LoadFromXML(cfgLocation));
      buttonMf.RegularBitmap = yellowButton;
      buttonMf.SelectedBitmap = yellowButton;
      buttonMf.Text = "0%";
      Invalidate();
    }

    /// <summary>
    /// Skipped until L-Band has reported. Both sub-monitors of lbandStatusMonitor are detached so
    /// status changes do not recolour the button while the script shows its percentage.
    /// </summary>
    private void StartCommissioningLBand()
    {
      if (!buttonLband.Enabled)
      {
        return;
      }

      CurrentlyCommissioning++;

      lbandStatusMonitor.FrameSyncMonitor.StatusChange -= HandleLBandStatusChanged;
      lbandStatusMonitor.SignalLockMonitor.StatusChange -= HandleLBandStatusChanged;

      // Create a new Commissioner
      lbandCommissioner = new Commissioner(LBandDriver.Instance.Demodulator, "LBand Device");

      // These events will handle all of the state changes and the signal controls Mmi changes
      lbandCommissioner.ScriptProgress += OnCommissioningProgress;
      lbandCommissioner.CommissioningComplete += OnLBandCommissioningComplete;

      NMEACommissioningScript commissionScript = new NMEACommissioningScript();
      string cfgLocation = System.IO.Path.Combine(Configuration.Settings.Instance.ConfigFileLocation, @"LBR1\LBandCommissionerScript.xml");
      lbandCommissioner.StartScript(commissionScript.LoadFromXML(cfgLocation));

      buttonLband.RegularBitmap = yellowButton;
      buttonLband.SelectedBitmap = yellowButton;
      buttonLband.Text = "0%";

      Invalidate();
    }

    /// <summary>
    /// Only the GNSS button uses the fix and the watchdog age. The checks run in order and the
    /// first match wins: commissioning gives yellow; GPS_SPS with any mode except Error or the two
    /// VBS modes gives red; disconnected gives red; more than 5 seconds since update gives red;
    /// more than 2 gives yellow; AnyService with NoPosition gives red. Anything else stays green.
    /// </summary>
    private void UpdateButton(int status, string[] codes, MmiButton button, FixInfo fixInfo)
    {
      Bitmap image = greenButton;

      if (button == buttonGnss)
      {
        bool isConnected = ConnectionStatus(status, codes);

        PositionStatus(status, codes);

        double timeSince = GnssDriver.Instance.GNSSDevice.WatchDog.TimeSinceUpdate.TotalSeconds;

        if (this.oem6Commissioning)
        {
          image = yellowButton;
        }
        else if (fixInfo.Service == PositionService.GPS_SPS
          && fixInfo.Mode != PositionMode.Error
          && fixInfo.Mode != PositionMode.FloatSingleBasedVBS
          && fixInfo.Mode != PositionMode.IntegerFixedVBS)
        {
          image = redButton;
        }
        else if (!isConnected)
        {
          image = redButton;
        }
        else if (timeSince > 5)
        {
          // For example, a connected receiver last updated 3 seconds ago, with a fix that passes
          // the checks above, shows yellow.
          image = redButton;
        }
        else if (timeSince > 2)
        {
          image = yellowButton;
        }
        else if (fixInfo.Service == PositionService.AnyService && fixInfo.Mode == PositionMode.NoPosition)
        {
          image = redButton;
        }
      }
      else
      {
        // Other buttons are green when ConnectionStatus is true and red otherwise.
        if (!ConnectionStatus(status, codes))
        {
          image = redButton;
        }
      }
      button.RegularBitmap = image;
      button.SelectedBitmap = image;
      // Redraws at once instead of waiting for the next paint.
      button.DrawImmediate(this);
    }

    /// <summary>
    /// Only Nominal gives green; High, Low, Off and any other level give red. The button is not
    /// redrawn here, so the change shows on the next paint.
    /// </summary>
    private void UpdateButton(ErrorLevelMode status, MmiButton button)
    {
      switch (status)
      {
        case ErrorLevelMode.Nominal:
          button.RegularBitmap = greenButton;
          button.SelectedBitmap = greenButton;
          break;
        case ErrorLevelMode.High:
        case ErrorLevelMode.Low:
        case ErrorLevelMode.Off:
        default:
          button.RegularBitmap = redButton;
          button.SelectedBitmap = redButton;
          break;
      }
    }

    /// <summary>
    /// Example: an SNR of 7.5 gives green, while 7.0 or less gives red.
    /// </summary>
    private void UpdateButton(double snr, MmiButton button)
    {
      if (snr > SnrMinLim)
      {
        button.RegularBitmap = greenButton;
        button.SelectedBitmap = greenButton;
      }
      else
      {
        button.RegularBitmap = redButton;
        button.SelectedBitmap = redButton;
      }
    }

    /// <summary>
    /// Creates the listening socket once. Later calls do nothing, so the one-second cycle timer is
    /// never registered twice.
    /// </summary>
    private void StartQuantumLicenceMan()
    {
      if (quantumLicenceSocket == null)
      {
        quantumLicenceSocket = new ServerSocketDevice(8081);
        quantumLicenceSocket.ClientsChanged += OnQuantumClientConnect;
        UI.FireEvery(TimeSpan.FromSeconds(1), OnQuantumClientCycle);
        return;
      }
    }

    /// <summary>
    /// Called every second by the UI timer, which lets the socket device process its clients.
    /// </summary>
    protected virtual void OnQuantumClientCycle(object sender, EventArgs args)
    {
      quantumLicenceSocket.Cycle();
    }

    protected virtual void OnQuantumClientConnect(object sender, EventArgs args)
    {
      Bytes ack = new Bytes("\x06");
      Bytes nak = new Bytes("\x15");

      try
      {
        // With exactly one client connected the ack bytes are sent, and with more than one the nak
        // bytes. Either way the check repeats after a delay of 5000 while any client remains, and
        // exceptions are swallowed.
        if (quantumLicenceSocket.IsOpen && quantumLicenceSocket.NmrClient != 0)
        {
          if (quantumLicenceSocket.NmrClient == 1)
          {
            quantumLicenceSocket.SendBytes(ack);
		        UI.SetToFireAfter(OnQuantumClientConnect, 5000);
          }
          else
          {
            quantumLicenceSocket.SendBytes(nak);
		        UI.SetToFireAfter(OnQuantumClientConnect, 5000);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Waits for commissioning to finish, retrying every 15 seconds, then starts the RTCM stream
    /// merge and listens for constellation changes.
    /// </summary>
    private void StartRTCMSwitch(object sender, EventArgs args)
    {
	    if (CurrentlyCommissioning > 0)
	    {
		    UI.SetToFireAfter(StartRTCMSwitch, TimeSpan.FromSeconds(15));
		    return;
	    }

      RtcmStreamMerge.Instance.Init();

      RtcmStreamMerge.Instance.constellationChanged += handleConstellationChanged;      
    }

    /// <summary>
    /// Runs every second until the licence reports its check complete, then removes its own timer.
    /// </summary>
    private void checkLicense(object sender, EventArgs ea)
    {
      if (!License.Instance.checkComplete)
      {
        License.Instance.checkLicense();
      }
      else
      {
        UI.Remove(checkLicense);
      }

    }

    private void checkModel(object sender, EventArgs ea)
    {
      // Does nothing until the module model is known and the valid model list is not empty. After
      // that it removes its own timer on every path, so the model is updated at most once.
      if (GnssDriver.Instance.GNSSDevice.Module.Model != "" && GnssDriver.Instance.GNSSDevice.Module.ValidModels.Count > 0)
      {
        if (LBandDriver.Instance.Demodulator.RTCMMessageTypes.Contains(56) || LBandDriver.Instance.Demodulator.RTCMMessageTypes.Contains(57))
        {
          // The model is switched only when the RTCM types include 56 or 57, the current model is
          // "D2SYPG550" and "FDQYPG550" is in the valid list.
          if (GnssDriver.Instance.GNSSDevice.Module.Model == "D2SYPG550" && GnssDriver.Instance.GNSSDevice.Module.ValidModels.Contains("FDQYPG550"))
          {
            updateModel(true);
            UI.Remove(checkModel);
          }
          else
          {
            UI.Remove(checkModel);
          }
        }
        else
        {
          UI.Remove(checkModel);
        }
        
      }
    }

    private void handleConstellationChanged(object sender, EventArgs ea)
    {
        // Postpones itself by 5 seconds while commissioning is outstanding.
        if (CurrentlyCommissioning > 0)
        {
          UI.SetToFireAfter(handleConstellationChanged, TimeSpan.FromSeconds(5));
          return;
        }
    }

    /// <summary>
    /// Applies the stream merge's multi-constellation flag to the model, then refreshes the model
    /// number after a delay of 10000.
    /// </summary>
    private void handleUpdateModel(object sender, EventArgs ea)
    {
      controlInstance.SetModel(RtcmStreamMerge.Instance.MultiConst);
      UI.SetToFireAfter(controlInstance.refreshModelNumber, 10000);
    }

    /// <summary>
    /// Same as handleUpdateModel, but with the flag passed in by the caller.
    /// </summary>
    private void updateModel(bool mc)
    {
      controlInstance.SetModel(mc);
      UI.SetToFireAfter(controlInstance.refreshModelNumber, 10000);
    }

    /// <summary>
    /// Sends a command script over a raw TCP connection on a worker thread. It then calls the
    /// HomeMenu completion handler chosen by the script tag, "MMI" or "OEMSIX".
    /// </summary>
    private class CommissioningThreadWrapper
    {
	    public event CommissioningProgressHandler ScriptProgress;

	    CommandScript local;
	    TcpClient bwSocket = null;
	    NetworkStream serverStream = null;
	    List<IDeviceCommand> localList = null;
	    HomeMenu mmi = null;
	    string script = null;

	    public CommissioningThreadWrapper(CommandScript cs, HomeMenu _mmi, string script)
	    {
		    local = cs;
		    this.mmi = _mmi;
		    this.script = script;
	    }

	    /// <summary>
	    /// Each non-null command is sent as ASCII with CRLF, followed by a 600 ms pause. Progress
	    /// is computed before the count is raised, so with four commands the button shows 0, 25, 50
	    /// and 75%.
	    /// </summary>
	    public void SendScript()
	    {
		    int commandsCompleted = 0;
		    int commandsTotal = local.Count;
		    int progress = 0;

		    if (local == null)
		    {
			    mmi.CompleteCommissioning();
			    throw new ArgumentNullException("script");
		    }

		    localList = new List<IDeviceCommand>();

		    // Create TCP/IP Client Server Port and Stream for raw communication to OEM617D
		    try
		    {
			    // Connects to port 9013 on localhost. If the connection fails, the completion
			    // handler for the tag is still called, so CurrentlyCommissioning is lowered and
			    // the UI is not left blocked.
			    bwSocket = new TcpClient("localhost", 9013);
			    serverStream = bwSocket.GetStream();
		    }
		    catch (SocketException)
		    {
			    if (this.script == "MMI")
			    {
				    mmi.OnMmiCommissioningComplete(this, new EventArgs());
			    }
			    else if (this.script == "OEMSIX")
			    {
				    mmi.OnOem6InitializeComplete(this, new EventArgs());
			    }
			    return;
		    }

		    foreach (IDeviceCommand cm in local)
		    {
			    if (cm != null)
			    {
				    // A failed write or label update is swallowed, so the next command is still
				    // sent.
				    try
				    {
					    byte[] outStream = System.Text.Encoding.ASCII.GetBytes(cm + "\r\n");
					    serverStream.Write(outStream, 0, outStream.Length);
					    serverStream.Flush();

					    progress = (int)(100.0 * commandsCompleted++ / commandsTotal);
					    if (this.script == "OEMSIX")
					    {
						    mmi.buttonGnss.Text = progress.ToString() + "%";
					    }
					    else if (this.script == "MMI")
					    {
						    mmi.buttonSetup.Text = progress.ToString() + "%";
					    }

					    Thread.Sleep(600);
				    }
				    catch (System.Exception) { }
			    }
		    }

		    // The completion handlers run on this worker thread, which is why
		    // CompleteCommissioning marshals its UI calls.
		    bwSocket.Close();

		    if (this.script == "MMI")
		    {
			    mmi.OnMmiCommissioningComplete(this, new EventArgs());
		    }
		    else if (this.script == "OEMSIX")
		    {
			    mmi.OnOem6InitializeComplete(this, new EventArgs());
		    }
	    }
    }

    /// <summary>
    /// Signature of the commissioning starter passed to RunPostCardInitChecks, such as
    /// StartCommissioningOEM6.
    /// </summary>
    private delegate void CommissioningInit();
  }
}
