/*
 * Packs GPS ionospheric parameters and UTC parameters into one telegram body, ionosphere first and
 * UTC second, and unpacks them in that same order. The message keeps its own GPSIono and UTC
 * objects and copies incoming values into them.
 */
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {
    public class IonoUTCMessage {

        public const int Ident = 4;

        private IGPSIono iono;
        private IUTC utc;

        public IonoUTCMessage() {
            utc = new UTC();
            iono = new GPSIono();
        }

        public IonoUTCMessage(IGPSIono iIono, IUTC iUTC) {
            utc = new UTC();
            iono = new GPSIono();
            SetFrom(iIono, iUTC);
        }

        public IonoUTCMessage Clone() {
            return new IonoUTCMessage(iono, utc);
        }

        public void Reset() {
        }

        /// <summary>
        /// The IUTC argument is cast to UTC before copying, so any other IUTC implementation throws
        /// InvalidCastException.
        /// </summary>
        public void SetFrom(IGPSIono ionoIn, IUTC iUTC) {
            iono.Copy(ionoIn);
            utc.Copy((UTC)iUTC);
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
        /// Reads the ionosphere block and then the UTC block from the body in Telegram.Order; both
        /// out values are newly created objects.
        /// </summary>
        public static void Decode(Telegram tele, out GPSIono iono, out UTC utc) {
            BytesReader bytes = new BytesReader(tele.Body);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);
            iono = new GPSIono();
            iono.ReadFrom(reader);
            utc = new UTC();
            utc.ReadFrom(reader);
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            Bytes bytes = new Bytes();
            // Capacity is the sum of the two parts' own size figures, matching the two blocks
            // written next.
            bytes.Capacity = iono.BytesRequired + utc.BytesRequired;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter ordered = new OrderedBinaryWriter(writer, Telegram.Order);
            iono.WriteTo(ordered);
            utc.WriteTo(ordered);
            telegram.SetBody(bytes);
            return telegram;
        }

        public IGPSIono Iono {
            get { return iono; }
        }

        public IUTC UTC {
            get { return utc; }
        }
    }
}
