/*
 * Decodes four RTCM message types carrying per-satellite corrections. Types 50 and 38 become lists
 * of ApexOrbit position deltas and rates, and types 51 and 39 become lists of ApexClock values.
 * Types 50 and 51 identify satellites by PRN, while 38 and 39 use Slot. Each parser clears its
 * state with Reset, rejects a header ident other than its own, then reads fixed-width fields from
 * the Message through one shared pair of bit and byte indices, so fields must be read in exact
 * wire order. A presence bitmap, satellite 1 in the top bit, says which satellites follow; any
 * exception resets the object and reports it invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA.GNSS;

/// <summary>
/// Contains various message definitions and helper code for RTCM SC-104 from www.navcen.uscg.gov
/// </summary>
namespace IXMETRA.IO.RTCM
{
    public static class ApexHelper
    {
        /// <summary>
        /// Finds the lowest satellite number from start to end whose bit is set. Satellite n sits
        /// at bit (end - n), so the mask starts at bit (end - start) and walks down. Example with
        /// end 32 and bits 29 and 25 set: start 1 returns 32 - 29 = 3, start 4 returns 7, and start
        /// 8 returns -1.
        /// </summary>
        public static int GetNextSV(int bitmap, int start, int end)
        {
            int span = end - start;
            uint mask = 1u << span;

            for (int i = span; i >= 0; i--)
            {
                if ((bitmap & mask) == mask)
                    return end - i;
                mask >>= 1;
            }
            // No set bit in the range.
            return -1;
        }
    }

    /// <summary>
    /// ApexOrbit correction message
    /// </summary>
    public class ApexOrbit
    {
        /// <summary>
        /// Raw integers as decoded; the scaling is applied only in the read-only properties below.
        /// </summary>
        private PRN prn;
        private Slot slot;
        private int tb;
        private int iode;
        private int sf;
        private int dX;
        private int dY;
        private int dZ;
        private int rocX;
        private int rocY;
        private int rocZ;

        /// <summary>
        /// Exactly one identifier is meant to be used; the other is set to its Null value, and
        /// IsGPS and IsGlonass report which one is valid.
        /// </summary>
        public ApexOrbit(PRN _prn)
        {
            prn = _prn;
            slot = Slot.Null;
        }
        public ApexOrbit(Slot _slot)
        {
            prn = PRN.Null;
            slot = _slot;
        }
        public void SetDelta(int x, int y, int z)
        {
            dX = x;
            dY = y;
            dZ = z;
        }
        public void SetRoC(int x, int y, int z)
        {
            rocX = x;
            rocY = y;
            rocZ = z;
        }

        public int SF
        {
            get { return sf; }
            set { sf = value; }
        }
        public int IODE
        {
            get { return iode; }
            set { iode = value; }
        }
        public int Tb
        {
            get { return tb; }
            set { tb = value; }
        }

        public bool IsGPS { get { return prn.IsValid; } }
        public bool IsGlonass { get { return slot.IsValid(); } }

        public PRN PRN { get { return prn; } }
        public Slot Slot { get { return slot; } }

        /// <summary>
        /// The divisor depends on SF: 128 when sf is 0, otherwise 32. A raw delta of 256 gives 2.0
        /// or 8.0.
        /// </summary>
        public double DX { get { return dX / ((sf == 0) ? 128.0 : 32.0); } }
        public double DY { get { return dY / ((sf == 0) ? 128.0 : 32.0); } }
        public double DZ { get { return dZ / ((sf == 0) ? 128.0 : 32.0); } }
        /// <summary>
        /// Rates use a fixed divisor: a raw 16 gives 16 / 8192 = 0.001953125.
        /// </summary>
        public double RoCX { get { return rocX / 8192.0; } }
        public double RoCY { get { return rocY / 8192.0; } }
        public double RoCZ { get { return rocZ / 8192.0; } }
    }

    /// <summary>
    /// Clock correction message
    /// </summary>
    public class ApexClock
    {
        private PRN prn;
        private Slot slot;
        private int clock;

        /// <summary>
        /// As with ApexOrbit, the identifier not supplied is set to Null; the clock is kept as the
        /// raw unscaled integer.
        /// </summary>
        public ApexClock(PRN _prn, int _clock)
        {
            prn = _prn;
            slot = Slot.Null;
            clock = _clock;
        }
        public ApexClock(Slot _slot, int _clock)
        {
            prn = PRN.Null;
            slot = _slot;
            clock = _clock;
        }

        public bool IsGPS { get { return prn.IsValid; } }
        public bool IsGlonass { get { return slot.IsValid(); } }

        public PRN PRN { get { return prn; } }
        public Slot Slot { get { return slot; } }

        public int Clock { get { return clock; } set { clock = value; } }
    }

    /// <summary>
    /// ApexOrbit correction messages type 50
    /// </summary>
    public class Type50
    {
        private List<ApexOrbit> orbits;
        private int version;
        private int source;
        private bool healthy;
        private GPSTime when;
        private bool isValid;

        /// <summary>
        /// Parses at once; check IsValid afterwards, since a failed parse leaves an empty, reset
        /// object.
        /// </summary>
        public Type50(Message mess)
        {
            SetFromMessage(mess);
        }

        /// <summary>
        /// Layout: 2-bit version (only 1 accepted), 2-bit source, 12 skipped bits, a 32-bit PRN
        /// bitmap, then eight 60-bit orbit blocks. A wrong ident or version returns false with no
        /// orbits.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            // Runs first so a reused object never mixes earlier orbits with new ones, and so an
            // early return reports false.
            Reset();

            try
            {
                Header header = message.Header;
                if (header.ident != 50)
                    return isValid;

                int bitIndex = 1;              // always point to the next bit for extraction
                int byteIndex = 1;

                when = header.GPSTime;

                version = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);
                healthy = (header.health == 0);

                if (version != 1)
                    return false;

                // The 12 bits after source are read only to move the indices past them.
                source = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);

                /*ssr*/
                message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 12);

                // (1 - 32) bitmap of sv's present in this message
                int sourceBits = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 32);

                int nearby = 0;
                // Eight blocks are always read, each 8 + 1 + 3 × 11 + 3 × 6 = 60 bits. A block
                // whose PRN is not valid, as when GetNextSV returns -1 and new PRN(-1) is Null, is
                // still consumed but not stored, so NmrSV can be below eight.
                for (int i = 0; i < 8; i++)
                {
                    // Searching from nearby + 1 gives each block the next set bit after the
                    // previous satellite.
                    nearby = ApexHelper.GetNextSV(sourceBits, nearby + 1, 32);
                    PRN prn = new PRN(nearby);

                    uint iode = (uint)message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 8);
                    int sf = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 1);
                    // Deltas and rates are signed reads, while iode and sf above are unsigned.
                    int x = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 11);
                    int y = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 11);
                    int z = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 11);
                    int xr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);
                    int yr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);
                    int zr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);

                    if (prn.IsValid)
                    {
                        ApexOrbit orb = new ApexOrbit(prn);
                        orb.SetDelta(x, y, z);
                        orb.SetRoC(xr, yr, zr);
                        orb.SF = sf;
                        orb.IODE = (int)iode;

                        orbits.Add(orb);
                    }
                }
                isValid = true;
            }
            catch (Exception) { Reset(); }
            return isValid;
        }
        /// <summary>
        /// version and source are set to -1 and when to GPSTime.Zero until a message is parsed.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            when = GPSTime.Zero;

            orbits = new List<ApexOrbit>();
        }

        public bool IsValid
        {
            get { return isValid; }
        }
        /// <summary>
        /// Valid indices run from 0 to NmrSV - 1, in ascending PRN order.
        /// </summary>
        public ApexOrbit GetOrbit(int i)
        {
            return orbits[i];
        }

        public int NmrSV
        {
            get { return orbits.Count; }
        }
        public GPSTime When
        {
            get { return when; }
        }
        public int Version
        {
            get { return version; }
        }
        public int Source
        {
            get { return source; }
        }
        public bool IsHealthy
        {
            get { return healthy; }
        }
    }

    /// <summary>
    /// Apex clock correction  Type51
    /// </summary>
    public class Type51
    {
        private List<ApexClock> clocks;
        private int version;
        private int source;
        private bool healthy;
        private GPSTime when;
        private bool isValid;

        public Type51(Message mess)
        {
            SetFromMessage(mess);
        }
        /// <summary>
        /// Layout: 2-bit version (not checked here, unlike type 50), 2-bit source, 4 skipped bits,
        /// a 32-bit PRN bitmap, then one unsigned 16-bit clock per set bit.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            Reset();

            try
            {
                Header header = message.Header;
                if (header.ident != 51)
                    return isValid;

                int bitIndex = 1;              // always point to the next bit for extraction
                int byteIndex = 1;

                when = header.GPSTime;

                version = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);
                healthy = (header.health == 0);

                source = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);

                /*ssr*/
                message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 4);

                // (1 - 32) bitmap of sv's present in this message
                int sourceBits = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 32);
                // PRN i is tested at bit 32 - i, the same rule GetNextSV uses, so clocks come out
                // in ascending PRN order, one per set bit. A bitmap of 0x80000001 gives PRN 1 and
                // PRN 32.
                for (int i = 1; i <= 32; i++)
                {
                    int bit = 32 - i;
                    uint mask = 1u << bit;

                    if ((sourceBits & mask) == mask)
                    {
                        PRN prn = new PRN(i);
                        int clock = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 16);
                        clocks.Add(new ApexClock(prn,clock));
                    }
                }
                isValid = true;
            }
            catch (Exception) { Reset(); }
            return isValid;
        }
        /// <summary>
        /// Replaces the clock list and sets the sentinels, so a failed or mismatched parse leaves
        /// NmrSV at 0.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            when = GPSTime.Zero;

            clocks = new List<ApexClock>();
        }

        public bool IsValid
        {
            get { return isValid; }
        }
        public ApexClock GetClock(int i)
        {
            return clocks[i];
        }

        public int NmrSV
        {
            get { return clocks.Count; }
        }
        public GPSTime When
        {
            get { return when; }
        }
        public int Version
        {
            get { return version; }
        }
        public int Source
        {
            get { return source; }
        }
        public bool IsHealthy
        {
            get { return healthy; }
        }
    }


    /// <summary>
    /// ApexOrbit correction messages type 38
    /// </summary>
    public class Type38
    {
        private List<ApexOrbit> orbits;
        private int version;
        private int source;
        private bool healthy;
        private GPSTime when;
        private bool isValid;

        public Type38(Message mess)
        {
            SetFromMessage(mess);
        }
        /// <summary>
        /// Layout: 2-bit version (only 1 accepted), 2-bit source, 4 reserved bits, a 24-bit slot
        /// bitmap, then eight 65-bit blocks. Each block holds a 7-bit tb, three signed 13-bit
        /// deltas, three signed 6-bit rates and a 1-bit sf. Unlike type 50, sf comes last and tb is
        /// stored in place of an IODE.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header header = message.Header;
                if (header.ident != 38)
                    return isValid;

                int bitIndex = 1;              // always point to the next bit for extraction
                int byteIndex = 1;

                when = header.GPSTime;

                version = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);
                healthy = (header.health == 0);

                if (version != 1)
                    return false;

                source = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);
                // (N/A) reserved 
                message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 4);

                // (1 - 24) bitmap of sv's present in this message
                int sourceBits = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 24);

                int nearby = 0;
                // Each block is 7 + 3 × 13 + 3 × 6 + 1 = 65 bits. Slot n sits at bit 24 - n, and
                // only blocks whose slot passes IsValid are stored, though all eight are read.
                for (int i = 0; i < 8; i++)
                {
                    nearby = ApexHelper.GetNextSV(sourceBits, nearby + 1, 24);
                    Slot slot = new Slot(nearby);

                    uint tb = (uint)message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 7);
                    int x = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 13);
                    int y = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 13);
                    int z = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 13);
                    int xr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);
                    int yr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);
                    int zr = message.GetSIntAndIncrement(ref bitIndex, ref byteIndex, 6);
                    int sf = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 1);

                    if (slot.IsValid())
                    {
                        ApexOrbit orb = new ApexOrbit(slot);
                        orb.SetDelta(x, y, z);
                        orb.SetRoC(xr, yr, zr);
                        orb.SF = sf;
                        orb.Tb = (int)tb;

                        orbits.Add(orb);
                    }
                }
                isValid = true;
            }
            catch (Exception) { Reset(); }
            return isValid;
        }
        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            when = GPSTime.Zero;

            orbits = new List<ApexOrbit>();
        }

        public bool IsValid
        {
            get { return isValid; }
        }
        public ApexOrbit GetOrbit(int i)
        {
            return orbits[i];
        }

        public int NmrSV
        {
            get { return orbits.Count; }
        }
        public GPSTime When
        {
            get { return when; }
        }
        public int Version
        {
            get { return version; }
        }
        public int Source
        {
            get { return source; }
        }
        public bool IsHealthy
        {
            get { return healthy; }
        }
    }

    /// <summary>
    /// Apex clock correction  Type39
    /// </summary>
    public class Type39
    {
        private List<ApexClock> clocks;
        private int version;
        private int source;
        private bool healthy;
        private GPSTime when;
        private bool isValid;

        public Type39(Message mess)
        {
            SetFromMessage(mess);
        }

        /// <summary>
        /// Layout: 2-bit version (unchecked), 2-bit source, 20 skipped bits, a 24-bit slot bitmap,
        /// then one unsigned 18-bit clock per slot found.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            Reset();

            try
            {
                Header header = message.Header;
                if (header.ident != 39)
                    return isValid;

                int bitIndex = 1;              // always point to the next bit for extraction
                int byteIndex = 1;

                when = header.GPSTime;

                version = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);
                healthy = (header.health == 0);

                source = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 2);

                // and the other 20 bits of nothingness
                message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 20);

                // (1 - 24) bitmap of sv's present in this message
                int sourceBits = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 24);

                int length = header.length;
                int count = 0;
                // Unlike the fixed loops of the other types, reading stops once bitIndex passes
                // header.length or 24 slots have been counted. The number of clocks therefore
                // depends on the message length as well as on the bitmap.
                while ((bitIndex <= length) && (count < 24))
                {
                    count++;

                    bool done = false;
                    // Slot n is tested at bit 24 - n, and the inner loop moves count past clear
                    // bits to the next set one. A bitmap of 0x400001 yields slot 2 and then slot
                    // 24.
                    uint mask = 1u << (24 - count);
                    while (!done)
                    {
                        if ((sourceBits & mask) == mask)
                            done = true;
                        else
                        {
                            count++;
                            mask >>= 1;
                        }
                    }
                    Slot slot = new Slot(count);

                    {
                        // The 18-bit clock is read for whichever slot the scan stopped on, before
                        // the next pass of the loop.
                        int clock = message.GetUIntAndIncrement(ref bitIndex, ref byteIndex, 18);
                        clocks.Add(new ApexClock(slot, clock));
                    }

                }

                isValid = true;
            }
            catch (Exception) { Reset(); }
            return isValid;
        }

        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            when = GPSTime.Zero;

            clocks = new List<ApexClock>();
        }

        public bool IsValid
        {
            get { return isValid; }
        }
        public ApexClock GetClock(int i)
        {
            return clocks[i];
        }

        public int NmrSV
        {
            get { return clocks.Count; }
        }
        public GPSTime When
        {
            get { return when; }
        }
        public int Version
        {
            get { return version; }
        }
        public int Source
        {
            get { return source; }
        }
        public bool IsHealthy
        {
            get { return healthy; }
        }
    }
}
