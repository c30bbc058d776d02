/*
 * Rebuilds a GLONASS broadcast ephemeris from the raw navigation strings carried in the message,
 * rather than from pre-decoded fields. SetFrom reads a header and then rec records of 12 bytes
 * each, keeping the first 11 bytes of the first four records as dataString1 to dataString4.
 * parseRawGloEphemData extracts bit fields from those four strings with GetUnsigned and GetSigned
 * and scales them by powers of two into position, velocity, acceleration, clock and status values.
 * GetEphemeride copies the decoded fields into a GlonassEphemeride, and GetGlonassEphemeride
 * returns null when the decoded day number is zero.
 */
using System;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Glonass Raw Format Broadcast Ephemeris (GLORAWEPHEM (Log))
    /// get from WelteRex OEM7 Firmware Reference Manual -  https://w3.welterex.com/wp-content/uploads/2020/07/OM-20000169-v1A0_OEM7_Reference_Manual.pdf?utm_campaign=1421-OEM7-Ref-Man-PDF&utm_source=website&utm_medium=download&utm_content=all
    /// </summary>
    public class GloRawEphem : GPSInfo, IWelterexInfo
    {
        public static string Type = "GloRawEphem";
        public static int Ident = 792;
        public static Message Query = new Message(Type, true);

        public static int NmrFrame = 5;   //Glonass frame
        /// <summary>
        /// Holds NmrBytes - 1 bytes, which is one raw string without the last byte of its record;
        /// SetFrom writes only indices below NmrBytes - 1.
        /// </summary>
        public class DataString
        {
            private byte[] data = new byte[NmrBytes - 1];
            public byte this[int index] { get { return data[index]; } set { data[index] = value; } }
            public static int NmrBytes = 12;
        }
        public string dbDataStringIndex = "";
        public DataString dbgDataString;

        public GloRawEphem()
            : base(Ident, Type, Type)
        {
            this.Zero();
        }

        private UInt16 SVID;
        private UInt16 FreqNr;
        //Signal Channel #, 8bit - Receiver’s channel number = PRN + 37.
        private UInt32 SigChan;
        private UInt32 tow;
        private UInt32 wnc;
        private UInt32 tow_local;
        private UInt32 wnc_local;
        private UInt32 tk;
        private TypeHolder<double> X;
        private TypeHolder<double> Y;
        private TypeHolder<double> Z;
        private TypeHolder<double> Dx;
        private TypeHolder<double> Dy;
        private TypeHolder<double> Dz;
        private TypeHolder<double> Ddx;
        private TypeHolder<double> Ddy;
        private TypeHolder<double> Ddz;
        private TypeHolder<double> gamma;
        private TypeHolder<double> tau;
        private TypeHolder<double> dtau;
        private UInt32 t_oe;
        private UInt16 WN_toe;

        private byte P1;
        private byte P2;
        private byte P3;
        private byte P4;

        private TypeHolder<int> E;
        private UInt32 B;
        private UInt32 tb;
        private byte M;
        private byte P;
        private byte l;
        private UInt32 N_T;  //GLONASS day number within the 4 year interval, starting January 1, 1996 Constant 0 ~ 1460 No
        private UInt32 F_T;

        private UInt32 rec;

        //raw data process
        private int iFrame; //current frame no. which has valid dataString format. 1 based!
        private int iFrameCount;
        private int lastStringID;

        private byte[] dataString1;
        private byte[] dataString2;
        private byte[] dataString3;
        private byte[] dataString4;

        public IXMETRA.GNSS.GPSTime gpsTime_local;   

        public void Zero()
        {
            this.tow = 0;
            this.wnc = 0;
            this.SVID = 0;
            this.FreqNr = 0;
            this.X.Reset();
            this.Y.Reset();
            this.Z.Reset();
            Dx = 0.0d;
            Dy = 0.0d;
            Dz = 0.0d;
            Ddx = 0.0d;
            Ddy = 0.0d;
            Ddz = 0.0d;
            gamma = 0.0d;
            tau = 0.0d;
            dtau = 0.0d;
            t_oe = 0;
            WN_toe = 0;
            P1 = 0;
            P2 = 0;
            E = 0;
            B = 0;
            tb = 0;
            M = 0;
            P = 0;
            l = 0;
            P4 = 0;
            N_T = 0;
            F_T = 0;
        }

        public int dbgStrNum;

        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            if (message.IsQuery) return false;
            if (message.GetType() != Type) return false;

            bool isGood = true;

            try
            {
                Bytes payload = message.Data;
                BytesReader data = new BytesReader(payload);
                OrderedBinaryReader reader = new OrderedBinaryReader(data, IXMETRA.ByteOrder.PC);

                this.When = message.When;

                // The header is two 16-bit values followed by four 32-bit values (channel, week,
                // time of week and record count), then the string records.
                SVID = reader.ReadUShort();
                FreqNr = reader.ReadUShort();
                SigChan = reader.ReadULong();
                wnc = reader.ReadULong();
                // A week equal to UInt16.MaxValue or a time of week equal to UInt32.MaxValue marks
                // the message bad, but the records are still read before the final Zero.
                if (wnc == UInt16.MaxValue) isGood = false;
                tow = reader.ReadULong();
                if (tow == UInt32.MaxValue) isGood = false;
                rec = reader.ReadULong();

                var data1 = new DataString();
                byte[] dataString = new byte[11];

                // Fresh zero-filled buffers are made for each message. With fewer than four
                // records, the missing strings decode as all-zero bits, so N_T reads as zero and
                // GetEphemeride returns false.
                dataString1 = new byte[11]; 
                dataString2 = new byte[11]; 
                dataString3 = new byte[11]; 
                dataString4 = new byte[11]; 

                for (int i = 0; i < rec; i++)
                {
                    // Each record is NmrBytes long; bytes 0 to 10 are kept and the twelfth is read
                    // only to advance the reader.
                    for (int j = 0; j < DataString.NmrBytes; j++)
                    {
                        if (j < DataString.NmrBytes - 1)
                        {
                            data1[j] = reader.ReadByte();
                            dataString[j] = data1[j];
                        }
                        else
                        {
                            reader.ReadByte();
                        }
                    }
                    // Only the first four records are stored, in order; any later records are read
                    // and dropped.
                    if (i == 0)
                        dataString.CopyTo(dataString1, 0);
                    else if (i == 1)
                        dataString.CopyTo(dataString2, 0);
                    else if (i == 2)
                        dataString.CopyTo(dataString3, 0);
                    else if (i == 3)
                        dataString.CopyTo(dataString4, 0);
                }

                if (!parseRawGloEphemData(dataString1, dataString2, dataString3, dataString4))
                    isGood = false;
            }
            catch (Exception)
            {
                isGood = false;
            }

            if (!isGood) this.Zero();
            return isGood;
        }

        /// <summary>
        /// Bit positions are 1-based, as GetBit defines them, and each field is taken from the
        /// string that carries it. Scale factors turn raw integers into values; for example, a raw
        /// X of 2048 times 2^-11 gives 1.0. Any out-of-range bit number throws, and this method
        /// then returns false, leaving earlier assignments for SetFrom to clear with Zero.
        /// </summary>
        public bool parseRawGloEphemData(byte[] data1, byte[] data2, byte[] data3, byte[] data4)
        {
            bool ok = false;

            try
            {
                B = GetUnsigned(data2, 78, 3);
                P1 = (byte)GetUnsigned(data1, 77, 2);
                P2 = (byte)GetUnsigned(data2, 77, 1);
                P3 = (byte)GetUnsigned(data3, 80, 1);
                P4 = (byte)GetUnsigned(data4, 34, 1);
                int hour, min, sec;
                hour = (int)GetUnsigned(data1, 72, 5);
                min = (int)GetUnsigned(data1, 66, 6);
                // The single bit at position 65 selects either 0 or 30 seconds.
                sec = (int)GetUnsigned(data1, 65, 1) * 30;

                IXMETRA.TimeOfDay time = new IXMETRA.TimeOfDay(hour, min, sec);
               
                tk = (UInt32)time.Seconds;
                // tb is stored in steps of 15 here and multiplied by 60 again in GetEphemeride, so
                // a raw value of 4 gives 60 and then a Tb of 3600.
                tb = GetUnsigned(data2, 70, 7) * 15;
                X = GetSigned(data1, 9, 27) * Math.Pow(2, -11);
                Y = GetSigned(data2, 9, 27) * Math.Pow(2, -11);
                Z = GetSigned(data3, 9, 27) * Math.Pow(2, -11);
                Dx = GetSigned(data1, 41, 24) * Math.Pow(2, -20);
                Dy = GetSigned(data2, 41, 24) * Math.Pow(2, -20);
                Dz = GetSigned(data3, 41, 24) * Math.Pow(2, -20);
                Ddx = GetSigned(data1, 36, 5) * Math.Pow(2, -30);
                Ddy = GetSigned(data2, 36, 5) * Math.Pow(2, -30);
                Ddz = GetSigned(data3, 36, 5) * Math.Pow(2, -30);
                E = GetSigned(data4, 49, 5);
                tau = GetSigned(data4, 59, 22) * Math.Pow(2, -30);
                dtau = GetSigned(data4, 54, 5) * Math.Pow(2, -30);
                gamma = GetSigned(data3, 69, 11) * Math.Pow(2, -40);
                N_T = GetUnsigned(data4, 16, 11);
                M = (byte)GetUnsigned(data4, 9, 2);
            }
            catch (Exception)
            {
                return false;
            }

            ok = true;
            return ok;
        }
        /// <summary>
        /// Reads the field as sign and magnitude: the lower length - 1 bits give the magnitude and
        /// the top bit, at start + length - 1, gives the sign. For start 36 and length 5, bits 36
        /// to 39 form the magnitude and bit 40 is the sign, so a magnitude of 3 with a sign bit of
        /// 1 returns -3.
        /// </summary>
        public int GetSigned(byte[] dataString, uint start, uint length)
        {
            uint result = GetUnsigned(dataString, start, length - 1);
            uint sign = GetBit((int)(start + length - 1), dataString);
            int result1 = (int)result;
            if (sign == 1)
                result1 = -result1;
            return result1;
        }
        /// <summary>
        /// Assembles bits from the highest position down, shifting left each time, so bit start +
        /// length - 1 ends up as the most significant bit. For start 77 and length 2, bit 78
        /// becomes bit 1 of the result and bit 77 becomes bit 0.
        /// </summary>
        public uint GetUnsigned(byte[] dataString, uint start, uint length)
        {
            uint result = 0;
            for (int i = (int)length - 1; i >= 0; i--)
            {
                result <<= 1;
                result |= GetBit((int)(start + i), dataString);
            }
            return result;
        }
        /// <summary>
        /// Maps a 1-based bit number onto the 11-byte string, which is stored highest bits first:
        /// bit i lives in byte 10 - (i - 1) / 8 at bit (i - 1) % 8. Bit 1 is the lowest bit of byte
        /// 10, bit 9 is the lowest bit of byte 9, and bit 80 is the top bit of byte 1. Numbers
        /// above 88 index before byte 0 and throw.
        /// </summary>
        public uint GetBit(int i, byte[] dataString)
        {
            int j = 10 - (i - 1) / 8;
            int k = (i - 1) % 8;
            byte mask = (byte)(1 << k);
            return ((dataString[j] & mask) == mask) ? (uint)1 : 0;
        }

        /// <summary>
        /// Fills ephem even when it returns false; the result depends only on N_T being nonzero.
        /// Slot is SVID minus 37 and channel is FreqNr minus 7, so an SVID of 38 and a FreqNr of 7
        /// give slot 1 and channel 0.
        /// </summary>
        public bool GetEphemeride(GlonassEphemeride ephem)
        {
            ephem.SetToDefault();

            ephem.SetSlot(new Slot(SVID - 37));

            GPSTime gpsTime = new GPSTime((int)wnc, 0.001 * tow);
            ephem.SetGPSTime(gpsTime);

            var status = new GlonassStatus();

            status.Channel = FreqNr - 7;
            status.BN = (int)B;
            status.P1 = P1;
            status.P2 = P2;
            status.P3 = P3;
            status.P4 = P4;
            ephem.SetStatus(status);

            var posn = new GlonassPosn();

            posn.DayNo = (int)N_T;
            posn.Tk = tk;
            posn.Tb = (tb * 60);

            ECEF p = new ECEF(X, Y, Z);
            posn.Position = p;
            posn.Velocity = new ECEF(Dx, Dy, Dz);
            posn.Acceleration = new ECEF(Ddx, Ddy, Ddz);
            posn.En = (int)E;
            ephem.SetPosn(posn);

            var clock = new GlonassClock();
            clock.Gamma = gamma;
            clock.Tau = tau;
            clock.TauSys = 1000001;
            ephem.SetClock(clock);
            // M is a 2-bit field, and only a value of 1 sets IsM.
            ephem.M.IsM = M == 1;

            if (posn.DayNo == 0) return false;
            return true;
        }

        /// <summary>
        /// Returns null instead of an ephemeris whose decoded day number is zero.
        /// </summary>
        public IGlonassEphemeride GetGlonassEphemeride()
        {
            GlonassEphemeride ephem = new GlonassEphemeride();

            if (GetEphemeride(ephem)) return ephem;
            return null;
        }
    }
}
