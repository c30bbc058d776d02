/*
 * Decodes a range message into a list of per-satellite observation records and converts them into
 * GPS or GLONASS measurement sets. SetFrom first clears the list and rejects query messages and
 * messages of another type. It then takes the week and time of week from the header and reads a
 * 32-bit count followed by that many fixed-layout records. Each record is kept in an SV wrapper,
 * whose FindFreq overloads decode the signal from bit fields of the tracking status word.
 * GetMeasSet and GetGlonassMeasSet walk the list and call the private Set overloads, which share
 * the isL1Primary field between calls.
 */
using System;
using System.Collections.Generic;

using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  public class Range : RangeInfo, IWelterexInfo
  {
    #region Types and Structures

    public static string type = "Range";
    public static int Ident = 43;                   // Message ID, dec 43

    // flags: not available on Vega and GPS-702
    public struct sTrackedSV // Working Vega structure
    {
      public TypeHolder<Int16> prnSlot;
      public TypeHolder<Int16> gloFreq;

      public TypeHolder<Double> psr;
      public TypeHolder<Single> psrStd;

      public TypeHolder<Double> adr;
      public TypeHolder<Single> adrStd;

      public TypeHolder<Single> dopp;
      public TypeHolder<Single> cNo;
      public TypeHolder<Single> lockTime;

      public UInt32 chTrkStat;

      /// <summary>
      /// Called at the start of SetFrom, so a record that fails partway holds zeros rather than
      /// values from an earlier read.
      /// </summary>
      public void Reset()
      {
        prnSlot = (Int16)0;
        gloFreq = (Int16)0;
        
        psr = 0.0;
        psrStd = (Single)0.0;

        adr = 0.0;
        adrStd = (Single)0.0;
        
        dopp = (Single)0.0;
        cNo = (Single)0.0;
        lockTime = (Single)0.0;
        
        chTrkStat = (UInt32)0;
      }

      /// <summary>
      /// Reads one record of 2+2+8+4+8+4+4+4+4+4 = 44 bytes in this exact order; any read exception
      /// gives false.
      /// </summary>
      public bool SetFrom(OrderedBinaryReader reader)
      {
        Reset();

        try
        {
          prnSlot = reader.ReadShort();
          gloFreq = reader.ReadShort();

          psr = reader.ReadDouble();
          psrStd = reader.ReadSingle();

          adr = reader.ReadDouble();
          adrStd = reader.ReadSingle();

          dopp = reader.ReadSingle();
          cNo = reader.ReadSingle();
          lockTime = reader.ReadSingle();

          chTrkStat = reader.ReadULong();
        }
        catch (Exception)
        {
          return false;
        }

        return true;
      }

    }

    // This class is only used to provide mapping functions, enumerators, etc...
    public class SV 
    {
      #region Data

      /// <summary>
      /// A struct held by value, so each SV owns its own copy of the record.
      /// </summary>
      public sTrackedSV local;

      #endregion

      #region Construction

      public SV()
      {

      }

      #endregion

      public virtual bool SetFrom(OrderedBinaryReader reader)
      {
        try
        {
          // The struct's SetFrom already catches reader exceptions, so the catch below only guards
          // the call itself.
          if (!local.SetFrom(reader)) { return false; }
        }
        catch
        {
          return false;
        }

        return true;
      }

      public SignalType FindFreq(GPSFreqy freq)
      {
 
        // Bits 16-18 of chTrkStat select the satellite system: zero is GPS here, and 0x00010000 is
        // GLONASS in the other overload.
        if ( ( local.chTrkStat & 0x00070000 ) == 0x00000000 /* GPS */ )
        {
 
          // Bits 21-25 give the signal code: for chTrkStat 0x00A00000 the masked value divided by
          // 0x00200000 is 5, which returns GPSL2P.
          switch ((local.chTrkStat & 0x03E00000) / 0x00200000)
          {
            case 0x00: // L1C/A
              return SignalType.GPSL1CA;
            case 0x05: // L2P(Y)
              return SignalType.GPSL2P;
            case 0x09: // L2C(M)
              return SignalType.GPSL2P;
            case 0x0E: // L5
              return SignalType.GPSL5;
            case 0x11: // L1C
              return SignalType.GPSL2C;
            default:
              return SignalType.UNKNOWN;
          }
        }

        return SignalType.UNKNOWN;
      }

      public SignalType FindFreq(GlonassFrequency freq)
      {

        if ( ( local.chTrkStat & 0x00070000 ) == 0x00010000 /* GLONASS */ )
        {

          switch ((local.chTrkStat & 0x03E00000) / 0x00200000)
          {
            case 0x00:
              return SignalType.GLOL1CA;
            case 0x01:
              return SignalType.GLOL2CA;
            case 0x05:
              return SignalType.GLOL2P;
            default:
              return SignalType.UNKNOWN;
          }
        }

        return SignalType.UNKNOWN;
      }

    }

    #endregion

    #region Construction

    /// <summary>
    /// The list is created before Zero because Zero only clears it.
    /// </summary>
    public Range() : base(Range.type) 
    {
      this.sv = new List<SV>();
      Zero();
    }

    public void Zero()
    {
      sv.Clear();
    }

    #endregion

    public virtual bool SetFrom(Message message)
    {
      // Clearing first means every rejected or failed message leaves an empty list, not the
      // previous message's records.
      Zero();

      //
      // Reject invalid messages
      //

      if (message.IsQuery)       { return false; }
      if (message.GetType() != Range.type) { return false; }

      //
      // Just to be tidy track things that went wrong
      //

      bool ok = true;

      try
      {
        OrderedBinaryReader reader = message.Reader;

        //
        // Range message contains list of pseudorange measurements
        //

        #region Get radio observables

        // Save Time Stamp
        When = message.When;
        // The header week and millisecond time of week feed the GPS property, which time-stamps
        // both measurement sets.
        wnc = message.wnc;
        tow = message.tow;

        // Record count; one 44-byte record follows for each observation.
        obs = reader.ReadULong();
        for (int i = 0; i < obs; i++)
        {
          SV svStat = new SV();

          if (svStat.SetFrom(reader))
          {
            sv.Add(svStat);
          }
          else
          {
            // One bad record discards the whole message, including the records already added.
            Zero();

            return false;
          }
        }

        #endregion

      }
      catch (Exception)
      {
        ok = false;
      }

      if (!ok) { Zero(); }

      return ok;
    }

    public IGPSMeasSet GetMeasSet()
    {
      GPSMeasSet gpsMeasSet = new GPSMeasSet();

      if (!GetMeasSet(gpsMeasSet))
      {
        return null;
      }

      return gpsMeasSet;
    }

    public bool GetMeasSet(GPSMeasSet measSet)
    {
      // The set takes its time from the header values, and ResetSVs drops the measurements from an
      // earlier call before the list is refilled.
      measSet.SetTime(GPS);
      measSet.ResetSVs();

      int n = sv.Count;
      for (int i = 0; i < n; i++)
      {
        SV svStat = sv[i];

        PRN prn = new PRN((short)svStat.local.prnSlot);

        // Records whose number fails the PRN check are skipped; the GLONASS path makes no such
        // check here and leaves slot validation to Set.
        if (prn.IsValid)
        {
          Set(measSet, svStat);
        }
      }

      return true;
    }

    public IGlonassMeasSet GetGlonassMeasSet()
    {
      GlonassMeasSet gpsMeasSet = new GlonassMeasSet();

      if (!GetGlonassMeasSet(gpsMeasSet))
      {
        return null;
      }

      return gpsMeasSet;
    }

    public bool GetGlonassMeasSet(GlonassMeasSet measSet)
    {
      measSet.SetTime(GPS);
      measSet.ResetSVs();

      int n = sv.Count;
      for (int i = 0; i < n; i++)
      {
        SV svStat = sv[i];
        
        Set(measSet, svStat);
      }

      return true;
    }

    #region Properties

    /// <summary>
    /// Converts milliseconds to seconds: tow 345600000 gives 345600.0 s in week wnc.
    /// </summary>
    public GPSTime GPS { get { return new GPSTime(wnc, tow * 0.001); } }

    #endregion

    #region Private Method(s)

    /// <summary>
    /// Overwritten at the start of every Set call from bit 27 of chTrkStat, so it carries nothing
    /// from one record to the next.
    /// </summary>
    bool isL1Primary = false;

    private bool Set(GPSMeasSet measSet, SV s)
    {
      PRN prn = new PRN((short)s.local.prnSlot);

      // Bit 27 (0x08000000) set sends the record down the L1 C/A path; otherwise it is tried as
      // L2.
      if ( ( s.local.chTrkStat & 0x08000000 ) == 0x08000000 ) { isL1Primary = true; }
      else { isL1Primary = false; }

      if ( isL1Primary ) // Primary L1
      {
        SignalType freqCA = s.FindFreq(GPSFreqy.CA);
        if (freqCA != SignalType.UNKNOWN)
        {
          GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.CA);

          // The float is compared with 255.0; that value leaves the SNR unset on the measurement.
          if (s.local.cNo != 0xFF) { meas.SetSNR(s.local.cNo); }
          if (s.local.lockTime != 0xFF)
          {
            meas.SetLockTime(s.local.lockTime);
            // A lock time of exactly zero marks the start of a new track; any other value
            // continues the existing one.
            meas.SetCycleSlip(((Single)s.local.lockTime == 0.0f) ? CycleSlip.Start : CycleSlip.Continue);
          }
        }
      }
      else
      {
        SignalType freqL2 = s.FindFreq(GPSFreqy.L2);
        if (freqL2 != SignalType.UNKNOWN && !isL1Primary)
        {
          GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.L2);

          if (s.local.cNo != 0xFF) { meas.SetSNR(s.local.cNo); }
          if (s.local.lockTime != 0xFF)
          {
            meas.SetLockTime(s.local.lockTime);
            meas.SetCycleSlip(((Single)s.local.lockTime == 0.0f) ? CycleSlip.Start : CycleSlip.Continue);
          }
        }
      }

      return true;
    }

    private bool Set(GlonassMeasSet measSet, SV s)
    {
      // Record numbers are offset by 37 for GLONASS, so prnSlot 38 gives slot 1; a slot that fails
      // IsValid returns false.
      Slot slot = new Slot((short)s.local.prnSlot - 37);
      if ( !slot.IsValid() ) { return false; }

      if ( (s.local.chTrkStat & 0x08000000) == 0x08000000 ) { isL1Primary = true; }
      else { isL1Primary = false; }

      // The raw value of bits 21-25 is cast straight to SignalType, so the switch matches only
      // where those members' numeric values equal the bit codes.
      SignalType freqMask= (SignalType)((s.local.chTrkStat & 0x03E00000) >> 21);
      // Masks bits 4-9 and shifts right by 5: low bits 0x1E0 give 15, and this number is passed
      // only for L1 C/A measurements.
      int freqNumber = (int)(s.local.chTrkStat & 0x000003f0) >> 5;

      GlonassFrequency glotFreq = null;
      GlonassMeas meas = null;

      switch (freqMask)
      {
        case SignalType.GLOL1CA:
          glotFreq = GlonassFrequency.CA;
          meas = measSet.AddFreq(slot, glotFreq, freqNumber );
          break;

        case SignalType.GLOL1P:
          glotFreq = GlonassFrequency.L1;
          meas = measSet.AddFreq(slot, glotFreq, 0);
          break;

        case SignalType.GLOL2P:
          glotFreq = GlonassFrequency.L2;
          meas = measSet.AddFreq(slot, glotFreq, 0);
          break;

        default:
         return false;
      }

      if ( meas != null && s.local.cNo != 0xFF ) { meas.SetSNR(s.local.cNo); }
      if ( meas != null ) { measSet.AddMeas(meas); }

      return true;
    }

    #endregion

    #region Data

    #endregion

    #region Backing Fields

    private int wnc;
    private double tow;
    private uint obs;
    private List<SV> sv;
    #endregion

  }


}
