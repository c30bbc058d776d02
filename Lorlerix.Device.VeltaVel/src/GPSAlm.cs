/*
 * Decodes a binary GPS almanac message into a list of per-satellite records, then turns them into
 * an almanac set. SetFrom clears state and rejects queries and other message types. It takes week
 * and time of week from the message header, then reads a record count and that many fixed-layout
 * records from the payload in PC byte order. GetGPSAlmanac then walks the list and calls Extract
 * once per record. Extract reads the record at the shared cursor idx and advances it, so the two
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
  public class GPSAlm : GPSAlmanacSVInfo, IWelterexInfo
  {
    public static string Type = "GPSAlm";
    public static int Ident = 73;

    public static Message Query = new Message(GPSAlm.Type, true);

    private uint tow;
    private ushort wnc;
    private uint rec;
    private bool isValid;
    public List<SV> sv = new List<SV>();
    private IAlmanacGPSSVSet svs = null;
    /// <summary>
    /// Cursor into sv that Extract reads and advances; Zero and GetGPSAlmanac set it back to 0.
    /// </summary>
    int idx = 0;

    /// <summary>
    /// SetFrom reads the fields in declaration order, so changing the order of reads changes which
    /// payload bytes land in which field.
    /// </summary>
    public struct sAlmanacSV
    {
      public uint prn;
      public uint week;
      public TypeHolder<double> secs;
      public TypeHolder<double> ecc;
      public TypeHolder<double> omegaDot;
      public TypeHolder<double> omega0;
      public TypeHolder<double> omega;
      public TypeHolder<double> m0;
      public TypeHolder<double> aF0;
      public TypeHolder<double> aF1;
      public TypeHolder<double> correctMeanMotion;
      public TypeHolder<double> semiMajAxis;
      public TypeHolder<double> incAngle;
      public uint svCfg;
      public uint healthPRN;
      public uint healthAlm;
      public uint anitSpoof;

      public void Reset()
      {
        this.prn = 0;
        this.week = 0;
        this.secs = 0;
        this.ecc = 0;
        this.omegaDot = 0;
        this.omega0 = 0;
        this.omega = 0;
        this.m0 = 0;
        this.aF0 = 0;
        this.aF1 = 0;
        this.correctMeanMotion = 0;
        this.semiMajAxis = 0;
        this.incAngle = 0;
        this.svCfg = 0;
        this.healthPRN = 0;
        this.healthAlm = 0;
        // anitSpoof resets to 1 where every other field resets to 0.
        this.anitSpoof = 1;
      }

      public bool SetFrom(OrderedBinaryReader reader)
      {
        // A read that throws partway leaves the earlier fields read and the rest at their reset
        // values, and the false return makes the caller drop the record.
        this.Reset(); // Initialize structure.

        try
        {
          this.prn = reader.ReadULong();
          this.week = reader.ReadULong();
          this.secs = reader.ReadDouble();
          this.ecc = reader.ReadDouble();
          this.omegaDot = reader.ReadDouble();
          this.omega0 = reader.ReadDouble();
          this.omega = reader.ReadDouble();
          this.m0 = reader.ReadDouble();
          this.aF0 = reader.ReadDouble();
          this.aF1 = reader.ReadDouble();
          this.correctMeanMotion = reader.ReadDouble();
          this.semiMajAxis = reader.ReadDouble();
          this.incAngle = reader.ReadDouble();
          this.svCfg = reader.ReadULong();
          this.healthPRN = reader.ReadULong();
          this.healthAlm = reader.ReadULong();
          this.anitSpoof = reader.ReadULong();
        }
        catch (Exception)
        {
          return false;
        }

        return true;
      }
    };

    public class SV
    {
      /// <summary>
      /// A struct held by value in a field; calling local.SetFrom through the field updates this
      /// copy in place.
      /// </summary>
      public sAlmanacSV local;

      public SV()
      {
      }

      /// <summary>
      /// local.SetFrom reports failure by its return value, which is passed on here, so this returns
      /// false after a short read.
      /// </summary>
      public virtual bool SetFrom(OrderedBinaryReader reader)
      {
        try
        {
          if (!this.local.SetFrom(reader))
          {
            return false;
          }
        }
        catch (Exception)
        {
          return false;
        }

        return true;
      }
    };

    public GPSAlm()
      : base(GPSAlm.Type)
    {
      this.sv = new List<SV>();
      this.Zero();
    }

    public void Zero()
    {
      this.rec = 0;
      this.isValid = false;
      this.sv.Clear();
      this.idx = 0;
    }

    public virtual bool SetFrom(Message message)
    {
      // Clearing first means a rejected or failed message always leaves an empty list and isValid
      // false.
      this.Zero();

      if (message.IsQuery)
      {
        return false;
      }

      if (message.GetType() != GPSAlm.Type)
      {
        return false;
      }

      this.isValid = true;

      try
      {
        Bytes theAlmanacBytes = message.Data;
        BytesReader theAlmanacStream = new BytesReader(theAlmanacBytes);
        OrderedBinaryReader read = new OrderedBinaryReader(theAlmanacStream, ByteOrder.PC);

        this.When = message.When;
        this.wnc = message.wnc; // get the week number from the message header
        this.tow = message.tow; // get the time of week from the message header
        // Record count; a payload shorter than this many records makes a read fail, and that turns
        // the whole result empty.
        this.rec = read.ReadULong();

        for (int j = 0; j < this.rec; j++)
        {
          SV svInfo = new SV();

          if (svInfo.SetFrom(read))
          {
            sv.Add(svInfo);
          }
          else
          {
            // One bad record discards every record read so far, so the list is either complete or
            // empty.
            this.Zero();
            return false;
          }
        }

      }
      catch (Exception)
      {
        this.Zero();
        return false;
      }

      return this.isValid;
    }

    public override bool Extract(AlmanacGPSSV alm)
    {
      // Precondition: idx must be below sv.Count or the list indexer throws. GetGPSAlmanac keeps
      // this by calling Extract exactly once per entry after rewinding idx.
      PRN prn = new PRN((int)this.sv[idx].local.prn);
      alm.PRN = prn;

      int week = (int)this.sv[idx].local.week;
      alm.ToA = new GPSTime(week, this.sv[idx].local.secs);
      // Issue time comes from the message header, with tow scaled by 0.001; for example, 345600000
      // becomes 345600.0 seconds in week wnc.
      alm.ToI = new GPSTime((int)wnc, ((double)tow) * 0.001);
      alm.Health = (int)this.sv[idx].local.healthAlm;
      alm.Eccent = this.sv[idx].local.ecc;
      // A fixed offset is added to the stored incAngle before conversion, and RootA below is the
      // square root of the stored semiMajAxis.
      alm.I0 = SAngle.FromRadians(0.9424777960769379 + this.sv[idx].local.incAngle);
      alm.RootA = Math.Sqrt(this.sv[idx].local.semiMajAxis);
      alm.OmegaDot = SAngle.FromRadians(this.sv[idx].local.omegaDot);
      alm.Omega0 = SAngle.FromRadians(this.sv[idx].local.omega0);
      alm.Omega = SAngle.FromRadians(this.sv[idx].local.omega);
      alm.M0 = SAngle.FromRadians(this.sv[idx].local.m0);
      alm.Af0 = this.sv[idx].local.aF0;
      alm.Af1 = this.sv[idx].local.aF1;

      idx++;

      return true;
    }

    // ALMANAC OPERATIONS

    public IAlmanacGPSSVSet GetGPSAlmanac()
    {
      this.svs = new AlmanacGPSSVSet();
      // Rewinding idx lets repeated calls rebuild the same set, and each call replaces svs with a
      // new set.
      this.idx = 0;

      foreach (SV svInfo in this.sv)
      {
        AlmanacGPSSV gpsSV = new AlmanacGPSSV();
        this.Extract(gpsSV);
        this.svs.SVs.Add(gpsSV);
      }

      return this.svs;
    }
  }
}
