/*
 * Serves an IPPSParametersConfig to a remote proxy over telegrams. It answers RequestInit with an
 * Init telegram, and applies UpdateMethodCall bodies to the wrapped object before calling its
 * Update. Whenever the wrapped object raises ParametersChangedFromDevice, a DataUpdate telegram
 * with its current values is pushed. Nothing is sent unless both PPSParameters and TelegramDevice
 * are set.
 */
using System;
using System.IO;
using Microsoft.Win32;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics;
using Lorlerix.API.Logging;

namespace Lorlerix.API.GNSSDevice {
  public class PPSParametersStub {
    public PPSParametersStub() {
      filter = new TelegramFilter(OneID, TwoID);
    }
    /// <summary>
    /// Identifier pair passed to TelegramFilter on both sides; the proxy reuses these constants.
    /// </summary>
    public const int OneID = 0x42;
    public const int TwoID = 0x53;
    private IPPSParametersConfig pps;

    public IPPSParametersConfig PPSParameters {
      get {
        return pps;
      }
      set {
        SetPPS(value);
      }
    }

    private void SetPPS(IPPSParametersConfig _pps) {
      // Assigning the same object does nothing; the handler moves from the old object to the new
      // one, and assigning null only detaches it.
      if (pps == _pps) return;
      if (pps != null) {
        pps.ParametersChangedFromDevice -= new DataUpdateHandler(HandlePPSParametersChanged);
      }
      pps = _pps;
      if (pps == null) return;
      pps.ParametersChangedFromDevice += new DataUpdateHandler(HandlePPSParametersChanged);

    }

    void HandlePPSParametersChanged() {
      SendDataUpdate();
    }

    private void SendDataUpdate() {
        if (pps == null) return;
        if (teleDevice == null) return;
        Trace.WriteLine("______________Sending data update", "PPS Stub");
        // The body is written straight into the telegram as a double delay, then interval,
        // polarity and alignment as Int16, the layout the proxy's ReadData expects.
        Telegram tele = filter.Create((int)RemotePPSParamMessageType.DataUpdate);
        OrderedBinaryWriter writer = tele.Writer;
        writer.Write((double)pps.DelayNS);
        writer.Write((short)pps.Interval);
        writer.Write((short)pps.Polarity);
        writer.Write((short)pps.TimingAlignment);
        writer.Close();
        teleDevice.SendTelegram(tele);
 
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
      if (teleDevice == _teleDevice) return;
      if (teleDevice != null) {
        teleDevice.TelegramReceived-=new TelegramHandler(HandleTelegramReceived);
      }
      teleDevice = _teleDevice;
      if (teleDevice != null) {
        teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);
      }
    }

    TelegramFilter filter;

    private void HandleTelegramReceived(Telegram telegram) {
      if (!filter.Matches(telegram)) return;
      switch ((RemotePPSParamMessageType)telegram.Head.three) {
        case RemotePPSParamMessageType.RequestInit:
          Trace.WriteLine("______________Handling Init request", "PPS Stub");
          HandleInitRequest();
          break;
        case RemotePPSParamMessageType.UpdateMethodCall:
          Trace.WriteLine("______________Handling update","PPS Stub");
          HandleUpdateMethodCall(telegram);
          break;
      }
    }

    private void HandleUpdateMethodCall(Telegram telegram) {
      OrderedBinaryReader reader = telegram.Reader;
      try {
        // Fields are read in the fixed wire order. If a read or an assignment throws, the earlier
        // properties stay assigned, Update is not called, and the exception is logged.
        pps.DelayNS = reader.ReadDouble();
        pps.Interval = (PPSInterval)(reader.ReadInt16());
        pps.Polarity = (MarkerPolarity)(reader.ReadInt16());
        pps.TimingAlignment = (PPSTimingAlignment)(reader.ReadInt16());
        // Whether this leads back to a DataUpdate depends on the wrapped object raising
        // ParametersChangedFromDevice.
        pps.Update();
      } catch (Exception e) {
        EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", e.ToString(), EventType.Error);
      }
    }

    private void HandleInitRequest() {
      SendInitDataMessage();
    }



    private void SendInitDataMessage() {
      if (pps == null) return;
      if (teleDevice == null) return;
      Trace.WriteLine("______________Sending Init data", "PPS Stub");
      Telegram tele = filter.Create((int)RemotePPSParamMessageType.Init);
      // Unlike DataUpdate, the Init body is built in a separate Bytes buffer with Telegram.Order
      // and then appended, with the same 14-byte layout.
      Bytes bytes = new Bytes();
      BytesWriter stream = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(stream,Telegram.Order);
      writer.Write((double)pps.DelayNS);
      writer.Write((short)pps.Interval);
      writer.Write((short)pps.Polarity);
      writer.Write((short)pps.TimingAlignment);
      writer.Close();
      tele.Add(bytes);
      teleDevice.SendTelegram(tele);
    }
  }

}
