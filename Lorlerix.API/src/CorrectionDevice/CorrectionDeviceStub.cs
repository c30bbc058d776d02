/*
 * Bridges a local correction device to a remote peer over telegrams. Incoming telegrams that pass
 * the OneID/TwoID filter are decoded and applied to the ICorrectionDeviceConfig, and change events
 * from that device are encoded back as outgoing telegrams. The telegram device and the correction
 * device are each attached through a setter that moves event subscriptions and passes the same
 * object on to the module, device-direct and watchdog stubs. No outgoing update leaves until the
 * peer has asked for init and the init telegram has gone out. Status changes from a demodulator
 * are throttled to one telegram per TelegramInterval, and Cycle sends any that were held back.
 */
using System;
using System.IO;
using System.Diagnostics;

using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
	public class CorrectionDeviceStub
	{
    /// <summary>
    /// Default filter IDs for incoming and outgoing telegrams; OneID is also the ID the watchdog's
    /// heartbeat filter is set to in the constructor.
    /// </summary>
    public const int OneID = 0x42;
    public const int TwoID = 0x56;

    /// <summary>
    /// IXMETRA.Timer.AgeMS value at the last status send; starting at 0.0 means the first status
    /// change sends at once if the timer age already exceeds TelegramInterval.
    /// </summary>
    double lastStatusTelegramSentTime;
    /// <summary>
    /// Set when a status change arrives too soon after the last send; Cycle clears it and sends
    /// once the interval has passed.
    /// </summary>
    bool isWaitingToSendStatus;
    /// <summary>
    /// Gates every Send method except SendInitTelegram; it becomes true only after an init telegram
    /// has gone out and is never reset.
    /// </summary>
    bool hasSentInit;

    /// <summary>
    /// Minimum gap between status telegrams, compared against AgeMS differences; it is public and
    /// static, so changing it affects every instance.
    /// </summary>
    public static int TelegramInterval = 1000;

    ICorrectionDeviceConfig correctionDevice;
    Lorlerix.API.Device.ModuleStub module;
    Lorlerix.API.Device.DeviceDirectStub deviceDirect;
    WatchDogStub watchDog;
    TelegramDevice teleDevice;
    TelegramFilter filter;

		public CorrectionDeviceStub ()
    {
      filter = new TelegramFilter(OneID,TwoID);
      module = new Lorlerix.API.Device.ModuleStub();
      deviceDirect = new Lorlerix.API.Device.DeviceDirectStub();
      watchDog = new WatchDogStub();
      // The watchdog listens for heartbeat telegrams under OneID; SetFilter later changes only the
      // telegram filter, not this one.
      watchDog.SetFilter(OneID, (int)WatchDogStubMessageType.Heartbeat);

      lastStatusTelegramSentTime = 0.0;
      isWaitingToSendStatus = false;
      hasSentInit = false;
		}

    /// <summary>
    /// Changes both the IDs incoming telegrams must match and the IDs outgoing telegrams are
    /// created with, since the same filter does matching and creation.
    /// </summary>
    public void SetFilter(int oneID, int twoID)
    {
      filter.Set(oneID, twoID);
    }

    /// <summary>
    /// Meant to be called repeatedly: drives the child stubs, then sends a held-back status
    /// telegram once more than TelegramInterval has passed since the last one.
    /// </summary>
    public virtual void Cycle()
    {
      double age = IXMETRA.Timer.AgeMS;
      deviceDirect.Cycle();
      module.Cycle(this, EventArgs.Empty);

      if (isWaitingToSendStatus)
      {
        // Example: with the last send at 5000 and TelegramInterval 1000, a cycle at 5800 keeps
        // waiting and one at 6001 sends; the flag is cleared first, so if SendStatusTelegram
        // returns early the status stays unsent until the next change.
        if ((age - lastStatusTelegramSentTime) > TelegramInterval)
        {
          isWaitingToSendStatus = false;
          SendStatusTelegram();
        }
      }
    }

    #region telegram device
    public TelegramDevice TelegramDevice
    {
      set
      {
        SetTeleDevice(value);
      }
      get
      {
        return teleDevice;
      }
    }

    /// <summary>
    /// The identity check keeps the handler from being subscribed twice; removing it with a fresh
    /// delegate works because delegates compare equal by target and method. The new device, or
    /// null, is then passed on to all three child stubs.
    /// </summary>
    private void SetTeleDevice(TelegramDevice _teleDevice)
    {
      if (teleDevice == _teleDevice)
        return;
      if (teleDevice != null)
      {
        teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);
      }
      teleDevice = _teleDevice;
      if (teleDevice != null)
      {
        teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);
      }

      watchDog.TelegramDevice = teleDevice;
      module.TelegramDevice = teleDevice;
      deviceDirect.TelegramDevice = teleDevice;
    }


    /// <summary>
    /// Order matters: telegrams outside the filter, and any received before a correction device is
    /// attached, are dropped, and a subclass gets first claim through HandleSubclassMessage before
    /// the built-in switch on Head.three.
    /// </summary>
    private void HandleTelegramReceived(Telegram telegram)
    {
      if (!filter.Matches(telegram))
        return;

      if (correctionDevice == null)
        return;

      if (HandleSubclassMessage(telegram))
        return;

      switch ((RemoteCorrectionDeviceMessageType)telegram.Head.three)
      {
        case RemoteCorrectionDeviceMessageType.InitRequest:
          SendInitTelegram();
          break;
        case RemoteCorrectionDeviceMessageType.StartChannelMonitor:
          HandleStartChannelMonitor(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.StartChannelMonitorWithChannel:
          HandleStartChannelMonitorWithChannel(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.StopChannelMonitors:
          correctionDevice.StopChannelMonitors();
          break;
        case RemoteCorrectionDeviceMessageType.ActiveChannelChanged:
          HandleActiveChannelChanged(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.StationUpdate:
          HandleStationUpdate(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.StationUpdateWithStream:
          HandleStationUpdateWithStream(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.AccessCodeUpdate:
          HandleAccessCodeUpdate(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.ChannelUpdate:
          HandleChannelUpdate(telegram);
          break;
        case RemoteCorrectionDeviceMessageType.OperationModeUpdate:
          HandleOperationModeUpdate(telegram);
          break;
        // These are the types this stub sends itself; received ones are ignored, as are any values
        // not listed.
        case RemoteCorrectionDeviceMessageType.InitData:
        case RemoteCorrectionDeviceMessageType.StatusValueChanged:
        case RemoteCorrectionDeviceMessageType.ChannelChanged:
        case RemoteCorrectionDeviceMessageType.OperatingModeChanged:
        case RemoteCorrectionDeviceMessageType.ChannelDeleted:
          break;
      }
    }

    /// <summary>
    /// Override to consume extra message types; returning true stops the base switch from handling
    /// the telegram.
    /// </summary>
    protected virtual bool HandleSubclassMessage(Telegram telegram)
    {
      return false;
    }

    /// <summary>
    /// The station is applied only when StdStation.ReadFrom reports success.
    /// </summary>
    private void HandleStationUpdate(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      StdStation station = new StdStation();
      if (station.ReadFrom(reader))
      {
        correctionDevice.UpdateStation(station);
      }
    }
    /// <summary>
    /// The payload is a stream ID string followed by a station, so the string must be read first to
    /// leave the reader at the station data.
    /// </summary>
    private void HandleStationUpdateWithStream(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;
      // now find out stream
      string streamID = reader.ReadString();
      StdStation station = new StdStation();
      if (station.ReadFrom(reader))
      {
        correctionDevice.UpdateStationForStream(streamID, station);
      }
    }

    /// <summary>
    /// Any exception while reading or setting the index is swallowed, so a short payload leaves the
    /// active channel unchanged.
    /// </summary>
    private void HandleActiveChannelChanged(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      try
      {
        int newActive = reader.ReadInt32();
        correctionDevice.ActiveChannelIndex = newActive;
      }
      catch (Exception)
      {
      }
    }
    
    /// <summary>
    /// Only read failures abort; StartChannelMonitor runs outside the try, so its exceptions
    /// propagate to the caller.
    /// </summary>
    private void HandleStartChannelMonitorWithChannel(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      StdChannel channel = new StdChannel();
      try
      {
        channel.ReadFrom(reader);
      }
      catch(Exception)
      {
        return;
      }
      correctionDevice.StartChannelMonitor(channel);
    }

    /// <summary>
    /// The payload is one Int32 channel index; a payload too short to read ends the call without
    /// starting a monitor.
    /// </summary>
    private void HandleStartChannelMonitor(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      int index;
      try
      {
        index = reader.ReadInt32();
      }
      catch (Exception)
      {
        return;
      }
      correctionDevice.StartChannelMonitor(index);
    }


    private void HandleAccessCodeUpdate(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      try
      {
        string code = reader.ReadString();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Like station updates, the channel is applied only when ReadFrom returns true.
    /// </summary>
    private void HandleChannelUpdate(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;

      StdChannel channel = new StdChannel();
      if (channel.ReadFrom(reader))
      {
        correctionDevice.UpdateChannel( channel );
      }
    }

    /// <summary>
    /// A decoding or setter failure is written to Trace instead of propagating.
    /// </summary>
    private void HandleOperationModeUpdate(Telegram telegram)
    {
      try
      {
        OrderedBinaryReader reader = telegram.Reader;

        string mode = reader.ReadString();

        correctionDevice.OperatingMode = mode;
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine("CorrectionDevice Stub failed to decode ChannelUpdate telegram:" + ex.Message);
      }
    }
    #endregion

    #region Telegram output functions


    /// <summary>
    /// Answers InitRequest: sizes the writer from InitTelegramBytesRequired, fills it through
    /// WriteInitTelegram and then sets hasSentInit, which unlocks all other outgoing telegrams.
    /// Does nothing if either device is missing.
    /// </summary>
    private void SendInitTelegram()
    {
      // send : Init telegram
      if (teleDevice == null)
      {
        return;
      }
      if (correctionDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.InitData);

      BinaryWriter bw = telegram.GetWriter(InitTelegramBytesRequired);

      WriteInitTelegram(bw);
      teleDevice.SendTelegram(telegram);
      hasSentInit = true;
    }
    /// <summary>
    /// Counts the same fields WriteInitTelegram writes, so a subclass overriding one needs to
    /// override the other. Example: a mode, two stream IDs and no channel collection give
    /// BytesRequired(mode) + 4 + both string sizes + 4 + 4, where the last two cover the count 0
    /// and index -1 written in that case.
    /// </summary>
    protected virtual int InitTelegramBytesRequired
    {
      get
      {
        int bytes=0;
        // mode
        bytes += IXMETRA.Flattenable.BytesRequired(correctionDevice.OperatingMode);
        // Stream count
        bytes += 4;
        // Stream Strings
        foreach(string str in correctionDevice.StreamIDs)
        {
          bytes += IXMETRA.Flattenable.BytesRequired(str);
        }
        IChannelCollection channels = correctionDevice;
        // Channel count
        bytes += 4;
        // Active channel index
        bytes += 4;
        if (channels != null)
        {
          for (int i = 0; i < channels.ChannelCount; i++)
          {
            bytes += channels.GetChannel(i).BytesRequired;
          }
        }

        return bytes;
      }
    }


    /// <summary>
    /// Layout: operating mode, stream count, each stream ID, channel count, active channel index,
    /// then each channel in index order.
    /// </summary>
    protected virtual void WriteInitTelegram(BinaryWriter writer)
    {
      Stopwatch sw = Stopwatch.StartNew();

      // mode
      writer.Write(correctionDevice.OperatingMode);
      // Stream count
      writer.Write(correctionDevice.StreamIDs.Count);
      // Stream Strings
      foreach (string str in correctionDevice.StreamIDs)
      {
        writer.Write(str);
      }
      // Channel count
      IChannelCollection channels = correctionDevice;
      // Without a channel collection, count 0 and active index -1 are written so the layout keeps
      // the same fields.
      if (channels != null)
      {
        int count = channels.ChannelCount;
        writer.Write(count);
        writer.Write(channels.ActiveChannelIndex);
        Stopwatch subsw = Stopwatch.StartNew();
        for (int i = 0; i < count; i++)
        {
          IChannel channel = channels.GetChannel(i);
          long lastTime = subsw.Elapsed.Milliseconds;
          subsw.Reset();
          channel.WriteTo(writer);
          long nextTime = subsw.Elapsed.Milliseconds;
        }
        int elapsed = sw.Elapsed.Milliseconds;
        if (elapsed > 10)
        {
          return;
        }
      }
      else
      {
        writer.Write(0);
        writer.Write(-1);
      }

      
    }
    /// <summary>
    /// Copies the station into a StdStation for serialization; nothing is sent before init, without
    /// a telegram device, or when the station lookup returned null.
    /// </summary>
    private void SendStationUpdateTelegram(IStation station)
    {
      if (!hasSentInit)
        return;
      if (teleDevice == null)
        return;
      if (station == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.StationUpdate );

      OrderedBinaryWriter writer = telegram.Writer;

      StdStation localStation = new StdStation(station);

      localStation.WriteTo(writer);

      teleDevice.SendTelegram(telegram);
    }
    
    
    /// <summary>
    /// Sends the active channel's SNRatio as a double and records the send time that Cycle and
    /// HandleStatusChanged throttle against.
    /// </summary>
    private void SendStatusTelegram()
    {
      if (!hasSentInit)
        return;
      if (correctionDevice.ActiveChannel == null)
        return;
      if (teleDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.StatusValueChanged);

      OrderedBinaryWriter writer = telegram.Writer;

      writer.Write((double)correctionDevice.ActiveChannel.SNRatio);

      teleDevice.SendTelegram(telegram);

      lastStatusTelegramSentTime = IXMETRA.Timer.AgeMS;
      isWaitingToSendStatus = false;
    }
    
    /// <summary>
    /// Sends the new index as an Int32, the same format HandleActiveChannelChanged decodes.
    /// </summary>
    private void SendActiveChannelChangedTelegram(int index)
    {
      if (!hasSentInit)
        return;
      if (teleDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.ActiveChannelChanged);

      OrderedBinaryWriter writer = telegram.Writer;

      writer.Write(index);

      teleDevice.SendTelegram(telegram);
    }
    /// <summary>
    /// The payload is the index as a 16-bit short followed by a StdChannel copy of that channel. A
    /// null channel collection or a negative index returns before sending, after the index has
    /// already been written.
    /// </summary>
    private void SendChannelChangedTelegram(int index)
    {
      if (!hasSentInit)
        return;
      if (teleDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.ChannelChanged);

      OrderedBinaryWriter writer = telegram.Writer;
      writer.Write((short)index);
      IChannelCollection channels = correctionDevice;
      if (channels == null)
        return;

      if (index < 0)
      {
        return;
      }
      // ok know write actual channel out
      IChannel channel = channels.GetChannel(index);
      StdChannel stdChan = new StdChannel(channel);
      stdChan.WriteTo(writer);
      
      writer.Close();
      teleDevice.SendTelegram(telegram);
    }
    
    private void SendOperatingModeChangedTelegram(string newMode)
    {
      if (!hasSentInit)
        return;
      if (teleDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.OperatingModeChanged);

      OrderedBinaryWriter writer = telegram.Writer;

      writer.Write(newMode);

      teleDevice.SendTelegram(telegram);
    }
    
    /// <summary>
    /// The channel is identified by its string ID rather than by index.
    /// </summary>
    private void SendChannelDeletedTelegram(string channelID)
    {
      if (!hasSentInit)
        return;
      if (teleDevice == null)
        return;
      Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.ChannelDeleted);

      OrderedBinaryWriter writer = telegram.Writer;

      writer.Write(channelID);

      teleDevice.SendTelegram(telegram);
    }
    #endregion

    #region CorrectionDevice

    public ICorrectionDeviceConfig CorrectionDevice
    {
      set
      {
        SetCorrectionDevice(value);
      }
      get
      {
        return correctionDevice;
      }
    }

    /// <summary>
    /// Moves all five device event subscriptions, plus the three status events when the device is
    /// also an IDemodulator, from the old device to the new one. Setting null returns before the
    /// child stubs are updated, so module, deviceDirect and watchDog keep the previous device.
    /// </summary>
    private void SetCorrectionDevice(ICorrectionDeviceConfig _demodulator)
    {
      if (correctionDevice == _demodulator)
        return;
      if (correctionDevice != null)
      {
        correctionDevice.ActiveChannelChanged -= new DataUpdateHandler(HandleActiveChannelChanged);
        correctionDevice.ChannelChanged -= new IndexedDataUpdateHandler(HandleChannelChanged);
        correctionDevice.StationChanged -= new KeyedDataUpdateHandler<string>(HandleStationChanged);
        correctionDevice.OperatingModeChanged -= new DataUpdateHandler(HandleOperatingModeChanged);
        correctionDevice.ChannelDeleted -= new ChannelDeletedHandler(HandleChannelDeleted);
        IDemodulator oldDemodulator = correctionDevice as IDemodulator;
        if (oldDemodulator != null)
        {
          oldDemodulator.AccessEnabledChanged -= new DataUpdateHandler(HandleAccessEnabledChanged);
          oldDemodulator.FrameSyncChanged -= new DataUpdateHandler(HandleFrameSyncChanged);
          oldDemodulator.SignalLockChanged -= new DataUpdateHandler(HandleSignalLockChanged);
        }
      }
      correctionDevice = _demodulator;
      if (correctionDevice == null)
        return;

      correctionDevice.ActiveChannelChanged += new DataUpdateHandler(HandleActiveChannelChanged);
      correctionDevice.ChannelChanged += new IndexedDataUpdateHandler(HandleChannelChanged);
      correctionDevice.StationChanged += new KeyedDataUpdateHandler<string>(HandleStationChanged);
      correctionDevice.OperatingModeChanged += new DataUpdateHandler(HandleOperatingModeChanged);
      correctionDevice.ChannelDeleted += new ChannelDeletedHandler(HandleChannelDeleted);
      // Only a demodulator feeds status telegrams; these three events are the only callers of
      // HandleStatusChanged.
      IDemodulator demodulator = correctionDevice as IDemodulator;
      if (demodulator != null)
      {
        demodulator.AccessEnabledChanged += new DataUpdateHandler(HandleAccessEnabledChanged);
        demodulator.FrameSyncChanged += new DataUpdateHandler(HandleFrameSyncChanged);
        demodulator.SignalLockChanged += new DataUpdateHandler(HandleSignalLockChanged);
      }
      module.Module = correctionDevice;
      deviceDirect.Device = correctionDevice;
      // The watchdog stub gets the device's own WatchDog object, not the device itself.
      watchDog.WatchDog = correctionDevice.WatchDog;

    }

    private void HandleAccessEnabledChanged()
    {
      HandleStatusChanged();
    }

    private void HandleFrameSyncChanged()
    {
      HandleStatusChanged();
    }

    private void HandleSignalLockChanged()
    {
      HandleStatusChanged();
    }

    /// <summary>
    /// Marks a status as pending, then sends at once if at least TelegramInterval has passed since
    /// the last send, otherwise leaves it for Cycle. Example: with the last send at 2000, a change
    /// at 2400 waits and a change at 3100 sends immediately.
    /// </summary>
    private void HandleStatusChanged()
    {
      isWaitingToSendStatus = true;
      if (!isWaitingToSendStatus)
      {
        IXMETRA.Timer.Current.AddWait(
          CorrectionDeviceStub.TelegramInterval * 2, HandleStatusChangedEndWait);
        isWaitingToSendStatus = true;
      }
      if ((IXMETRA.Timer.AgeMS - lastStatusTelegramSentTime) < TelegramInterval)
      {
        isWaitingToSendStatus = true;
        return;
      }

      SendStatusTelegram();
    }
    private void HandleStatusChangedEndWait(object sender, EventArgs args)
    {
      SendStatusTelegram();
    }


    /// <summary>
    /// The event carries no data, so the index is read back from the device.
    /// </summary>
    private void HandleActiveChannelChanged()
    {
      SendActiveChannelChangedTelegram(correctionDevice.ActiveChannelIndex);
    }
    private void HandleChannelChanged(int index)
    {
      SendChannelChangedTelegram(index);
    }
    /// <summary>
    /// Looks the station up by uid; a null result is dropped in SendStationUpdateTelegram.
    /// </summary>
    private void HandleStationChanged(string uid)
    {
      IStation station = correctionDevice.GetStation(uid);
      SendStationUpdateTelegram(station);
    }

    private void HandleOperatingModeChanged()
    {
      SendOperatingModeChangedTelegram(correctionDevice.OperatingMode);
    }
    private void HandleChannelDeleted(string channelID)
    {
      SendChannelDeletedTelegram(channelID);
    }
    #endregion
  }
}
