/*
 * Parses a binary message holding the GPS ionosphere model coefficients together with UTC
 * conversion parameters, and keeps both sets in private fields. SetFrom reads a little-endian
 * payload in a fixed order: eight doubles for the alpha and beta terms, two 32-bit reference
 * values, two doubles, two unsigned 32-bit values and two signed leap-second counts. A sentinel in
 * either reference value, or any exception, resets every field through Zero and returns false.
 * GetIono and GetUtc then split the stored state into separate GPSIono and UTC objects through the
 * two Extract overloads.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  public class IonUtc : GPSInfo, IWelterexInfo
  {
    #region Types and Structures

    #region Message definition

    public static string Type = "IonUtc";
    public static int Ident = 8;
    public static Message Query = new Message(Type, true);

    #endregion

    #endregion

    #region Construction

    public IonUtc()
      : base(Ident, Type, Type)
    {
      Zero();
    }

    public void Zero()
    {
      toi = GPSTime.Zero;
      alpha0 = 0;
      alpha1 = 0;
      alpha2 = 0;
      alpha3 = 0;
      beta0 = 0;
      beta1 = 0;
      beta2 = 0;
      beta3 = 0;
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
      bool ok = true;

      try
      {
        Bytes raw = message.Data;
        BytesReader rdr = new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);

        When = message.When; // when did we receive it, to what time mark does it apply

        // client queried message
        // message 8 IONUTC to SV

        Double asA0   = reader.ReadDouble();
        Double asA1   = reader.ReadDouble();
        Double asA2   = reader.ReadDouble();
        Double asA3   = reader.ReadDouble();
        Double asB0   = reader.ReadDouble();
        Double asB1   = reader.ReadDouble();
        Double asB2   = reader.ReadDouble();
        Double asB3   = reader.ReadDouble();

        // First reference value; all ones (4294967295) marks it unavailable. It also serves as the
        // week number for toi and is later stored as wnT.
        uint allRef   = reader.ReadULong();
        if (allRef == uint.MaxValue) { ok = false; }
        uint sndRef   = reader.ReadULong();
        // The second value is a 32-bit read, and it is compared with uint.MaxValue, so only
        // the all-ones value marks it as not ok.
        if (sndRef == uint.MaxValue) { ok = false; }

        // The time of week comes from the message header, not the payload, and is converted from
        // milliseconds: tow 86400000 gives 86400.0 s.
        toi = new GPSTime((int)allRef, (double)message.tow * 1.0e-003);

        // Terms of the UTC conversion, stored below as a0 and a1.
        Double asAo   = reader.ReadDouble();
        Double asA1o  = reader.ReadDouble();

        uint allTot   = reader.ReadULong();
        uint allWnT   = reader.ReadULong();

        // Leap-second counts are signed 32-bit values.
        int asDtLS  = reader.ReadLong();
        int asDtLSf = reader.ReadLong(); 

        // Save values;
        alpha0 = asA0;
        alpha1 = asA1;
        alpha2 = asA2;
        alpha3 = asA3;

        beta0 = asB0;
        beta1 = asB1;
        beta2 = asB2;
        beta3 = asB3;

        // Stored fields follow this assignment rather than the read order: allRef becomes wnT,
        // sndRef becomes tot, allTot becomes wnLSF and allWnT becomes dn.
        wnT = (int)allRef;

        a0 = asAo;
        a1 = asA1o;
        tot = sndRef;
        wnLSF = (int)allTot;
        dn = (int)allWnT;

        dtLS = asDtLS;
        dtLSF = asDtLSf;

      }
      catch (Exception)
      {
        ok = false;
      }

      // Fields assigned before a failure are cleared here, so a false result always leaves the
      // zeroed state.
      if (!ok) { Zero(); }

      return ok;
    }

    #region Methods

    /// <summary>
    /// Copies the time of interest and the eight coefficients; the UTC fields are left to the other
    /// overload. Always returns true.
    /// </summary>
    public bool Extract(GPSIono almIono)
    {
      almIono.ToI     = TOI;
      almIono.Alpha0  = Alpha0;
      almIono.Alpha1  = Alpha1;
      almIono.Alpha2  = Alpha2;
      almIono.Alpha3  = Alpha3;
      almIono.Beta0   = Beta0;
      almIono.Beta1   = Beta1;
      almIono.Beta2   = Beta2;
      almIono.Beta3   = Beta3;

      return true;
    }

    /// <summary>
    /// Copies only the UTC part, including the same time of interest that the ionosphere set
    /// receives.
    /// </summary>
    public bool Extract(UTC almUtc)
    {
      almUtc.ToI = TOI;
      almUtc.A0 = A0;
      almUtc.A1 = A1;
      almUtc.DtLS = DtLS;
      almUtc.ToT = Tot;
      almUtc.WnT = WnT;

      almUtc.WnLSF = WnLSF;
      almUtc.Dn = Dn;
      almUtc.DtLSF = DtLSF;

      return true;
    }

    /// <summary>
    /// Since Extract always returns true, the null branch is never taken.
    /// </summary>
    public GPSIono GetIono()
    {
      GPSIono gpsAlmIono = new GPSIono();

      if (Extract(gpsAlmIono))
      {
        return gpsAlmIono;
      }

      return null;
    }

    public UTC GetUtc()
    {
      UTC almUtc = new UTC();

      if (Extract(almUtc))
      {
        return almUtc;
      }

      return null;
    }

    #endregion

    #region Properties

    public GPSTime TOI    { get { return toi ; } }
    public Double Alpha0  { get { return alpha0; } }
    public Double Alpha1  { get { return alpha1; } }
    public Double Alpha2  { get { return alpha2; } }
    public Double Alpha3  { get { return alpha3; } }
    public Double Beta0   { get { return beta0; } }
    public Double Beta1   { get { return beta1; } }
    public Double Beta2   { get { return beta2; } }
    public Double Beta3   { get { return beta3; } }

    public Double A0      { get { return a0; } }
    public Double A1      { get { return a1; } }
    public Int32 DtLS     { get { return dtLS; } }
    public Double Tot     { get { return tot; } }
    public Int32 WnT      { get { return wnT; } }
    public Int32 WnLSF    { get { return wnLSF; } }
    public Int32 Dn       { get { return dn; } }
    public Int32 DtLSF    { get { return dtLSF; } }

    #endregion

    #region Backing Fields

    private GPSTime toi;

    private double alpha0;
    private double alpha1;
    private double alpha2;
    private double alpha3;
    private double beta0;
    private double beta1;
    private double beta2;
    private double beta3;

    private double a0;
    private double a1;
    private int    dtLS;
    private double tot;
    private int wnT;
    private int wnLSF;
    private int dn;
    private int dtLSF;

    #endregion
  }


}
