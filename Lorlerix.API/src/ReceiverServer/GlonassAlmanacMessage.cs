/*
 * Carries one GLONASS satellite almanac in a telegram whose body is the satellite's slot followed
 * by the almanac. Encode writes and Decode reads that same slot-then-almanac order. IsRequest
 * separately recognizes a request telegram, marked by 0x71 in the third header field, which may
 * name a slot in its body.
 */
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {
    public class GlonassAlmanacMessage {

        public const int Ident = 13;

        private IAlmanacGlonassSV almanacSV;

        public GlonassAlmanacMessage() {
            almanacSV = new AlmanacGlonassSV();
        }

        public GlonassAlmanacMessage(IAlmanacGlonassSV iAlmanac) {
            almanacSV = new AlmanacGlonassSV();
            SetFrom(iAlmanac);
        }

        public GlonassAlmanacMessage Clone() {
            return new GlonassAlmanacMessage(almanacSV);
        }

        public void Reset() {
        }

        public void SetFrom(IAlmanacGlonassSV iAlmanac) {
            almanacSV.Copy(iAlmanac);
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
        /// An empty body still counts as a request and leaves slot as Slot.Null. A non-empty body
        /// must yield a readable slot, or the result is false. rxID is set from the second header
        /// field once the header matches, even if the slot then fails to read.
        /// </summary>
        public static bool IsRequest(Telegram tele, out int rxID, out Slot slot) {
            rxID = -1;
            slot = Slot.Null;
            if (tele.Head.one != 99) {
                return false;
            }
            if (tele.Head.three != 0x71) {
                return false;
            }
            rxID = tele.Head.two;

            if (tele.Body.Length > 0) {
                BytesReader bytes = new BytesReader(tele.Body);
                OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);
                if (!slot.ReadFrom(reader)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The slot read first is discarded; it is read only to move the reader past it to the
        /// almanac bytes.
        /// </summary>
        public static AlmanacGlonassSV Decode(Telegram tele) {
            BytesReader bytes = new BytesReader(tele.Body);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);
            Slot slot;
            slot = new Slot();
            slot.ReadFrom(reader);
            AlmanacGlonassSV almanac = new AlmanacGlonassSV();
            almanac.ReadFrom(reader);
            return almanac;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            Bytes bytes = new Bytes();
            // Reserves the almanac's size plus one; the slot written ahead of the almanac is taken
            // from the almanac itself.
            bytes.Capacity = (1) + almanacSV.BytesRequired;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter ordered = new OrderedBinaryWriter(writer, Telegram.Order);
            almanacSV.Slot.WriteTo(ordered);
            almanacSV.WriteTo(ordered);
            telegram.SetBody(bytes);
            return telegram;
        }

        public IAlmanacGlonassSV AlmanacSV {
            get { return almanacSV; }
        }
    }
}
