/*
 * Carries a time synchronization report: a GPS time as week and seconds, the matching UTC time,
 * and an age value stored in clockTick and exposed as MSAge. A separate request telegram with 0x6A
 * in the third header field asks for it. ReadFrom decodes into a temporary message and copies it
 * over this one only when every field was read, so Decode returns either a full message or null.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {

    public class TimeSynchMessage {

        public const int Ident = 6;

        private GPSTime time;
        private DateTime utc;
        private double clockTick;

        public TimeSynchMessage() {
            Init();
        }

        /// <summary>
        /// Skips Init; all three fields come from Set, which stores the given GPS time as it is
        /// instead of copying it into a new object.
        /// </summary>
        public TimeSynchMessage(double msAge, GPSTime _gps, DateTime _utc) {
            Set(msAge, _gps, _utc);
        }

        public TimeSynchMessage(TimeSynchMessage tsReceiver) {
            Init();
            Copy(tsReceiver);
        }

        /// <summary>
        /// clockTick stays -1 until Set or ReadFrom supplies a value.
        /// </summary>
        private void Init() {
            time = new GPSTime();
            utc = Timer.Now;
            clockTick = -1;
        }

        public void Copy(TimeSynchMessage tsReceiver) {
            time.Copy(tsReceiver.time);
            utc = tsReceiver.utc;
            clockTick = tsReceiver.clockTick;
        }

        public TimeSynchMessage Clone() {
            return new TimeSynchMessage(this);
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

        public static bool IsRequest(Telegram tele, out int rxID) {
            rxID = -1;
            if (tele.Head.one != 99) {
                return false;
            }
            if (tele.Head.three != 0x6A) {
                return false;
            }
            rxID = tele.Head.two;
            return true;
        }

        public static TimeSynchMessage Decode(Telegram tele) {
            BytesReader bytes = new BytesReader(tele.Body);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);
            TimeSynchMessage tsReceiver = new TimeSynchMessage();
            if (!tsReceiver.ReadFrom(reader)) {
                return null;
            }
            return tsReceiver;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            Bytes bytes = new Bytes();
            bytes.Capacity = 128;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter ordered = new OrderedBinaryWriter(writer, Telegram.Order);
            WriteTo(ordered);
            telegram.SetBody(bytes);
            return telegram;
        }

        public void Set(double msAge, GPSTime _gps, DateTime _utc) {
            clockTick = msAge;
            time = _gps;
            utc = _utc;
        }

        /// <summary>
        /// Body layout, matching WriteTo: week as int, seconds as double, Julian day as int,
        /// seconds of day as double, then the age as a 32-bit integer widened to double.
        /// </summary>
        public bool ReadFrom(BinaryReader reader) {
            try {
                TimeSynchMessage msg = new TimeSynchMessage();

                int whole = reader.ReadInt32();
                double frac = reader.ReadDouble();
                msg.time.SetTo(whole, frac);

                int julian = reader.ReadInt32();
                double secOfDay = reader.ReadDouble();
                Date d = new Date(julian);
                msg.utc = d.AsDateTime;
                msg.utc += TimeSpan.FromSeconds(secOfDay);

                msg.clockTick = (double)reader.ReadInt32();
                
                Copy(msg);
            }
            catch (Exception) {
                return false;
            }

            return true;
        }

        public void WriteTo(BinaryWriter writer) {
            writer.Write(time.Week);
            writer.Write(time.Seconds);

            Date d = new Date(utc);
            writer.Write(d.JulianDay);
            writer.Write(utc.TimeOfDay.TotalSeconds);

            // The cast truncates toward zero, so an age of 12.7 is sent as 12, and an age read
            // back always has no fractional part.
            writer.Write((int)clockTick);
        }

        public double MSAge {
            get { return clockTick; }
        }

        public GPSTime GPSTime {
            get { return time; }
        }

        public DateTime UTC {
            get { return utc; }
        }
    }
}
