/*
 * Keeps a list of GLONASS measurements ordered by each measurement's Compare result, and hands
 * serialization, enumeration and indexing straight to the underlying RegularList. Copy fills the
 * list with clones of another list's entries. AddMeas stores the given object itself: it either
 * inserts it in order or, when an equal entry already exists, copies its values into that entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
public class GlonassMeasList : IGlonassMeasList
{
    private RegularList<IGlonassMeas> meas;

    public GlonassMeasList()
    {
        meas=new RegularList<IGlonassMeas>(GlonassMeas.Create);
    }

    public GlonassMeasList(IGlonassMeasList measList)
    {
        meas=new RegularList<IGlonassMeas>(GlonassMeas.Create);
        Copy(measList);
    }

    public void Clear() {meas.Clear();}

    public IGlonassMeasList CreateDefault()
    {
        return new GlonassMeasList();
    }

    public IGlonassMeasList Clone()
    {
        return new GlonassMeasList(this);
    }
    object ICloneable.Clone() {return Clone();}

    public void SetToDefault()
    {
        meas.SetToDefault();
    }

    /// <summary>
    /// Clearing first means the result holds only the source's entries. Each entry is added as its
    /// Clone result rather than as the source's own object.
    /// </summary>
    public void Copy(IGlonassMeasList measSet)
    {
        meas.Clear();
        foreach(IGlonassMeas m in measSet) meas.Add(m.Clone());
    }

    public int BytesRequired {get {return meas.BytesRequired;}}

    public bool Decode(Bytes bytes)
    {
        return meas.Decode(bytes);
    }

    public Bytes Encode()
    {
        return meas.Encode();
    }

    public bool ReadFrom(BinaryReader reader)
    {
        return meas.ReadFrom(reader);
    }

    public void WriteTo(BinaryWriter writer)
    {
        meas.WriteTo(writer);
    }
    
    public IEnumerator<IGlonassMeas> GetEnumerator() {return meas.GetEnumerator();}
    IEnumerator IEnumerable.GetEnumerator() {return meas.GetEnumerator();}
    public int Count {get {return meas.Count;}}

    public int NmrMeas {get {return meas.Count;}}
    public IGlonassMeas this[int i] {get {return meas[i];}}

    /// <summary>
    /// Assumes the list is already sorted, since it stops at the first entry that compares equal or
    /// greater. Example: with entries A and C and A&lt;B&lt;C, B is compared with A (positive),
    /// then with C (negative), and is inserted at index 1, giving A, B, C.
    /// </summary>
    public void AddMeas(GlonassMeas toAdd)
    {
        int count=meas.Count;
        for(int i=0; i<count; ++i)
        {
            int comp=toAdd.Compare(meas[i]);
            if(comp==0)
            {
                meas[i].Copy(toAdd);
                return;
            }
            if(comp<0)
            {
                meas.Insert(i,toAdd);
                return;
            }
        }
        meas.Add(toAdd);
    }
}
}
