using System;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
  /// <summary>
  /// A GNSS side proxy for a device that is hosting an IPortsConfig mechanism implements
  /// by PortsStub. The mechanism should is synchronised at start-up provided that this
  /// proxy regularly executes and is passed a valid telegram device.
  /// </summary>
  public class PortsProxy : PortsConfig
  {
    /// <summary>How often to check request synchronisation</summary>
    public const int RequestInterval = 2000;

    // rebroadcast state flag, if this is true then a port that changes has
    // been changed in response to a received network telegram.
    bool isUpdatingPortFromTelegram;

    // set once the port configurations have been received from the stub end.
    bool isInit;

    // timer used for request synchronisation of PortsConfig mechanism
    double lastRequestTimeMS;

    TelegramDevice teleDevice;
    TelegramFilter filter;

    #region Construction and initialisation
    /// <summary>
    /// Default constructor
    /// </summary>
    public PortsProxy()
    {
      // Defaults are in place until the stub's configuration arrives in an InitData telegram.
      SetDefault();
      isUpdatingPortFromTelegram = false;

      filter = new TelegramFilter();
      filter.Set(PortsStub.OneID, PortsStub.TwoID);
      isInit = false;
    }
    #endregion

    /// <summary>
    /// Called repeatedly
    /// </summary>
    public void Cycle(object sender, EventArgs args)
    {
      // Requests go out at most every RequestInterval milliseconds until init data is read.
      if (!isInit) SendInitRequest();
    }

    #region Local changes
    /// <summary>
    /// Overriden effective event handler that is expected to receive events relating to port changes.
    /// It checks changes to determine if the change should be propagated through the network and
    /// sends an update telegram, otherwise returning to the container.
    /// </summary>
    protected override void OnConfigChanged(object sender, EventArgs args)
    {
      // The base handler always runs; only the network send is held back.
      base.OnConfigChanged(sender, args);

      // Changes made while a telegram is being applied are not echoed to the stub.
      if (isUpdatingPortFromTelegram) return;
      IPortConfig port = sender as IPortConfig;
      if (port == null) return; // assume a change to one of the fields that does not change the object properties
      SendPortUpdate(port);
    }

    private void SendPortUpdate(IPortConfig port)
    {
      if (teleDevice == null) return;

      Telegram tele = filter.Create((int)PortsMessageType.PortUpdate);

      Bytes bytes = new Bytes();
      BytesWriter memory = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(memory, Telegram.Order);

      PortConfig.Write(writer, port);

      // Closing the writer makes sure the port data is in bytes before it is added to the
      // telegram.
      writer.Close();
      tele.Add(bytes);
      teleDevice.SendTelegram(tele);
    }
    #endregion

    #region remote reload requests
    // send request to reload port configurations, called until we receive a response
    private void SendInitRequest()
    {
      if (teleDevice == null) return;
      double now = Timer.AgeMS - lastRequestTimeMS;
      // Elapsed time below zero counts as expired, so a timer reset does not stop the requests.
      if (now > RequestInterval || now < 0)
      {
        Telegram request = filter.Create((int)PortsMessageType.Request);
        teleDevice.SendTelegram(request);
        lastRequestTimeMS = Timer.AgeMS;
      }
    }
    #endregion
    
    #region telegram handling
    /// <summary>
    /// Yep, gets our telegrams for us. The setter subscribes this class to telegrams comming from the passed in device.
    /// </summary>
    public TelegramDevice TelegramDevice
    {
      get { return teleDevice; }
      set { SetTeleDevice(value); }
    }

    private void SetTeleDevice(TelegramDevice _teleDevice)
    {
      if (teleDevice == _teleDevice) return;

      if (teleDevice != null)
        teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram);

      teleDevice = _teleDevice;

      if (teleDevice != null)
        teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
    }

    private void HandleTelegram(Telegram telegram)
    {
      if (!filter.Matches(telegram)) return; // ignore irrelevant telegrams
      switch ((PortsMessageType)telegram.Head.three)
      {
        case PortsMessageType.InitData:
          HandleInitData(telegram);
          break;
        
        case PortsMessageType.PortUpdate:
          HandlePortUpdate(telegram);
          break;

        case PortsMessageType.CurrentPort:
          HandleCurrentPortUpdate(telegram);
          break;
      }
    }

    private void HandleCurrentPortUpdate(Telegram telegram)
    {
      OrderedBinaryReader reader = telegram.Reader;
      string id = String.Empty;
      try
      {
        id = reader.ReadString();
      }
      catch (Exception)
      {
        // An unreadable ID leaves the current port unchanged.
        return;
      }
      IPortConfig current = Find(id);
      // An ID that matches no known port is ignored.
      if (current != null) Current = current;
    }

    private void HandlePortUpdate(Telegram tele)
    {
      OrderedBinaryReader reader = tele.Reader;
      // The flag is cleared again after the update, but if UpdateSingle throws it stays set and
      // later local changes are no longer sent.
      isUpdatingPortFromTelegram = true;
      PortsConfig.UpdateSingle(reader, this);
      isUpdatingPortFromTelegram = false;
    }

    private void HandleInitData(Telegram tele)
    {
      OrderedBinaryReader reader = tele.Reader;
      // A failed read restores the defaults and leaves isInit false, so Cycle keeps asking for the
      // configuration.
      if (Read(reader)) isInit = true; else SetDefault(); // sets default if failed to read (so we have connfused state mechanism until next init request)
    }
    #endregion

  }
}
