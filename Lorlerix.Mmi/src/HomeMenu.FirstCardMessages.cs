using System;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using static IXMETRA.Timer;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi
{
  /// <summary>
  /// The first message from the L-band and MF receivers: each enables its button and starts the
  /// status monitor that colours it, then runs the post-start checks (commissioning, Setup).
  /// </summary>
  public partial class HomeMenu
  {
    /// <summary>
    /// Runs once: it unsubscribes itself.
    /// </summary>
    private void HandleFirstLBandMessageReceived(IMessage message)
    {
      buttonLband.Enabled = true;
      LBandDriver.Instance.Demodulator.MessageReceived -= HandleFirstLBandMessageReceived;

      Configuration.LBand.Settings lband = Configuration.LBand.Settings.App;
      lbandStatusMonitor = new LBandStatusMonitor();
      lbandStatusMonitor.StartAll(LBandDriver.Instance.Demodulator,
        new StdConnectivity(lband.RTCMHost, Convert.ToInt32(lband.ControlPort), lband.RTCM1Port, lband.RTCM2Port));
      lbandStatusMonitor.FrameSyncMonitor.StatusChange += HandleLBandStatusChanged;
      lbandStatusMonitor.SignalLockMonitor.StatusChange += HandleLBandStatusChanged;
      UI.FireEvery(TimeSpan.FromSeconds(1), HandleLBandMonitorCycle);

      UpdateButton(lbandStatusMonitor.FrameSyncMonitor.ErrorLevel, buttonLband);

      RunPostCardInitChecks(StartCommissioningLBand);
      Invalidate();
    }

    /// <summary>
    /// Runs once: it unsubscribes itself. The saved MF operating mode and manual channel are
    /// kept in step with the receiver from here on.
    /// </summary>
    private void HandleFirstIalaMessageReceived(IMessage message)
    {
      buttonMf.Enabled = true;
      IalaDriver.Instance.Proxy.MessageReceived -= HandleFirstIalaMessageReceived;

      IalaDriver.Instance.Proxy.OperatingModeChanged += IalaOperatingModeChanged;
      IalaDriver.Instance.Proxy.ChannelChanged += IalaChannelChanged;

      Configuration.Iala.Settings iala = Configuration.Iala.Settings.App;
      mfStatusMonitor = new CorrectionDeviceStatusMonitor();
      mfStatusMonitor.StartAll(IalaDriver.Instance.Proxy,
        new StdConnectivity(iala.HostName, iala.ControlPort, iala.Data1Port, iala.Data1Port));
      mfStatusMonitor.StatusChange += HandleMfStatusChanged;
      UI.FireEvery(TimeSpan.FromSeconds(1), HandleMfMonitorCycle);

      UpdateButton(mfStatusMonitor.ErrorLevel, buttonMf);

      RunPostCardInitChecks(StartCommissioningMF);
      Invalidate();
    }

    private void HandleLBandMonitorCycle(object sender, EventArgs args)
    {
      lbandStatusMonitor.Cycle();
    }

    private void HandleMfMonitorCycle(object sender, EventArgs args)
    {
      mfStatusMonitor.Cycle();
    }
  }
}
