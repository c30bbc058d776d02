/*
 * Keeps a slot-ordered list of GLONASS almanac records and answers per-satellite queries over it.
 * Storage, copying and binary encoding go to a RegularList built with AlmanacGlonassSV.Create as
 * its element factory. Add and UpdateGlonassSV insert by slot, and UpdateGlonassSV replaces an
 * existing record only when the incoming one has a later reference time. CalculatePosn and
 * GetGlonassIonoSF look a satellite up with Find and return false when it is absent.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using IXMETRA.IO;
using IXMETRA.Coord;


namespace IXMETRA.GNSS
{
    /// <summary>
    /// Almanac records kept in ascending slot order. Find and UpdateGlonassSV both rely on this
    /// order, and Add inserts in slot order to keep it.
    /// </summary>
    public class AlmanacGlonassSVSet : IAlmanacGlonassSVSet
    {
        public AlmanacGlonassSVSet()
        {
            svs = new RegularList<IAlmanacGlonassSV>(AlmanacGlonassSV.Create);
        }

        public AlmanacGlonassSVSet(IAlmanacGlonassSVSet info)
        {
            svs = new RegularList<IAlmanacGlonassSV>(AlmanacGlonassSV.Create);
            Copy(info);
        }

        public IAlmanacGlonassSVSet CreateDefault()
        {
            return new AlmanacGlonassSVSet();
        }

        public IAlmanacGlonassSVSet Clone()
        {
            return new AlmanacGlonassSVSet(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            svs.SetToDefault();
        }

        public void Copy(IAlmanacGlonassSVSet info)
        {
            svs.Copy(info.SVs);
        }

        public int BytesRequired
        {
            get
            {
                return svs.BytesRequired;
            }
        }

        public bool Decode(Bytes bytes)
        {
            return svs.Decode(bytes);
        }

        public Bytes Encode()
        {
            return svs.Encode();
        }

        public bool ReadFrom(BinaryReader reader)
        {
            return svs.ReadFrom(reader);
        }

        public void WriteTo(BinaryWriter writer)
        {
            svs.WriteTo(writer);
        }

        public void Clear()
        {
            svs.Clear();
        }

        /// <summary>
        /// Walks past every record whose slot is less than or equal to the new one, so a duplicate
        /// slot goes after the existing ones. With slots 1, 3, 3, 5, adding 3 inserts at index 3.
        /// The record object itself is stored, not a copy.
        /// </summary>
        public void Add(IAlmanacGlonassSV toAdd)
        {
            int i = 0;
            while (i < svs.Count && svs[i].Slot.Value <= toAdd.Slot.Value)
            {
                i++;
            }
            svs.Insert(i, toAdd);
        }

        public int NmrSV
        {
            get
            {
                return svs.Count;
            }
        }

        public IAlmanacGlonassSV this[int i]
        {
            get
            {
                return svs[i];
            }
        }

        public IEnumerator<IAlmanacGlonassSV> GetEnumerator()
        {
            return svs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return svs.GetEnumerator();
        }

        /// <summary>
        /// Linear scan that stops once the list passes the wanted slot, which is correct only while
        /// the list stays sorted; returns the first record with a matching slot, or null.
        /// </summary>
        public IAlmanacGlonassSV Find(Slot slot)
        {
            int numberSVs = svs.Count;
            for (int i = 0; i < numberSVs; i++)
            {
                IAlmanacGlonassSV sv = svs[i];
                int comparison = slot.Value - sv.Slot.Value;
                if (comparison == 0)
                {
                    return sv;
                }
                if (comparison < 0)
                {
                    return null;
                }
            }
            return null;
        }

        public bool Contains(Slot slot)
        {
            return (Find(slot) != null);
        }

        /// <summary>
        /// For a matching slot, it compares reference times built from DNA and TLambda, each
        /// resolved against today's date. The new record replaces the old only when it is strictly
        /// later, and an equal or older one returns false. Otherwise it is inserted before the
        /// first larger slot or appended at the end.
        /// </summary>
        public bool UpdateGlonassSV(IAlmanacGlonassSV toAdd)
        {
            int numberSVs = svs.Count;
            for (int i = 0; i < numberSVs; i++)
            {
                IAlmanacGlonassSV sv = svs[i];
                // Equality here uses Slot's == operator, while the ordering test below uses
                // Slot.Value.
                if (sv.Slot == toAdd.Slot)
                {
                    GloTime n = new GloTime(toAdd.DNA, toAdd.TLambda);
                    GloTime o = new GloTime(sv.DNA, sv.TLambda);
                    Date date = Date.Now;

                    n.ResolveLeapYear(date);
                    o.ResolveLeapYear(date);
                    if (n > o)
                    {
                        svs[i] = toAdd;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Slot slot;
                    slot = toAdd.Slot;

                    if (slot.Value < sv.Slot.Value)
                    {
                        svs.Insert(i, toAdd);
                        return true;
                    }
                }
            }
            svs.Add(toAdd);
            return true;
        }

        public bool CalculatePosn(Slot slot, GPSTime when, ECEF where, out double clock)
        {
            // The cast requires records to be AlmanacGlonassSV instances; for a missing slot,
            // clock is set to 0.0 and false is returned.
            AlmanacGlonassSV sv = (AlmanacGlonassSV)Find(slot);
            if (sv == null)
            {
                clock = 0.0;
                return false;
            }
            return sv.CalculatePosn(when, where, out clock);
        }

        /// <summary>
        /// sf is the square of the GPS-to-GLONASS carrier frequency ratio for the satellite's
        /// channel, so a ratio of 0.98 gives 0.9604; a missing slot yields 1.0 and false.
        /// </summary>
        public bool GetGlonassIonoSF(Slot slot, out double sf)
        {
            IAlmanacGlonassSV sv = (AlmanacGlonassSV)Find(slot);
            if (sv == null)
            {
                sf = 1.0;
                return false;
            }

            #region most basic method
            // use the almanac parameters

            int channel = sv.Channel;
            double gloFreq = GlonassFrequency.CA.GetChannelFrequency(channel);

            double gpsFreq = GPSFreqy.CA.Freq;
            double ratio = gpsFreq / gloFreq;
            sf = ratio * ratio;
            return true;
            #endregion
        }



        #region data
        private RegularList<IAlmanacGlonassSV> svs;
        #endregion

        #region properties
        /// <summary>
        /// Exposes the live list, so changes made through it bypass Add's slot ordering.
        /// </summary>
        public RegularList<IAlmanacGlonassSV> SVs
        {
            get
            {
                return svs;
            }
        }
        #endregion

    }
}
