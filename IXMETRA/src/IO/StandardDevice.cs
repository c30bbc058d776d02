/*
 * Presents one interchangeable inner Device, chosen by a StandardParam, as a single Device that
 * callers keep. Each setter builds the matching device unless edit-only, records the settings in
 * param and raises ParamChanged. ConnectDevice swaps the inner device, closing the old one and
 * moving the input and open-state subscriptions to the new one. Sends and Cycle are forwarded,
 * received input flows on through ReceiveInput, and IsOpen mirrors the inner device. In edit-only
 * mode only the settings change; leaving that mode applies them.
 */
using System;
using System.IO.Ports;

namespace IXMETRA.IO
{
  public class StandardDevice : Device, IStandardDevice, IDevice, IDisposable
  {
    /// <summary>
    /// Read each time a serial port is connected, so changing it only affects later SetCommPort
    /// calls.
    /// </summary>
    public static bool UseTimedCom = false;
    private Device device;
    private StandardParam param;
    private EventHandler paramChanged;
    private bool isOpen;
    private bool isEditOnly;

    public StandardDevice()
    {
      this.param = new StandardParam();
    }

    public virtual bool IsLive
    {
      get
      {
        return !this.IsEditOnly;
      }
    }

    public override bool IsOpen
    {
      get
      {
        return this.isOpen;
      }
    }

    /// <summary>
    /// SetNull resets the settings to none and closes the inner device before the base close, so
    /// Param then reports no device.
    /// </summary>
    public override void Close()
    {
      this.SetNull();
      base.Close();
    }

    /// <summary>
    /// The echo happens even without an inner device.
    /// </summary>
    public override void SendBytes(Bytes bytes)
    {
      if (bytes == null)
        return;
      if (this.device != null)
        this.device.SendBytes(bytes);
      this.EchoSendBytes(bytes);
    }

    public void SetNull()
    {
      this.param.SetNone();
      this.SetNullDevice();
      this.OnParamChanged();
    }

    /// <summary>
    /// In edit-only mode, here and in the other setters, no device is built, but the values are
    /// still stored and announced.
    /// </summary>
    public void SetClientSocket(string host, int port)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new CheckedClientSocketDevice(host, port));
      this.param.SetClientSocket(host, port);
      this.OnParamChanged();
    }

    public void SetUnCheckedClientSocket(string host, int port)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new ClientSocketDevice(host, port));
      this.param.SetClientSocket(host, port);
      this.OnParamChanged();
    }

    public void SetDatagramSocket(string host, int port)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new DatagramSocketDevice(host, port));
      this.param.SetDatagramSocket(host, port);
      this.OnParamChanged();
    }

    public void SetServerSocket(int port)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new ServerSocketDevice(port));
      this.param.SetServerSocket(port);
      this.OnParamChanged();
    }

    /// <summary>
    /// A negative port number returns at once, leaving the device and settings unchanged and
    /// raising no event.
    /// </summary>
    public void SetCommPort(int portNo, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
    {
      if (portNo < 0)
        return;
      if (!this.isEditOnly)
      {
        if (StandardDevice.UseTimedCom)
          this.ConnectDevice(new TimedComDevice(portNo, (int) baud, (int) dataBits, parity, stopBits));
        else
          this.ConnectDevice(new ComDevice(portNo, (int) baud, (int) dataBits, parity, stopBits));
      }
      this.param.SetSerialPort(portNo, baud, dataBits, parity, stopBits);
      this.OnParamChanged();
    }

    public void SetCommPort(string portName, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
    {
      this.SetCommPort(ComPort.Ports.FindPortNumber(portName), baud, dataBits, parity, stopBits);
    }

    public void SetFileReader(string path)
    {
      this.SetFileReader(path, 30, 10);
    }

    public void SetFileReader(string path, int bytesPerSec, int minRead)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new FileReaderDevice(path, bytesPerSec, minRead));
      this.param.SetFileReader(path);
      this.OnParamChanged();
    }

    public void SetFileWriter(string path)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new FileWriterDevice(path));
      this.param.SetFileWriter(path);
      this.OnParamChanged();
    }

    public void SetALFReader(string path, int handle)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(new ALFDevice(path, handle, 128));
      this.param.SetALFReader(path, handle);
      this.OnParamChanged();
    }

    public void SetExternal(Device externalDevice)
    {
      if (!this.isEditOnly)
        this.ConnectDevice(externalDevice);
      this.param.SetExternal();
      this.OnParamChanged();
    }

    /// <summary>
    /// In live mode, the setter that ApplyParam picks stores the values and raises ParamChanged
    /// itself, before the event raised here. In edit-only mode, a new StandardParam built from
    /// inParam is stored.
    /// </summary>
    public void Set(StandardParam inParam)
    {
      if (this.param == inParam)
        return;
      if (this.isEditOnly)
        this.param = new StandardParam(inParam);
      else
        this.ApplyParam(inParam);
      this.OnParamChanged();
    }

    public virtual StandardParam Param
    {
      get
      {
        return new StandardParam(this.param);
      }
      set
      {
        this.Set(value);
      }
    }

    public Device TheDevice
    {
      get
      {
        return this.device;
      }
    }

    public virtual event EventHandler ParamChanged
    {
      add
      {
        this.paramChanged += value;
      }
      remove
      {
        this.paramChanged -= value;
      }
    }

    /// <summary>
    /// Reads the delegate into a local so the null check and the call use the same value.
    /// </summary>
    protected virtual void OnParamChanged()
    {
      EventHandler paramChangedEvent = this.paramChanged;
      if (paramChangedEvent == null)
        return;
      paramChangedEvent(this, EventArgs.Empty);
    }

    public IBytesServer BytesServer
    {
      get
      {
        // Null when there is no inner device or it does not implement IBytesServer.
        return this.device as IBytesServer;
      }
    }

    protected void HandleDeviceIsOpenChanged(object sender, EventArgs args)
    {
      // Reads the current inner device rather than sender; ConnectDevice keeps only that device
      // subscribed.
      this.SetIsOpen(this.device.IsOpen);
    }

    protected void SetIsOpen(bool newIsOpen)
    {
      // Raises IsOpenChanged only on a real change.
      if (this.isOpen == newIsOpen)
        return;
      this.isOpen = newIsOpen;
      this.OnIsOpenChanged();
    }

    public override void Cycle()
    {
      if (this.device == null)
        return;
      this.device.Cycle();
    }

    public void Cycle(object sender, EventArgs args)
    {
      this.Cycle();
    }

    public bool IsEditOnly
    {
      get
      {
        return this.isEditOnly;
      }
      set
      {
        if (this.isEditOnly == value)
          return;
        // Turning edit-only on closes and drops the inner device but keeps param. Turning it off
        // rebuilds a device from the stored param.
        this.isEditOnly = value;
        if (this.isEditOnly)
          this.SetNullDevice();
        else
          this.ApplyParam(this.param);
      }
    }

    /// <summary>
    /// Any IoType not listed ends in SetNull.
    /// </summary>
    private void ApplyParam(StandardParam inParam)
    {
      switch (inParam.IoType)
      {
        case StandardParam.IOType.None:
          this.SetNull();
          break;
        case StandardParam.IOType.SerialPort:
          this.SetCommPort(inParam.ComPort, inParam.Baud, inParam.TheDataBits, inParam.Parity, inParam.StopBits);
          break;
        case StandardParam.IOType.ClientSocket:
          this.SetClientSocket(inParam.Host, inParam.Port);
          break;
        case StandardParam.IOType.DatagramSocket:
          this.SetDatagramSocket(inParam.Host, inParam.Port);
          break;
        case StandardParam.IOType.ServerSocket:
          this.SetServerSocket(inParam.Port);
          break;
        case StandardParam.IOType.FileReader:
          this.SetFileReader(inParam.FilePath);
          break;
        case StandardParam.IOType.FileWriter:
          this.SetFileWriter(inParam.FilePath);
          break;
        case StandardParam.IOType.ALFReader:
          this.SetALFReader(inParam.FilePath, inParam.ALFHandle);
          break;
        default:
          this.SetNull();
          break;
      }
    }

    private void SetNullDevice()
    {
      this.ConnectDevice(null);
    }

    private void ConnectDevice(Device toSet)
    {
      // Passing the current device changes nothing, so it is not closed.
      if (toSet == this.device)
        return;
      if (this.device != null)
      {
        // Handlers are removed before Close so the old device's closing does not reach
        // HandleDeviceIsOpenChanged.
        this.device.TimedInputReceived -= new TimedInputHandler(this.ReceiveInput);
        this.device.IsOpenChanged -= new EventHandler(this.HandleDeviceIsOpenChanged);
        this.device.Close();
        this.device = null;
      }
      this.device = toSet;
      if (this.device != null)
      {
        // Takes the new device's current state before subscribing, since it may already be open
        // when handed over.
        this.SetIsOpen(this.device.IsOpen);
        this.device.TimedInputReceived += new TimedInputHandler(this.ReceiveInput);
        this.device.IsOpenChanged += new EventHandler(this.HandleDeviceIsOpenChanged);
      }
      else
        this.SetIsOpen(false);
    }
  }
}
