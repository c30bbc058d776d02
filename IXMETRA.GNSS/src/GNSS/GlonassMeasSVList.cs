/*
 * Holds a satellite list in a RegularList and routes every per-slot addition through ObtainSV,
 * which finds the entry for a slot or creates it at its sorted position. AddSV, AddMeas and
 * AddFreq each call ObtainSV first and then set elevation and azimuth, a measurement, or a channel
 * and frequency on the returned satellite. Copying, sizing and serialization are delegated to the
 * inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
/// <summary>
/// Satellites kept in ascending slot order by ObtainSV; Find relies on equality only and searches
/// linearly.
/// </summary>
public class GlonassMeasSVList : IGlonassMeasSVList
{
    private RegularList<IGlonassMeasSV> sv;
    
    public GlonassMeasSVList()
    {
        Init();
    }
    public GlonassMeasSVList(IGlonassMeasSVList measList)
    {
        Init();
        // Init must run before Copy, because Copy writes into sv.
        Copy(measList);
    }

    private void Init()
    {
        // GlonassMeasSV.Create is passed to the list's constructor.
        sv=new RegularList<IGlonassMeasSV>(GlonassMeasSV.Create);
    }
    
    public void Reset() {ResetSVs();}
    public void ResetSVs() {sv.Clear();}
    public void Clear() {sv.Clear();}

    public IGlonassMeasSVList CreateDefault()
    {
        return new GlonassMeasSVList();
    }
    
    IGlonassSVInfoSet IRegularClass<IGlonassSVInfoSet>.CreateDefault() {return CreateDefault();}
    public void SetToDefault()
    {
        Reset();
    }

    public IGlonassMeasSVList Clone() {return new GlonassMeasSVList(this);}
    IGlonassSVInfoSet IRegularClass<IGlonassSVInfoSet>.Clone() {return new GlonassMeasSVList(this);}
    object ICloneable.Clone() {return Clone();}

    public void Copy(IGlonassMeasSVList svList)
    {
        sv.Copy(svList);
    }
    
    void IRegularClass<IGlonassSVInfoSet>.Copy(IGlonassSVInfoSet infoSet)
    {
        // The cast throws InvalidCastException when infoSet is not an IGlonassMeasSVList.
        IGlonassMeasSVList msv=(IGlonassMeasSVList)infoSet;
        sv.Copy(msv);
    }    

    public int BytesRequired {get {return sv.BytesRequired;}}

    public void WriteTo(BinaryWriter writer)
    {
        sv.WriteTo(writer);
    }

    /// <summary>
    /// Decodes into a scratch list so a failed read leaves this list unchanged.
    /// </summary>
    public bool ReadFrom(BinaryReader reader)
    {
        try
        {
            GlonassMeasSVList ms=new GlonassMeasSVList();

            // A false result returns before Copy, and exceptions from the reader are caught below
            // and also give false.
            if(!ms.sv.ReadFrom(reader)) return false;

            Copy(ms);
            return true;
        }
        catch(Exception) {return false;}
    }
    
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
    
    public IEnumerator<IGlonassMeasSV> GetEnumerator() {return sv.GetEnumerator();}
    IEnumerator<IGlonassSVInfo> IEnumerable<IGlonassSVInfo>.GetEnumerator()
    {
        // The entries are yielded one by one as IGlonassSVInfo.
        foreach(IGlonassMeasSV v in sv)
            yield return v;
    }
    IEnumerator IEnumerable.GetEnumerator() {return sv.GetEnumerator();}

    public IGlonassSVInfo GetSV(int i) {return sv[i];}

    public int Count {get {return sv.Count;}}
    public int NmrSV {get {return sv.Count;}}

    public int Find(Slot slot)
    {
        int count=Count;
        for(int i=0; i<count; ++i)
        {
            // Uses == rather than Compare, so the sorted order is not used to stop early; an empty
            // list or an unknown slot gives -1.
            if(sv[i].Slot==slot) return i;
        }
        return -1;
    }
    
    public IGlonassMeasSV this[int i] {get {return sv[i];}}

    /// <summary>
    /// Returns the existing satellite for the slot or inserts a new one at its sorted position, so
    /// each slot appears at most once.
    /// </summary>
    public GlonassMeasSV ObtainSV(Slot slot)
    {
        int count=sv.Count;
        for(int i=0; i<count; ++i)
        {
            // For example, with slots 2, 5 and 9 stored, adding slot 7 compares positive against 2
            // and 5 and negative against 9, so it is inserted at index 2.
            int comp=slot.Compare(sv[i].Slot);
            // The cast assumes every stored entry is a GlonassMeasSV.
            if(comp==0) return (GlonassMeasSV)sv[i];
            if(comp<0)
            {
                GlonassMeasSV nsv=new GlonassMeasSV(slot);
                sv.Insert(i,nsv);
                return nsv;
            }
        }
        // Reached when the list is empty or the slot is larger than every stored slot, so the new
        // entry goes at the end.
        GlonassMeasSV mv=new GlonassMeasSV(slot);
        sv.Add(mv);
        return mv;
    }
    
    public GlonassMeasSV AddSV(Slot slot)
    {
        return ObtainSV(slot);
    }
    
    public void AddSV(Slot slot, Angle elev, Angle azi)
    {
        GlonassMeasSV ms=ObtainSV(slot);
        // Overwrites the elevation and azimuth of an existing satellite as well.
        ms.SetInfo(elev,azi);
    }

    public void AddMeas(Slot slot, GlonassMeas meas)
    {
        GlonassMeasSV ms=ObtainSV(slot);
        // The satellite's AddMeas forces the measurement's slot to its own before inserting.
        ms.AddMeas(meas);
    }
    
    /// <summary>
    /// Sets the channel unconditionally, overwriting any earlier one for this slot.
    /// </summary>
    public GlonassMeas AddFreq(Slot slot, GlonassFrequency freq, int channel)
    {
        GlonassMeasSV ms=ObtainSV(slot);
        ms.SetChannel(channel);
        // An existing measurement of this frequency is reused rather than duplicated.
        return ms.ObtainFreq(freq);
    }
}
}
