#region File Information
//===============================================================================
// Filename: QZSSMeasSet.cs
//--------------------------------------------------------------------------------
// QZSS measurements at one point in time, including all visible SVs.
//===============================================================================
#endregion

using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using IXMETRA;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
  #region IQZSSMeasSet implementation
  /// <summary>
  /// QZSS measurements at one point in time, including all visible SVs.
  /// </summary>
  public class QZSSMeasSet : IQZSSMeasSet
  {
    #region Fields
    /// <summary>
    /// The four lists below are indexes of the measurements inside sv, grouped by band. They are
    /// rebuilt by AssertMeasLists or extended by InternalAddToList, and they are never copied or
    /// serialized on their own.
    /// </summary>
    private GPSTime when;
    private QZSSMeasSVList sv;
    private QZSSMeasList measCA;  // all C/A pseudorange measurements
    private QZSSMeasList measL1;  // all L1 measurements
    private QZSSMeasList measL2;  // all L2 measurements
    private QZSSMeasList measAll; //all measurements
    #endregion

    #region IRegularClass constructors
    public QZSSMeasSet()
    {
      Init();
    }

    public QZSSMeasSet( IQZSSMeasSet set )
    {
      Init();
      Copy(set);
    }

    public void Init()
    {
      when = new GPSTime();
      sv = new QZSSMeasSVList();
      measCA = new QZSSMeasList();
      measL1 = new QZSSMeasList();
      measL2 = new QZSSMeasList();
      measAll = new QZSSMeasList();
    }
    #endregion

    public void Reset()
    {
      ResetSVs();
      // The satellites are cleared first, then the time is set to GPSTime.Zero, then the band
      // lists are emptied so they match the empty satellite list.
      when = GPSTime.Zero;
      ClearMeasLists();
    }

    public void Copy( IQZSSMeasSet set )
    {
      // Only the time and the satellites are copied across. The band lists are then rebuilt from
      // the copied satellites rather than taken from the source.
      when.Copy( set.GPSTime );
      sv.Copy( set.SV );
      AssertMeasLists();
    }

    void IRegularClass<IConstellation>.Copy(IConstellation constellation)
    {
      // Only an IQZSSMeasSet is accepted. Any other IConstellation throws
      // InvalidOperationException.
      IQZSSMeasSet iSet = constellation as IQZSSMeasSet;
      if (iSet != null)
      {
        this.Copy(iSet);
      }
      else
      {  
        throw new InvalidOperationException("Cannot copy a QZSSMeasSet from a IConstellation");
      }
    }

    public IQZSSMeasSet Clone()
    {
      return new QZSSMeasSet(this);
    }

    IConstellation IRegularClass<IConstellation>.Clone()
    {
      return new QZSSMeasSet(this);
    }

    object ICloneable.Clone() { return this.Clone(); }

    public void SetToDefault() { Reset(); }

    public IQZSSMeasSet CreateDefault() { return new QZSSMeasSet(); }
    IConstellation IRegularClass<IConstellation>.CreateDefault() { return new QZSSMeasSet(); }

    public int BytesRequired {
      // The size matches the WriteTo layout: an int week, a double seconds value, then the
      // satellite list.
      get { return sizeof(int) + sizeof(double) + sv.BytesRequired; } }

    public bool Decode( Bytes bytes )
    {
      Stream stream = new BytesReader( bytes );
      OrderedBinaryReader reader = new OrderedBinaryReader( stream, ByteOrder.PC );
      return this.ReadFrom(reader);
    }

    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      bytes.Capacity = this.BytesRequired;
      Stream stream = new BytesWriter( bytes );
      OrderedBinaryWriter writer = new OrderedBinaryWriter( stream, ByteOrder.PC );
      this.WriteTo(writer);
      return bytes;
    }

    public void WriteTo( BinaryWriter writer )
    {
      writer.Write( this.when.Week );
      // Seconds are written as an 8-byte double. ReadFrom reads the int week and then the double,
      // in the same order.
      writer.Write( (double)this.when.Seconds );
      sv.WriteTo( writer );
    }

    public bool ReadFrom( BinaryReader reader )
    {
      try
      {
        // Parsing goes into a fresh set, so a failed read or an exception leaves this set
        // unchanged.
        QZSSMeasSet newValue = new QZSSMeasSet();
        int week = reader.ReadInt32();
        double seconds = reader.ReadDouble();
        newValue.when = new GPSTime( week, seconds );
        if (!newValue.sv.ReadFrom(reader))
        {
          return false;
        }
        newValue.AssertMeasLists();
        Copy( newValue );
        return true;
      }
    catch (Exception )
      {
        return false;
      }
    }

    #region IGPSMeasSet Functions

    public IEnumerator<IQZSSMeasSV> GetEnumerator()
    {
      return sv.GetEnumerator();
    }

    /// <summary>
    /// Only the QZSS accessor returns data. The other constellations always return null.
    /// </summary>
    public IGPSSVInfoSet GPS { get { return null; } }
    public IGlonassSVInfoSet Glonass { get { return null; } }
    public IGalileoSVInfoSet Galileo { get { return null; } }
    public IBeidouSVInfoSet Beidou { get { return null; } }
    public IQZSSSVInfoSet QZSS { get { return sv; } }
    public SVInfoSet<int> Other { get { return null; } }

    public int NmrSV { get { return sv.NmrSV; } }
    public IQZSSMeasSV GetSV(int i) { return sv[i]; }
    public ISVInfo<PRN> this[int i] { get { return sv[i]; } }
    public GPSTime Time { get { return when; } }

    public void SetTime( GPSTime _when )
    {
      when = _when;
      }

    public void ResetSVs()
    {
      sv.Clear();
    }

    public void UpdateMeasSet( IQZSSMeasSet newMeasSet )
    {
      // An update is a full copy, which replaces the time, the satellites and the band lists.
      Copy(newMeasSet);
    }

    public bool HasMeas()
    {
      // This counts measAll, so it only sees measurements that have gone through InternalAddToList
      // or a rebuild.
      return (measAll.Count > 0);
    }

    public void Clear()
    {
      Reset();
    }

    public void AddSV(PRN prn)
    {
      sv.AddSV(prn);
    }

    public void AddSV(PRN prn, SAngle elev, SAngle azi)
    {
      sv.AddSV(prn, elev, azi);
    }

    public QZSSMeas AddMeas(PRN prn, GPSFreqy freqy)
    {
      // A measurement with a null PRN or a null frequency is rejected, and null is returned
      // instead.
      if (prn.IsNull || freqy.IsNull)
      {
        return null;
      }
      QZSSMeas meas = new QZSSMeas(prn, freqy);
      InternalAddMeas(meas);
      return meas;
    }

    public void AddMeas(IQZSSMeas iMeas)
    {
      if (iMeas.PRN.IsNull || iMeas.Freqy.IsNull)
      {
        return;
      }
      // The object stored is a new QZSSMeas built from iMeas, not iMeas itself.
      QZSSMeas meas = new QZSSMeas(iMeas);
      InternalAddMeas(meas);
    }

    private void ClearMeasLists()
    {
      measCA.Clear();
      measL1.Clear();
      measL2.Clear();
      measAll.Clear();
    }

    public void AssertMeasLists()
    {
      // The lists are cleared before the rebuild so entries are not repeated. The foreach casts
      // throw if a satellite or measurement is not of the concrete QZSS type.
      ClearMeasLists();
      foreach (QZSSMeasSV sv in sv)
      {
        foreach (QZSSMeas meas in sv)
        {
          InternalAddToList(meas);
        }
      }
    }

    private void InternalAddToList(QZSSMeas meas)
    {
      // These are separate if statements rather than an else-if chain. Every measurement lands in
      // measAll, plus any band list whose GPSFreqy it equals. A measurement on some other
      // frequency appears only in measAll.
      if (meas.Freqy == GPSFreqy.CA)
      {
              measCA.AddMeas(meas );
      }
      if (meas.Freqy == GPSFreqy.L1)
      {
        measL1.AddMeas(meas);
      }
      if (meas.Freqy == GPSFreqy.L2)
      {
        measL2.AddMeas(meas);
      }
      measAll.AddMeas(meas);
    }

    private void InternalAddMeas(QZSSMeas meas)
    {
      // The satellite list is updated and the new entry is appended to the band lists directly,
      // without a full rebuild.
      sv.AddMeas(meas);
            InternalAddToList(meas);
    }

    /// <summary>
    /// Measurements created here go into sv, then the band lists are rebuilt.
    /// </summary>
    public QZSSMeas AddFreq(PRN prn, GPSFreqy freq)
    {
      // The lists are rebuilt in full because AddFreq may return a measurement that is already
      // stored. Appending that measurement could put it in the lists a second time.
      QZSSMeas meas = sv.AddFreq(prn, freq);
      AssertMeasLists();
      return meas;
    }

    public bool HasCA { get { return (measCA.Count > 0); } }
    public bool HasL1 { get { return (measL1.Count > 0); } }
    public bool HasL2 { get { return (measL2.Count > 0); } }
    public IQZSSMeasList CA { get { return measCA; } }
    public IQZSSMeasList L1 { get { return measL1; } }
    public IQZSSMeasList L2 { get { return measL2; } }
    public IQZSSMeasList All { get { return measAll; } }
    public GPSTime GPSTime { get { return when; } }
    public IQZSSMeasSVList SV { get { return sv; } }

    #endregion 

    public override string ToString()
    {
      // The output is "SV (n):" followed by each satellite's PRN in list order, separated by
      // spaces.
      StringBuilder toReturn = new StringBuilder(String.Format( "SV ({0}):" , sv.NmrSV ) );
      foreach (QZSSMeasSV item in sv)
      {
        toReturn.Append( " " + item.PRN );
      }
      return toReturn.ToString();
    }
  };
  #endregion

  #region IQZSSMeasSet functions
  #endregion
}
