#region File Information
//===============================================================================
// Filename: QZSSMeasSV.cs
//--------------------------------------------------------------------------------
// QZSS SV class containing position plus measurements for one SV in a QZSS Measurement Set
//===============================================================================
#endregion

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
  #region IQZSSMeasSV implemenation
  /// <summary>
  /// One satellite's measurement list, its elevation and azimuth info, and a used flag. The ca, l1
  /// and l2 fields are shortcuts into the list. Every method that changes the list either rebuilds
  /// them through AssertFrequency or, in Reset, sets them back to the QZSSMeas defaults.
  /// </summary>
  public class QZSSMeasSV : IQZSSMeasSV
  {
    #region Fields
    private PRN prn;
    private QZSSMeasList meas;
    private QZSSMeasSVInfo info;
    /// <summary>
    /// Neither Init nor Reset sets this. Only Copy and the IsUsed setter change it.
    /// </summary>
    private bool isUsed;

    /// <summary>
    /// Each of these points at the list's entry for its band, or at the matching QZSSMeas default
    /// object when the list has no entry for that band.
    /// </summary>
    private IQZSSMeas ca;
    private IQZSSMeas l1;
    private IQZSSMeas l2;
    #endregion

    #region IRegularClass constructors
    // ================IRegularClass constructors================

    public QZSSMeasSV() : this(PRN.Null)
    {
    }

    public QZSSMeasSV(PRN _prn)
    {
      // Init sets prn to PRN.Null, so the given PRN has to be assigned after it.
      Init();
      prn = _prn;
    }

    public QZSSMeasSV(PRN _prn, SAngle elev, SAngle azi)
    {
      Init();
      prn = _prn;
      SetInfo(elev, azi);
    }

    public QZSSMeasSV(QZSSMeasSV measSet)
    {
      Init();
      // Copy fills the meas and info instances that Init has just created, so Init must run first.
      Copy(measSet);
    }

    private void Init()
    {
      prn = PRN.Null;
      meas = new QZSSMeasList();
      info = new QZSSMeasSVInfo();
      ca = QZSSMeas.DefaultCA;
      l1 = QZSSMeas.DefaultL1;
      l2 = QZSSMeas.DefaultL2;
    }

    public void Reset()
    {
      prn = PRN.Null;
      meas.Clear();
      info.SetToDefault();
      ca = QZSSMeas.DefaultCA;
      l1 = QZSSMeas.DefaultL1;
      l2 = QZSSMeas.DefaultL2;
    }

    public static QZSSMeasSV Create() { return new QZSSMeasSV(PRN.Null); }

    // ========IQZSSMeasSV (and hence IRegularClass<IQZSSMeasSV>)============
    public void Copy( IQZSSMeasSV toCopy )
    {
      // The other object's data is copied into this object's own meas and info through their Copy
      // methods, and the references themselves are not replaced. The shortcuts are then rebuilt so
      // that they point into this object's list.
      prn = toCopy.PRN;
      meas.Copy( toCopy.Meas );
      info.Copy( toCopy.Info );
      isUsed = toCopy.IsUsed;

      AssertFrequency();
    }

    /// <summary>
    /// The cast throws InvalidCastException when the argument does not also implement IQZSSMeasSV.
    /// </summary>
    void IRegularClass<IQZSSSVInfo>.Copy(IQZSSSVInfo toCopy) { Copy((IQZSSMeasSV)toCopy); }
    void IRegularClass<ISVInfo<PRN>>.Copy(ISVInfo<PRN> toCopy) { Copy((IQZSSMeasSV)toCopy); }

    public IQZSSMeasSV Clone() { return new QZSSMeasSV(this);  }
    IQZSSSVInfo IRegularClass<IQZSSSVInfo>.Clone() { return new QZSSMeasSV(this);  }
    ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.Clone() { return new QZSSMeasSV(this);  }

    object ICloneable.Clone() { return this.Clone(); }

    public void SetToDefault() { Reset(); }

    public IQZSSMeasSV CreateDefault() { return new QZSSMeasSV(PRN.Null); }
    IQZSSSVInfo IRegularClass<IQZSSSVInfo>.CreateDefault() { return new QZSSMeasSV(PRN.Null); }
    ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.CreateDefault() { return new QZSSMeasSV(PRN.Null); }
    #endregion

    #region IFlattenable Members

    /// <summary>
    /// The size matches the WriteTo layout: one byte for the PRN, then the info, then the
    /// measurement list.
    /// </summary>
    public int BytesRequired {
    get {
      int toReturn = sizeof(byte);
      toReturn += info.BytesRequired;
      toReturn += meas.BytesRequired;
      return toReturn;
      } }

    public void WriteTo(BinaryWriter writer)
    {
      // The byte cast keeps only the low 8 bits of the PRN value. ReadFrom rejects any value above
      // 32 when reading it back.
      writer.Write((byte)prn.Value);
      info.WriteTo(writer);
      meas.WriteTo(writer);
    }

    public bool ReadFrom(BinaryReader reader)
    {
      try
      {
        // Parsing goes into a fresh object, so a failed read or an exception leaves this instance
        // unchanged. Only a complete read is copied in, at the end.
        QZSSMeasSV newValue = new QZSSMeasSV(PRN.Null);
        newValue.prn = new PRN(reader.ReadByte());
        if (newValue.prn.Value > 32)
        {
          return false;
        }
        if (!newValue.info.ReadFrom(reader)) return false;
        if (!newValue.meas.ReadFrom(reader)) return false;
        // Each decoded measurement is stamped with the PRN read above. An element that is not a
        // QZSSMeas throws in this cast, and the catch then returns false.
        foreach (QZSSMeas nextMeas in newValue.meas)
        {
          nextMeas.PRN = newValue.prn;
        }
        newValue.AssertFrequency();
        this.Copy( newValue );
        return true;
      }
      catch (Exception )
      {
        return false;
      }
    }

    public bool Decode(Bytes bytes)
    {
      // The bytes are read in PC byte order, the same order Encode writes.
      Stream stream = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
      return this.ReadFrom(reader);
    }

    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      // The capacity is set to BytesRequired beforehand, so the buffer is sized for the whole
      // record before writing starts.
      bytes.Capacity = this.BytesRequired;
      Stream stream = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
      this.WriteTo(writer);
      return bytes;
    }

    #endregion

    public IEnumerator<IQZSSMeas> GetEnumerator()
    {
      return meas.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return meas.GetEnumerator();
    }

    /// <summary>
    /// The measurement takes this satellite's PRN, whatever it carried before. The shortcuts are
    /// then rebuilt from the list, so they point at the stored entries.
    /// </summary>
    public void AddMeas( QZSSMeas toAdd )
    {
      toAdd.PRN = prn;
      meas.AddMeas( toAdd );
      AssertFrequency();
    }

    public void UpdateMeas( IQZSSMeasSV sv )
    {
      // Valid info already held here is kept. The incoming info is taken only when ours is invalid
      // and theirs is valid. The measurements, by contrast, are always replaced as a whole.
      if (!info.IsValid)
      {
        if (sv.Info.IsValid)
        {
          info.Copy( sv.Info );
        }
      }
      meas.Copy( sv.Meas );
      AssertFrequency();
    }

    public void ResetMeas()
    {
      meas.Clear();
      AssertFrequency();
    }

    public void ResetInfo()
    {
      info.Reset();
    }

    public void SetInfo( SAngle elev, SAngle azi )
    {
      info.Set( elev, azi );
    }

    public bool CalcIonoDelay(ref QValue delay)
    {
      return CalcIonoDelay(ref delay, true, false);
    }

    public bool CalcIonoDelay(ref QValue delay, bool useSmooth, bool useCA)
    {
      // When useCA is true, C/A is paired with L2 instead of L1. Both bands must be present, and
      // both must have the chosen kind of range (smoothed or raw). Otherwise the method returns
      // false and delay is left untouched.
      IQZSSMeas f1 = FindFreqy(useCA ? GPSFreqy.CA : GPSFreqy.L1);
      IQZSSMeas f2 = FindFreqy(GPSFreqy.L2);
      if (f1 == null || f2 == null)
      {
        return false;
      }

      QValue range1 = QValue.Default;
      QValue range2 = QValue.Default;
      if (useSmooth)
      {
        if (!f1.HasSmoothRange || !f2.HasSmoothRange)
        {
          return false;
        }
        range1 = f1.SmoothRange;
        range2 = f2.SmoothRange;
      }
      else
      {
        if (!f1.HasRange || !f2.HasRange)
	{
          return false;
        }
        range1 = f1.Range;
        range2 = f2.Range;
    };

      // This combines the two ranges with the GPSFreqy Gamma constants. The delay is range1 minus
      // that combination. The one-argument overload uses smoothed L1 and L2 ranges.
      QValue iono2 = GPSFreqy.GammaDivisor * (range2 - GPSFreqy.Gamma * range1 );;

      delay = range1-iono2;
      return true;
    }

    public IQZSSMeas FindFreqy( GPSFreqy freqy )
    {
    // This is a linear scan that compares Freq values, so the first entry in list order with a
    // matching frequency wins. It returns null when there is no match.
    for( int nmr=NmrMeas, i=0; i<nmr; i++ )
    {
      if( meas[i].Freqy.Freq == freqy.Freq )
      {
        return meas[i];
      }
    }
      return null;
  } 

  public QZSSMeas ObtainFreq(GPSFreqy freq)
  {
    // The `as` cast yields null if the entry found is an IQZSSMeas that is not a QZSSMeas. A new
    // entry goes through AddMeas, which stamps it with this PRN and rebuilds the shortcuts.
    IQZSSMeas measure = FindFreqy(freq);
    if ( measure != null)
    {
      return measure as QZSSMeas;
    };

    QZSSMeas meas = new QZSSMeas(freq);
    AddMeas(meas);
    return meas;
  }


    private void AssertFrequency()
    {
      // The shortcuts are reset first, so a band that has left the list falls back to its default.
      // During the scan a later entry of the same band overwrites an earlier one, so the last
      // entry wins.
      ca = QZSSMeas.DefaultCA;
      l1 = QZSSMeas.DefaultL1;
      l2 = QZSSMeas.DefaultL2;
      foreach ( QZSSMeas meas in meas )
      {
        CheckFreqy(meas);
      };
    }

    private void CheckFreqy(IQZSSMeas measure)
    {
      // Entries whose frequency is none of the three bands are ignored for the shortcuts.
      if ( measure.Freqy == GPSFreqy.CA )
      {
        ca = measure;
      }
      else if ( measure.Freqy == GPSFreqy.L1 )
      {
        l1 = measure;
      }
      else if ( measure.Freqy == GPSFreqy.L2 )
      {
        l2 = measure;
      }
    }

    public int Count
    {
      get { return meas.NmrMeas; }
    }

    public int NmrMeas { get { return meas.NmrMeas; } }
    public IQZSSMeas GetMeas(int i) { return meas[i]; }
    public IQZSSMeas this[int i] { get { return meas[i]; } }

    public PRN Ident { get { return prn; } }

    public PRN PRN { get { return prn; } }

    public QZSSMeasSVInfo Info { get { return info; } }
    public bool HasInfo { get { return info.IsValid; } }

    public SAngle Elev { get { return info.Elev; } }
    public SAngle Azi { get { return info.Azi; } }

    public IQZSSMeasList Meas { get { return meas; } }
    public IQZSSMeas CA { get { return ca; } }
    public IQZSSMeas L1 { get { return l1; } }
    public IQZSSMeas L2 { get { return l2; } }

    #region ISVInfo implementation
    public bool IsTracked { get { return HasSNR; } }

    public bool IsUsed
    {
      get
      {
        return isUsed;
      }

      set
      {
        isUsed = value;
      }
    }

    public bool HasPosition { get { return Info.IsValid; } }
    /// <summary>
    /// The SNR values come from the C/A shortcut. IsTracked depends on this, so a satellite with
    /// only L1 or L2 entries reports as not tracked.
    /// </summary>
    public bool HasSNR { get { return (!ca.IsNull && ca.HasSNR); } }
    public bool HasSNRL2 { get { return (!l2.IsNull && l2.HasSNR); } }
    /// <summary>
    /// These three flags always return false, and StatusDesc is always empty.
    /// </summary>
    public bool BelowMask { get { return false; } }
    public bool Unhealthy { get { return false; } }
    public bool Disabled { get { return false; } }
    public bool HasCA { get { return !ca.IsNull; } }
    public bool HasL1 { get { return !l1.IsNull; } }
    public bool HasL2 { get { return !l2.IsNull; } }
    public double SNR { get { return ca.SNR; } }
    public double SNR_L2 { get { return l2.SNR; } }
    public string StatusDesc { get { return string.Empty; } }

    #endregion
  }
  #endregion

  #region IQZSSMeasSV functions
  #endregion
}
