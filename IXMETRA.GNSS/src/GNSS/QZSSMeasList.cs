using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA.IO;

namespace IXMETRA.GNSS {


/// <summary>
/// Keeps measurements sorted by PRN and then frequency, with at most one entry for each pair when
/// added through AddMeas.
/// </summary>
public class QZSSMeasList : IQZSSMeasList {
    // PUBLIC:

    // ctor:
    public QZSSMeasList() {
        // The factory lets RegularList create empty elements, for example when decoding.
        meas = new RegularList<IQZSSMeas>(QZSSMeas.Create);
        return;
    }
    public QZSSMeasList(IQZSSMeasList measList) {
        meas = new RegularList<IQZSSMeas>(QZSSMeas.Create);
        Copy(measList);
    }

    // virtual public
    public void Clear() {
        meas.Clear();
    }


    // =====================
    // IRegular<IMeasList>


    // virtual public
    public IQZSSMeasList CreateDefault() {
        return new QZSSMeasList();
    }

    // virtual public
    public IQZSSMeasList Clone() {
        return new QZSSMeasList(this);
    }

    // From System.ICloneable:
    object System.ICloneable.Clone() {
        return Clone();
    }

    // virtual public
    public void SetToDefault() {
        meas.SetToDefault();
    }

    // virtual public
    public void Copy(IQZSSMeasList measSet) {
        // Clears first, so copying a list replaces the contents instead of merging them.
        meas.Clear();
        foreach(IQZSSMeas m in measSet) {
            // importantly, Clone() gets the correct
            //  derived type:
            meas.Add(m.Clone());
        }
    }

    // =====================
    // IFlattenable<IMeasSet>:

    // virtual public
    public int BytesRequired {
        get {
            return meas.BytesRequired;
        }
    }

    // virtual public
    public bool Decode(Bytes bytes) {
        return meas.Decode(bytes);
    }

    // virtual public
    public Bytes Encode() {
        return meas.Encode();
    }

    // virtual public
    public bool ReadFrom(BinaryReader reader) {
        return meas.ReadFrom(reader);
    }

    // virutal public
    public void WriteTo(BinaryWriter writer) {
        meas.WriteTo(writer);
    }

    // IEnumerable<IMeas> Members:

    // virtual public
    public IEnumerator<IQZSSMeas> GetEnumerator() {
        return meas.GetEnumerator();
    }

    // From IEnumerable Members:
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return  meas.GetEnumerator();
    }
    //==============================
    // IArray<IMeas>

    // virtual public
    public int Count {
        get {
            return meas.Count;
        }
    }

    // virtual public
    public int NmrMeas {
        // Always the same value as Count.
        get {
            return meas.Count;
        }
    }

    // virtual public
    public IQZSSMeas this[int i] {
        get {
            return meas[i];
        }
    }

    // ================================
    // For Ordered Set implementation:

    // public
    public void AddMeas(QZSSMeas toAdd) {

        // Computes insert position / overwrite
        //  if Meas already exists
        for(int i=meas.Count,k=0; k<i; k++) {
            // The list is sorted, so the first element not below toAdd is either the match or the
            // insert point. For example, adding (PRN 5, L2) to [(5, L1), (7, CA)] inserts it at
            // index 1.
            int comp = toAdd.Compare(meas[k]);
            if(comp == 0) {
                // Duplicate key: the existing element is overwritten in place and the list size is
                // unchanged.
                meas[k].Copy(toAdd);
                return;
            }
            if(comp < 0) {
                meas.Insert(k,toAdd);
                return;
            }
            // else carry on
        }
        // else List is empty or
        //  the least;
        meas.Add(toAdd);
    }

    // =======================================
    //
    // PRIVATE:
    //
    private RegularList<IQZSSMeas> meas;
};
}
