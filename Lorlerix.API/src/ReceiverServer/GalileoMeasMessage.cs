using System.IO;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.ReceiverServer
{
    /// <summary>
    /// This message transmits raw measurements
    /// This message does not need a response
    /// </summary>
    public class GalileoMeasMessage
    {
        /// <summary>
        /// raw measurement message ID
        /// </summary>
        public const int Ident = 32;

        /// <summary>
        /// Owned by this message; always a private instance, filled by copying, so later changes to
        /// the caller's set do not reach it.
        /// </summary>
        private IGalileoMeasSet meas;

        public GalileoMeasMessage()
        {
            meas = new GalileoMeasSet();
        }

        public GalileoMeasMessage(IGalileoMeasSet iMeas)
        {
            meas = new GalileoMeasSet();
            // Copies the caller's set into the fresh instance, so the message never aliases the
            // caller's object.
            SetFrom(iMeas);
        }

        /// <summary>
        /// Deep copy
        /// </summary>
        public GalileoMeasMessage Clone()
        {
            // Clone copies through the constructor, so the copy gets its own set.
            return new GalileoMeasMessage(meas);
        }

        public void Reset()
        {
        }

        public void SetFrom(IGalileoMeasSet iMeas)
        {
            meas.Copy(iMeas);
        }

        /// <summary>
        /// Test if a telegram contains a GalileoMeas message
        /// </summary>
        public static bool CanDecode(Telegram tele)
        {
            int rxID;
            return CanDecode(tele, out rxID);
        }

        /// <summary>
        /// If the message is compatible with GalileoMeas, return true and include the unit ID
        /// </summary>
        public static bool CanDecode(Telegram tele, out int rxID)
        {
            // The unit ID stays -1 whenever the header does not match, so callers must check the
            // return value before using it.
            rxID = -1;
            // Header field one must be the fixed vendor code 99, and field three must be this
            // message number; field two carries the unit ID.
            if (tele.Head.one != 99) return false;
            if (tele.Head.three != Ident) return false;
            rxID = tele.Head.two;
            return true;
        }

        /// <summary>
        /// Decode a received telegram
        /// </summary>
        public static GalileoMeasSet Decode(Telegram tele)
        {
            // read data
            BinaryReader reader = tele.Reader;
            GalileoMeasSet ms = new GalileoMeasSet();
            ms.ReadFrom(reader);
            // Runs only after the whole body is read, so the check sees the complete lists.
            ms.AssertMeasLists();

            return ms;
        }

        /// <summary>
        /// Create a new outgoing telegram
        /// </summary>
        /// <param name="rxID">Receiver unit ID</param>
        public Telegram Encode(int rxID)
        {
            // setup binary stream
            Telegram tele = new Telegram(99, rxID, Ident);

            // write data
            tele.SetBody(meas);

            return tele;
        }

        /// <summary>
        /// Returns the internal set itself, not a copy; changes through it affect what Encode
        /// sends.
        /// </summary>
        public IGalileoMeasSet GalileoMeasSet
        {
            get { return meas; }
        }
    }
}
