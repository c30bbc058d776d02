/*
 * Serial port device that opens and writes on thread-pool threads and hands received data over in
 * Cycle. DataReceived, on the port's event thread, reads timestamped chunks into input under a
 * lock. Cycle must be called repeatedly. It drives the Open state machine and does nothing else
 * until the port is open; then it delivers queued input through ReceiveInput and starts a write of
 * anything buffered. One write runs at a time, and bytes sent meanwhile collect in sendBuffer.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace IXMETRA.IO
{
  public class TimedComDevice : Device, IDevice, IDisposable
  {
    public ComOpenState openState;
    private Bytes recvBuffer;
    private int portNo;
    private SerialPort port;
    private bool isOpen;
    private double msSuspend;
    private Bytes sendBuffer;
    private bool isSending;
    /// <summary>
    /// input is shared with the DataReceived thread under lock, while local is used only from
    /// Cycle, so delivery happens outside the lock.
    /// </summary>
    private TimedInput input;
    private TimedInput local;

    public TimedComDevice(int _portNo, int baud)
    {
      this.Init(_portNo, baud, 8, Parity.None, StopBits.One);
    }

    public TimedComDevice(int _portNo, int baud, int databits, Parity parity, StopBits stopBits)
    {
      this.Init(_portNo, baud, databits, parity, stopBits);
    }

    ~TimedComDevice()
    {
      this.Close();
    }

    private void Init(int _portNo, int baud, int databits, Parity parity, StopBits stopBits)
    {
      this.portNo = _portNo;
      this.isOpen = false;
      this.input = new TimedInput();
      this.local = new TimedInput();
      this.recvBuffer = new Bytes();
      this.recvBuffer.Capacity = 1024;
      this.sendBuffer = new Bytes();
      this.sendBuffer.Capacity = 1024;
      this.isSending = false;
      string portName = "COM" + portNo.ToString();
      if (portNo > 9)
        portName = "$device\\" + portName;
      this.port = new SerialPort(portName, baud, parity, databits, stopBits);
      // The port is not opened here; that waits for the first Cycle.
      this.port.DataReceived += new SerialDataReceivedEventHandler(this.DataReceived);
      this.openState = ComOpenState.Waiting;
    }

    private void PinChanged(object sender, SerialPinChangedEventArgs e)
    {
      double ageMs = Timer.AgeMS;
      switch (e.EventType)
      {
        case SerialPinChange.CtsChanged:
          break;
        case SerialPinChange.DsrChanged:
          break;
      }
    }

    private void DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      TimedInput source = new TimedInput();
      try
      {
        int readCount = 0;
        int bytesToRead = this.port.BytesToRead;
        // At most 10 reads per event, each sized to BytesToRead at that moment and stamped with
        // Timer.AgeMS taken before the read.
        while (true)
        {
          int nextReadCount = readCount + 1;
          if (nextReadCount <= 10 && bytesToRead > 0)
          {
            double ageMs = Timer.AgeMS;
            this.recvBuffer.Empty();
            int length = this.recvBuffer.Length;
            this.recvBuffer.Length = bytesToRead;
            byte[] data = this.recvBuffer.Data;
            int count = this.port.Read(data, 0, bytesToRead);
            if (count <= bytesToRead)
              this.recvBuffer.SetLength(length + count);
            if (count > 0)
              source.Add(ageMs, this.recvBuffer);
            bytesToRead = this.port.BytesToRead;
            readCount = nextReadCount;
          }
          else
            break;
        }
      }
      catch (Exception ex)
      {
      }
      // An exception ends the reading, but chunks already gathered are still queued. The batch is
      // added under one lock.
      if (source.IsEmpty)
        return;
      lock (this.input)
        this.input.Add(source);
    }

    private void ProcessInputs()
    {
      // Same lock as DataReceived. ReceiveInput runs after the lock is released, and local is
      // cleared only after delivery.
      lock (this.input)
        this.local.Transfer(this.input);
      if (this.local.IsEmpty)
        return;
      this.OnTimedInput();
      this.local.Clear();
    }

    private void OnTimedInput()
    {
      this.ReceiveInput(this.local);
    }

    public override void Close()
    {
      base.Close();
      if (!this.isOpen)
        return;
      this.port.Close();
      this.isOpen = false;
      this.openState = ComOpenState.Waiting;
      this.OnIsOpenChanged();
    }

    public bool Open()
    {
      // Example: a failed open enters Suspended with msSuspend at 5000 ms. Calls return false
      // until AgeMS passes 15000, then the state returns to Waiting and the next call queues a new
      // PerformOpen.
      switch (this.openState)
      {
        case ComOpenState.Waiting:
          this.openState = ComOpenState.Opening;
          ThreadPool.QueueUserWorkItem(new WaitCallback(this.PerformOpen));
          return false;
        case ComOpenState.Opening:
          return false;
        case ComOpenState.CompletedOpen:
          if (this.isOpen)
          {
            this.openState = ComOpenState.Open;
            this.OnIsOpenChanged();
          }
          else
          {
            this.openState = ComOpenState.Suspended;
            this.msSuspend = Timer.AgeMS;
          }
          return this.isOpen;
        case ComOpenState.Open:
          return true;
        case ComOpenState.Suspended:
          if (Timer.AgeMS - this.msSuspend > 10000.0)
            this.openState = ComOpenState.Waiting;
          return false;
        default:
          return this.isOpen;
      }
    }

    public void PerformOpen(object obj)
    {
      try
      {
        this.port.Open();
        this.isOpen = this.port.IsOpen;
      }
      catch (UnauthorizedAccessException ex)
      {
        this.isOpen = this.port.IsOpen;
      }
      catch (Exception ex)
      {
      }
      // Every exception is caught, so this state is always set, after isOpen, and Open then reads
      // this attempt's outcome.
      this.openState = ComOpenState.CompletedOpen;
    }

    public override bool IsOpen
    {
      get
      {
        return this.isOpen;
      }
    }

    public override void SendBytes(Bytes bytes)
    {
      if (!this.isOpen || bytes == null)
        return;
      // While a write runs or bytes wait, new bytes join the buffer in order; otherwise a write
      // starts at once. Bytes dropped because the port is closed are not echoed.
      if (this.isSending || this.sendBuffer.Length > 0)
        this.sendBuffer.Add(bytes);
      else
      {
        this.isSending = true;
        ThreadPool.QueueUserWorkItem(new WaitCallback(this.PerformSendBytes), bytes);
      }
      this.EchoSendBytes(bytes);
    }

    public void PerformSendBytes(object obj)
    {
      Bytes bytes = obj as Bytes;
      if (bytes == null)
        return;
      try
      {
        // 50 bytes give 300 + 500 = 800 ms.
        this.port.WriteTimeout = 300 + 10 * bytes.Length;
        this.port.Write(bytes.Data, 0, bytes.Length);
      }
      catch (Exception ex)
      {
      }
      // Cleared even when the write fails, so the next Cycle can start the buffered bytes.
      this.isSending = false;
    }

    private void ProcessSendBuffer()
    {
      if (this.isSending || this.sendBuffer.Length == 0)
        return;
      // Copies then empties the buffer, so everything queued since the last write goes out as one
      // write.
      Bytes bytes = this.sendBuffer.Clone();
      this.sendBuffer.Empty();
      this.isSending = true;
      ThreadPool.QueueUserWorkItem(new WaitCallback(this.PerformSendBytes), bytes);
    }

    public override void Cycle()
    {
      if (!this.Open())
        return;
      this.ProcessInputs();
      this.ProcessSendBuffer();
    }
  }
}
