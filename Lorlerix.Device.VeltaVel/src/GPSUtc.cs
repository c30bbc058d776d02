/*
 * Parses a binary message carrying GPS UTC conversion parameters and copies them into fields
 * exposed through read-only properties. On request it copies those values into a UTC object.
 * SetFrom reads a little-endian payload in a fixed field order. A sentinel value in either
 * time-of-interest field, or any read exception, makes it reset every field through Zero and
 * return false. Extract and GetUTC only copy the last stored values, so before a successful
 * SetFrom they hand out the zeroed state.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  public class GPSUtc : GPSInfo, IWelterexInfo
  {
    #region Types and Structures

    #region Message definition

    public static string Type = "GPSUtc";
    public static int Ident = 8;                     // message ID, dec, 8
    public static Message Query = new Message(Type, true);

    #endregion

    #endregion

    #region Construction

    public GPSUtc()
      : base(Ident, Type, Type)
    {
      // Starts every instance in the same reset state that a failed SetFrom leaves behind.
      Zero();
    }

    public void Zero()
    {
      toi = GPSTime.Zero;
      a0 = 0;
      a1 = 0;
      dtLS = 0;
      tot = 0;
      wnT = 0;
      wnLSF = 0;
      dn = 0;
      dtLSF = 0;
    }

    #endregion

    public virtual bool SetFrom(Message message)
    {
      // Starts true; the checks below can only clear it, and nothing sets it back.
      bool ok = true;

      try
      {                         
        Bytes              raw = message.Data;
        BytesReader        rdr = new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);

        #region Application Specific:
        // client queried message
        // message 8 IONUTC to SV

        // Save Time Stamp
        When = message.When;

        // Time of interest in milliseconds; all ones (4294967295) marks it unavailable, but
        // reading continues and the final Zero discards everything.
        uint anTot    = reader.ReadULong();
        if (anTot == uint.MaxValue) { ok = false; }

        ushort anWnT  = reader.ReadUShort();
        if (anWnT == ushort.MaxValue) { ok = false; }

        // Milliseconds become seconds here: a value of 345600000 gives 345600.0 s in week anWnT.
        toi = new GPSTime((int)anWnT, (double)anTot * 1.0e-003);
        #endregion

        // Two bytes are consumed without being stored, so the float that follows is read from its
        // position in the payload.
        reader.ReadByte();
        reader.ReadByte();

        float anA1        = reader.ReadSingle();
        double anA0       = reader.ReadDouble();
             
        uint anTot1N4     = reader.ReadULong();
        byte anWnT_old    = reader.ReadByte();  // ref week from anTot1N4
        sbyte anDtLS      = reader.ReadSByte(); // current leap seconds
        byte anWnLSF_old  = reader.ReadByte();  // Ref week of leap second change
        byte anDn         = reader.ReadByte();  // Ref day number for DtLSF
        sbyte anDtLSF     = reader.ReadSByte();    // Delta leap seconds at EOW, in the future

        // ModuleSynchInt code is taken from the old GPSUtc code
        wnT      = Number.ModuloSynchInt((int)anWnT, (int)anWnT_old, 256);
        // Both 8-bit week bytes, for wnT above and wnLSF here, go to Number.ModuloSynchInt with
        // the full 16-bit week anWnT as reference and 256 as modulus, so the stored weeks come
        // from that call rather than from the raw bytes.
        wnLSF    = Number.ModuloSynchInt((int)anWnT, (int)anWnLSF_old, 256);

        a0       = anA0;
        a1       = anA1;
        // tot keeps the raw 32-bit count as a double, with no scaling applied.
        tot      = anTot1N4;
        dn       = anDn;

        // Save these as intergeres!
        dtLS     = anDtLS;
        dtLSF    = anDtLSF;

      }
      catch (Exception)
      {
        ok = false;
      }

      // Zero wipes values already written before the failure, so callers never see a half-updated
      // set.
      if (!ok) { Zero(); }

      return ok;
    }

    #region Methods

    /// <summary>
    /// Copies every stored parameter into the supplied UTC object and always returns true; a null
    /// argument throws on the first assignment.
    /// </summary>
    public bool Extract(UTC almUTC)
    {
      almUTC.ToI = TOI;
      almUTC.A0 = A0;
      almUTC.A1 = A1;
      almUTC.ToT = Tot;

      almUTC.WnT = WnT;
      almUTC.WnLSF = WnLSF;
      almUTC.Dn = Dn;

      almUTC.DtLS = DtLS;
      almUTC.DtLSF = DtLSF;

      return true;
    }

    /// <summary>
    /// Because Extract cannot return false, this always returns a new UTC object, never null.
    /// </summary>
    public UTC GetUTC()
    {
      UTC utc = new UTC();

      if (Extract(utc))
      {
        return utc;
      }

      return null;
    }

    #endregion

    #region Properties

    public GPSTime TOI    { get { return toi;   } }
    public Double A0      { get { return a0;    } }
    public Double A1      { get { return a1;    } }
    public Int32  DtLS    { get { return dtLS;  } }
    public Double Tot     { get { return tot;   } }
    public Int32  WnT     { get { return wnT;   } }
    public Int32  WnLSF   { get { return wnLSF; } }
    public Int32  Dn      { get { return dn;    } }
    public Int32  DtLSF   { get { return dtLSF; } }

    #endregion

    #region Backing Fields

    private GPSTime   toi;

    private double a0;
    private double a1;
    private int dtLS;
    private double tot;
    private int wnT;
    private int wnLSF;
    private int dn;
    private int dtLSF;

    #endregion

  }


}
