/*
 * Keeps a local copy of the data logger's rollover settings in step with the service: starting the
 * proxy asks for the current settings, each reply is decoded into the copy and announced through
 * rolloverReceived, and setMaxAgeDays sends a changed copy.
 */
using System;
using Lorlerix.API;

namespace Lorlerix.PE {
	public class DataLoggerProxy : TelegramProxy {
		private const int MINS_PER_DAY = (24 * 60);

		private LogRollover rollover = new LogRollover();

		public event EventHandler<EventArgs> rolloverReceived;
        
		public DataLoggerProxy(int port)
			: base("127.0.0.1", port)
		{
		}

		public override void startProxy() {
			base.startProxy();
			getCurrentRollover();
		}

		public void getCurrentRollover() {
			sendTelegram(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.Header2, DataLogger_Telegrams.LogRollover);
		}

        /// <summary>
        /// MaxAge is in minutes and integer division drops partial days, so 10080 gives 7 and 10000
        /// gives 6.
        /// </summary>
        public int getMaxAgeDays() {
            return rollover.MaxAge / MINS_PER_DAY;
        }

        public void setMaxAgeDays(int days)
        {
            // The local rollover is left unchanged here; it is only replaced when handleTelegram
            // decodes a reply.
            var newVal = new LogRollover();
            newVal.CheckFrequency = rollover.CheckFrequency;
            newVal.MaxAge         = days * MINS_PER_DAY;

            sendTelegram(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.Header2, DataLogger_Telegrams.LogRollover,
                                   ThriftUtil.ToBytes(newVal));
        }

		protected override void handleTelegram(Telegram telegram) {
			var body = telegram.Body;
			if(telegram.Three != DataLogger_Telegrams.LogRollover)
				return;

			ThriftUtil.FromBytes(body.Data, ref rollover);

			if (rolloverReceived != null)
				rolloverReceived(this, new EventArgs());
		}
	}
}
