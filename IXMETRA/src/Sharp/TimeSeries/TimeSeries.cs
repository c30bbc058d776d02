using System;
using System.Collections.Generic;

namespace IXMETRA.Sharp.TimeSeries
{
    /// <summary>
    /// An ordered collection of value records that together form a time series
    /// </summary>
    public class TimeSeries : IEnumerable<IRecord>
    {
        private int slot;
        private string title;
        private List<IRecord> records;

        /// <summary>
        /// Create a new time series with the specified slot
        /// </summary>
        /// <param name="_slot">The series index</param>
        public TimeSeries(int _slot)
        {
            slot = _slot;
            // The default title is the slot padded to two digits, so slot 3 becomes "03"; wider
            // slots such as 123 keep all their digits.
            title = string.Format("{0:00}", slot);
            records = new List<IRecord>();
        }
        /// <summary>
        /// Create a new time series with the specified slot and title
        /// </summary>
        /// <param name="_slot">The series index</param>
        /// <param name="_title">The series label</param>
        public TimeSeries(int _slot, string _title)
        {
            slot = _slot;
            title = _title;
            records = new List<IRecord>();
        }

        /// <summary>
        /// Add a record to the time series
        /// </summary>
        /// <param name="seconds">The number of seconds of elapsed time</param>
        /// <param name="value">The recorded value</param>
        public void Update(Double seconds, Double value)
        {
            IRecord record = new Record(seconds, value);
            records.Add(record);
        }
        /// <summary>
        /// Add a record with flags to the time series
        /// </summary>
        /// <param name="seconds">The number of seconds of elapsed time</param>
        /// <param name="value">The recorded value</param>
        /// <param name="flags">The binary flags describing conditions of measurement</param>
        public void Update(Double seconds, Double value, byte flags)
        {
            IRecord record = new FlaggedRecord(seconds, value, flags);
            records.Add(record);
        }

        /// <summary>
        /// The series index
        /// </summary>
        /// <value>Int32 - index</value>
        public int Slot
        {
            get { return this.slot; }
        }
        /// <summary>
        /// The series label
        /// </summary>
        /// <value>String - label</value>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }
        /// <summary>
        /// The number of records in the series
        /// </summary>
        /// <value>Int32 - number of records</value>
        public int NmrRecord
        {
            get { return this.records.Count; }
        }
        /// <summary>
        /// Obtain a record from the series by index
        /// </summary>
        /// <param name="i">Index of the desired record</param>
        /// <returns>The requested Record</returns>
        public IRecord GetRecord(int i)
        {
            return this.records[i];
        }

        /// <summary>
        /// Obtain an enumerator that allows sequential examination of each record in the time series
        /// </summary>
        /// <returns>The enumerator</returns>
        public IEnumerator<IRecord> GetEnumerator()
        {
            return this.records.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.records.GetEnumerator();
        }

        /// <summary>
        /// Create a time series representing the difference in value between this one and another one
        /// </summary>
        /// <param name="refHistory">The reference time series</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <returns>The resulting time series, holding a record at each time both series are measured</returns>
        public TimeSeries Difference(TimeSeries refHistory, bool orFlags)
        {
            return Difference(refHistory, orFlags, string.Empty);
        }
        /// <summary>
        /// Create a time series representing the difference in value between this one and another one
        /// </summary>
        /// <param name="refHistory">The reference time series</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <param name="_title">The title to give the resulting series; if empty, it is the combination of the titles of the relevant series</param>
        /// <returns>The resulting time series, holding a record at each time both series are measured</returns>
        public TimeSeries Difference(TimeSeries refHistory, bool orFlags, string _title)
        {
            TimeSeries   result;

            // An empty or null title falls back to "this - reference", for example "03 - 01".
            if (string.IsNullOrEmpty(_title))
                result = new TimeSeries(this.slot, this.title + " - " + refHistory.Title);
            else
                result = new TimeSeries(this.slot, _title);
            int refN = refHistory.NmrRecord;
            // With an empty reference no time can match, so the result is returned empty.
            if (refN < 1)
                return result; // reference empty, so no result

            int refI = 0;
            IRecord refRec = refHistory.GetRecord(refI);
            int n = this.NmrRecord;
            for (int i = 0; i < n; ++i)
            {
                IRecord rec = this.GetRecord(i);
                bool found = false;

                int comp;
                // Both series are walked as a merge, which assumes each is sorted by ascending
                // time; out-of-order records are skipped without a match.
                do
                {
                    // Times within 0.001 seconds count as the same measurement, so 10.0004 and
                    // 10.0 pair up.
                    comp = IXMETRA.Number.Compare(rec.Seconds, refRec.Seconds, 0.001);
                    if (comp == 0)
                    {
                        // match, check flags
                        int flags = orFlags ? (rec.Flags | refRec.Flags) : (rec.Flags & refRec.Flags);

                        // add difference to the output
                        IRecord diff = new FlaggedRecord(rec.Seconds, rec.Value - refRec.Value, (byte)flags);
                        result.records.Add(diff);

                        found = true;
                    }
                    // The reference advances either past an earlier reference time or after a
                    // match, so each reference record is used at most once.
                    if (comp > 0 || found)
                    {
                        // no match, advance...
                        refI += 1;
                        // Once the reference runs out, no later record of this series can match,
                        // so the result is returned at once.
                        if (refI >= refN)
                            return result; // don't go past the end of the reference, nothing more to generate

                        refRec = refHistory.GetRecord(refI);
                    }
                } while (comp > 0);
            }
            return result;
        }
        /// <summary>
        /// Create a time series of the changes in value over time within this time series
        /// </summary>
        /// <param name="minTime">The maximum time interval to compute, above which the output will remain absent</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <returns>The resulting time series, created implicitly from the first</returns>
        public TimeSeries FirstDifference(double minTime, bool orFlags)
        {
            return FirstDifference(minTime, orFlags, string.Empty);
        }
        /// <summary>
        /// Create a time series of the changes in value over time within this time series
        /// </summary>
        /// <param name="minTime">The maximum time interval to compute, above which the output will remain absent</param>
        /// <param name="orFlags">The means of combining binary flags; true for or, false for and</param>
        /// <param name="_title">The title to give the resulting series; if empty, it is derived from the title of this series</param>
        /// <returns>The resulting time series, created implicitly from the first</returns>
        public TimeSeries FirstDifference(double minTime, bool orFlags, string _title)
        {
            TimeSeries result;

            if (string.IsNullOrEmpty(_title))
            {
                // Generate implict title
                string title = this.title;
                // A title that already holds "dot" past its first character just gets " dot"
                // appended; otherwise a title with a space is wrapped in parentheses, so "A B"
                // becomes "(A B) dot".
                if (title.IndexOf("dot") > 0)
                    title = title + " dot";
                else
                {
                    int paren = title.IndexOf(' ');
                    if (paren < 0)
                        title = title + " dot";
                    else
                        title = "(" + title + ") " + "dot";
                }
                result = new TimeSeries(this.slot, title);
            }
            else
                result = new TimeSeries(this.slot, _title);
            int n = this.NmrRecord;
            // At least two records are needed to form one interval.
            if (n < 2)
                return result;  // Only one value, can't create duration

            // Create differences
            IRecord last = this.records[0];
            for (int i = 1; i < n; ++i)
            {
                IRecord rec = this.records[i];

                double currMinTime = rec.Seconds - last.Seconds;
                // Pairs farther apart than minTime, or with zero or negative spacing, are skipped;
                // the positive check also prevents division by zero.
                if (currMinTime <= minTime && currMinTime > 0)
                {
                    double slope = (rec.Value - last.Value) / currMinTime;
                    // The slope is stamped at the midpoint of the interval; for records
                    // at 10 and 12 seconds it sits at 11.
                    double time = (last.Seconds + 0.5 * currMinTime);

                    int flags = orFlags ? (rec.Flags | last.Flags) : (rec.Flags & last.Flags);

                    IRecord diff = new FlaggedRecord(time, slope, (byte)flags);
                    result.records.Add(diff);
                }
                // The previous record moves on even when a pair is skipped, so a gap is never
                // bridged by the next pair.
                last = rec;
            }
            return result;
        }

    }
}
