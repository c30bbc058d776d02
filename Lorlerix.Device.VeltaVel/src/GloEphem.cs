/*
 * Decodes a pre-decoded GLONASS broadcast ephemeris message into private fields, then copies them
 * into an IXMETRA GlonassEphemeride. SetFrom reads a fixed sequence of fields from the payload
 * using the PC byte order. It flags the message as bad when the week or time of week holds its
 * maximum value, and it zeroes everything on any failure. GetEphemeride maps the fields onto slot,
 * time, status, position and clock objects. GetGlonassEphemeride wraps it and returns null when no
 * day number was decoded.
 */
using System;

using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Glonass Broadcast Ephemeris (GLOEPHEMERIS (Log))
    /// get from VeltaVel Firmware Reference Manual -  https://www.welterex.com/support/known-solutions/oem6-firmware-reference-manual/#gloephemerisb
    /// </summary>
    public class GloEphem : GPSInfo, IWelterexInfo
    {
        public static string Type = "GloEphem";
        public static int Ident = 723;
        public static Message Query = new Message(Type, true);

        public GloEphem()
            : base(Ident, Type, Type)
        {
            this.Zero();
        }

        private UInt32 tow;
        private UInt16 wnc;
        private byte SVID;
        private byte FreqNr;
        private TypeHolder<double> X;
        private TypeHolder<double> Y;
        private TypeHolder<double> Z;
        private TypeHolder<float> Dx;
        private TypeHolder<float> Dy;
        private TypeHolder<float> Dz;
        private TypeHolder<float> Ddx;
        private TypeHolder<float> Ddy;
        private TypeHolder<float> Ddz;
        private TypeHolder<float> gamma;
        private TypeHolder<float> tau;
        private TypeHolder<float> dtau;
        private UInt32 t_oe;
        private UInt16 WN_toe;
        private byte P1;
        private byte P2;
        private byte E;
        private byte B;
        private UInt16 tb;
        private byte M;
        private byte P;
        private byte l;
        private byte P4;
        private UInt16 N_T;
        private UInt16 F_T;

        public void Zero()
        {
            this.tow = 0;
            this.wnc = 0;
            this.SVID = 0;
            this.FreqNr = 0;
            this.X.Reset();
            this.Y.Reset();
            this.Z.Reset();
            this.Dx = 0.0f;
            this.Dy = 0.0f;
            this.Dz = 0.0f;
            this.Ddx = 0.0f;
            this.Ddy = 0.0f;
            this.Ddz = 0.0f;
            this.gamma = 0.0f;
            this.tau = 0.0f;
            this.dtau = 0.0f;
            this.t_oe = 0;
            this.WN_toe = 0;
            this.P1 = 0;
            this.P2 = 0;
            this.E = 0;
            this.B = 0;
            this.tb = 0;
            this.M = 0;
            this.P = 0;
            this.l = 0;
            this.P4 = 0;
            this.N_T = 0;
            this.F_T = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            if (message.IsQuery) return false;
            // Rejects queries and other message types only after zeroing, so values from an
            // earlier message never survive a rejected one.
            if (message.GetType() != Type) return false;

            bool isGood = true;

            try
            {
                Bytes payload = message.Data;
                BytesReader data = new BytesReader(payload);
                OrderedBinaryReader reader = new OrderedBinaryReader(data, IXMETRA.ByteOrder.PC);

                this.When = message.When;

                tow = reader.ReadULong();
                // A maximum-value time of week or week marks the message bad, but reading
                // continues; the final Zero then discards everything.
                if (tow == UInt32.MaxValue) isGood = false;
                wnc = reader.ReadUShort();
                if (wnc == UInt16.MaxValue) isGood = false;
                SVID = reader.ReadByte();
                FreqNr = reader.ReadByte();
                // Field widths follow the wire layout: doubles for position, singles for velocity,
                // acceleration and clock terms, then mixed 32-bit, 16-bit and byte fields.
                // Changing any read shifts every later field.
                X = reader.ReadDouble();
                Y = reader.ReadDouble();
                Z = reader.ReadDouble();
                Dx = reader.ReadSingle();
                Dy = reader.ReadSingle();
                Dz = reader.ReadSingle();
                Ddx = reader.ReadSingle();
                Ddy = reader.ReadSingle();
                Ddz = reader.ReadSingle();
                gamma = reader.ReadSingle();
                tau = reader.ReadSingle();
                dtau = reader.ReadSingle();
                t_oe = reader.ReadULong();
                WN_toe = reader.ReadUShort();
                P1 = reader.ReadByte();
                P2 = reader.ReadByte();
                E = reader.ReadByte();
                B = reader.ReadByte();
                tb = reader.ReadUShort();
                M = reader.ReadByte();
                P = reader.ReadByte();
                l = reader.ReadByte();
                P4 = reader.ReadByte();
                N_T = reader.ReadUShort();
                F_T = reader.ReadUShort();
            }
            catch (Exception)
            {
                isGood = false;
            }

            if (!isGood) this.Zero();
            return isGood;
        }

        /// <summary>
        /// Fills ephem even when it then returns false; the result is false only when N_T, the day
        /// number, is zero. Slot is SVID minus 37, so an SVID of 38 gives slot 1.
        /// </summary>
        public bool GetEphemeride(GlonassEphemeride ephem)
        {
            ephem.SetToDefault();

            ephem.SetSlot(new Slot(SVID - 37));

            // tow is scaled by 0.001 into GPSTime seconds, so 3600000 becomes 3600.0. Tk below is
            // the time-of-day part of this same time.
            GPSTime gpsTime = new GPSTime(wnc, 0.001 * tow);
            ephem.SetGPSTime(gpsTime);

            var status = new GlonassStatus();

            status.Channel = FreqNr - 8; // 8bit -> FreqNr, range 0:24, need to offset by 8 to give k.
            status.BN = B;
            status.P1 = P1;
            status.P2 = P2;
            ephem.SetStatus(status);

            var posn = new GlonassPosn();

            posn.DayNo = N_T;
            posn.Tk = gpsTime.TimeOfDay.Seconds;
            // tb is multiplied by 60 here, so a tb of 15 gives a Tb of 900.
            posn.Tb = (tb * 60);

            posn.Position = new ECEF(X, Y, Z);
            posn.Velocity = new ECEF(Dx ,Dy, Dz);
            posn.Acceleration = new ECEF(Ddx, Ddy, Ddz);
            posn.En  = E;
            ephem.SetPosn(posn);

            var clock = new GlonassClock();
            clock.Gamma = gamma;
            clock.Tau = tau;
            ephem.SetClock(clock);

            if (posn.DayNo == 0) return false;
            return true;
        }
        
        /// <summary>
        /// Callers get null rather than a partly filled ephemeris when GetEphemeride reports no day
        /// number.
        /// </summary>
        public IGlonassEphemeride GetGlonassEphemeride()
        {
            var ephem = new GlonassEphemeride();
            if (GetEphemeride(ephem)) return ephem;
            return null;
        }
    }
}
