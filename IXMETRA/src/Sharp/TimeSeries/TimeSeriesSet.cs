using System;
using System.Collections.Generic;

namespace IXMETRA.Sharp.TimeSeries
{
    /// <summary>
    /// A complete set of multiple time series indexed (neither ordered nor complete)
    /// </summary>
    public class TimeSeriesSet : IEnumerable<TimeSeries>
    {
        private string title;

        /// <summary>
        /// hasData tells a real range from the zeros set by Clear, so the first reading seeds min,
        /// max, start and end.
        /// </summary>
        private bool hasData;
        private double startTime;
        private double endTime;
        private double minValue;
        private double maxValue;

        // The time series are the 'embedded' elements.
        // They are kept ordered by slot and kept full, so no need for a hash table
        List<TimeSeries> slots;

        /// <summary>
        /// Creat a new empty time series set
        /// </summary>
        public TimeSeriesSet()
        {
            slots = new List<TimeSeries>();
        }

        /// <summary>
        /// Set the title associated with a time series slot
        /// </summary>
        /// <param name="slot">The slot</param>
        /// <param name="title">Its new title</param>
        public void SetSlotTitle(int slot, string title)
        {
            TimeSeries timeSeries = this.ObtainSlot(slot);
            timeSeries.Title = title;
        }
        /// <summary>
        /// Empty every time series and set its state to the way it was newly created
        /// </summary>
        public void Clear()
        {
            this.hasData = false;
            this.startTime = 0;
            this.endTime = 0;
            this.minValue = 0;
            this.maxValue = 0;
            // Series objects are dropped rather than emptied, so references held by callers keep
            // their old records.
            this.slots.Clear();
        }
        /// <summary>
        /// Add a measurement to the set without flags
        /// </summary>
        /// <param name="slot">The time series slot</param>
        /// <param name="seconds">Elapsed time in seconds</param>
        /// <param name="value">The recorded value</param>
        public void Update(int slot, double seconds, double value)
        {
            TimeSeries timeSeries = ObtainSlot(slot);
            timeSeries.Update(seconds, value);
            // Every added reading widens the set's time and value ranges, whichever slot it lands
            // in.
            this.UpdateStats(seconds, value);
        }
        /// <summary>
        /// Add a measurement with flags to the set 
        /// </summary>
        /// <param name="slot">The time series slot</param>
        /// <param name="seconds">Elapsed time in seconds</param>
        /// <param name="value">The recorded value</param>
        /// <param name="flags">Binary flags describing conditions of measurement</param>
        public void Update(int slot, double seconds, double value, byte flags)
        {
            TimeSeries timeSeries = ObtainSlot(slot);
            timeSeries.Update(seconds, value, flags);
            this.UpdateStats(seconds, value);
        }

        private void UpdateStats(double seconds, double value)
        {
            if (this.hasData)
            {
                IXMETRA.Number.UpdateRange(ref this.minValue, ref this.maxValue, value);
                IXMETRA.Number.UpdateRange(ref this.startTime, ref this.endTime, seconds);
            }
            else
            {
                this.hasData = true;
                this.minValue = this.maxValue = value;
                this.startTime = this.endTime = seconds;
            }
        }

        /// <summary>
        /// See if a certain time series slot exists
        /// </summary>
        /// <param name="slot">The slot to find</param>
        /// <returns>If found, the position within the collection; else -1</returns>
        public int FindSlot(int slot)
        {
            // Hash table could be faster if dense, but assume sparse
            int n = this.NmrSlot;
            for (int i = 0; i < n; ++i)
            {
                int currSlot = this.slots[i].Slot;
                if (slot == currSlot)
                    return i;
                // Because slots are sorted, passing a larger slot number means the wanted one is
                // absent.
                if (slot < currSlot)
                    return -1;
            }
            return -1;
        }
        /// <summary>
        /// Obtain the time series in a slot or create it if missing 
        /// </summary>
        /// <param name="slot">The slot of interest</param>
        /// <returns>The desired time series, newly created if necessary</returns>
        public TimeSeries ObtainSlot(int slot)
        {
            int n = this.NmrSlot;
            for (int i = 0; i < n; ++i)
            {
                int currSlot = this.slots[i].Slot;
                if (slot == currSlot)
                    return this.slots[i];
                // Inserting at the first larger slot keeps the list sorted; for slots 1, 5, asking
                // for 3 inserts at index 1.
                if (slot < currSlot)
                {
                    TimeSeries nextSlot = new TimeSeries(slot);
                    this.slots.Insert(i, nextSlot);
                    return nextSlot;
                }
            }
            TimeSeries timeSeries = new TimeSeries(slot);
            this.slots.Add(timeSeries);
            return timeSeries;
        }
        /// <summary>
        /// Add a complete time series to the set
        /// </summary>
        /// <param name="slot">The time series</param>
        public void AddSlot(TimeSeries slot)
        {
            // The series is inserted in slot order, keeping the ordering FindSlot and ObtainSlot
            // depend on; one whose slot is already held replaces that series.
            int i = 0;
            while (i < this.slots.Count && this.slots[i].Slot < slot.Slot)
                ++i;
            if (i < this.slots.Count && this.slots[i].Slot == slot.Slot)
                this.slots[i] = slot;
            else
                this.slots.Insert(i, slot);
            foreach (IRecord record in slot)
                this.UpdateStats(record.Seconds, record.Value);
        }

        /// <summary>
        /// Create a new time series set containing the differences between a contained time series and all the others
        /// </summary>
        /// <param name="slot">The reference time series</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <returns>The time series set created</returns>
        public TimeSeriesSet DifferenceAgainst(int slot, bool orFlags)
        {
            TimeSeriesSet result = new TimeSeriesSet();
            result.Title = title;

            int slotI = FindSlot(slot);
            // An unknown reference slot yields an empty set that carries only this set's title.
            if (slotI < 0)
                return result;

            TimeSeries reference = this.slots[slotI];
            result.Title = title + " differenced against " + reference.Title;

            int n = this.NmrSlot;
            for (int i = 0; i < n; ++i)
            {
                // The reference is not differenced against itself, so the result has one series
                // fewer than this set.
                if (i == slotI)
                    continue;

                TimeSeries timeSeries = this.slots[i];
                TimeSeries diff = timeSeries.Difference(reference, orFlags);
                result.AddSlot(diff);
            }
            return result;
        }
        /// <summary>
        /// Create a new time series set containing the time derivatives of the set's time series
        /// </summary>
        /// <param name="minTime">The maximum time interval to compute, above which the output will remain absent</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <returns>The time series set created</returns>
        public TimeSeriesSet FirstDifference(double minTime, bool orFlags)
        {
            TimeSeriesSet result = new TimeSeriesSet();
            result.Title = title + " First Difference";

            foreach (TimeSeries series in this.slots)
            {
                // Each result series keeps its source slot number and gets a derived title.
                TimeSeries diff = series.FirstDifference(minTime, orFlags);
                result.AddSlot(diff);
            }
            return result;
        }

        /// <summary>
        /// The number of time series held in the set
        /// </summary>
        /// <value>Int32 number of time series</value>
        public int NmrSlot
        {
            get { return this.slots.Count; }
        }
        /// <summary>
        /// A time series within the set via its index
        /// </summary>
        /// <param name="i">The index of the desired time series</param>
        /// <returns>A TimeSeries at the given index</returns>
        public TimeSeries GetSlot(int i)
        {
            return this.slots[i];
        }

        /// <summary>
        /// Whether the set has any data records
        /// </summary>
        /// <value>true if data are present</value>
        public bool HasData
        {
            get { return this.hasData; }
        }
        /// <summary>
        /// The earliest time encounteredin the set
        /// </summary>
        /// <value>Double - elapsed time in seconds</value>
        public double StartTime
        {
            get { return this.startTime; }
        }
        /// <summary>
        /// The latest time encounteredin the set
        /// </summary>
        /// <value>Double - elapsed time in seconds</value>
        public double EndTime
        {
            get { return this.endTime; }
        }
        /// <summary>
        /// The smallest value encounteredin the set
        /// </summary>
        /// <value>Double</value>
        public double MinValue
        {
            get { return this.minValue; }
        }
        /// <summary>
        /// The largest value encounteredin the set
        /// </summary>
        /// <value>Double</value>
        public double MaxValue
        {
            get { return this.maxValue; }
        }
        /// <summary>
        /// The total range of time over which measurements were recorded
        /// </summary>
        /// <value>Double - elapsed time in seconds</value>
        public double TimeRange
        {
            get { return this.endTime - this.startTime; }
        }
        /// <summary>
        /// The total span of values encounteredin the set
        /// </summary>
        /// <value>Double</value>
        public double ValueRange
        {
            get { return this.maxValue - this.minValue; }
        }

        /// <summary>
        /// The set's title
        /// </summary>
        /// <value>String - title</value>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        /// <summary>
        /// The set's title
        /// </summary>
        /// <returns>The title</returns>
        public override string ToString()
        {
            return this.title;
        }

        /// <summary>
        /// Obtain an enumerator that permits sequential enumeration over the set's contained time series
        /// </summary>
        /// <returns>The enumerator</returns>
        public IEnumerator<TimeSeries> GetEnumerator()
        {
            return this.slots.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.slots.GetEnumerator();
        }

    }
}
