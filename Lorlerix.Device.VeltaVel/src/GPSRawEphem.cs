using System;
using IXMETRA;
using IXMETRA.GNSS;
using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
  /// <summary>
  /// Decodes a GPSRawEphem message: the PRN, then three 30-byte subframes, unpacked into ephemeris
  /// fields.
  /// </summary>
  public class GPSRawEphem : GPSInfo, IWelterexInfo
  {
    public static string Type = "GPSRawEphem";
    public static int Ident = 41;

    public static Message Query = new Message(GPSRawEphem.Type, true);

    private uint tow;
    private uint wnc;
    private uint prn;

    private byte reserved; // This is unused in the structure
    private TypeHolder<short> wn; // Truncated WN from subframe 1 (10 bits)
    private byte caOrPonL2; // Code on L2 channel
    private byte ura; // URA index
    private byte health; // SV health
    private byte l2DataFlag; // L2 P data flag (1 bit)
    private uint iodc; // Issue of data (clock) (10 bits)
    private byte iode2; // Issue of data (Ephemeris) from subframe 2 (8 bits)
    private byte iode3; // Issue of data (Ephemeris) from subframe 3 (8 bits)
    private byte curveFit; // Fit interval flag
    private byte notUsed;
    private TypeHolder<double> tgd; // Estimated Group Delay Differential: s
    private uint toc; // Clock data reference time: s
    private TypeHolder<double> af2; // Clock drift correction term: (s/s/s)
    private TypeHolder<double> af1; // Clock drift correction term: (s/s)
    private TypeHolder<double> af0; // Clock drift correction term: s
    private TypeHolder<double> dn; // Mean motion difference from computed value (semicircles)
    private TypeHolder<double> crs; // Amplitude of sine harmonic correction term to orbit radius: meters
    private TypeHolder<double> deltaN; // Mean motion difference from Caluclated Value: radians/s
    private TypeHolder<double> mo; // Mean anomaly at reference time: radians
    private TypeHolder<double> cuc; // Amplitude of cosine harmonic correction term to the argument of latitude: radians
    private TypeHolder<double> e; // Eccentricity: none
    private TypeHolder<double> cus; // Magnitude of sine harmonic correction term to the argument of latitude: radians
    private TypeHolder<double> sqrtA;  // Square root of semimajor axis: sqrt(m)
    private uint toe;  // Ephemeris reference time: s
    private TypeHolder<double> cic; // Amplitude of cosine harmonic correction term to the angle of inclination: radians
    private TypeHolder<double> omega0; // Longitude of ascending node of orbit plane at reception time: radians
    private TypeHolder<double> cis; // Amplitude of sine harmonic correction term to the angle of inclination: radians
    private TypeHolder<double> i0; // Inclination angle at reference time: radians
    private TypeHolder<double> crc; // Amplitude of cosine harmonic correction term to orbit radius: meters
    private TypeHolder<double> omega; // Argument of perigee: radians
    private TypeHolder<double> omegaDot; // Rate of right ascention (computed): radians/s
    private TypeHolder<double> iDot;
    private ushort wnt_oc;
    private ushort wnt_oe;
    private TypeHolder<double> w; // Argument of perigee (semicircles)

    byte[] dataStringRaw1;
    byte[] dataStringRaw2;
    byte[] dataStringRaw3;
    byte[] word2Local;
    byte[] word9Local;

    public GPSRawEphem()
      : base(GPSRawEphem.Ident, GPSRawEphem.Type, GPSRawEphem.Type)
    {
      this.Zero();
    }

    public void Zero()
    {
      this.tow = 0;
      this.wnc = 0;
      this.prn = 0;
      this.reserved = 0;
      this.wn.Reset(); // Truncated WN from subframe 1 (10 bits)
      this.caOrPonL2 = 0; // Code on L2 channel
      this.ura = 0; // URA index
      this.health = 0; // SV health
      this.l2DataFlag = 0; // L2 P data flag
      this.iodc = 0; // Issue of data (clock)
      this.iode2 = 0; // Issue of data (Ephemeris) from subframe 2
      this.iode3 = 0; // Issue of data (Ephemeris) from subframe 3
      this.curveFit = 0; // Fit interval flag
      this.notUsed = 0;
      this.tgd.Reset(); // Estimated Group Delay Differential (seconds)
      this.toc = 0; // Clock data reference time (seconds)
      this.af2.Reset(); // Clock drift correction term (seconds/seconds/seconds)
      this.af1.Reset(); // Clock drift correction term (seconds/seconds)
      this.af0.Reset(); // Clock drift correction term (seconds)
      this.crs.Reset(); // Amplitude of sine harmonic correction term to orbit radius (meters)
      this.deltaN.Reset(); // Mean motion difference from Caluclated Value (radians/second)
      this.mo.Reset(); // Mean anomaly at reference time (radians)
      this.cuc.Reset(); // Amplitude of cosine harmonic correction term to the argument of latitude (radians)
      this.e.Reset(); // Eccentricity
      this.cus.Reset(); // Magnitude of sine harmonic correction term to the argument of latitude (radians)
      this.sqrtA.Reset(); // Square root of semimajor axis (sqrt(meter))
      this.toe = 0; // Ephemeris reference time (seconds)
      this.cic.Reset(); // Amplitude of cosine harmonic correction term to the angle of inclination (radians)
      this.omega0.Reset(); // Longitude of ascending node of orbit plane at reception time (radians)
      this.cis.Reset(); // Amplitude of sine harmonic correction term to the angle of inclination (radians)
      this.i0.Reset(); // Inclination angle at reference time (radians)
      this.crc.Reset(); // Amplitude of cosine harmonic correction term to orbit radius (meters)
      this.omega.Reset(); // Argument of perigee (radians)
      this.omegaDot.Reset(); // Rate of right ascention (computed) (radians/second)
      this.iDot.Reset(); // (radians/second)
      this.wnt_oc = 0;
      this.wnt_oe = 0;
    }

    public static byte[] Combine(byte[] first, byte[] second, byte[] third)
    {
      byte[] ret = new byte[first.Length + second.Length + third.Length];
      Buffer.BlockCopy(first, 0, ret, 0, first.Length);
      Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
      Buffer.BlockCopy(third, 0, ret, first.Length + second.Length, third.Length);
      return ret;
    }

    public virtual bool SetFrom(Message message)
    {
      this.Zero();

      if (message.IsQuery)
      {
        return false;
      }

      if (message.GetType() != GPSRawEphem.Type)
      {
        return false;
      }

      try
      {
        Bytes bytes = message.Data;
        BytesReader stream = new BytesReader(bytes);
        OrderedBinaryReader read = new OrderedBinaryReader(stream, ByteOrder.PC);

        this.When = message.When;
        this.wnc = message.wnc; // get the week number from the message header
        this.tow = message.tow; // get the time-of-week from the message header
        this.prn = read.ReadULong();
        // The message's own health word is read and thrown away; health is taken from subframe 1
        // instead.
        read.ReadULong(); // reserved data ; used for raw messages
        read.ReadULong(); // SV health

        //Get the data in chunks of 30 bytes, one chunk per subframe
        dataStringRaw1 = new byte[30];
        dataStringRaw2 = new byte[30];
        dataStringRaw3 = new byte[30];

        //first 30 bytes, frame 1
        for (int j = 0; j < 30; j++)
        {
          dataStringRaw1[j] = read.ReadByte();
        }

        //second 30 bytes, frame 2
        for (int j = 0; j < 30; j++)
        {
          dataStringRaw2[j] = read.ReadByte();
        }
        //third 30 bytes, frame 3
        for (int j = 0; j < 30; j++)
        {
          dataStringRaw3[j] = read.ReadByte();
        }

        // The parser return values are ignored. A subframe that fails mid-way leaves the fields it
        // had already set and still returns true.
        parseRawGPSEphemDataString1(dataStringRaw1);
        parseRawGPSEphemDataString2(dataStringRaw2);
        parseRawGPSEphemDataString3(dataStringRaw3);
      }
      catch (Exception)
      {
        this.Zero();
        return false;
      }

      return true;

    }


    // ALMANAC OPERATIONS

    private bool[] toBits(byte[] dataString)
    {
      uint i = 0;
      bool[] bit_stream = new bool[3 * 100];
      int inner_write = 0;

      // each pass handles a three-byte chunk in the dataString
      while ((i < dataString.Length) && (i + 2 < dataString.Length))
      {
        uint tempword = 0;

        uint tempbyte = dataString[i];
        // Shifts by 22, 14 and 6 put 24 data bits at bits 29 to 6 of the word. Bits 5 to 0 stay
        // zero where parity would sit.
        tempword |= tempbyte << 22;
        i++;
        tempbyte = dataString[i];
        tempword |= tempbyte << 14;
        i++;
        tempbyte = dataString[i];
        tempword |= tempbyte << 6;
        i++;
        uint a = tempword & (uint)(Math.Pow(2, 30) - 1);
        // Shifting by 2 moves bit 29 to bit 31 so the loop can read from the top bit.
        a <<= 2;

        for (int inner = 0; inner < 30; inner++)
        {
          bit_stream[inner_write] = ((a & 0x80000000) == 0) ? false : true;
          a <<= 1;
          inner_write++;
        }
      }

      return bit_stream;
    }

    int getBits(ref bool[] bit_stream, ref int index, int bcount)
    {
      int ret = 0;

      for (int i = 0; i < bcount; i++)
      {
        ret <<= 1;
        ret |= (bit_stream[index]) ? 1 : 0;
        index = index + 1;
      }

      return ret;
    }

    int getSignedBits(ref bool[] bit_stream, ref int index, int bcount)
    {
      int ret = getBits(ref bit_stream, ref index, bcount);
      // Shifting left and then right arithmetically sign-extends a two's complement field of
      // bcount bits. Example: 8 bits 0xFF gives -1.
      ret <<= 32 - bcount;
      ret >>= 32 - bcount;
      return ret;
    }

    public bool parseRawGPSEphemDataString1(byte[] dataString)
    {
      bool[] bit_stream = toBits(dataString);
      int index = 0;

      //eat the TLM and HOW words
      index += 2 * 30;

      try
      {
        //per ICD-GPS-200 20.3.3.3.1.1
        wn = (short)getBits(ref bit_stream, ref index, 10);
        caOrPonL2 = (byte)getBits(ref bit_stream, ref index, 2);
        ura = (byte)getBits(ref bit_stream, ref index, 4);
        health = (byte)getBits(ref bit_stream, ref index, 6);
        // The top 2 bits of IODC come from word 3; the low 8 bits come from word 8 further down.
        // Together they form 10 bits.
        iodc = (uint)(getBits(ref bit_stream, ref index, 2) << 8);
        // Each index += 6 moves past the 6-bit gap that toBits leaves at the end of every 30-bit
        // word, counted as part of the word.
        index += 6;

        l2DataFlag = (byte)getBits(ref bit_stream, ref index, 1);

        // Skips the rest of word 4 and words 5 and 6, so the next read starts at word 7 bit 17.
        index += 105;

        //per IS-GPS-200
        tgd = (double)getSignedBits(ref bit_stream, ref index, 8) * Math.Pow(2, -31);
        index += 6;

        iodc |= (uint)getBits(ref bit_stream, ref index, 8);

        // toc has a scale of 16 seconds. Example: raw 22500 gives 360000 s.
        toc = ((uint)getBits(ref bit_stream, ref index, 16)) * (uint)Math.Pow(2, 4);
        index += 6;

        af2 = (double)getSignedBits(ref bit_stream, ref index, 8) * Math.Pow(2, -55);

        af1 = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -43);
        index += 6;

        af0 = (double)getSignedBits(ref bit_stream, ref index, 22) * Math.Pow(2, -31);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    public bool parseRawGPSEphemDataString2(byte[] dataString)
    {
      bool[] bit_stream = toBits(dataString);
      int index = 0;

      //eat the TLM and HOW words
      index += 2 * 30;

      try
      {
        //per IS-GPS-200 20.3.3.4.1
        iode2 = (byte)getBits(ref bit_stream, ref index, 8);
        crs = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -5);
        index += 6;

        dn = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -43); // *PI
        int tempWORD = 0;
        // A 32-bit field split 8 bits over 24 across two words. The int holds it as two's
        // complement, so a top bit of 1 gives a negative value.
        tempWORD |= getBits(ref bit_stream, ref index, 8) << 24;
        index += 6;
        tempWORD |= getBits(ref bit_stream, ref index, 24);

        mo = tempWORD * Math.Pow(2, -31); // *PI;
        index += 6;

        cuc = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -29);

        tempWORD = 0;
        tempWORD |= getBits(ref bit_stream, ref index, 8) << 24;
        index += 6;
        tempWORD |= getBits(ref bit_stream, ref index, 24);
        // Eccentricity is unsigned, but this builds it in an int, so a top bit of 1 would give a
        // negative value. Example: raw 0x00800000 gives 2^23 * 2^-33, about 0.00098.
        e = tempWORD * Math.Pow(2, -33);
        index += 6;

        cus = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -29);

        uint tempWORDU = 0;
        tempWORDU |= (uint)(getBits(ref bit_stream, ref index, 8) << 24);
        index += 6;
        // The uint keeps sqrtA unsigned across the full 32 bits. Example: raw 2702000000 * 2^-19
        // gives about 5153.6 sqrt(m).
        tempWORDU |= (uint)getBits(ref bit_stream, ref index, 24);
        sqrtA = tempWORDU * Math.Pow(2, -19);
        index += 6;

        toe = ((uint)getBits(ref bit_stream, ref index, 16)) * (uint)Math.Pow(2, 4);
        curveFit = (byte)getBits(ref bit_stream, ref index, 1);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    public bool parseRawGPSEphemDataString3(byte[] dataString)
    {
      bool[] bit_stream = toBits(dataString);
      int index = 0;

      //eat the TLM and HOW words
      index += 2 * 30;

      try
      {
        cic = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -29);

        int tempWORD = 0;
        tempWORD |= getBits(ref bit_stream, ref index, 8) << 24;
        index += 6;
        tempWORD |= getBits(ref bit_stream, ref index, 24);
        omega0 = tempWORD * Math.Pow(2, -31);
        index += 6;

        cis = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -29);

        int tempWORDU = 0;
        tempWORDU |= getBits(ref bit_stream, ref index, 8) << 24;
        index += 6;
        tempWORDU |= getBits(ref bit_stream, ref index, 24);
        i0 = tempWORDU * Math.Pow(2, -31);
        index += 6;

        crc = (double)getSignedBits(ref bit_stream, ref index, 16) * Math.Pow(2, -5);

        tempWORD = 0;
        tempWORD |= getBits(ref bit_stream, ref index, 8) << 24;
        index += 6;
        tempWORD |= getBits(ref bit_stream, ref index, 24);
        w = tempWORD * Math.Pow(2, -31);
        index += 6;

        omegaDot = /* pi */ getSignedBits(ref bit_stream, ref index, 24) * Math.Pow(2, -43);
        index += 6;
        iode3 = (byte)getBits(ref bit_stream, ref index, 8);
        // Only 14 bits are read, so the 2 bits after that in the word are never used.
        iDot = /* pi */ getSignedBits(ref bit_stream, ref index, 14) * Math.Pow(2, -43);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Angles are kept in semicircles and turned into SemiCircle values here, not into radians.
    /// iode3 is not compared with iode2.
    /// </summary>
    public bool GetEphemeride(GPSEphemeride ephem)
    {
      ephem.SetToDefault();
      ephem.PRN = new PRN((int)this.prn);
      ephem.ToA = new GPSTime((int)wnc, 0.001 * tow);

      ephem.IODE = this.iode2;

      // toe and toc are seconds of the week; GetClosest ties them to a week near the header time,
      // so rollover at a week boundary is dealt with there.
      ephem.ToE = ephem.ToA.GetClosest((double)this.toe);

      // convert the units where necessary, and make available a tidier calc
      ephem.RootA = (double)sqrtA;
      ephem.E = (double)e;

      ephem.M0 = new IXMETRA.SemiCircle((double)mo);
      ephem.Omega0 = new IXMETRA.SemiCircle((double)omega0);
      ephem.I0 = new IXMETRA.SemiCircle((double)i0);
      ephem.Omega = new IXMETRA.SemiCircle((double)w);
      ephem.DeltaN = new IXMETRA.SemiCircle((double)dn);
      ephem.OmegaDot = new IXMETRA.SemiCircle((double)omegaDot);
      ephem.IDot = new IXMETRA.SemiCircle((double)iDot);

      ephem.Crc = (double)crc;
      ephem.Crs = (double)crs;
      ephem.Cuc = new IXMETRA.Radian((double)cuc);
      ephem.Cus = new IXMETRA.Radian((double)cus);
      ephem.Cic = new IXMETRA.Radian((double)cic);
      ephem.Cis = new IXMETRA.Radian((double)cis);

      ephem.URA = this.ura;
      ephem.Health = this.health;
      ephem.L2Codes = this.caOrPonL2;
      ephem.HasL2PData = (this.l2DataFlag == 1);
      ephem.IODC = (int)this.iodc;
      ephem.Tgd = (double)tgd;

      ephem.ToC = ephem.ToA.GetClosest((double)toc);
      ephem.Af2 = (double)af2;
      ephem.Af1 = (double)af1;
      ephem.Af0 = (double)af0;

      ephem.FitInterval = this.curveFit;

      return true;
    }

    /// <summary>
    /// The boolean overload always returns true, so this never returns null.
    /// </summary>
    public IGPSEphemeride GetEphemeride()
    {
      GPSEphemeride ephem = new GPSEphemeride();

      if (this.GetEphemeride(ephem))
      {
        return ephem;
      }
      else
      {
        return null;
      }
    }
  }
}
