/*
 * Collects one epoch of GLONASS measurements: a time stamp, a list of per-satellite records, and
 * four derived lists that regroup the measurements by C/A, L1, L2 and all frequencies.
 * AssertMeasLists rebuilds the derived lists from the satellites after Copy and ReadFrom. The
 * AddMeas overloads extend them one measurement at a time and also pass the measurement to the
 * satellite list. Only the time and the satellites are serialized, so the derived lists are
 * recomputed on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
public class GlonassMeasSet : IGlonassMeasSet
{
    private GPSTime when;
    private GlonassMeasSVList sv;

    /// <summary>
    /// Derived views that are not serialized; AssertMeasLists clears and refills them.
    /// </summary>
    private GlonassMeasList measCA;
    private GlonassMeasList measL1;
    private GlonassMeasList measL2;
    private GlonassMeasList measAll;

    public GlonassMeasSet()
    {
        Init();
    }
    public GlonassMeasSet(IGlonassMeasSet set)
    {
        Init();
        Copy(set);
    }
    /// <summary>
    /// Replaces every field with new empty objects, discarding the time and all satellites.
    /// </summary>
    public void Init()
    {
        when=new GPSTime();
        sv=new GlonassMeasSVList();
        measCA=new GlonassMeasList();
        measL1=new GlonassMeasList();
        measL2=new GlonassMeasList();
        measAll=new GlonassMeasList();
    }

    public void Reset()
    {
        ResetSVs();
        when=GPSTime.Zero;
        ClearMeasLists();
    }
    
    /// <summary>
    /// The time is copied into the existing time object and the satellites into the existing list;
    /// the derived lists are then rebuilt from those satellites.
    /// </summary>
    public void Copy(IGlonassMeasSet set)
    {
        when.Copy(set.GPSTime);
        sv.Copy(set.SV);
        AssertMeasLists();
    }
    
    /// <summary>
    /// Only another GLONASS measurement set can be copied; any other constellation raises
    /// InvalidOperationException.
    /// </summary>
    void IRegularClass<IConstellation>.Copy(IConstellation constellation)
    {
        IGlonassMeasSet meas=constellation as IGlonassMeasSet;
        if(meas!=null) Copy(meas);
        else throw new InvalidOperationException("Cannot copy a GlonassMeasSet from a IConstellation");
    }
    
    public IGlonassMeasSet Clone() {return new GlonassMeasSet(this);}
    IConstellation IRegularClass<IConstellation>.Clone() {return new GlonassMeasSet(this);}
    object ICloneable.Clone() {return Clone();}

    public void SetToDefault()
    {
        Reset();
    }
    
    public IGlonassMeasSet CreateDefault()
    {
        return new GlonassMeasSet();
    }

    IConstellation IRegularClass<IConstellation>.CreateDefault() {return new GlonassMeasSet();}
    
    /// <summary>
    /// The 12 bytes are the week, read back as a 4-byte Int32, and the seconds, an 8-byte double,
    /// ahead of the satellite list.
    /// </summary>
    public int BytesRequired {get {return 12+sv.BytesRequired;}}

    public bool Decode(Bytes bytes)
    {
        Stream bytesReader=new BytesReader(bytes);
        OrderedBinaryReader reader=new OrderedBinaryReader(bytesReader,ByteOrder.PC);
        return ReadFrom(reader);
    }

    public Bytes Encode()
    {
        Bytes bytes=new Bytes();
        bytes.Capacity=BytesRequired;
        Stream bytesWriter=new BytesWriter(bytes);
        OrderedBinaryWriter writer=new OrderedBinaryWriter(bytesWriter,ByteOrder.PC);
        WriteTo(writer);
        return bytes;
    }
    
    public void WriteTo(BinaryWriter writer)
    {
        writer.Write(when.Week);
        // Seconds are cast to double so the written width matches ReadDouble in ReadFrom.
        writer.Write((double)when.Seconds);

        sv.WriteTo(writer);
    }

    /// <summary>
    /// Uses the same scratch-object pattern as the satellite class: this set is overwritten only
    /// after time and satellites have decoded, and exceptions become false.
    /// </summary>
    public bool ReadFrom(BinaryReader reader)
    {
        try
        {
            GlonassMeasSet res=new GlonassMeasSet();

            int week=reader.ReadInt32();
            double sec=reader.ReadDouble();
            res.when=new GPSTime(week,sec);
            if(!res.sv.ReadFrom(reader)) return false;

            res.AssertMeasLists();
            Copy(res);
            return true;
        }
        catch(Exception) {return false;}
    }

    public IEnumerator<IGlonassMeasSV> GetEnumerator() {return sv.GetEnumerator();}

    /// <summary>
    /// Only the GLONASS member is filled; the other constellation accessors return null.
    /// </summary>
    public IGPSSVInfoSet GPS {get {return null;}}
    public IGlonassSVInfoSet Glonass {get {return sv;}}
    public IGalileoSVInfoSet Galileo {get {return null;}}
    public IBeidouSVInfoSet Beidou {get {return null;}}
    public IQZSSSVInfoSet QZSS {get {return null;}}
    public SVInfoSet<int> Other {get {return null;}}
    
    public int NmrSV {get{return sv.NmrSV;}}
    public IGlonassMeasSV GetSV(int i) {return sv[i];}
    public int Find(Slot slot) {return sv.Find(slot);}
    public ISVInfo<Slot> this[int i] {get {return sv[i];}}

    public GPSTime Time {get {return when;}}

    /// <summary>
    /// Stores the given object itself, so later changes to it show through Time and GPSTime.
    /// </summary>
    public void SetTime(GPSTime _when)
    {
        when=_when;
    }
    
    public void ResetSVs()
    {
        sv.Clear();
    }
    
    public void UpdateMeasSet(IGlonassMeasSet newMeasSet)
    {
        Copy(newMeasSet);
    }

    /// <summary>
    /// Looks only at the derived all-frequencies list, so a measurement counts once it has gone
    /// through AddMeas, Copy or ReadFrom.
    /// </summary>
    public bool HasMeas()
    {
        return measAll.Count>0;
    }
    
    public void Clear() {Reset();}
    
    public void AddSV(Slot slot)
    {
        sv.AddSV(slot);
    }
    
    public void AddSV(Slot slot, SAngle elev, SAngle azi)
    {
        sv.AddSV(slot,elev,azi);
    }
    
    /// <summary>
    /// Returns null and adds nothing when slot or frequency is null; otherwise the new measurement
    /// is passed to the satellite list and the derived lists.
    /// </summary>
    public GlonassMeas AddMeas(Slot slot, GlonassFrequency freqy)
    {
        if(slot.IsNull() || freqy.IsNull) return null;
        GlonassMeas dt=new GlonassMeas(slot,freqy);
        InternalAddMeas(dt);
        return dt;
    }

    /// <summary>
    /// Stores a new measurement built from iMeas rather than the caller's object, and silently
    /// ignores a null slot or frequency.
    /// </summary>
    public void AddMeas(IGlonassMeas iMeas)
    {
        if(iMeas.Slot.IsNull() || iMeas.Freqy.IsNull) return;
        GlonassMeas dt=new GlonassMeas(iMeas);
        InternalAddMeas(dt);
    }

    private void ClearMeasLists()
    {
        measCA.Clear();
        measL1.Clear();
        measL2.Clear();
        measAll.Clear();
    }
    
    /// <summary>
    /// The derived lists receive the very measurement objects enumerated from each satellite, so
    /// they share them, except where two compare equal and values are copied into the first.
    /// </summary>
    private void AssertMeasLists()
    {
        ClearMeasLists();
        foreach(GlonassMeasSV svi in sv)
        {
            foreach(GlonassMeas meas in svi)
                InternalAddToList(meas);
        }
    }

    /// <summary>
    /// The frequency tests are independent, so a measurement matching none of C/A, L1 and L2 still
    /// lands in measAll.
    /// </summary>
    private void InternalAddToList(GlonassMeas meas)
    {
        if(meas.Freqy==GlonassFrequency.CA) measCA.AddMeas(meas);
        if(meas.Freqy==GlonassFrequency.L1) measL1.AddMeas(meas);
        if(meas.Freqy==GlonassFrequency.L2) measL2.AddMeas(meas);
        measAll.AddMeas(meas);
    }

    private void InternalAddMeas(GlonassMeas meas)
    {
        sv.AddMeas(meas.Slot,meas);
        InternalAddToList(meas);
    }

    /// <summary>
    /// Goes straight to the satellite list; the derived lists are left as they are.
    /// </summary>
    public GlonassMeas AddFreq(Slot slot, GlonassFrequency freq, int channel)
    {
        return sv.AddFreq(slot,freq,channel);
    }

    public bool HasCA {get {return measCA.Count>0;}}
    public bool HasL1 {get {return measL1.Count>0;}}
    public bool HasL2 {get {return measL2.Count>0;}}
    public IGlonassMeasList CA {get{return measCA;}}
    public IGlonassMeasList L1 {get{return measL1;}}
    public IGlonassMeasList L2 {get{return measL2;}}
    public IGlonassMeasList All {get {return measAll;}}

    public GPSTime GPSTime
    {
        get {return when;}
    }

    public IGlonassMeasSVList SV
    {
        get {return sv;}
    }
    
    /// <summary>
    /// For two satellites the text is "SV (2):" followed by each slot's string form, each after a
    /// space.
    /// </summary>
    public override string ToString()
    {
        StringBuilder buf=new StringBuilder(String.Format("SV ({0}):",sv.NmrSV));
        foreach(GlonassMeasSV svi in sv)
            buf.Append(" "+svi.Slot+"");
        return buf.ToString();
    }
}
}
