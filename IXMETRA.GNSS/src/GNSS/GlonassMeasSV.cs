/*
 * Holds what is known for one GLONASS satellite slot: a sorted measurement list, elevation/azimuth
 * info, an optional receiver channel and a used flag. The ca, l1 and l2 fields point into that
 * list. AssertFrequency rebuilds them after every change to the measurements, falling back to the
 * GlonassMeas default objects when a frequency is absent. The binary form is slot, channel flag,
 * channel, measurements and info, in that order. Decoding fills a scratch object first and copies
 * it over this one only at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
public class GlonassMeasSV : IGlonassMeasSV
{
    private Slot slot;
    private GlonassMeasList meas;
    private GlonassMeasSVInfo info;
    /// <summary>
    /// Channel is meaningful only while hasChannel is true; Init and Reset store -1 and
    /// ResetChannel stores 0 next to a false flag.
    /// </summary>
    private bool hasChannel;
    private int channel;
    /// <summary>
    /// Not written by WriteTo and not touched by Init or Reset; only Copy and the IsUsed setter
    /// change it.
    /// </summary>
    private bool isUsed;

    /// <summary>
    /// Shortcuts by frequency into meas, kept in step with the list only by AssertFrequency, so
    /// they must be recomputed after any change to meas.
    /// </summary>
    private IGlonassMeas ca;
    private IGlonassMeas l1;
    private IGlonassMeas l2;

    public GlonassMeasSV()
        : this(Slot.Null) { }

    public GlonassMeasSV(Slot _slot)
    {
        Init();
        slot=_slot;
    }

    public GlonassMeasSV(Slot _slot, Angle elev, Angle azi)
    {
        Init();
        slot=_slot;
        SetInfo(elev,azi);
    }

    /// <summary>
    /// Init must run first because Copy writes into the slot, list and info objects it creates.
    /// </summary>
    public GlonassMeasSV(IGlonassMeasSV measSV)
    {
        Init();
        Copy(measSV);
    }

    private void Init()
    {
        slot=Slot.Null;
        meas=new GlonassMeasList();
        info=new GlonassMeasSVInfo();
        hasChannel=false;
        channel=-1;

        ca=GlonassMeas.DefaultCA;
        l1=GlonassMeas.DefaultL1;
        l2=GlonassMeas.DefaultL2;
    }

    public void Reset()
    {
        slot=Slot.Null;
        meas.Clear();
        info.Reset();
        hasChannel=false;
        channel=-1;

        ca=GlonassMeas.DefaultCA;
        l1=GlonassMeas.DefaultL1;
        l2=GlonassMeas.DefaultL2;
    }

    public static GlonassMeasSV Create()
    {
        return new GlonassMeasSV(Slot.Null);
    }

    /// <summary>
    /// Values go into the list and info objects this instance already owns, so holders of Meas or
    /// Info see the new contents; the shortcuts are then recomputed from the copied list.
    /// </summary>
    public void Copy(IGlonassMeasSV toCopy)
    {
        slot.Copy(toCopy.Slot);
        meas.Copy(toCopy.Meas);
        info.Copy(toCopy.Info);
        isUsed=toCopy.IsUsed;
        hasChannel=toCopy.HasChannel;
        channel=toCopy.Channel;

        AssertFrequency();
    }

    /// <summary>
    /// The cast throws InvalidCastException when the argument is not an IGlonassMeasSV.
    /// </summary>
    void IRegularClass<IGlonassSVInfo>.Copy(IGlonassSVInfo toCopy)
    {
        IGlonassMeasSV msv=(IGlonassMeasSV)toCopy;
        Copy(msv);
    }
    
    /// <summary>
    /// Same cast rule as the IGlonassSVInfo overload above.
    /// </summary>
    void IRegularClass<ISVInfo<Slot>>.Copy(ISVInfo<Slot> toCopy)
    {
        IGlonassMeasSV msv=(IGlonassMeasSV)toCopy;
        Copy(msv);
    }
    
    public IGlonassMeasSV Clone()
    {
        return new GlonassMeasSV(this);
    }
    IGlonassSVInfo IRegularClass<IGlonassSVInfo>.Clone()
    {
        return new GlonassMeasSV(this);
    }
    ISVInfo<Slot> IRegularClass<ISVInfo<Slot>>.Clone()
    {
        return new GlonassMeasSV(this);
    }
    object ICloneable.Clone() {return Clone();}

    public void SetToDefault()
    {
        Reset();
    }
    
    public IGlonassMeasSV CreateDefault()
    {
        return new GlonassMeasSV(Slot.Null);
    }
    
    IGlonassSVInfo IRegularClass<IGlonassSVInfo>.CreateDefault()
    {
        return new GlonassMeasSV(Slot.Null);
    }

    ISVInfo<Slot> IRegularClass<ISVInfo<Slot>>.CreateDefault()
    {
        return new GlonassMeasSV(Slot.Null);
    }
    
    /// <summary>
    /// The 1 and 4 are the bool channel flag and the Int32 channel written by WriteTo; this sum
    /// must stay in step with WriteTo and ReadFrom.
    /// </summary>
    public int BytesRequired {get {return slot.BytesRequired+1+4+meas.BytesRequired+info.BytesRequired;}}

    public void WriteTo(BinaryWriter writer)
    {
        slot.WriteTo(writer);
        writer.Write(hasChannel);
        writer.Write(channel);
        meas.WriteTo(writer);
        info.WriteTo(writer);
    }

    /// <summary>
    /// Any exception while reading, such as running out of data, is turned into false. A failure
    /// before the final Copy leaves this object unchanged.
    /// </summary>
    public bool ReadFrom(BinaryReader reader)
    {
        try
        {
            GlonassMeasSV ms=new GlonassMeasSV();
            ms.slot.ReadFrom(reader);
            ms.hasChannel=reader.ReadBoolean();
            ms.channel=reader.ReadInt32();
            if(!ms.meas.ReadFrom(reader)) return false;

            // Decoded measurements are stamped with the slot just read so they agree with their
            // satellite.
            foreach(GlonassMeas m in ms.meas)
                m.Slot=ms.Slot;

            if(!ms.info.ReadFrom(reader)) return false;

            ms.AssertFrequency();
            Copy(ms);
            return true;
        }
        catch(Exception) {return false;}
    }

    /// <summary>
    /// Bytes are read in PC byte order, the same order Encode writes.
    /// </summary>
    public bool Decode(Bytes bytes)
    {
        Stream bytesReader=new BytesReader(bytes);
        OrderedBinaryReader reader=new OrderedBinaryReader(bytesReader,ByteOrder.PC);
        return ReadFrom(reader);
    }

    public Bytes Encode()
    {
        Bytes bytes=new Bytes();
        // Reserving BytesRequired up front matches the size WriteTo is expected to produce.
        bytes.Capacity=BytesRequired;
        Stream bytesWriter=new BytesWriter(bytes);
        OrderedBinaryWriter writer=new OrderedBinaryWriter(bytesWriter,ByteOrder.PC);
        WriteTo(writer);
        return bytes;
    }
    
    public IEnumerator<IGlonassMeas> GetEnumerator() {return meas.GetEnumerator();}
    IEnumerator IEnumerable.GetEnumerator() {return meas.GetEnumerator();}

    /// <summary>
    /// The slot is forced to this satellite's slot before the sorted insert, then the shortcuts are
    /// rebuilt from the list.
    /// </summary>
    public void AddMeas(GlonassMeas toAdd)
    {
        toAdd.SetSlot(slot);
        meas.AddMeas(toAdd);
        AssertFrequency();
    }

    /// <summary>
    /// Channel and info are taken from sv only when missing here; the measurement list is replaced
    /// outright by copies of sv's, and the slot is left as it is.
    /// </summary>
    public void UpdateMeas(GlonassMeasSV sv)
    {
        if(!hasChannel && sv.hasChannel)
        {
            hasChannel=true;
            channel=sv.channel;
        }
        if(!info.IsValid && sv.info.IsValid) info.Copy(sv.info);

        meas.Copy(sv.meas);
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
    
    public void SetInfo(Angle elev, Angle azi)
    {
        info.Set(elev,azi);
    }
    
    /// <summary>
    /// Defaults to smoothed ranges and to L1, not C/A, as the first frequency.
    /// </summary>
    public bool CalcIonoDelay(ref QValue delay)
    {
        return CalcIonoDelay(ref delay,true,false);
    }
    
    /// <summary>
    /// F1 is C/A or L1 depending on useCA, and F2 is L2. False is returned, with delay untouched,
    /// when either measurement or the requested smoothed or raw ranges are missing.
    /// </summary>
    public bool CalcIonoDelay(ref QValue delay, bool useSmooth, bool useCA)
    {
        IGlonassMeas measF1=FindFreqy(useCA ? GlonassFrequency.CA : GlonassFrequency.L1);
        IGlonassMeas measF2=FindFreqy(GlonassFrequency.L2);

        if(measF1==null || measF2==null) return false;

        QValue rangeF1=QValue.Default;
        QValue rangeF2=QValue.Default;

        if(useSmooth)
        {
            if(!measF1.HasSmoothRange || !measF2.HasSmoothRange) return false;
            rangeF1=measF1.SmoothRange;
            rangeF2=measF2.SmoothRange;
        }
        else
        {
            if(!measF1.HasRange || !measF2.HasRange) return false;
            rangeF1=measF1.Range;
            rangeF2=measF2.Range;
        }

        // The range is a linear combination of the F2 and F1 ranges with fixed coefficients: for
        // example, with both ranges equal to R, iono is GammaDivisor*(1-Gamma)*R, that is R.
        QValue iono=GlonassFrequency.GammaDivisor*(rangeF2-GlonassFrequency.Gamma*rangeF1);
        // Following the combination above, delay comes out as zero when both ranges are equal.
        delay=rangeF1-iono;
        return true;
    }
    
    public void ResetChannel()
    {
        hasChannel=false;
        channel=0;
    }
    
    public void SetChannel(int _channel)
    {
        hasChannel=true;
        channel=_channel;
    }

    /// <summary>
    /// Matches on the Freq value and returns the first hit in list order, or null when none
    /// matches.
    /// </summary>
    public IGlonassMeas FindFreqy(GlonassFrequency freqy)
    {
        int count=NmrMeas;
        for(int i=0; i<count; ++i)
        {
            if(meas[i].Freqy.Freq==freqy.Freq)
                return meas[i];
        }
        return null;
    }
    
    /// <summary>
    /// Returns the existing measurement for freq, or creates one, stamps it with this slot and
    /// inserts it in order. An existing entry goes through an as-cast, so one that is not a
    /// GlonassMeas yields null.
    /// </summary>
    public GlonassMeas ObtainFreq(GlonassFrequency freq)
    {
        IGlonassMeas res=FindFreqy(freq);
        if(res!=null) return res as GlonassMeas;

        GlonassMeas ms=new GlonassMeas(freq);
        AddMeas(ms);
        return ms;
    }

    /// <summary>
    /// Starting from the defaults lets a frequency that has left the list fall back to its default.
    /// If two entries share a frequency, the later one in list order wins.
    /// </summary>
    private void AssertFrequency()
    {
        ca=GlonassMeas.DefaultCA;
        l1=GlonassMeas.DefaultL1;
        l2=GlonassMeas.DefaultL2;
        foreach(GlonassMeas meas in meas)
            CheckFreqy(meas);
    }

    private void CheckFreqy(IGlonassMeas measure)
    {
        if(measure.Freqy==GlonassFrequency.CA) ca=measure;
        else if(measure.Freqy==GlonassFrequency.L1) l1=measure;
        else if(measure.Freqy==GlonassFrequency.L2) l2=measure;
    }
    
    public int Count {get {return meas.Count;}}
    public int NmrMeas {get {return meas.Count;}}

    public IGlonassMeas GetMeas(int i) {return meas[i];}
    public IGlonassMeas this[int i] {get {return meas[i];}}
    public Slot Slot {get {return slot;}}

    public GlonassMeasSVInfo Info {get {return info;}}
    public bool HasInfo {get {return info.IsValid;}}
    public SAngle Elev {get {return (SAngle)info.Elev;}}
    public SAngle Azi {get {return (SAngle)info.Azi;}}
    public int Channel {get{return channel;}}
    public bool HasChannel {get {return hasChannel;}}

    public IGlonassMeasList Meas {get {return meas;}}

    public IGlonassMeas CA {get{return ca;}}
    public IGlonassMeas L1 {get{return l1;}}
    public IGlonassMeas L2 {get{return l2;}}

    /// <summary>
    /// Tracking and SNR are judged on the C/A measurement only, and L2 SNR has its own flag.
    /// BelowMask, Unhealthy and Disabled are constant false here, and StatusDesc is empty.
    /// </summary>
    public bool IsTracked {get {return HasSNR;}}
    public bool IsUsed {get {return isUsed;} set{isUsed=value;}}
    
    public bool HasPosition {get {return Info.IsValid;}}
    public bool HasSNR {get {return !ca.IsNull && ca.HasSNR;}}
    public bool HasSNRL2 {get {return !l2.IsNull && l2.HasSNR;}}
    public bool BelowMask {get {return false;}}
    public bool Unhealthy {get{return false;}}
    public bool Disabled {get{return false;}}
    public bool HasCA {get {return !ca.IsNull;}}
    public bool HasL1 {get {return !l1.IsNull;}}
    public bool HasL2 {get {return !l2.IsNull;}}
    public string StatusDesc {get {return String.Empty;}}
    public Slot Ident {get {return slot;}}
    /// <summary>
    /// With no C/A measurement present, SNR is read from the default C/A object.
    /// </summary>
    public double SNR {get {return ca.SNR;}}
    public double SNR_L2 {get {return l2.SNR;}}
}
}
