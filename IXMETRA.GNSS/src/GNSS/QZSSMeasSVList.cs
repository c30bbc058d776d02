#region File Information
//===============================================================================
// Filename: QZSSMeasSVList.cs
//--------------------------------------------------------------------------------
// List of QZSSMeasSV objects.
//===============================================================================
#endregion

using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using IXMETRA;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
  #region IQZSSMeasSVList implementation
  /// <summary>
  /// List of QZSSMeasSV objects.
  /// </summary>
  public class QZSSMeasSVList : IQZSSMeasSVList
  {
    #region Fields
    /// <summary>
    /// ObtainSV inserts satellites in ascending PRN order, which holds only if the list already
    /// follows that order. Copy and ReadFrom keep whatever order they are given.
    /// </summary>
    private RegularList<IQZSSMeasSV> sv;
    #endregion

    #region IRegularClass constructors
    //================IRegularClass constructors================
    public QZSSMeasSVList()
    {
      Init();
    }

    public QZSSMeasSVList(IQZSSMeasSVList svList)
    {
      Init();
      Copy(svList);
    }

    private void Init()
    {
      // The creator passed to RegularList is QZSSMeasSV.Create, which builds a satellite with a
      // null PRN.
      sv = new RegularList<IQZSSMeasSV>( new Creator<IQZSSMeasSV>( IXMETRA.GNSS.QZSSMeasSV.Create ) );
    }
    #endregion

    #region IGPSMeasSV Reset Functions
    public void Reset()
    {
      ResetSVs();
    }

    public void ResetSVs()
    {
      sv.Clear();
    }

    public void Clear()
    {
      sv.Clear();
    }

    public IQZSSMeasSVList CreateDefault()
    {
      return new QZSSMeasSVList();
    }
    IQZSSSVInfoSet IRegularClass<IQZSSSVInfoSet>.CreateDefault() { return CreateDefault(); }

    public void SetToDefault() { Reset(); }
    #endregion

    #region IGPSMeasSV Copy Constructor

    public IQZSSMeasSVList Clone()
    {
      return new QZSSMeasSVList(this);
    }

    IQZSSSVInfoSet IRegularClass<IQZSSSVInfoSet>.Clone() { return new QZSSMeasSVList(this); }
    object ICloneable.Clone() { return this.Clone(); }


    public void Copy(IQZSSMeasSVList svList)
    {
      sv.Copy(svList);
    }
    void IRegularClass<IQZSSSVInfoSet>.Copy(IQZSSSVInfoSet infoSet) 
    {
      // The cast throws InvalidCastException when infoSet is not an IQZSSMeasSVList.
      IQZSSMeasSVList svList = (IQZSSMeasSVList)infoSet;
      sv.Copy(svList); 
    }
    #endregion

    #region IFlattenable Members

    public int BytesRequired {
      get {
        return sv.BytesRequired;
      } }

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

    public bool ReadFrom( BinaryReader reader )
    {
      try
      {
        // Reading into a fresh list means a failed read leaves this list unchanged. Only a
        // complete read is copied in.
        QZSSMeasSVList newValue = new QZSSMeasSVList();
        if (!newValue.sv.ReadFrom(reader))
        {
          return false;
        }
        this.Copy(newValue);
        return true;
      }
      catch (Exception )
      {
        return false;
      }
    }

    public void WriteTo( BinaryWriter writer )
    {
      sv.WriteTo( writer );
    }

    #endregion

    #region IGPSMeasSVList Functions

    IEnumerator<IQZSSSVInfo> IEnumerable<IQZSSSVInfo>.GetEnumerator()
    {
      // Each satellite is yielded under its IQZSSSVInfo interface.
      foreach( IQZSSMeasSV item in sv )
      {
        yield return item;
      }
    }

    public IEnumerator<IQZSSMeasSV> GetEnumerator()
    {
      return sv.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return sv.GetEnumerator();
    }

    public IQZSSSVInfo GetSV(int i)
    {
      return sv[i];
    }

    public int Count { get { return sv.Count; } }
    public int NmrSV { get { return sv.Count; } }

    public int Find( PRN prn )
    {
      // This is a linear scan for the first satellite with an equal PRN. It returns -1 when there
      // is none.
      for( int nmr=Count, i=0; i<nmr; i++ )
      {
        if( sv[i].PRN == prn )
        {
          return i;
        }
      }
      return -1;
    }

    public IQZSSMeasSV this[int i] { get { return sv[i]; } }

    public QZSSMeasSV ObtainSV(PRN prn)
    {
      for (int nmr = sv.Count, i = 0; i < nmr; i++)
      {
        // The method walks the list in order. A Compare result of 0 returns the existing
        // satellite. A negative result inserts a new satellite before item i. Running off the end
        // appends one. For example, with PRNs 3 and 5 stored, asking for 4 compares positive
        // against 3 and negative against 5, so the new satellite goes in at index 1. The cast
        // throws if the stored element is not a QZSSMeasSV.
        int test = prn.Compare(sv[i].PRN);
        if (test == 0)
        {
          return (QZSSMeasSV)sv[i];
        }
        else if (test < 0)
        {
          QZSSMeasSV newSV = new QZSSMeasSV(prn);
          sv.Insert(i, newSV);
          return newSV;
        }
      }
      QZSSMeasSV svNew = new QZSSMeasSV(prn);
      sv.Add(svNew);
      return svNew;
    }

    public void AddSV(PRN prn)
    {
      ObtainSV(prn);
    }

    public void AddSV(PRN prn, SAngle elev, SAngle azi)
    {
      // The angles are set on the satellite whether it already existed or was just created, and
      // they overwrite any earlier info.
      QZSSMeasSV newSV = ObtainSV(prn);
      newSV.SetInfo(elev, azi);
    }

    public void AddMeas(QZSSMeas meas)
    {
      // The measurement is routed by its own PRN. The satellite is created if it is missing, and
      // then sets the measurement's PRN to the same value.
      QZSSMeasSV sv = ObtainSV(meas.PRN);
      sv.AddMeas(meas);
    }

    public QZSSMeas AddFreq(PRN prn, GPSFreqy freq)
    {
      // The satellite's existing measurement for this frequency is returned if there is one.
      // Otherwise a new one is created and returned.
      QZSSMeasSV sv = ObtainSV(prn);
      return sv.ObtainFreq(freq);
    }


    #endregion
  }
  #endregion
}
