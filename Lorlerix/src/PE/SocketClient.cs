/*
 * Runs a background thread, started by the constructor, that keeps a TCP connection to the
 * loopback address on the given port and reconnects one second after any failure or close until
 * Cancel is called. Other threads queue telegrams with sendMessage under a mutex. The worker polls
 * the socket with Select, feeds received bytes to a TelegramDecoder and sends one queued telegram
 * per pass. Decoded telegrams are raised through TelegramReceived on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lorlerix.PE {
	public class SocketClient {
        private string host;
		private int port;
		
		private Socket socket;
		private Thread thread;
		private Mutex mutex = new Mutex();
		private List<Telegram> messages = new List<Telegram>();
		private TelegramDecoder decoder = new TelegramDecoder();

        public event TelegramHandler TelegramReceived;

		public SocketClient(string _host, int _port) {
            host = _host;
			port = _port;

			IsCancelled = false;
			decoder.TelegramReceived += TelegramDecoded;
			thread = new Thread(DoWork);
			thread.Start();
		}

        public string Host {
            get { return this.host; }
        }

        public int Port {
            get { return this.port; }
        }

		public void sendMessage(Telegram t) {
			mutex.WaitOne();
			messages.Add(t);
			mutex.ReleaseMutex();
		}

		public void Cancel() { IsCancelled = true; }
		public bool IsCancelled { get; private set; }

		/// <summary>
		/// Any exception from doSocket is swallowed and the socket is dropped, so the next pass
		/// reconnects, while queued messages stay in the list.
		/// </summary>
		public void DoWork() {
			while(true) {
				try {
					if(IsCancelled)
						break;
					doSocket();
				} catch(Exception) {
                } finally {
					if(!IsCancelled) {
						this.socket = null;
						Thread.Sleep(1000);
					}
				}
			}
		}

		public void doSocket() {
			List<Socket> readfds = new List<Socket>();
			List<Socket> sendfds = new List<Socket>();
			List<Socket> exceptfds = new List<Socket>();

			if(socket == null) {
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect(new IPEndPoint(IPAddress.Loopback, port));				
			}
			
			var bytes = new byte[1024];
			while(true) {
				if(IsCancelled) {
					socket.Close();
					return;
				}
				readfds.Clear();
				sendfds.Clear();
				readfds.Add(socket);
				
				mutex.WaitOne();
				if(messages.Count > 0)
					sendfds.Add(socket);
				mutex.ReleaseMutex();
				
				// Select trims both lists to the sockets that are ready and waits at most 50000
				// microseconds (50 ms), so cancellation and new messages are noticed within about
				// that time.
				Socket.Select(readfds, sendfds, exceptfds, 50000);
				//Process any reads
				if(readfds.Count > 0) {
					var bytesRead = socket.Receive(bytes);
					if(bytesRead > 0) {
						for(int i = 0; i < bytesRead; i++) {
							decoder.AddByte(bytes[i]);
						}
					} else {
						//connection is closed!
						socket.Close();
						return;
					}
				}
				//process any writes
				if(sendfds.Count > 0) {
					mutex.WaitOne();
					Telegram toSend = messages[0];
					messages.RemoveAt(0);
					mutex.ReleaseMutex();
					var encoded = toSend.Encode();
					socket.Send(encoded.Data, encoded.Count, SocketFlags.None);
				}
			}
		}

		/// <summary>
		/// Handler exceptions are caught here so they cannot reach doSocket and break the
		/// connection.
		/// </summary>
		private void TelegramDecoded(Telegram telegram) {
			try {
				if(TelegramReceived != null)
					TelegramReceived(telegram);
			} catch(Exception) { }
		}
	}
}
