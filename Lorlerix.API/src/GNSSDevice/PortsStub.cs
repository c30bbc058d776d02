using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
  /// <summary>
  /// Stub end of the IPortConfig mechanism.
  /// </summary>
  public class PortsStub
  {
    /// <summary>One ID for converting messages beteen ports end</summary>
    public const int OneID = 66;
    /// <summary>Two ID for converting messages beteen ports end</summary>
    public const int TwoID = 79;

    IPortsConfig ports;
    TelegramDevice teleDevice;
    TelegramFilter filter;
    double lastPortCheckTime;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public PortsStub()
    {
      lastPortCheckTime = 0;
      filter = new TelegramFilter();
      // The stub and the proxy set the filter with the same two IDs, so each accepts only the
      // other's port telegrams.
      filter.Set(OneID, TwoID);
    }

    /// <summary>
    /// Call this each time around the outside loop. 
    /// </summary>
    public void Cycle(object sender, EventArgs args)
    {
      // Negative elapsed time is treated as expired too, so a timer that goes backwards still
      // triggers a resend.
      double now = Timer.AgeMS - lastPortCheckTime;
      if (now > 1000 || now < 0) // seems we have a stay alive that involves sending periodically, but only the current port!
      {
        // The current port is sent about once a second while one is set; Ports must be assigned
        // before Cycle runs, because ports is used without a null check.
        if (ports.Current != null) SendCurrentPort(); // hopefully this will cause a slight regeneration at GNSS
        lastPortCheckTime = Timer.AgeMS;
      }
    }

    private void SendCurrentPort()
    {
      if (ports.Current == null || teleDevice == null) return;
      // Message type 4 carries only the current port's Ident.
      Telegram tele = filter.Create((int)PortsMessageType.CurrentPort);
      OrderedBinaryWriter writer = tele.Writer;
      writer.Write(ports.Current.Ident);
      teleDevice.SendTelegram(tele);
    }
    
    /// <summary>
    /// The TelegramDevice passed through to this proxy. At LBandServices the setter will cause HandleTelegram
    /// to subscribe to telegram events fromt the passed in device, and will unsubscribe from any previously subscribed 
    /// device when this setter is called. 
    /// </summary>
    public TelegramDevice TelegramDevice
    {
      get { return teleDevice; }
      set { SetTeleDevice(value); }
    }

    private void SetTeleDevice(TelegramDevice _teleDevice)
    {
      // Assigning the same device again must not subscribe HandleTelegram a second time.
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
      // The message type is carried in the telegram head; types not listed here are ignored.
      switch ((PortsMessageType)telegram.Head.three)
      {
        case PortsMessageType.Request: // request being sent
          SendInit();
          break;

        case PortsMessageType.PortUpdate: // port update being sent
          HandlePortUpdate(telegram.Body);
          break;
      }
    }

    // expects to receive a single port update
    private void HandlePortUpdate(Bytes bytes)
    {
      BytesReader memory = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(memory, Telegram.Order);

      // The update is applied to the device's ports, which raises Changed on the updated port, and
      // HandlePortChanged then sends it back to the proxy.
      PortsConfig.UpdateSingle(reader, ports);
    }

    // the whole shebang ...
    private void SendInit()
    {
      // Message type 2 carries the full port configuration in reply to a request.
      Telegram tele = filter.Create((int)PortsMessageType.InitData);
      Bytes bytes = new Bytes();
      BytesWriter memory = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(memory, Telegram.Order);

      // close the writer at the end of this scope
      using (writer)
      {
        PortsConfig.Write(writer, ports);
      }

      tele.Add(bytes);
      teleDevice.SendTelegram(tele);
    }    

    /// <summary>
    /// The PortsProxy is initialised with SetDefaults, and this setter may be used to reload the IPortConfig
    /// mechanism with data from the device end. The setter can be called repeatedly in case the device end
    /// information has changed since construction.
    /// </summary>
    public IPortsConfig Ports
    {
      get { return ports; }
      set { SetPorts(value); }
    }

    private void SetPorts(IPortsConfig _ports)
    {
      if (ports == _ports) return;
      // Handlers are removed from the previous ports before the switch, so a replaced collection
      // no longer sends updates.
      if (ports != null) RemovePortHandles();
      ports = _ports;
      AddPortHandles();
    }

    private void AddPortHandles()
    {
      if (ports == null) return;
      foreach (IPortConfig port in (System.Collections.Generic.IEnumerable<IPortConfig>)ports) port.Changed += new EventHandler(HandlePortChanged);
    }

    private void RemovePortHandles()
    {
      if (ports == null) return;
      foreach (IPortConfig port in (System.Collections.Generic.IEnumerable<IPortConfig>)ports) port.Changed -= new EventHandler(HandlePortChanged);
    }

    // called by ports when any port changes, this sends the changed port configuration to the proxy
    private void HandlePortChanged(object sender, EventArgs e)
    {
      IPortConfig myPort = sender as IPortConfig;
      if (myPort == null || teleDevice == null) return;

      Telegram tele = filter.Create( (int)PortsMessageType.PortUpdate);
      OrderedBinaryWriter writer = tele.Writer;
      PortConfig.Write(writer, myPort);
      // A port change before a device is assigned is not sent.
      teleDevice.SendTelegram(tele);
    }
  }
}
