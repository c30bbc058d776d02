/*
 * Drives one serial port as a Device, and Cycle must be called repeatedly to move it forward. Each
 * Cycle advances a non-blocking open state machine, starts any pending write and drains incoming
 * bytes into ReceiveBytes. Opening and writing run off the caller's thread, on AsyncActionThread's
 * timer when one exists and on the thread pool otherwise. While a write is in flight, isSending
 * diverts new data into sendBuffer. A failed open suspends retries for about ten seconds.
 */
using System;
using System.IO.Ports;
using System.Threading;
using IXMETRA.IO;

namespace IXMETRA.IO
{
	public class ComDevice : Device
	{
		public ComDevice(int _portNo,int _baud)
		{
			portNo = _portNo;
			baud = _baud;
			isOpen = false;
			openState = ComOpenState.Waiting;
			sendBuffer = new Bytes();
			sendBuffer.Capacity = 1024;
			asyncBuffer = new Bytes();
			asyncBuffer.Capacity = 1024;
			isSending = false;
			
			// Ports above 9 get the $device\ prefix, while COM1 to COM9 use the plain name.
			string realPort = "COM"+portNo.ToString();
			if (portNo > 9) {
				realPort = "$device\\"+realPort;
			}
			port = new SerialPort(realPort,baud);
		}
		
		public ComDevice(int _portNo,int _baud,int databits,Parity parity,StopBits stopBits)
		{
			portNo = _portNo;
			baud = _baud;
			isOpen = false;
			openState = ComOpenState.Waiting;
			sendBuffer = new Bytes();
			sendBuffer.Capacity = 1024;
			asyncBuffer = new Bytes();
			asyncBuffer.Capacity = 1024;
			isSending = false;
			
			string realPort = "COM"+portNo.ToString();
			if (portNo > 9) {
				realPort = "$device\\"+realPort;
			}
			port = new SerialPort(realPort,baud,parity,databits,stopBits);
		}
		
		/// <summary>
		/// Releases the port. Only if it had been open does it reset the state to Waiting and raise
		/// the open-changed notice before the base close.
		/// </summary>
		public override void Close()
		{
			if (port != null) {
				port.Close();
				port = null;
			}
			if (isOpen) {
				isOpen = false;
				openState = ComOpenState.Waiting;
				OnIsOpenChanged();
			}
			base.Close();
		}
		
		public override void SendBytes(Bytes bytes)
		{
			if (disposed) {
				throw new ObjectDisposedException(GetType().ToString());
			}
			
			// Data is dropped, not buffered, while the port is not yet open. Accepted data is
			// echoed even when it only went into sendBuffer.
			if (!isOpen || (bytes == null)) {
				return;
			}
			
			// If a write is in flight, the data queues behind it. If there is a backlog but no
			// write, the data is appended and the whole backlog is sent so order is kept.
			// Otherwise a copy is sent directly.
			if (isSending)
			{
				sendBuffer.Add(bytes);
			}
			else if (sendBuffer.Length > 0)
			{
				sendBuffer.Add(bytes);
				SendBufferedBytes();
			}
			else
			{
				asyncBuffer = bytes.Clone();
				QueueSendBytes(asyncBuffer);
			}
			
			EchoSendBytes(bytes);
		}
		
		private void SendBufferedBytes()
		{
			if (sendBuffer.Length <= 0) {
				return;
			}
			
			// Caller assumes isSending has been checked first.
			
			isSending = true;
			// The backlog is copied before it is emptied, so the worker keeps its own data while
			// new bytes refill sendBuffer.
			asyncBuffer = sendBuffer.Clone();
			sendBuffer.Empty();
			QueueSendBytes(asyncBuffer);
		}
		
		private void QueueSendBytes(Bytes bytes)
		{
			isSending = true;
			if (AsyncActionThread != null) {
				AsyncActionThread.TheTimer.Call<Bytes>(PerformSendBytes,bytes);
			} else {
				ThreadPool.QueueUserWorkItem(PerformSendBytesTP,bytes);
			}
		}
		
		private void PerformSendBytesTP(object obj)
		{
			Bytes bytes = obj as Bytes;
			if (bytes == null) {
				isSending = false;
				return;
			}
			PerformSendBytes(bytes);
		}
		
		private void PerformSendBytes(Bytes bytes)
		{
			int msTimeout = 0;
			try {
				// Recalculate the time out every time. Speed can change.
				msTimeout = 300+(bytes.Length*10);
				// For 100 bytes the timeout is 300 + 100*10 = 1300 ms.
				port.WriteTimeout = msTimeout;
				port.Write(bytes.Data,0,bytes.Length);
			}
			catch (Exception)
			{
				
			}
			
			// Cleared whether the write succeeded or threw, so the next Cycle can send the
			// backlog.
			isSending = false;
		}
		
		public override void Cycle()
		{
			if (!Open()) {
				return;
			}
			
			if (!isSending) {
				if (sendBuffer.Length > 0) {
					SendBufferedBytes();
				}
			}
			
			// Receive appends whatever it read, and ReceiveBytes is called only when at least one
			// byte arrived.
			Bytes bytes = new Bytes();
			if (Receive(bytes)) {
				ReceiveBytes(bytes);
			}
		}
		
		public bool Open()
		{
			// Waiting queues an open attempt and Opening waits for it. CompletedOpen, set by the
			// worker, becomes Open or Suspended. Suspended returns to Waiting once Timer.AgeMS has
			// advanced more than 10000 since the failure.
			switch (openState)
			{
			case ComOpenState.Waiting:
				openState = ComOpenState.Opening;
				if (AsyncActionThread != null) {
					AsyncActionThread.TheTimer.FireASAP(PerformOpen);
				} else {
					ThreadPool.QueueUserWorkItem(PerformOpen);
				}
				return false;
			case ComOpenState.Opening:
				return false;
			case ComOpenState.CompletedOpen:
				if (isOpen) {
					openState = ComOpenState.Open;
					OnIsOpenChanged();
				} else {
					openState = ComOpenState.Suspended;
					msSuspend = Timer.AgeMS;
				}
				return isOpen;
			case ComOpenState.Open:
				return true;
			case ComOpenState.Suspended:
				double dur = Timer.AgeMS - msSuspend;
				if (dur > 10000.0) {
					openState = ComOpenState.Waiting;
				}
				return false;
			}
			return isOpen;
		}
		
		private void PerformOpen(object sender,EventArgs args)
		{
			PerformOpen(sender);
		}
		
		private void PerformOpen(object obj)
		{
			// Any failure still moves the state to CompletedOpen. On an access error isOpen
			// mirrors port.IsOpen; on other errors it keeps its previous value.
			try
			{
				port.Open();
				isOpen = port.IsOpen;
			}
			catch (UnauthorizedAccessException) {
				isOpen = port.IsOpen;
			}
			catch (Exception)
			{
			}
			
			openState = ComOpenState.CompletedOpen;
		}
		
		public override bool IsOpen
		{
			get { return isOpen; }
		}
		
		private bool Receive(Bytes bytes)
		{
			bool any = false;
			try {
				// At most 11 reads happen per call: limit reaches 11 on the eleventh pass and
				// stops the loop, leaving the rest for the next Cycle.
				int limit = 0;
				int btr = port.BytesToRead;
				while (btr > 0) {
					byte[] _bytes = new byte[btr];
					int been = port.Read(_bytes,0,btr);
					if (been > 0) {
						bytes.Add(_bytes,been);
						any = true;
					}
					if (++limit > 10) {
						btr = -1;
					} else {
						btr = port.BytesToRead;
					}
				}
			}
			catch (Exception)
			{
			}
			return any;
		}
		
		private int portNo;
		private int baud;
		private ComOpenState openState;
		private bool isOpen;
		private SerialPort port;
		private double msSuspend;
		
		private Bytes asyncBuffer;
		private Bytes sendBuffer;
		
		private bool isSending;
	}
}
