/*
 * Wraps a serial port with a polled open state machine, reads of whatever bytes are waiting, and
 * writes whose timeout grows with the data length. Init builds the port and sets the state to
 * Waiting. Callers poll Open, which runs PerformOpen and steps through Opening and CompletedOpen
 * to Open, or back to Waiting. Read and write errors call Close, which resets the state to Waiting
 * so the next Open poll tries again. SetParam rebuilds the port only when a setting has changed.
 */
using System;
using System.IO.Ports;

namespace Router
{
    public class TimedComPort
    {
        public EventHandler<BytesEventArgs> OnBytes;
        int portNo;
        private int prevNByte = -1;
        private SerialPort port;
        private Boolean isOpen;
        
        /// <summary>
        /// Read and advanced by Open; Init and Close set it to Waiting and PerformOpen sets it to
        /// CompletedOpen.
        /// </summary>
        public ComOpenState openState;

        public TimedComPort(int _portNo, int baud)
        {
            this.Init(_portNo, baud, 8, Parity.None, StopBits.One);
        }

        public TimedComPort(int _portNo, int baud, 
            int databits, Parity parity, StopBits stopBits)
        {
            this.Init(_portNo, baud, databits, parity, stopBits);
        }

        /// <summary>
        /// Releases the port if it is still open when the object is finalized.
        /// </summary>
        ~TimedComPort()
        {
            this.Close();
        }

        public int Port
        {
            get { return this.portNo; }
        }

        public void SetParam(StandardParam param)
        {
            // Any one difference, such as the same port and baud with another parity, closes and
            // rebuilds the port, leaving it in Waiting so it must be reopened through Open.
            if (param.ComPort != this.portNo || (int)(param.BaudRate) != this.port.BaudRate ||
                param.DataBits != this.port.DataBits || param.Parity != this.port.Parity ||
                param.StopBits != this.port.StopBits)
            {
                this.Close();
                this.Init(param.ComPort, (int)param.BaudRate,
                    param.DataBits, param.Parity, param.StopBits);
            }
        }

        private void Init(int _portNo, int baud,
            int databits, Parity parity, StopBits stopBits)
        {
            this.portNo = _portNo;
            this.isOpen = false;
            string comName = "COM" + this.portNo.ToString();

            // Port 12 becomes "$device\COM12", while port 3 stays "COM3".
            if( this.portNo > 9 )
            {
                comName = @"$device\" + comName;
            }

            this.port = new SerialPort(comName, baud, parity, databits, stopBits);
            this.openState = ComOpenState.Waiting;
        }

        public Bytes ReadData(Bytes recvBuffer)
        {
            // Cleared first so an empty result means nothing was waiting or the read failed.
            recvBuffer.Length = 0;
            try
            {
                int nBytesRead = this.port.BytesToRead;
                if( nBytesRead > 0)
                {
                    // Sized to the waiting count, so for 5 waiting bytes the read asks for exactly
                    // 5.
                    recvBuffer.Capacity = nBytesRead;
                    byte[] aBytesRead = recvBuffer.Data;
                    int nLength = port.Read(aBytesRead, 0, nBytesRead);
                    if( nLength > 0 )
                    {
                        // SetLength without zeroing: the Length setter zeroes the bytes just read.
                        recvBuffer.SetLength(nLength, false);
                    }
                }
            }
            catch (Exception)
            {
                // Any read error closes the port and the caller gets back the buffer cleared
                // above.
                this.Close();
            }

            return recvBuffer;
        }

        public void Close()
        {
            if(this.isOpen)
            {
                this.port.Close();
                this.isOpen = false;
                this.openState = ComOpenState.Waiting;
            }
        }

        public bool Open()
        {
            switch (this.openState)
            {
                // The open runs synchronously here but still returns false; the result is reported
                // on the next call through CompletedOpen.
                case ComOpenState.Waiting:
                    this.openState = ComOpenState.Opening;
                    this.PerformOpen(null);
                    return false;
                case ComOpenState.Opening:
                    return false;
                case ComOpenState.CompletedOpen:
                    // A failed attempt drops back to Waiting, so the following poll starts a new
                    // open.
                    if (this.isOpen)
                        openState = ComOpenState.Open;
                    else
                        openState = ComOpenState.Waiting;
                    return this.isOpen;
                case ComOpenState.Open:
                    return true;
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
            catch (UnauthorizedAccessException)
            {
                this.isOpen = this.port.IsOpen;
            }
            catch (Exception)
            {
            }
            
            // Set whether or not the open worked; exceptions other than access denied leave isOpen
            // unchanged.
            this.openState = ComOpenState.CompletedOpen;
        }

        public Boolean IsOpen
        {
            get { return this.isOpen; }
        }
        
        public void SendData(Bytes data)
        {
            if (data != null)
            {
                Int32 timeout = 0;
                try
                {
                    // 300 ms plus 10 ms per byte, so 20 bytes give 500 ms.
                    timeout = 300 + 10 * data.Length;
                    this.port.WriteTimeout = timeout;
                    this.port.Write(data.Data, 0, data.Length);
                }
                catch (System.TimeoutException)
                {
                    // Timeouts and other errors close the port, which resets it to Waiting; only a
                    // null-argument error returns without closing.
                    this.Close();
                    return;
                }
                catch (System.ArgumentNullException)
                {
                    return;
                }
                catch (System.InvalidOperationException)
                {
                    this.Close();
                    return;
                }
                catch (Exception)
                {
                    this.Close();
                    return;
                }
            }
        }
    }
}
