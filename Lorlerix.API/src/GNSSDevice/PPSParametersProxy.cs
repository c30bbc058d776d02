/*
 * Keeps a local copy of pulse-per-second settings held by a remote device and exchanges them as
 * telegrams over a TelegramDevice. Until an Init telegram arrives, Cycle sends RequestInit at most
 * once per RequestInterval; after that, DataUpdate telegrams refresh the copy. Getters return what
 * the device last reported, while setters only stage values that Update sends as an
 * UpdateMethodCall. After each device report, ParametersChangedFromDevice fires and the staged
 * values are reset to the reported ones.
 */
using System;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics;
using Lorlerix.API.Logging;

namespace Lorlerix.API.GNSSDevice {
  public class PPSParametersProxy : IPPSParametersConfig {
    /// <summary>
    /// Minimum gap in milliseconds between two RequestInit telegrams, measured against
    /// IXMETRA.Timer.AgeMS.
    /// </summary>
    public const int RequestInterval = 2000;
    public void Cycle(object sender, EventArgs args) {
      if (!isInit) {
        RequestInit();
      }
    }
    void RequestInit() {
      if (teleDevice == null) return;
      // With the last request at 10000 and AgeMS at 11500, the gap is 1500, under 2000, so nothing
      // is sent; at 12000 it goes out. Because lastInitRequestTimeMS starts at 0, the first
      // request waits until AgeMS reaches 2000.
      if ((IXMETRA.Timer.AgeMS - lastInitRequestTimeMS) < RequestInterval) return;
      Telegram tele = filter.Create((int)RemotePPSParamMessageType.RequestInit);
      teleDevice.SendTelegram(tele);
      lastInitRequestTimeMS = IXMETRA.Timer.AgeMS;
    }

    PPSInterval interval;
    MarkerPolarity polarity;
    double delayNS;
    PPSTimingAlignment timingAlignment;
    /// <summary>
    /// Holds values staged by the property setters and sent by Update; the plain fields above hold
    /// what the device last reported.
    /// </summary>
    PPSParameters tempParams;
    double lastInitRequestTimeMS;
    bool isInit;

    public PPSParametersProxy() {
      tempParams = new PPSParameters();
      // Uses the same two IDs as the stub, so both ends create and accept matching telegrams.
      filter = new TelegramFilter(PPSParametersStub.OneID, PPSParametersStub.TwoID);
    }

    TelegramDevice teleDevice;
    public TelegramDevice TelegramDevice {
      get {
        return teleDevice;
      }
      set {
        SetTeleDevice(value);
      }
    }

    private void SetTeleDevice(TelegramDevice _teleDevice) {
      // Re-assigning the same device does nothing, and the old device is unhooked before the new
      // one, so this setter does not attach the handler twice.
      if (teleDevice == _teleDevice) return;
      if (teleDevice != null) {
        teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);
      }
      teleDevice = _teleDevice;
      if (teleDevice != null) {
        teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);
      }
    }

    TelegramFilter filter;

    private void HandleTelegramReceived(Telegram telegram) {
      if (!filter.Matches(telegram)) return;
      // The message type sits in the head's three field; only Init and DataUpdate are acted on,
      // and other types are ignored.
      switch ((RemotePPSParamMessageType)telegram.Head.three) {
        case RemotePPSParamMessageType.Init:
          Trace.WriteLine("______________Handling Init","PPS Proxy");
          HandleInitData(telegram.Body);
          break;
        case RemotePPSParamMessageType.DataUpdate:
          Trace.WriteLine("______________Handling Update","PPS Proxy");
          HandleDataUpdate(telegram.Body);
          break;
      }
    }

    private void HandleDataUpdate(Bytes bytes) {
      // Updates that arrive before the Init telegram are dropped.
      if (!isInit) return;
      try {
        ReadData(bytes);
        OnParametersChangedFromDevice();
        // Runs after the event, so values staged through the setters but not yet sent are
        // overwritten by the device's report.
        SetTempParamsFromLocal();
      } catch (Exception e) {
        EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", e.ToString(), EventType.Error);
      }
    }

    private void HandleInitData(Bytes bytes) {
      if (isInit) return;
      try {
        ReadData(bytes);
        // Set only after ReadData succeeds, so a body that fails to parse leaves the proxy
        // uninitialised and Cycle keeps requesting init.
        isInit = true;
        OnParametersChangedFromDevice();
        SetTempParamsFromLocal();
      } catch (Exception e) {
        EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", e.ToString(), EventType.Error);
      }
    }
    /// <summary>
    /// The assumption is that we are taking something that came in over the wire, with the proper
    /// byte order (since we are doing the capturing on byte input) and the proper format (since we are not
    /// applying filters. As such, just copy the data out of the telegram.
    private void ReadData(Bytes bytes) {
      // Body layout in Telegram.Order is an 8-byte double delay, then interval, polarity and
      // alignment as one Int16 each, 14 bytes in all, as the stub writes them.
      BytesReader stream = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(stream, Telegram.Order);
      delayNS = reader.ReadDouble();
      interval =
        (PPSInterval)reader.ReadInt16();
      polarity =
        (MarkerPolarity)reader.ReadInt16();
      timingAlignment =
        (PPSTimingAlignment)reader.ReadInt16();
    }

    private void SetTempParamsFromLocal() {
      tempParams.DelayNS = delayNS;
      tempParams.Interval = interval;
      tempParams.Polarity = polarity;
      tempParams.TimingAlignment= timingAlignment;
    }

    #region IPPSParametersConfig Members

    public PPSInterval Interval {
      get {
        return interval;
      }
      set {
        SetPPSInterval(value);
      }
    }

    /// <summary>
    /// Only stages the value; Interval keeps returning the device's value until a report from the
    /// device changes it.
    /// </summary>
    private void SetPPSInterval(PPSInterval value) {
      tempParams.Interval = value;
    }

    public MarkerPolarity Polarity {
      get {
        return polarity;
      }
      set {
        SetPolarity(value);
      }
    }

    private void SetPolarity(MarkerPolarity value) {
      tempParams.Polarity = value;
    }

    public double DelayNS {
      get {
        return delayNS;
      }
      set {
        SetDelayNS(value);
      }
    }

    private void SetDelayNS(double value) {
      tempParams.DelayNS = value;
    }

    public PPSTimingAlignment TimingAlignment {
      get {
        return timingAlignment;
      }
      set {
        SetTimingAlignment(value);
      }
    }

    private void SetTimingAlignment(PPSTimingAlignment value) {
      tempParams.TimingAlignment = value;
    }

    DataUpdateHandler parametersChanged;
    public event DataUpdateHandler ParametersChanged {
      add {
        lock (this) {
          parametersChanged += value;
        }
      }
      remove {
        lock (this) {
          parametersChanged -= value;
        }
      }
    }

    private void OnParametersChanged() {
        DataUpdateHandler tempParametersChanged = parametersChanged;
        if (tempParametersChanged != null) {
            tempParametersChanged();
        }
    }

    DataUpdateHandler parametersChangedFromDevice;
    public event DataUpdateHandler ParametersChangedFromDevice {
      add {
        lock (this) {
          parametersChangedFromDevice += value;
        }
      }
      remove {
        lock (this) {
          parametersChangedFromDevice -= value;
        }
      }
    }
    private void OnParametersChangedFromDevice() {
        DataUpdateHandler tempParametersChangedFromDevice = parametersChangedFromDevice;
        if (tempParametersChangedFromDevice != null) {
            tempParametersChangedFromDevice();
        }
    }



    #endregion
    #region IPPSParameters Members

    public void Update() {
      if (teleDevice == null) return;
      if (!isInit) return;
      Trace.WriteLine("______________Sending update", "PPS Proxy");
      // Sends only when a device is set and init has arrived; the body uses the same 14-byte
      // layout that ReadData reads.
      Telegram tele = filter.Create((int)RemotePPSParamMessageType.UpdateMethodCall);
      OrderedBinaryWriter writer = tele.Writer;
      writer.Write((double)tempParams.DelayNS);
      writer.Write((short)tempParams.Interval);
      writer.Write((short)tempParams.Polarity);
      writer.Write((short)tempParams.TimingAlignment);
      writer.Close();
      teleDevice.SendTelegram(tele);
      // Fires right after sending, before the device confirms anything, so handlers still read the
      // old values from the getters.
      OnParametersChanged();
    }

    public void UpdateFromDevice() {
      // Does nothing, since we get updates from device directly when 
      // we init the proxy and when we receive updates from the remote device.
    }



    #endregion
  }

}
