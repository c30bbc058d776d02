/*
 * Collects receiver details as ordered description/value string pairs, offered as an indexed,
 * enumerable collection, and encodes them into a telegram with Ident 20. A separate request
 * telegram, marked by 0x78 in the third header field, asks for these details. The encoded body is
 * the tab number, a count, and then one string per pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {

    /// <summary>
    /// Pairs a description with a value; both are set in the constructor and only readable
    /// afterwards.
    /// </summary>
    public class RxDetail {

        private string desc;
        private string value;

        public RxDetail(string _desc, string _value) {
            desc = _desc;
            value = _value;
        }

        public string Desc {
            get { return desc; }
        }

        public string Value {
            get { return value; }
        }
    }

    public class RxDetailsMessage : IArray<RxDetail> {
        public const int Ident = 20;

        /// <summary>
        /// Written as the first integer of the body; this class changes it only through the Tab
        /// property.
        /// </summary>
        private int tab;
        private List<RxDetail> details;

        public RxDetailsMessage() {
            tab = 0;
            details = new List<RxDetail>();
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
        /// Recognizes only the request form; a details telegram carrying Ident 20 does not match
        /// here.
        /// </summary>
        public static bool IsRequest(Telegram tele, out int rxID) {
            rxID = -1;
            if (tele.Head.one != 99) {
                return false;
            }
            if (tele.Head.three != 0x78) {
                return false;
            }
            rxID = tele.Head.two;
            return true;
        }

        public void Clear() {
            details.Clear();
        }

        /// <summary>
        /// Appends in call order; repeated descriptions are all kept.
        /// </summary>
        public void Add(string desc, string value) {
            details.Add(new RxDetail(desc, value));
        }
       
        public int Tab {
            get { return tab; }
            set { tab = value; }
        }

        #region IArray<RxDetail> Members

        public int Count {
            get { return details.Count; }
        }

        public RxDetail this[int i] {
            get { return details[i]; }
        }

        #endregion

        #region IEnumerable<RxDetail> Members

        public IEnumerator<RxDetail> GetEnumerator() {
            return details.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return details.GetEnumerator();
        }

        #endregion

        public static RxDetailsMessage Decode(Telegram tele) {
            BytesReader bytes = new BytesReader(tele.Body);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);
            RxDetailsMessage drMsg = new RxDetailsMessage();
            drMsg.ReadFrom(reader);
            return drMsg;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            Bytes bytes = new Bytes();
            bytes.Capacity = 1024;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter ordered = new OrderedBinaryWriter(writer, Telegram.Order);
            WriteTo(ordered);
            telegram.SetBody(bytes);
            return telegram;
        }
        
        public bool ReadFrom(BinaryReader reader) {
            try {
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Example: Tab 2 with the single pair ("Model", "X") writes 2, then 1, then the one string
        /// "Model\tX". Each pair is joined with a tab character, and the count written equals the
        /// number of strings that follow.
        /// </summary>
        public void WriteTo(BinaryWriter writer) {
            writer.Write(tab);
            int count = Count;
            writer.Write(count);
            foreach (RxDetail tag in details) {
                string value = tag.Desc + "\t" + tag.Value;
                writer.Write(value);
            }
        }
    }
}
