using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
  public class GloRawAlmanac : GPSInfo, IWelterexInfo
  {
    public static string Type = "GloRawAlm";
    public static int Ident = 720;

    public static Message Query = new Message(GloRawAlmanac.Type, true);

    public static int NmrFrame = 5;

    private uint wnc;
    private uint tow;
    private uint rec;
    private GPSTime toi;
    private bool isValid;

    private List<SV> svList = new List<SV>();
    private IAlmanacGlonassSVSet svs = null;
    int idx = 0;
    int iFrame; //keeps track of which frame number is happening
    int iFrameCount; //the numbers go from 1-5 and then repeat. iFrameCount keeps track of how many frames have past
    int lastStringID = 0;
    public string dbDataStringIndex = "";

    /// <summary>
    /// Decoded almanac for one satellite. The decode helpers below take bit fields from the 11-byte
    /// strings using 1-based bit numbers counted from the last byte.
    /// </summary>
    public struct sGloRawAlmSV
    {
      public uint wnc;
      public uint tow;
      public uint dna;
      public IXMETRA.GNSS.Slot slot;
      public int freq;

      public GloRawAlmanac.eSatType satType;
      public GloRawAlmanac.eHealth health;
      public double tLambdaN;
      public double lambdaN;
      public double deltaI;
      public double ecc;
      public double argPerig;
      public double deltaT;
      public double deltaTD;
      public double tau;
      public GPSTime toi;

      public bool SetFrom(uint wncLocal, uint towLocal, byte[] almanacSVsTime, byte[] almanacDataPartI, byte[] almanacDataPartII)
      {
        try
        {
          wnc = wncLocal;
          tow = towLocal;
          slot = decodeSlot(almanacDataPartI);
          freq = decodeFrequencyNumber(almanacDataPartII);

          // decodeFrequencyNumber adds 8 and this block takes it off again, first shifting values
          // of 25 and up down by 32. For example, raw 5 gives 13 and then 5, while raw 30 gives
          // 38, then 6, then -2.
          if (freq >= 25)
          {
            freq = (-32 + freq);
          }
          freq = freq - 8;

          satType = decodeSatType(almanacDataPartI);
          dna = decodeDna(almanacSVsTime);
          health = decodeSVHealth(almanacDataPartI);
          tLambdaN = decodeTLambdaN(almanacDataPartII);
          lambdaN = decodeLambdaN(almanacDataPartI);
          deltaI = decodeDeltaI(almanacDataPartI);
          ecc = decodeEccent(almanacDataPartI);
          argPerig = decodePerigee(almanacDataPartII);
          deltaT = decodeDeltaT(almanacDataPartII);
          deltaTD = decodeDeltaTD(almanacDataPartII);

          tau = decodeTau(almanacDataPartI);
        }
        catch (Exception)
        {
          return false;
        }

        // This line runs only after every decode has succeeded, because a failure returns before
        // it and leaves toi as it was.
        toi = new GPSTime((int)wnc, ((double)tow) * 0.001);

        return true;
      }

      //The following two methods are for parsing the ephemeris 
      public int GetSigned(byte[] dataString, uint start, uint length)
      {
        // Sign-magnitude, not two's complement: the low length-1 bits give the magnitude and the
        // top bit negates it. For example, length 5 with bits 10011 from the top gives 3, then -3.
        uint val = GetUnsigned(dataString, start, length - 1); //all but the highest order bit
        uint sign_bit = GetBit((int)(start + length - 1), dataString); //the highest order bit is the sign
        Int32 vint = (Int32)val;

        if (sign_bit == 1)
        {
          vint = -vint;
        }

        return vint;
      }

      public uint GetUnsigned(byte[] dataString, uint start, uint length)
      {
        uint value = 0;
        // The loop counts down from the highest bit number, so bit start+length-1 ends up most
        // significant; start 70 with length 11 reads bits 80 down to 70.
        for (int i = (int)length - 1; i >= 0; i--)
        {
          value <<= 1;
          value |= GetBit((int)(start + i), dataString);
        }

        return value;
      }

      public uint GetBit(int i, byte[] dataString)
      {
        // Bit i is 1-based from the least significant bit of the last byte. Bits 1 to 8 are in
        // byte 10, bit 73 is the lowest bit of byte 1, and bits 81 to 88 are in byte 0, so only 1
        // to 88 fit the 11-byte strings.
        int byte_accessed = 10 - ((i - 1) / 8);
        int bit_accessed = (i - 1) % 8;
        byte tester = (byte)(1 << bit_accessed);

        if ((dataString[byte_accessed] & tester) == tester)
        {
          return 1;
        }

        return 0;
      }

      public UInt32 decodeDna(byte[] dataString)
      {
        UInt32 DNA = 0; //this should be big enough to contain 11 bits

        //Get an unsigned matching the 11-bit convention (starts at 71 now ... zero-indexing)
        DNA = GetUnsigned(dataString, 70, 11);

        return DNA; //day within current four year interval
      }

      public IXMETRA.GNSS.Slot decodeSlot(byte[] dataString)
      {
        IXMETRA.GNSS.Slot slot;
        int slotNum = 0;

        slotNum = (int)GetUnsigned(dataString, 73, 5);
        slot = new IXMETRA.GNSS.Slot(slotNum);

        return slot;
      }

      public int decodeFrequencyNumber(byte[] dataString)
      {
        int frequency = 0;
        //the value is encoded with an offset of +8
        frequency = (int)GetUnsigned(dataString, 10, 5);
        frequency = frequency + 8;
        return frequency;
      }

      public GloRawAlmanac.eSatType decodeSatType(byte[] dataString)
      {
        int satType = 0;

        switch (satType)
        {
          case 1:
            return eSatType.GLO_SAT;
          case 2:
            return eSatType.GLO_SAT_K;
          case 3:
            return eSatType.GLO_SAT_M;
          default:
            return eSatType.GLO_SAT;
        }
      }

      public GloRawAlmanac.eHealth decodeSVHealth(byte[] dataString)
      {
        uint health = 0;
        //Get an uint
        health = GetUnsigned(dataString, 80, 1);

        // A single bit is read, so 0 maps to GOOD and any other value maps to BAD.
        switch (health)
        {
          case 0:
            return eHealth.GOOD;
          case 1:
            return eHealth.BAD;
          default:
            return eHealth.BAD;
        }

      }

      public double decodeLambdaN(byte[] dataString)
      {
        double lambda = 0;

        //2^-20 /pi to get radians
        lambda = GetSigned(dataString, 42, 21) * Math.Pow(2.0, -20.0) * Math.PI;

        return lambda;
      }

      public double decodeTLambdaN(byte[] dataString)
      {
        double tLambdaN = 0;
        //Get an unsigned matching the 21-bit convention (starts at 44)
        tLambdaN = GetUnsigned(dataString, 44, 21) * Math.Pow(2.0, -5.0);

        // Scaled by 2^-5, so a raw value of 32 gives 1.0.
        return tLambdaN;
      }

      public double decodeEccent(byte[] dataString)
      {
        double ecc = 0;

        //2^-20 to get apparent value
        ecc = GetUnsigned(dataString, 9, 15) * Math.Pow(2.0, -20.0);

        return ecc;
      }

      public double decodePerigee(byte[] dataString)
      {
        double perigee = 0;

        //2^-15/pi to get apparent value
        perigee = GetSigned(dataString, 65, 16) * Math.Pow(2.0, -15.0) * Math.PI;

        return perigee;
      }

      public double decodeDeltaI(byte[] dataString)
      {
        double DeltaI = 0;

        //2^-20 to get apparent value
        DeltaI = GetSigned(dataString, 24, 18) * Math.Pow(2.0, -20.0) * Math.PI;

        return DeltaI;
      }

      public double decodeDeltaT(byte[] dataString)
      {
        double deltaT = 0;

        //2^-9 to get apparent value
        deltaT = GetSigned(dataString, 22, 22) * Math.Pow(2.0, -9.0);

        return deltaT;
      }

      public double decodeDeltaTD(byte[] dataString)
      {
        double deltaTD = 0;

        //2^-14 to get apparent value
        deltaTD = GetSigned(dataString, 15, 7) * Math.Pow(2.0, -14.0);

        return deltaTD;
      }

      public double decodeTau(byte[] dataString)
      {
        double tau = 0;

        //2^-18 to get apparent value
        tau = GetSigned(dataString, 63, 10) * Math.Pow(2.0, -18.0);

        return tau;
      }

      private static int NmrBytes = 12;
    };

    public class SV
    {
      public sGloRawAlmSV local;

      public SV()
      {
      }

      public virtual bool SetFrom(uint wnc, uint tow, byte[] timeString, byte[] dataString1, byte[] dataString2)
      {

        try
        {
          local.SetFrom(wnc, tow, timeString, dataString1, dataString2);
        }
        catch (Exception)
        {
          return false;
        }

        return true;
      }
    };

    //The following class hides the detail of the data string and makes a nice list structure to store them for safe keeping
    public class DataString
    {
      /// <summary>
      /// Holds eleven bytes, because NmrBytes counts the trailing byte that SetFrom reads and
      /// drops. The static field is set before any instance exists, so the size is 11.
      /// </summary>
      private byte[] data = new byte[NmrBytes - 1];
      public static int NmrBytes = 12;

      //indexer
      public byte this[int index]
      {
        get
        {
          return (data[index]);
        }
        set
        {
          data[index] = value;
        }
      }

      public DataString()
      {
      }
    }

    public enum eHealth
    {
      GOOD = 0,
      BAD = 1,
    }

    public enum eSatType
    {
      GLO_SAT = 0,
      GLO_SAT_M = 1,
      GLO_SAT_K = 2,
    }

    public GloRawAlmanac()
      : base(GloRawAlmanac.Ident, GloRawAlmanac.Type, GloRawAlmanac.Type)
    {
      this.svList = new List<SV>();
      this.Zero();
    }

    public void Zero()
    {
      this.rec = 0;
      this.isValid = false;
      this.svList.Clear();
      this.idx = 0;
    }

    public virtual bool SetFrom(Message message)
    {
      this.Zero();

      if (message.IsQuery)
      {
        return false;
      }

      if (message.GetType() != GloRawAlmanac.Type)
      {
        return false;
      }

      bool status = true;

      try
      {
        // Unlike GPSAlm, week and time of week come from the payload itself, just ahead of the
        // string count.
        OrderedBinaryReader read = message.Reader; // To be stream independent we use the reader...

        this.When = message.When;
        this.wnc = read.ReadULong();
        this.tow = read.ReadULong();
        this.rec = read.ReadULong();

        DataString dataString = new DataString();
        dbgDataString = new DataString();
        byte[] accumulator = new byte[DataString.NmrBytes - 1];
        icdTimeString = new byte[DataString.NmrBytes - 1];
        dataStringPartI = new byte[DataString.NmrBytes - 1];
        dataStringPartII = new byte[DataString.NmrBytes - 1];

        iFrameCount = 0;

        for (int j = 0; j < this.rec; j++)
        {
          // Records are grouped 11 per frame: j from 0 to 10 is frame 1, and j from 44 to 54 is
          // frame 5.
          iFrame = (j / 11) + 1; //keeps track of which frame number is happening

          for (int k = 0; k < DataString.NmrBytes; k++)
          {
            if (k < (DataString.NmrBytes - 1))
            {
              dataString[k] = read.ReadByte();
              accumulator[k] = dataString[k]; //accumulate the pieces of the data string
            }
            else
            {
              //Last byte is not data, so not in the data string.
              read.ReadByte();
            }
          }

          // dbgDataString now refers to the same object as dataString, which the next record
          // overwrites; the string's first byte is taken as its number.
          dbgDataString = dataString;
          byte y = dbgDataString[0];
          dbgStrNum = (int)y;

          switch (dbgStrNum)
          {
            case 5: //ICD Time String
              accumulator.CopyTo(icdTimeString, 0);
              break;
            // In frame 5, strings 14 and 15 are skipped, so they neither change lastStringID nor
            // add a satellite.
            case 14: //ICD Data String Part I (When FrameNumber is not equal to 5)
              if (iFrame != 5)
              {
                lastStringID = dbgStrNum;
                accumulator.CopyTo(dataStringPartI, 0);
              }
              break;
            case 6: //ICD Data String Part I
            case 8:
            case 10:
            case 12:
              lastStringID = dbgStrNum;
              accumulator.CopyTo(dataStringPartI, 0);
              break;
            case 15: //ICD Data String Part II (When FrameNumber is not equal to 5)
              if (iFrame != 5)
              {
                if (lastStringID == dbgStrNum - 1)
                {
                  accumulator.CopyTo(dataStringPartII, 0);
                  SV sv = new SV();
                  if (sv.SetFrom(this.wnc, this.tow, icdTimeString, dataStringPartI, dataStringPartII))
                  {
                    svList.Add(sv);
                  }
                  else
                  {
                    this.Zero();
                    return false;
                  }
                }
              }
              break;
            case 7: //ICD Data String Part II
            case 9:
            case 11:
            case 13:
              if (lastStringID == dbgStrNum - 1)
              {
                accumulator.CopyTo(dataStringPartII, 0);
                SV sv = new SV();
                if (sv.SetFrom(this.wnc, this.tow, icdTimeString, dataStringPartI, dataStringPartII))
                {
                  svList.Add(sv);
                }
                else
                {
                  this.Zero();
                  return false;
                }
              }
              break;
            // Strings with any other number are read and ignored.
            default:
              break;
          }
        }
      }
      catch (Exception)
      {
        // Any exception, such as from a payload shorter than rec records, ends decoding; the list
        // is then cleared and false returned.
        status = false;
      }

      if (status == false)
      {
        this.Zero();
      }

      return status;
    }

    public bool Extract(AlmanacGlonassSV gloSV)
    {
      gloSV.Reset();

      // Precondition: idx must be below svList.Count or the list indexer throws. GetGlonassAlmanac
      // keeps this by calling Extract exactly once per entry.
      gloSV.ToI = this.svList[idx].local.toi;
      gloSV.Slot = this.svList[idx].local.slot;
      gloSV.Channel = this.svList[idx].local.freq;
      gloSV.DNA = (int)this.svList[idx].local.dna;
      gloSV.Health = (int)this.svList[idx].local.health;
      gloSV.TLambda = this.svList[idx].local.tLambdaN;
      gloSV.Lambda = SAngle.FromRadians(this.svList[idx].local.lambdaN);
      gloSV.Eccent = this.svList[idx].local.ecc;
      gloSV.Perigee = SAngle.FromRadians(this.svList[idx].local.argPerig);
      gloSV.DeltaI = SAngle.FromRadians(this.svList[idx].local.deltaI);
      gloSV.DeltaDrac = this.svList[idx].local.deltaT;
      gloSV.DeltaDracDot = this.svList[idx].local.deltaTD;
      gloSV.TauN = this.svList[idx].local.tau;
      idx++;
      return true;
    }

    // ALMANAC OPERATIONS

    public IAlmanacGlonassSVSet GetGlonassAlmanac()
    {
      this.svs = new AlmanacGlonassSVSet();
      // Rewinding idx lets each call rebuild the full set from the start of svList.
      this.idx = 0;

      foreach (SV svInfo in this.svList)
      {
        AlmanacGlonassSV gloSV = new AlmanacGlonassSV();
        this.Extract(gloSV);
        this.svs.SVs.Add(gloSV);
      }

      return this.svs;
    }

    /// <summary>
    /// Saved strings shared across iterations of the SetFrom loop; decoding a satellite reads the
    /// time string and both parts together.
    /// </summary>
    private byte[] dataStringPartI;
    private byte[] dataStringPartII;
    private byte[] icdTimeString;
    public int dbgStrNum;
    public DataString dbgDataString;
  }
}
