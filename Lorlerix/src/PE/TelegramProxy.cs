/*
 * Base for proxies that exchange telegrams with a service. startProxy must run before any
 * sendTelegram because it creates the SocketClient, and subclasses override handleTelegram, which
 * is called on the client's worker thread.
 */
using Lorlerix.SocketComms;

namespace Lorlerix.PE {
	public class TelegramProxy {
        private string host;
		private int port;

		private SocketClient socketClient;
		private bool started;

		public TelegramProxy(string _host, int _port) {
            host = _host;
			port = _port;
		}

		public virtual void startProxy() {
            this.socketClient = new SocketClient(host, port);
			socketClient.TelegramReceived += handleTelegram;
			started = true;
		}

		/// <summary>
		/// Cancel only sets a flag; the worker thread closes the socket on its next loop pass.
		/// </summary>
		public void stopProxy() {
			if(!started)
				return;
			socketClient.Cancel();
			started = false;
		}

		protected virtual void handleTelegram(Telegram telegram) { }

		protected void sendTelegram(int one, int two, int three) {
			socketClient.sendMessage(new Telegram((sbyte)one, (sbyte)two, (sbyte)three));
		}

		protected void sendTelegram(int one, int two, int three, byte[] body) {
			socketClient.sendMessage(new Telegram((sbyte)one, (sbyte)two, (sbyte)three, new Bytes(body)));
		}
	}
}
