using System;

namespace IXMETRA.Sharp.TimeSeries
{
    /// <summary>
    /// A record of a time series containing a single value at a specific time
    /// </summary>
    public class Record : IRecord
    {
        private double seconds;
        private double value;

        /// <summary>
        /// Create a new record instance
        /// </summary>
        /// <param name="_seconds">The number of seconds of elapsed time</param>
        /// <param name="_value">The recorded value</param>
        public Record(double _seconds, double _value)
        {
            // The record is immutable once built; series rely on this when sharing record
            // instances.
            this.seconds = _seconds;
            this.value = _value;
        }
        /// <summary>
        /// All records are considered to be valid
        /// </summary>
        /// <value>Byte</value>
        public byte Flags
        {
            // Every plain record reports a flags value of 1 so that AND or OR combination with
            // flagged records keeps that bit set; 0 would clear flags when combined with AND.
            get { return 1; }
        }

        /// <summary>
        /// Elapsed time in seconds
        /// </summary>
        /// <value>Double - elapsed time in seconds</value>
        public Double Seconds
        {
            get { return this.seconds; }
        }
        /// <summary>
        /// The recorded value
        /// </summary>
        /// <value>Double - recorded value</value>
        public Double Value
        {
            get { return this.value; }
        }
    }
}
