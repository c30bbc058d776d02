using System;

namespace IXMETRA.Sharp.TimeSeries
{
    /// <summary>
    /// A record of a time series containing a single value at a specific time along with binary flags that describe conditions associate with the measurement
    /// </summary>
    public class FlaggedRecord : IRecord
    {
        private double seconds;
        private double value;
        private byte flags;

        /// <summary>
        /// Create a new flagged record instance
        /// </summary>
        /// <param name="_seconds">The number of seconds of elapsed time</param>
        /// <param name="_value">The recorded value</param>
        /// <param name="_flags">The binary flags defining conditions affecting the measurement</param>
        public FlaggedRecord(double _seconds, double _value, byte _flags)
        {
            // Like Record, the fields are fixed at construction, so a flagged record can be shared
            // between series without copying.
            this.seconds = _seconds;
            this.value = _value;
            this.flags = _flags;
        }

        /// <summary>
        /// The binary flags defining conditions affecting the measurement
        /// </summary>
        /// <value>Bytes containing the flags</value>
        public byte Flags
        {
            // Flags are combined bitwise when series are differenced, with OR or AND chosen by the
            // caller.
            get { return this.flags; }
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
