/*
 * Wraps a GLONASS measurement set for telegram exchange, with the same header test and
 * copy-on-construct behaviour as the GPS measurement message but its own Ident of 11.
 */
using System.IO;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {
    public class GlonassMeasMessage {

        public const int Ident = 11;

        private IGlonassMeasSet meas;

        public GlonassMeasMessage() {
            meas = new GlonassMeasSet();
        }

        public GlonassMeasMessage(IGlonassMeasSet iMeas) {
            meas = new GlonassMeasSet();
            SetFrom(iMeas);
        }

        public GlonassMeasMessage Clone() {
            return new GlonassMeasMessage(meas);
        }

        public void Reset() {
        }

        public void SetFrom(IGlonassMeasSet iMeas) {
            meas.Copy(iMeas);
        }

        public static bool CanDecode(Telegram tele) {
            int rxID;
            return CanDecode(tele, out rxID);
        }

        public static bool CanDecode(Telegram tele, out int rxID) {
            rxID = -1;
            if (tele.Head.one != 99) {
                return false;
            }
            if (tele.Head.three != Ident) {
                return false;
            }
            rxID = tele.Head.two;
            return true;
        }

        /// <summary>
        /// Unlike the GPS variant, gets its reader from GetReader and returns the set with no
        /// further check on its lists.
        /// </summary>
        public static GlonassMeasSet Decode(Telegram tele) {
            BinaryReader reader = tele.GetReader();
            GlonassMeasSet meas = new GlonassMeasSet();
            meas.ReadFrom(reader);
            return meas;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            telegram.SetBody(meas);
            return telegram;
        }

        /// <summary>
        /// Returns the message's own GLONASS set rather than a copy, so changes made through it
        /// alter what Encode sends.
        /// </summary>
        public IGlonassMeasSet GPSMeasSet {
            get { return meas; }
        }
    }
}
