/*
 * Packs GPS ephemerides, GLONASS ephemerides and GPS almanac entries into Telegrams and reads them
 * back. Each message class checks the telegram head: the first field must be 99, the third picks
 * the message kind and the second carries the receiver ID. The data kinds use identifiers 2, 12
 * and 3, and the matching requests use those plus 100 (102, 112, 103). Encode writes the satellite
 * key (PRN or GLONASS slot) and then the record. The ephemeris decoders read them back in that
 * order and return null when a read fails or the leading key doesn't match the record's own.
 */
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API.ReceiverServer
{
    public class EphemerisMessage
    {
        public const int Ident = 2;

        /// <summary>
        /// Created in every constructor, so ephem is never null.
        /// </summary>
        private GPSEphemeride ephem;

        public EphemerisMessage()
        {
            ephem = new GPSEphemeride();
        }

        public EphemerisMessage(IGPSEphemeride iEphem)
        {
            ephem = new GPSEphemeride();
            SetFrom(iEphem);
        }

        /// <summary>
        /// Builds a new message around a fresh GPSEphemeride filled by Copy from this one, so the
        /// clone does not share this message's object.
        /// </summary>
        public EphemerisMessage Clone()
        {
            return new EphemerisMessage(ephem);
        }

        public void Reset()
        {
            ephem.Reset();
        }

        public void SetFrom(IGPSEphemeride iEphem)
        {
            ephem.Copy(iEphem);
        }

        /// <summary>
        /// Same test, with the receiver ID dropped.
        /// </summary>
        public static bool CanDecode(Telegram tele)
        {
            int unused;
            return CanDecode(tele, out unused);
        }

        /// <summary>
        /// rxID is -1 whenever the head does not match, and otherwise holds the second head field.
        /// The body is not inspected, so a true result does not promise that Decode will succeed.
        /// </summary>
        public static bool CanDecode(Telegram tele, out int rxID)
        {
            rxID = -1;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != Ident) return false;

            rxID = tele.Head.two;

            return true;
        }

        /// <summary>
        /// An empty body is a valid request and leaves prn at PRN.Null. A non-empty body must start
        /// with a readable PRN or the telegram is rejected, though rxID has already been set by
        /// then.
        /// </summary>
        public static bool IsRequest(Telegram tele, out int rxID, out PRN prn)
        {
            rxID = -1;
            prn = PRN.Null;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != 102) return false;

            rxID = tele.Head.two;

            if (tele.Body.Length > 0)
            {
                BytesReader byteReader = new BytesReader(tele.Body);
                OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);
                if (!prn.ReadFrom(msg)) return false;
            }

            return true;
        }

        /// <summary>
        /// The head is not checked here, so callers test it with CanDecode first.
        /// </summary>
        public static EphemerisMessage Decode(Telegram tele)
        {
            BytesReader byteReader = new BytesReader(tele.Body);
            OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);

            PRN prn = PRN.Null;
            if (!prn.ReadFrom(msg)) return null;

            EphemerisMessage loaded = new EphemerisMessage();
            if (!loaded.ephem.ReadFrom(msg)) return null;

            // A body whose leading PRN differs from the PRN inside the record is rejected as a
            // whole.
            if (prn != loaded.ephem.PRN) return null;

            return loaded;
        }

        public Telegram Encode(int rxID)
        {
            Telegram tele = new Telegram(99, rxID, Ident);

            Bytes bytes = new Bytes();
            bytes.Capacity = 1 + ephem.BytesRequired;
            BytesWriter byteWriter = new BytesWriter(bytes);
            OrderedBinaryWriter msg = new OrderedBinaryWriter(byteWriter, Telegram.Order);

            // Order matters: Decode and IsRequest expect the PRN first, then the ephemeris.
            ephem.PRN.WriteTo(msg);
            ephem.WriteTo(msg);

            tele.SetBody(bytes);

            return tele;
        }

        public IGPSEphemeride Ephemeride { get { return ephem; } }
    }

    public class GlonassEphemerisMessage
    {
        public const int Ident = 12;

        private GlonassEphemeride ephem;

        public GlonassEphemerisMessage()
        {
            ephem = new GlonassEphemeride();
        }

        public GlonassEphemerisMessage(IGlonassEphemeride iEphem)
        {
            ephem = new GlonassEphemeride();
            SetFrom(iEphem);
        }

        public GlonassEphemerisMessage Clone()
        {
            return new GlonassEphemerisMessage(ephem);
        }

        public void Reset()
        {
            ephem.Reset();
        }

        public void SetFrom(IGlonassEphemeride iEphem)
        {
            ephem.Copy(iEphem);
        }

        public static bool CanDecode(Telegram tele)
        {
            int unused;
            return CanDecode(tele, out unused);
        }

        /// <summary>
        /// Same head test as the GPS class, with identifier 12.
        /// </summary>
        public static bool CanDecode(Telegram tele, out int rxID)
        {
            rxID = -1;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != Ident) return false;

            rxID = tele.Head.two;

            return true;
        }

        /// <summary>
        /// Same as the GPS request check but with identifier 112 and a GLONASS slot in place of a
        /// PRN; an empty body leaves slot at Slot.Null.
        /// </summary>
        public static bool IsRequest(Telegram tele, out int rxID, out Slot slot)
        {
            rxID = -1;
            slot = Slot.Null;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != 112) return false;

            rxID = tele.Head.two;

            if (tele.Body.Length > 0)
            {
                BytesReader byteReader = new BytesReader(tele.Body);
                OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);
                if (!slot.ReadFrom(msg)) return false;
            }

            return true;
        }

        /// <summary>
        /// Same layout as the GPS decoder with a Slot key; a slot mismatch or any failed read
        /// yields null.
        /// </summary>
        public static GlonassEphemerisMessage Decode(Telegram tele)
        {
            BytesReader byteReader = new BytesReader(tele.Body);
            OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);

            Slot slot = Slot.Null;
            if (!slot.ReadFrom(msg)) return null;

            GlonassEphemerisMessage loaded = new GlonassEphemerisMessage();
            if (!loaded.ephem.ReadFrom(msg)) return null;

            if (slot != loaded.ephem.Slot) return null;

            return loaded;
        }

        public Telegram Encode(int rxID)
        {
            Telegram tele = new Telegram(99, rxID, Ident);

            Bytes bytes = new Bytes();
            bytes.Capacity = 1 + ephem.BytesRequired;
            BytesWriter byteWriter = new BytesWriter(bytes);
            OrderedBinaryWriter msg = new OrderedBinaryWriter(byteWriter, Telegram.Order);

            // Slot first, then the record, the order Decode reads them in.
            ephem.Slot.WriteTo(msg);
            ephem.WriteTo(msg);

            tele.SetBody(bytes);

            return tele;
        }

        public IGlonassEphemeride Ephemeride { get { return ephem; } }
    }

    public class AlmanacMessage
    {
        public const int Ident = 3;

        /// <summary>
        /// Held through the interface but created as an AlmanacGPSSV in both constructors.
        /// </summary>
        private IAlmanacGPSSV almanacSV;

        public AlmanacMessage()
        {
            almanacSV = new AlmanacGPSSV();
        }

        public AlmanacMessage(IAlmanacGPSSV iAlmanac)
        {
            almanacSV = new AlmanacGPSSV();
            SetFrom(iAlmanac);
        }

        public AlmanacMessage Clone()
        {
            return new AlmanacMessage(almanacSV);
        }

        public void Reset()
        {
        }

        public void SetFrom(IAlmanacGPSSV iAlmanac)
        {
            almanacSV.Copy(iAlmanac);
        }

        public static bool CanDecode(Telegram tele)
        {
            int unused;
            return CanDecode(tele, out unused);
        }

        public static bool CanDecode(Telegram tele, out int rxID)
        {
            rxID = -1;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != Ident) return false;

            rxID = tele.Head.two;

            return true;
        }

        /// <summary>
        /// Request identifier 103; an empty body leaves prn at PRN.Null, and a non-empty one must
        /// start with a readable PRN.
        /// </summary>
        public static bool IsRequest(Telegram tele, out int rxID, out PRN prn)
        {
            rxID = -1;
            prn = PRN.Null;

            if (tele.Head.one != 99) return false;
            if (tele.Head.three != 103) return false;

            rxID = tele.Head.two;

            if (tele.Body.Length > 0)
            {
                BytesReader byteReader = new BytesReader(tele.Body);
                OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);
                if (!prn.ReadFrom(msg)) return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the ephemeris decoders, this returns the almanac entry itself rather than a
        /// message and leaves the head unchecked.
        /// </summary>
        public static AlmanacGPSSV Decode(Telegram tele)
        {
            BytesReader byteReader = new BytesReader(tele.Body);
            OrderedBinaryReader msg = new OrderedBinaryReader(byteReader, Telegram.Order);

            // The first byte is read and discarded instead of being parsed and compared the way
            // the ephemeris decoders compare their key.
            msg.ReadByte();

            AlmanacGPSSV loaded = new AlmanacGPSSV();
            loaded.ReadFrom(msg);

            return loaded;
        }

        public Telegram Encode(int rxID)
        {
            Telegram tele = new Telegram(99, rxID, Ident);

            Bytes bytes = new Bytes();
            bytes.Capacity = 1 + almanacSV.BytesRequired;
            BytesWriter byteWriter = new BytesWriter(bytes);
            OrderedBinaryWriter msg = new OrderedBinaryWriter(byteWriter, Telegram.Order);

            // PRN first, then the almanac record.
            almanacSV.PRN.WriteTo(msg);
            almanacSV.WriteTo(msg);

            tele.SetBody(bytes);

            return tele;
        }

        public IAlmanacGPSSV AlmanacSV { get { return almanacSV; } }
    }
}
