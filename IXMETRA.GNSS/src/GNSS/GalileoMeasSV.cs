using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
/// <summary>
/// Provides an implementation of the IGalileoMeasSV interface.
/// </summary>
//\[getstart]GalileoMeasSV <<<<<<<<
public class GalileoMeasSV : IGalileoMeasSV
{
  // - data ------------------
  #region Data
  PRN                prn;
  /// <summary>
  /// Measurements of this SV in insertion order; the ca, l1 and l2 fields below only reference
  /// entries of this list, or the GalileoMeas defaults when a frequency is absent.
  /// </summary>
  GalileoMeasList    meas;
  GalileoMeasSVInfo  info;
  bool               isUsed;
  /// <summary>
  /// Never null: when no measurement on the frequency exists these hold the GalileoMeas defaults,
  /// so HasCA, HasSNR and similar test IsNull instead of comparing with null.
  /// </summary>
  IGalileoMeas       ca;
  IGalileoMeas       l1;
  IGalileoMeas       l2;
  #endregion
  // - construction/destruction -----------
  #region Construction/Destruction
  /// <summary>
  /// Default constructor. Initialises the object to its null state.
  /// </summary>
  public GalileoMeasSV() : this(PRN.Null)
  {
  }
  /// <summary>
  /// Constructor. Initialises the object by PRN number.
  /// </summary>
  /// <param name="_prn">The PRN number of the SV.</param>
  public GalileoMeasSV(PRN _prn)
  {
    // Init must run before anything else because it creates the measurement list that Copy and
    // AddMeas write into.
    Init();
    prn = _prn;
  }
  /// <summary>
  /// Constructor. Initialise an instance with PRN, elevation and azimuth angles.
  /// </summary>
  /// <param name="_prn">PRN number of the SV.</param>
  /// <param name="elev">Elevation angle to the SV.</param>
  /// <param name="azi">Azimuth angle to the SV.</param>
  public GalileoMeasSV(PRN _prn, SAngle elev, SAngle azi)
  {
    Init();
    prn    = _prn;
    SetInfo(elev, azi);
  }
  /// <summary>
  /// Copy Constructor.
  /// </summary>
  /// <param name="measSet">The instance of the GalileoMeasSV class to be copied.</param>
  public GalileoMeasSV(GalileoMeasSV measSet)
  {
    Init();
    // Copy fills the existing list in place, so the list created by Init has to exist before it
    // runs.
    Copy(measSet);
  }
  private void Init()
  {
    prn       = PRN.Null;
    meas      = new GalileoMeasList();
    info      = default(GalileoMeasSVInfo);
    ca        = GalileoMeas.DefaultCA;
    l1        = GalileoMeas.DefaultL1;
    l2        = GalileoMeas.DefaultL2;
  }
  /// <summary>
  /// Resets the object to the default state.
  /// </summary>
  public void Reset()
  {
    // The list is cleared rather than replaced, so references previously handed out through Meas
    // stay attached to this object.
    prn       = PRN.Null;
    meas.Clear();
    info.SetToDefault();
    ca    = GalileoMeas.DefaultCA;
    l1    = GalileoMeas.DefaultL1;
    l2    = GalileoMeas.DefaultL2;
  }
  /// <summary>
  /// Creates a new default instance of the class.
  /// </summary>
  public static GalileoMeasSV Create()
  {
    return new GalileoMeasSV(PRN.Null);
  }
  #endregion
  // - copying ------------------
  #region Copying
  /// <summary>
  /// Copy from another instance of the class.
  /// </summary>
  /// <param name="toCopy">The instance of the class to copy from.</param>
  public void Copy(IGalileoMeasSV toCopy)
  {
    // isUsed is copied here, but the PRN is the only other scalar; after the lists are copied
    // AssertFrequency rebuilds ca, l1 and l2 so they refer to this object's measurements, not to
    // those of toCopy.
    prn = toCopy.PRN;
    meas.Copy(toCopy.Meas);
    info.Copy(toCopy.Info);
    isUsed = toCopy.IsUsed;
    AssertFrequency();
  }

  void IRegularClass<IGalileoSVInfo>.Copy(IGalileoSVInfo toCopy)
  {
   // The cast throws InvalidCastException when toCopy is an IGalileoSVInfo that is not an
   // IGalileoMeasSV.
   IGalileoMeasSV temp = (IGalileoMeasSV) toCopy;
   Copy(temp);
  }

  void IRegularClass<ISVInfo<PRN>>.Copy(ISVInfo<PRN> toCopy)
  {
   IGalileoMeasSV temp = (IGalileoMeasSV) toCopy;
    Copy(temp);
  }

  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  IGalileoSVInfo IRegularClass<IGalileoSVInfo>.Clone()
  {
    return new GalileoMeasSV(this);
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.Clone()
  {
    return new GalileoMeasSV(this);
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  public IGalileoMeasSV Clone()
  {
    return new GalileoMeasSV(this);
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  object System.ICloneable.Clone()
  {
    return Clone();
  }

  #endregion
  // - interface IRegularClass -----------
  #region IRegularClass
  /// <summary>
  /// Sets the object to its default value. Equivalent to the Reset() method.
  /// </summary>
  public void SetToDefault()
  {
    Reset();
  }
  /// <summary>
  /// Creates a new instance of the class with default value.
  /// </summary>
  /// <returns>The new default instance of the class.</returns>
  public IGalileoMeasSV CreateDefault()
  {
    return new GalileoMeasSV(PRN.Null);
  }

  IGalileoSVInfo IRegularClass<IGalileoSVInfo>.CreateDefault()
  {
    return new GalileoMeasSV(PRN.Null);
  }

  ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.CreateDefault()
  {
    return new GalileoMeasSV(PRN.Null);
  }

  #endregion
  // - interface IFlattenable -----------
  #region IFlattenable
  /// <summary>
  /// Returns the number of bytes required to encode the contents of the implementing class.
  /// All primitive types produce a fixed number of bytes when encoded. Complex objects are usually
  /// represented by the total of all the simple objects contined therein.
  /// <para>
  /// Serialising the object to a stream can use this to set the buffer size of the serialising stream. To avoid
  /// buffer overflows when a number of objects are serialised into a single stream.
  /// </para>
  /// </summary>
  public int BytesRequired
  {
    get
    {
      int nBytes = 0;

      // One byte for the PRN, matching the single byte written first by WriteTo.
      nBytes += 1;
      nBytes += info.BytesRequired;
      nBytes += meas.BytesRequired;
      return nBytes;
    }
  }
  /// <summary>
  /// Writes the contents of the object to a binary writer.
  /// </summary>
  /// <param name="writer">The binary writer to write the contents of the object out to.</param>
  public void WriteTo(BinaryWriter writer)
  {
    // The PRN goes out as one byte, so values above 255 would be truncated; ReadFrom accepts only
    // values up to 32.
    writer.Write((byte) prn.Value);
    info.WriteTo(writer);
    meas.WriteTo(writer);
  }
  /// <summary>
  /// Reads the contents of the object from a binary reader.
  /// </summary>
  /// <param name="reader">The binary reader to read the contents of the object from.</param>
  public bool ReadFrom(BinaryReader reader)
  {
    try
    {
      // Decoding goes into a temporary instance so that a failed or partial read leaves this
      // object unchanged; only a complete read is copied over.
      GalileoMeasSV temp = new GalileoMeasSV(PRN.Null);

      temp.prn = new PRN(reader.ReadByte());
      // PRN values above 32 are rejected and the whole read reports false.
      if (temp.prn.Value > 32)
      {
        return false;
      }

      if (!temp.info.ReadFrom(reader)) return false;
      if (!temp.meas.ReadFrom(reader)) return false;

      // The PRN is not stored per measurement in the stream, so each decoded measurement receives
      // the SV's PRN here.
      foreach (GalileoMeas galMeas in temp.meas)
      {
        galMeas.PRN = temp.prn;
      }
      temp.AssertFrequency();

      Copy(temp);
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }
  /// <summary>
  /// Gets the contents of the object from a Bytes object.
  /// </summary>
  /// <param name="bytes">The Bytes object containing the encoded object.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public bool Decode(Bytes bytes)
  {
    Stream byteReader =  new BytesReader(bytes);
    OrderedBinaryReader reader = new OrderedBinaryReader(byteReader, ByteOrder.PC);
    return ReadFrom(reader);
  }
  /// <summary>
  /// Puts the contents of the object into an encoded Bytes object.
  /// </summary>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public Bytes Encode()
  {
    Bytes bytes = new Bytes();
    // Reserving the exact encoded size in advance avoids the buffer growing while the fields are
    // written.
    bytes.Capacity = BytesRequired;

    Stream byteWriter =  new BytesWriter(bytes);
    OrderedBinaryWriter writer = new OrderedBinaryWriter(byteWriter, ByteOrder.PC);
    WriteTo(writer);
    return bytes;
  }
  #endregion
  // - interface IGalileoMeasSV -----------
  #region IGalileoMeasSV
  /// <summary>
  /// Gets an enumerator for iterating over the measurements in the current SV.
  /// </summary>
  /// <returns>The enumerator.</returns>
  public IEnumerator<IGalileoMeas> GetEnumerator()
  {
    return meas.GetEnumerator();
  }
  /// <summary>
  /// Gets an enumerator for iterating over the measurements in the current SV.
  /// </summary>
  /// <returns>The enumerator.</returns>
  /// <remarks>Provides explicit typing required by the IEnumerator interface.</remarks>
  IEnumerator IEnumerable.GetEnumerator()
  {
    return meas.GetEnumerator();
  }
  /// <summary>
  /// Adds a measurement to the GalileoMeasSV.
  /// </summary>
  /// <param name="toAdd">The measurement to add.</param>
  public void AddMeas(GalileoMeas toAdd)
  {
    // The measurement is stamped with this SV's PRN, overriding whatever PRN it carried.
    toAdd.PRN = prn;
    meas.AddMeas(toAdd);
    // The slots are rebuilt from the list, since toAdd may have been merged into a stored entry.
    AssertFrequency();
  }
  /// <summary>
  /// Updates the SV from another SV object.
  /// </summary>
  public void UpdateMeas(IGalileoMeasSV sv)
  {
    // Existing valid elevation and azimuth are kept; info is taken from sv only when this SV has
    // none yet. The measurements, by contrast, are always replaced.
    if (!info.IsValid)
    {
      if (sv.Info.IsValid)
      {
        info.Copy(sv.Info);
      }
    }
    meas.Copy(sv.Meas);
    AssertFrequency();
  }
  /// <summary>
  /// Resets the class' internal lists.
  /// </summary>
  public void ResetMeas()
  {
    meas.Clear();
    // Without this the ca, l1 and l2 fields would still point at measurements that are no longer
    // in the list.
    AssertFrequency();
  }
  /// <summary>
  /// Resets the class' info object.
  /// </summary>
  public void ResetInfo()
  {
    info.Reset();
  }
  /// <summary>
  /// Sets the class' elevation and azimuth info.
  /// </summary>
  public void SetInfo(SAngle elev, SAngle azi)
  {
    info.Set(elev, azi);
  }

  /// <summary>
  /// Calculates the ionosphere delay using the CA and L2 measurements.
  /// This method uses the smoothed range, if available.
  /// </summary>
  /// <param name="delay">The computed ionosphere delay.</param>
  /// <returns>true if the ionosphere delay calculated successfully;
  /// false if CA and L2 measurements are not present in the set.</returns>
  public bool CalcIonoDelay(ref QValue delay)
  {
    // Defaults: smoothed ranges and the L1 measurement, not CA, despite the summary above.
    return CalcIonoDelay(ref delay, true, false);
  }
  /// <summary>
  /// Calculates the ionosphere delay using the CA and L2 or L1 and L2 measurements.
  /// </summary>
  /// <param name="delay">The computed ionosphere delay.</param>
  /// <param name="useSmooth">Indicates whether to use the smoothed range in the calculation.</param>
  /// <param name="useCA">Use the CA frequency in the calculation;
  /// otherwise use the L1 frequency.</param>
  /// <returns>true if the ionosphere delay calculated successfully;
  /// false if CA and L2 (or L1 and L2) measurements are not present in the set.</returns>
  public bool CalcIonoDelay(ref QValue delay, bool useSmooth, bool useCA)
  {
    // Matching is by frequency value only, through FindFreqy, so the first measurement on each
    // frequency is the one used.
    IGalileoMeas galMeas1 = FindFreqy(useCA ? GPSFreqy.CA : GPSFreqy.L1);
    IGalileoMeas galMeas2 = FindFreqy(GPSFreqy.L2);

    // On every false path the caller's delay is left unchanged.
    if (galMeas1 == null || galMeas2 == null)
    {
      return false;
    }

    QValue range1 = QValue.Default;
    QValue range2 = QValue.Default;

    if (useSmooth)
    {
      if (!galMeas1.HasSmoothRange || !galMeas2.HasSmoothRange)
      {
        return false;
      }
      range1 = galMeas1.SmoothRange;
      range2 = galMeas2.SmoothRange;
    }
    else
    {
      if (!galMeas1.HasRange || !galMeas2.HasRange)
      {
        return false;
      }
      range1 = galMeas1.Range;
      range2 = galMeas2.Range;
    }
    // 1.6469444... is the square of the L1/L2 frequency ratio, (77/60)^2, and 1.54572778... is
    // 1/((77/60)^2 - 1), the usual dual-frequency factor. With range1 = 100 and range2 = 101, d2 =
    // -1.54572778 * (101 - 164.69444) = 98.4546 and delay = 100 - 98.4546 = 1.5454, the same as
    // 1.54572778 * (range2 - range1).
    QValue d2 = GPSFreqy.GammaDivisor * (range2 - GPSFreqy.Gamma * range1);
    delay = range1 - d2;
    return true;
  }
  /// <summary>
  /// Finds and returns the indicated measurement from the measurement set.
  /// </summary>
  /// <param name="freqy">The frequency of the measurement.</param>
  /// <returns>If the requested measurement is not in the set the method returns null; otherwise it returns the measurement.</returns>
  public IGalileoMeas FindFreqy(GPSFreqy freqy)
  {
    int nmr = NmrMeas;
    for (int idx = 0; idx < nmr; idx++)
    {
      // Compares only Freq, so two GPSFreqy values with equal frequency count as the same signal
      // here, while CheckFreqy compares with ==.
      if (meas[idx].Freqy.Freq == freqy.Freq)
      {
        return meas[idx];
      }
    }
    return null;
  }
  /// <summary>
  /// If the indicated measurement is in the measurement set the method returns it.
  /// Otherwise creates it and adds it to the set, then returns it.
  /// </summary>
  /// <param name="freq">The frequency of the measurement.</param>
  /// <returns>Either the measurement, existing or created anew.</returns>
  public GalileoMeas ObtainFreq(GPSFreqy freq)
  {
    IGalileoMeas galMeas = FindFreqy(freq);
    if (galMeas != null)
    {
      // Returns null when the stored measurement implements IGalileoMeas but is not a GalileoMeas.
      return galMeas as GalileoMeas;
    }
    GalileoMeas newMeas = new GalileoMeas(freq);
    // Goes through AddMeas so the new measurement gets this SV's PRN and the ca, l1 and l2 slots
    // are updated.
    AddMeas(newMeas);
    return newMeas;
  }
  private void AssertFrequency()
  {
    // The slots are first reset to the defaults so that a frequency no longer in the list does not
    // keep a stale reference.
    ca = GalileoMeas.DefaultCA;
    l1 = GalileoMeas.DefaultL1;
    l2 = GalileoMeas.DefaultL2;

    foreach (GalileoMeas galMeas in meas)
    {
      CheckFreqy(galMeas);
    }
  }
  private void CheckFreqy(IGalileoMeas measure)
  {
    // Measurements on any other frequency stay in the list but fill no slot.
    if (measure.Freqy == GPSFreqy.CA)
    {
      ca = measure;
    }
    else if (measure.Freqy == GPSFreqy.L1)
    {
      l1 = measure;
    }
    else if (measure.Freqy == GPSFreqy.L2)
    {
      l2 = measure;
    }
  }

  /// <summary>
  /// Gets the number of measurements in the measurement set.
  /// </summary>
  public int Count
  {
    get { return meas.NmrMeas; }
  }
  /// <summary>
  /// Gets the number of measurements in the measurement set.
  /// </summary>
  public int NmrMeas
  {
    get { return meas.NmrMeas; }
  }
  /// <summary>
  /// Retreives a measurement from the measurement set.
  /// </summary>
  /// <param name="i">The index of the measurement to retrieve.</param>
  public IGalileoMeas GetMeas(int i)
  {
    return meas[i];
  }
  /// <summary>
  /// Retreives a measurement from the measurement set.
  /// </summary>
  /// <param name="i">The index of the measurement to retrieve.</param>
  public IGalileoMeas this[int i]
  {
    get { return meas[i]; }
  }
  /// <summary>
  /// Gets the PRN number of the SV.
  /// </summary>
  public PRN PRN
  {
    get { return prn; }
  }
  /// <summary>
  /// Gets the elevation and azimuth info of the SV.
  /// </summary>
  public GalileoMeasSVInfo Info
  {
    get { return info; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has valid elevation and azimuth info.
  /// Same as HasPosition.
  /// </summary>
  public bool HasInfo
  {
    get { return info.IsValid; }
  }

  /// <summary>
  /// Gets the elevation angle to the SV.
  /// </summary>
  public SAngle Elev
  {
    get { return info.Elev; }
  }
  /// <summary>
  /// Gets the azimuth angle to the SV.
  /// </summary>
  public SAngle Azi
  {
    get { return info.Azi; }
  }
  /// <summary>
  /// Gets the set of measurements for the SV.
  /// </summary>
  public IGalileoMeasList Meas
  {
    get { return meas; }
  }
  /// <summary>
  /// Gets the CA measurement.
  /// </summary>
  public IGalileoMeas CA
  {
    get { return ca; }
  }
  /// <summary>
  /// Gets the L1 measurement.
  /// </summary>
  public IGalileoMeas L1
  {
    get { return l1; }
  }
  /// <summary>
  /// Gets the L2 measurement.
  /// </summary>
  public IGalileoMeas L2
  {
    get { return l2; }
  }
  /// <summary>
  /// Gets a value indicating whether the receiver is tracking the SV.
  /// Equivelennt to HasSNR.
  /// </summary>
  public bool IsTracked
  {
    get { return HasSNR; }
  }
  /// <summary>
  /// Gets or sets a value indicating whether the SV is being used in solutions.
  /// </summary>
  public bool IsUsed
  {
    get { return isUsed; }
    set { isUsed = value; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has valid elevation and azimuth info.
  /// </summary>
  public bool HasPosition
  {
    get { return Info.IsValid; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has an SNR value.
  /// </summary>
  public bool HasSNR
  {
    // IsTracked depends on this, so an SV that has only L1 or L2 measurements is reported as not
    // tracked.
    get { return !ca.IsNull && ca.HasSNR; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has an SNR value for the L2 measurement.
  /// </summary>
  public bool HasSNRL2
  {
    get { return !l2.IsNull && l2.HasSNR; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has fallen below the elevation mask angle.
  /// Note that the GalileoMeasSV does not know the mask angle. <i>Always</i> returns false.
  /// </summary>
  public bool BelowMask
  {
    get { return false; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV is believed to be unhealthy.
  /// Note that the GalileoMeasSV does not know the almanac data. <i>Always</i> returns false.
  /// </summary>
  public bool Unhealthy
  {
    get { return false; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV is disabled, that is, whether the user has not
  /// designated it for inclusion in solution calculations.
  /// </summary>
  public bool Disabled
  {
    get { return false; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has a CA measurement.
  /// </summary>
  public bool HasCA
  {
    get { return !ca.IsNull; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has an L1 measurement.
  /// </summary>
  public bool HasL1
  {
    get { return !l1.IsNull; }
  }
  /// <summary>
  /// Gets a value indicating whether the SV has an L2 measurement.
  /// </summary>
  public bool HasL2
  {
    get { return !l2.IsNull; }
  }
  /// <summary>
  /// Gets a diagnostic/descriptive string indicating the status of this SV.
  /// </summary>
  public string StatusDesc
  {
    get { return string.Empty; }
  }
  /// <summary>
  /// Gets the PRN number of the SV.
  /// </summary>
  public PRN Ident
  {
    get { return prn; }
  }
  /// <summary>
  /// Gets the SNR value for this SV.
  /// </summary>
  public double SNR
  {
    get { return ca.SNR; }
  }
  /// <summary>
  /// Gets the SNR value for L2 for this SV.
  /// </summary>
  public double SNR_L2
  {
    get { return l2.SNR; }
  }
  #endregion
}
//\[end] <<<<<<<<

/// <summary>
/// A list of GalileoMeasSV objects with interfaces to GalileoMeasSet.
/// </summary>
//\[getstart]GalileoMeasSVList <<<<<<<<
public class GalileoMeasSVList : IGalileoMeasSVList
{
  // - data ------------------
  #region Data
  RegularList<IGalileoMeasSV> sv;
  #endregion
  // - construction/destruction -----------
  #region Construction/Destruction
  /// <summary>
  /// Standard constructor.
  /// </summary>
  public GalileoMeasSVList()
  {
    Init();
  }
  /// <summary>
  /// Copy constructor.
  /// </summary>
  /// <param name="svList">The instance of the GalileoMeasSVList class to be copied.</param>
  public GalileoMeasSVList(IGalileoMeasSVList svList)
  {
    Init();
    Copy(svList);
  }
  private void Init()
  {
    // The creator lets RegularList build empty GalileoMeasSV items, for example when reading from
    // a stream.
    sv      = new RegularList<IGalileoMeasSV>(new Creator<IGalileoMeasSV>(GalileoMeasSV.Create));
  }
  #endregion
  // - interface IRegularClass -----------
  #region IRegularClass
  /// <summary>
  /// Sets the object to the default state.
  /// </summary>
  public void Reset()
  {
    ResetSVs();
  }
  /// <summary>
  /// Resets the SVs in the class to default values.
  /// </summary>
  public void ResetSVs()
  {
    sv.Clear();
  }
  /// <summary>
  /// Resets the SVs in the class to default values.
  /// </summary>
  public void Clear()
  {
    sv.Clear();
  }
  /// <summary>
  /// Creates a new default instance of the class.
  /// </summary>
  /// <returns>The default instance of the class.</returns>
  public IGalileoMeasSVList CreateDefault()
  {
    return new GalileoMeasSVList();
  }
  IGalileoSVInfoSet IRegularClass<IGalileoSVInfoSet>.CreateDefault()
  {
    return CreateDefault();
  }
  /// <summary>
  /// Sets the object to its default value. Equivalent to the Reset() and Clear() methods.
  /// </summary>
  public void SetToDefault()
  {
    Reset();
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  public IGalileoMeasSVList Clone()
  {
    return new GalileoMeasSVList(this);
  }
  IGalileoSVInfoSet IRegularClass<IGalileoSVInfoSet>.Clone()
  {
    return new GalileoMeasSVList(this);
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  object System.ICloneable.Clone()
  {
    return Clone();
  }
  /// <summary>
  /// Copies from another instance of the class.
  /// </summary>
  /// <param name="svList">The instance of the class to copy from.</param>
  public void Copy(IGalileoMeasSVList svList)
  {
    sv.Copy(svList);
  }
  void IRegularClass<IGalileoSVInfoSet>.Copy(IGalileoSVInfoSet infoSet)
  {
    IGalileoMeasSVList galMeasSVList = (IGalileoMeasSVList) infoSet;
    sv.Copy(galMeasSVList);
  }
  #endregion
  // - interface IFlattenable -----------
  #region IFlattenable
  /// <summary>
  /// Returns the number of bytes required to encode the contents of the implementing class.
  /// All primitive types produce a fixed number of bytes when encoded. Complex objects are usually
  /// represented by the total of all the simple objects contined therein.
  /// <para>
  /// Serialising the object to a stream can use this to set the buffer size of the serialising stream. To avoid
  /// buffer overflows when a number of objects are serialised into a single stream.
  /// </para>
  /// </summary>
  public int BytesRequired
  {
    get { return sv.BytesRequired; }
  }
  /// <summary>
  /// Gets the contents of the object from a Bytes object.
  /// </summary>
  /// <param name="bytes">The Bytes object containing the encoded object.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  #region Encoding Methods
  #region Decoding Methods
  public bool Decode(Bytes bytes)
  {
    Stream byteReader = new BytesReader(bytes);
    OrderedBinaryReader reader = new OrderedBinaryReader(byteReader, ByteOrder.PC);
    return ReadFrom(reader);
  }
  #endregion
  #region Encoding Methods
  /// <summary>
  /// Puts the contents of the object into an encoded Bytes object.
  /// </summary>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public Bytes Encode()
  {
    Bytes bytes = new Bytes();
    bytes.Capacity = BytesRequired;

    Stream byteWriter =  new BytesWriter(bytes);
    OrderedBinaryWriter writer = new OrderedBinaryWriter(byteWriter, ByteOrder.PC);
    WriteTo(writer);
    return bytes;
  }
  #endregion
  #endregion
  /// <summary>
  /// Reads the contents of the object from a binary reader.
  /// </summary>
  /// <param name="reader">The binary reader to read the contents of the object from.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public bool ReadFrom(BinaryReader reader)
  {
    try
    {
      GalileoMeasSVList temp = new GalileoMeasSVList();

      // Decoding goes into a temporary list so that this list keeps its SVs if the read fails.
      if (!temp.sv.ReadFrom(reader))
      {
        return false;
      }

      Copy(temp);
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }
  /// <summary>
  /// Writes the contents of the object to a binary writer.
  /// </summary>
  /// <param name="writer">The binary writer to write the contents of the object out to.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public void WriteTo(BinaryWriter writer)
  {
    sv.WriteTo(writer);
  }
  #endregion
  // - interface IGalileoMeasSVList -----------
  #region IGalileoMeasSVList
  /// <summary>
  /// Gets an enumerator for iterating through the SV list.
  /// </summary>
  /// <returns>The enumerator.</returns>
  public IEnumerator<IGalileoMeasSV> GetEnumerator()
  {
    return sv.GetEnumerator();
  }
  /// <summary>
  /// Gets an enumerator for iterating through the SV list.
  /// </summary>
  /// <returns>The enumerator.</returns>
  /// <remarks>Provides explicit typing required by the IEnumerator interface.</remarks>
  IEnumerator<IGalileoSVInfo> IEnumerable<IGalileoSVInfo>.GetEnumerator()
  {
    foreach(IGalileoMeasSV temp in sv)
    {
       yield return temp;
    }
  }
  /// <summary>
  /// Gets an enumerator for iterating through the SV list.
  /// </summary>
  /// <returns>The enumerator.</returns>
  /// <remarks>Provides explicit typing required by the IEnumerator interface.</remarks>
  IEnumerator IEnumerable.GetEnumerator()
  {
    return sv.GetEnumerator();
  }
  /// <summary>
  /// Gets the SV at a specified index.
  /// </summary>
  /// <param name="i">The index of the SV to get.</param>
  /// <returns>The SV at the specified index.</returns>
  /// <exception cref="ArgumentOutOfRangeException">The specified index is out of bounds.</exception>
  public IGalileoSVInfo GetSV(int i)
  {
    return sv[i];
  }
  /// <summary>
  /// Gets the count of the number of SVs in the list.
  /// </summary>
  public int Count
  {
    get { return sv.Count; }
  }
  /// <summary>
  /// Gets the count of the number of SVs in the list.
  /// </summary>
  public int NmrSV
  {
    get { return sv.Count; }
  }
  /// <summary>
  /// Gets the index of the SV with the specified PRN number.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <returns>The index of the SV, or -1 if the SV is not in the list.</returns>
  public int Find(PRN prn)
  {
    int nmr = Count;
    for (int svIdx = 0; svIdx < nmr; svIdx++)
    {
      if (sv[svIdx].PRN == prn)
      {
        return svIdx;
      }
    }
    return -1;
  }
  /// <summary>
  /// Gets the SV at a specified index.
  /// </summary>
  /// <param name="i">The index of the SV to get.</param>
  /// <exception cref="ArgumentOutOfRangeException">The specified index is out of bounds.</exception>
  public IGalileoMeasSV this[int i]
  {
    get { return sv[i]; }
  }
  /// <summary>
  /// Obtains the SV with the PRN number from the set.
  /// If it does not exist it is created, added to the list, and returned.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <returns>The instance of the SV.</returns>
  public GalileoMeasSV ObtainSV(PRN prn)
  {
    int nmr = sv.Count;
    for (int svIdx = 0; svIdx < nmr; svIdx++)
    {
      // The list is kept sorted by PRN through insertion at the first larger PRN; the early exit
      // relies on that order, so SVs added by any other route must keep it too.
      int result = prn.Compare(sv[svIdx].PRN);
      if (result == 0)
      {
        return (GalileoMeasSV) sv[svIdx];
      }
      if (result < 0)
      {
        //prn precedes the SV at svIdx, so insert it at this position
        GalileoMeasSV svTemp1 = new GalileoMeasSV(prn);
        sv.Insert(svIdx, svTemp1);
        return svTemp1;
      }
    }
    //not found, so just add at the end
    GalileoMeasSV svTemp2 = new GalileoMeasSV(prn);
    sv.Add(svTemp2);
    return svTemp2;
  }
  /// <summary>
  /// Adds an SV with a specified PRN number to the set.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  public void AddSV(PRN prn)
  {
    ObtainSV(prn);
  }
  /// <summary>
  /// Adds an SV with a specified PRN number to the set.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <param name="elev">The elevation angle to the SV.</param>
  /// <param name="azi">The azimuth angle to the SV.</param>
  public void AddSV(PRN prn, SAngle elev, SAngle azi)
  {
    GalileoMeasSV galMeasSV = ObtainSV(prn);
    galMeasSV.SetInfo(elev, azi);
  }
  /// <summary>
  /// Adds a measurement to the receiver.
  /// </summary>
  /// <param name="meas">The measurement to add.</param>
  public void AddMeas(GalileoMeas meas)
  {
    // The measurement's own PRN selects the SV, and an SV is created when none exists yet.
    GalileoMeasSV galMeasSV = ObtainSV(meas.PRN);
    galMeasSV.AddMeas(meas);
  }
  /// <summary>
  /// Adds a measurement to the receiver.
  /// </summary>
  /// <param name="prn">The PRN number of the SV for the measurement.</param>
  /// <param name="freq">The GPSFreqy frequency of the measurement.</param>
  /// <returns>The new measurement.</returns>
  public GalileoMeas AddFreq(PRN prn, GPSFreqy freq)
  {
    GalileoMeasSV galMeasSV = ObtainSV(prn);
    return galMeasSV.ObtainFreq(freq);
  }

  #endregion
}
//\[end] <<<<<<<<

/// <summary>
/// A collection of Galileo measurements.
/// </summary>
//\[getstart]GalileoMeasSet <<<<<<<<
public class GalileoMeasSet : IGalileoMeasSet
{
  // - data ------------------
  #region Data
  GPSTime            when;
  /// <summary>
  /// measCA, measL1, measL2 and measAll hold the same measurement objects as the SVs in sv; they
  /// are indexes that must be rebuilt with AssertMeasLists after any change made through sv
  /// directly.
  /// </summary>
  GalileoMeasSVList  sv;
  GalileoMeasList    measCA;
  GalileoMeasList    measL1;
  GalileoMeasList    measL2;
  GalileoMeasList    measAll;
  #endregion
  // - construction/destruction -----------
  #region Construction/Destruction
  /// <summary>
  /// Standard constructor of a class instance.
  /// </summary>
  public GalileoMeasSet()
  {
    Init();
  }
  /// <summary>
  /// Copy constructor of a class instance.
  /// </summary>
  /// <param name="set">The instance to copy from.</param>
  public GalileoMeasSet(IGalileoMeasSet set)
  {
    Init();
    Copy(set);
  }
  /// <summary>
  /// Sets the class' internal variables with an initial default value.
  /// </summary>
  public void Init()
  {
    when      = default(GPSTime);
    sv        = new GalileoMeasSVList();
    measCA    = new GalileoMeasList();
    measL1    = new GalileoMeasList();
    measL2    = new GalileoMeasList();
    measAll   = new GalileoMeasList();
  }
  /// <summary>
  /// Resets the class to its default state.
  /// </summary>
  public void Reset()
  {
    ResetSVs();
    when  = GPSTime.Zero;
    ClearMeasLists();
  }
  #endregion
  // - copy methods ---------------
  #region Copy
  /// <summary>
  /// Copies from another instance of the class.
  /// </summary>
  /// <param name="set">The instance of the class to copy from.</param>
  public void Copy(IGalileoMeasSet set)
  {
    when.Copy(set.GPSTime);
    this.sv.Copy(set.SV);
    // Rebuilds the per-frequency lists; without it they would keep measurements from before the
    // copy.
    AssertMeasLists();
  }

  void IRegularClass<IConstellation>.Copy(IConstellation constellation)
  {
    IGalileoMeasSet info = constellation as IGalileoMeasSet;
    if (info != null)
    {
      Copy(info);
    }
    else
    {
      // Any IConstellation that is not a Galileo measurement set is rejected with an exception
      // instead of being partly copied.
      throw new InvalidOperationException("Cannot copy a GalileoMeasSet from a IConstellation");
    }
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  public IGalileoMeasSet Clone()
  {
    return new GalileoMeasSet(this);
  }

  IConstellation IRegularClass<IConstellation>.Clone()
  {
    return new GalileoMeasSet(this);
  }
  /// <summary>
  /// Creates a deep copy of the class.
  /// </summary>
  /// <returns>A new instance which is a deep copy of this object.</returns>
  object System.ICloneable.Clone()
  {
    return Clone();
  }
  #endregion
  // - interface IRegularClass -----------
  #region IRegularClass
  /// <summary>
  /// Sets the class instance to its default value.
  /// </summary>
  public void SetToDefault()
  {
    Reset();
  }
  /// <summary>
  /// Creates a new default instance of the class.
  /// </summary>
  /// <returns>The new default instance of the class.</returns>
  public IGalileoMeasSet CreateDefault()
  {
    return new GalileoMeasSet();
  }

  IConstellation IRegularClass<IConstellation>.CreateDefault()
  {
    return new GalileoMeasSet();
  }
  #endregion
  // - interface IFlattenable -----------
  #region IFlattenable
  /// <summary>
  /// Returns the number of bytes required to encode the contents of the implementing class.
  /// All primitive types produce a fixed number of bytes when encoded. Complex objects are usually
  /// represented by the total of all the simple objects contined therein.
  /// <para>
  /// Serialising the object to a stream can use this to set the buffer size of the serialising stream. To avoid
  /// buffer overflows when a number of objects are serialised into a single stream.
  /// </para>
  /// </summary>
  public int BytesRequired
  {
    // 12 bytes cover the time header: a 4-byte week and an 8-byte seconds value written by
    // WriteTo.
    get { return 12 + sv.BytesRequired; }
  }
  /// <summary>
  /// Gets the contents of the object from a Bytes object.
  /// </summary>
  /// <param name="bytes">The Bytes object containing the encoded object.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  #region Encoding Methods
  #region Decoding Methods
  public bool Decode(Bytes bytes)
  {
    Stream byteReader =  new BytesReader(bytes);
    OrderedBinaryReader reader = new OrderedBinaryReader(byteReader, ByteOrder.PC);
    return ReadFrom(reader);
  }
  #endregion
  #region Encoding Methods
  /// <summary>
  /// Puts the contents of the object into an encoded Bytes object.
  /// </summary>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  public Bytes Encode()
  {
    Bytes bytes = new Bytes();
    bytes.Capacity = BytesRequired;

    Stream byteWriter =  new BytesWriter(bytes);
    OrderedBinaryWriter writer = new OrderedBinaryWriter(byteWriter, ByteOrder.PC);
    WriteTo(writer);
    return bytes;
  }
  #endregion
  #endregion
  /// <summary>
  /// Writes the contents of the object to a binary writer.
  /// </summary>
  /// <param name="writer">The binary writer to write the contents of the object out to.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  #region Writers
  public void WriteTo(BinaryWriter writer)
  {
    // Order and widths here (Int32 week, then double seconds, then the SV list) must match
    // ReadFrom and the 12 bytes counted in BytesRequired.
    writer.Write(when.Week);
    writer.Write((double) when.Seconds);
    sv.WriteTo(writer);
  }
  #endregion
  /// <summary>
  /// Reads the contents of the object from a binary reader.
  /// </summary>
  /// <param name="reader">The binary reader to read the contents of the object from.</param>
  /// <remarks>See <a href="11serializing.htm"><b>Serializing Data</b></a> for a discussion on encoding/decoding.</remarks>
  #region Readers
  public bool ReadFrom(BinaryReader reader)
  {
    try
    {
      GalileoMeasSet temp = new GalileoMeasSet();

      int    week    = reader.ReadInt32();
      double seconds = reader.ReadDouble();
      temp.when = new GPSTime(week, seconds);

      // A failed SV-list read makes the whole set read fail without changing this object.
      if (!temp.sv.ReadFrom(reader))
      {
        return false;
      }

      temp.AssertMeasLists();

      Copy(temp);
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }
  #endregion
  #endregion
  // - interface IGalileoMeasSet -----------
  #region IGalileoMeasSet
  /// <summary>
  /// Gets an iterator for the SVs in the measurements set.
  /// </summary>
  /// <returns>The iterator</returns>
  public IEnumerator<IGalileoMeasSV> GetEnumerator()
  {
    return sv.GetEnumerator();
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// This property always returns null in the class GalileoMeasSet.
  /// </summary>
  public IGPSSVInfoSet GPS
  {
    get { return null; }
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// This property always returns null in the class GalileoMeasSet.
  /// </summary>
  public IGlonassSVInfoSet Glonass
  {
    get { return null; }
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// </summary>
  public IGalileoSVInfoSet Galileo
{
get { return sv; }
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// This property always returns null in the class GalileoMeasSet.
  /// </summary>
  public IBeidouSVInfoSet Beidou
  {
    get { return null; }
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// This property always returns null in the class GalileoMeasSet.
  /// </summary>
  public IQZSSSVInfoSet QZSS
  {
    get { return null; }
  }
  /// <summary>
  /// Gets an SVInfoSet for a specific constellation in the current measurement set.
  /// This property always returns null in the class GalileoMeasSet.
  /// </summary>
  public SVInfoSet<int> Other
  {
    get { return null; }
  }
  /// <summary>
  /// Gets the number of Satellites in the set.
  /// </summary>
  public int NmrSV
  {
    get { return sv.NmrSV; }
  }
  /// <summary>
  /// Gets a reference to the specified SV in the measurement set.
  /// </summary>
  /// <param name="i">Index of the SV.</param>
  /// <returns>A reference to the SV</returns>
  public IGalileoMeasSV GetSV(int i)
  {
    return sv[i];
  }
  /// <summary>
  /// Gets a reference to the specified SV in the measurement set.
  /// </summary>
  /// <param name="i">Index of the SV.</param>
  /// <returns>A reference to the SV</returns>
  public ISVInfo<PRN> this[int i]
  {
    get { return sv[i]; }
  }
  /// <summary>
  /// Gets the GPSTime of the measurements set.
  /// </summary>
  public GPSTime Time
  {
    get { return when; }
  }
  /// <summary>
  /// Sets the GPSTime of the measurement set.
  /// </summary>
  /// <param name="_when">The new GPSTime.</param>
  public void SetTime(GPSTime _when)
  {
    when = _when;
  }

  /// <summary>
  /// Clears all SVs from the set.
  /// </summary>
  public void ResetSVs()
  {
    sv.Clear();
  }
  /// <summary>
  /// Updates the data in the set from an existing set.
  /// </summary>
  /// <param name="newMeasSet">The measurement that update this measurement SVList.</param>
  public void UpdateMeasSet(IGalileoMeasSet newMeasSet)
  {
    Copy(newMeasSet);
  }
  /// <summary>
  /// Gets a value indicating whether the set contains measurements or not.
  /// </summary>
  public bool HasMeas()
  {
    return measAll.Count > 0;
  }

  /// <summary>
  /// Clears all data from the class.
  /// </summary>
  public void Clear()
  {
    Reset();
  }
  /// <summary>
  /// Adds an SV and its information to the set.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  public void AddSV(PRN prn)
  {
    sv.AddSV(prn);
  }
  /// <summary>
  /// Adds an SV and its information to the set.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <param name="elev">The elevation angle of the SV.</param>
  /// <param name="azi">The azimuth angle of the SV.</param>
  public void AddSV(PRN prn, SAngle elev, SAngle azi)
  {
    sv.AddSV(prn, elev, azi);
  }
  /// <summary>
  /// Adds a measurement to the set.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <param name="freqy">The GPSFreqy of the measurement.</param>
  /// <returns>The new measurement; or null if the PRN or frequency is null.</returns>
  public GalileoMeas AddMeas(PRN prn, GPSFreqy freqy)
  {
    // A null PRN or frequency creates nothing and returns null; callers must check the result.
    if (prn.IsNull || freqy.IsNull)
    {
      return null;
    }
    GalileoMeas meas = new GalileoMeas(prn, freqy);
    InternalAddMeas(meas);
    return meas;
  }
  /// <summary>
  /// Adds a measurement to the set.
  /// </summary>
  /// <param name="iMeas">The measurement to add.</param>
  public void AddMeas(IGalileoMeas iMeas)
  {
    if (iMeas.PRN.IsNull || iMeas.Freqy.IsNull)
    {
      return;
    }
    // The incoming measurement is copied, so later changes to iMeas do not affect the set.
    GalileoMeas meas = new GalileoMeas(iMeas);
    InternalAddMeas(meas);
  }
  /// <summary>
  /// Clears all lists. Called internally by the class.
  /// </summary>
  private void ClearMeasLists()
  {
    measCA.Clear();
    measL1.Clear();
    measL2.Clear();
    measAll.Clear();
  }
  /// <summary>
  /// Updates the local variables after a copy.
  /// </summary>
  public void AssertMeasLists()
  {
    ClearMeasLists();
    foreach (GalileoMeasSV galMeasSV in sv)
    {
      foreach (GalileoMeas meas in galMeasSV)
      {
        InternalAddToList(meas);
      }
    }
  }
  private void InternalAddToList(GalileoMeas meas)
  {
    // Separate ifs rather than else-if; a measurement always lands in measAll and in at most one
    // of the frequency lists.
    if (meas.Freqy == GPSFreqy.CA)
    {
      measCA.AddMeas(meas);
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
  private void InternalAddMeas(GalileoMeas meas)
  {
    // The SV list is updated first and the frequency lists second, so that both hold the same
    // object.
    sv.AddMeas(meas);
    InternalAddToList(meas);
  }
  /// <summary>
  /// Adds a measurement to the GalileoMeasSet.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <param name="freq">The GPSFreqy for which to add the measurement.</param>
  /// <returns>The new measurement.</returns>
  public GalileoMeas AddFreq(PRN prn, GPSFreqy freq)
  {
    // Adds to the SV list, then rebuilds measCA, measL1, measL2 and measAll so HasMeas and the
    // frequency lists see the new measurement.
    GalileoMeas meas = sv.AddFreq(prn, freq);
    AssertMeasLists();
    return meas;
  }
  /// <summary>
  /// Gets a value indicating whether to Measurement Set has measurements on the CA frequency.
  /// </summary>
  public bool HasCA
  {
    get { return measCA.Count > 0; }
  }
  /// <summary>
  /// Gets a value indicating whether to Measurement Set has measurements on the L1 frequency.
  /// </summary>
  public bool HasL1
  {
    get { return measL1.Count > 0; }
  }
  /// <summary>
  /// Gets a value indicating whether to Measurement Set has measurements on the L2 frequency.
  /// </summary>
  public bool HasL2
  {
    get { return measL2.Count > 0; }
  }
  /// <summary>
  /// Gets a reference to the list of CA frequency measurements.
  /// </summary>
  public IGalileoMeasList CA
  {
    get { return measCA; }
  }
  /// <summary>
  /// Gets a reference to the list of L1 frequency measurements.
  /// </summary>
  public IGalileoMeasList L1
  {
    get { return measL1; }
  }
  /// <summary>
  /// Gets a reference to the list of L2 frequency measurements.
  /// </summary>
  public IGalileoMeasList L2
  {
    get { return measL2; }
  }
  /// <summary>
  /// Gets a reference to the list of all frequency measurements.
  /// </summary>
  public IGalileoMeasList All
  {
    get { return measAll; }
  }
  /// <summary>
  /// Gets the GPSTime of the measurement set.
  /// </summary>
  public IXMETRA.GNSS.GPSTime GPSTime
  {
    get { return when; }
  }
  /// <summary>
  /// Gets a reference to the list of SVs.
  /// </summary>
  public IGalileoMeasSVList SV
  {
    get { return sv; }
  }
  #endregion

  /// <summary>
  /// Creates a string of PRNs of all SVs in the set.
  /// </summary>
  /// <returns>The string of PRNs.</returns>
  public override string ToString()
  {
    StringBuilder sb = new StringBuilder(string.Format("SV ({0}):", sv.NmrSV));
    foreach (GalileoMeasSV tempSV in sv)
    {
      sb.Append(" " + tempSV.PRN);
    }
    return sb.ToString();
  }
}
//\[end] <<<<<<<<

}
