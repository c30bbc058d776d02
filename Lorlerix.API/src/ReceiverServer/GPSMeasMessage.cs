/*
 * Wraps a GPS measurement set so it can travel in a telegram. CanDecode recognizes such a telegram
 * by its header, the static Decode turns its body back into a set, and Encode builds a telegram
 * around the set this message holds. The constructors and Clone copy their input into a set owned
 * by this message.
 */
using System.IO;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {
    public class GPSMeasMessage {

        public const int Ident = 1;

        private GPSMeasSet meas;

        public GPSMeasMessage() {
            meas = new GPSMeasSet();
        }

        public GPSMeasMessage(IGPSMeasSet iMeas) {
            meas = new GPSMeasSet();
            SetFrom(iMeas);
        }

        public GPSMeasMessage Clone() {
            return new GPSMeasMessage(meas);
        }

        public void Reset() {
        }

        public void SetFrom(IGPSMeasSet iMeas) {
            meas.Copy(iMeas);
        }

        public static bool CanDecode(Telegram tele) {
            int rxID;
            return CanDecode(tele, out rxID);
        }

        /// <summary>
        /// Matches only when the first header field is 99 and the third equals Ident; rxID then
        /// comes from the second field, otherwise it stays -1.
        /// </summary>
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
        /// Reads with the telegram's own reader and calls AssertMeasLists on the result before
        /// returning it.
        /// </summary>
        public static GPSMeasSet Decode(Telegram tele) {
            BinaryReader reader = tele.Reader;
            GPSMeasSet meas = new GPSMeasSet();
            meas.ReadFrom(reader);
            meas.AssertMeasLists();
            return meas;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            telegram.SetBody(meas);
            return telegram;
        }

        public IGPSMeasSet GPSMeasSet {
            get { return meas; }
        }
    }
}
