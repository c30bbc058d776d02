/*
 * Estimates the offset between the PC clock and GPS time from timestamped GPS time samples. Each
 * TimeSynchInfo records when its sample arrived. TimeSynch.Update folds each sample into a running
 * average of the offset, which drives Now, GPSNow and UTCNow, and, once enough samples have come
 * in, GPSTime.LocalToUTC.
 */
using System;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API
{
    public class TimeSynchInfo
    {
        public TimeSynchInfo(GPSTime _gpsTime)
        {
            gpsTime = _gpsTime;
            wasRequested = false;
            msReceived = Timer.AgeMS;
            msRequest = 0.0;
        }

        public TimeSynchInfo(GPSTime _gpsTime, double _msRequest)
        {
            gpsTime = _gpsTime;
            wasRequested = true;
            msReceived = Timer.AgeMS;
            msRequest = _msRequest;
        }

        public bool WasRequested { get { return wasRequested; } }

        /// <summary>
        /// For an unrequested sample msRequest is 0, so this equals the arrival age itself.
        /// </summary>
        public double RoundTrip { get { return msReceived - msRequest; } }

        public GPSTime GPSTime { get { return gpsTime; } }

        public double Received { get { return msReceived; } }

        /// <summary>
        /// Milliseconds since the sample arrived, measured anew at each read.
        /// </summary>
        public double MSDelay { get { return Timer.AgeMS - msReceived; } }

        private GPSTime gpsTime;
        private double msRequest, msReceived;
        bool wasRequested;
    }

    public class TimeSynch : IGPSTimer
    {
        public static TimeSpan JumpLimit = TimeSpan.FromSeconds(10);
        public TimeSynch()
        {
            count = 0;
            delta = TimeSpan.Zero;
        }

        public void Update(TimeSynchInfo info)
        {
            double msDelay = info.MSDelay;

            // Backdates the PC clock by the time since arrival, so dt is the GPS-minus-PC offset
            // at the moment the sample came in.
            TimeSpan dt = info.GPSTime - (GPSTime.FromPC - TimeSpan.FromMilliseconds(msDelay));

            // Once valid, a sample more than JumpLimit (10 s) away from the current average
            // discards it and restarts the average from this sample.
            if (IsValid)
            {
                TimeSpan jump = dt - delta;
                if (jump < TimeSpan.Zero) jump = -jump;

                if (jump > JumpLimit)
                {
                    count = 0;
                    delta = TimeSpan.Zero;
                }
            }

            // Running mean: with count 3, delta 2.0 s and dt 2.4 s, the new delta is (3 × 2.0 +
            // 2.4) / 4 = 2.1 s. With count capped at 100, each later sample weighs 1/101.
            delta = TimeSpan.FromSeconds((count * delta.TotalSeconds + dt.TotalSeconds) / (count + 1));

            if (count < 100) ++count;

            if (IsValid)
            {
                GPSTime.LocalToUTC = delta;
            }
        }
        #region IGPSTimer Members

        /// <summary>
        /// True from the sixth Update on. Before that, samples are averaged without the jump test
        /// and not published.
        /// </summary>
        public bool IsValid { get { return count > 5; } }

        public GPSTime Now { get { return GPSNow; } }

        public GPSTime GPSNow { get { return GPSTime.FromPC + delta; } }

        public System.DateTime UTCNow { get { return GPSNow.UTC; } }
        #endregion

        private int count;
        private TimeSpan delta;
    }
}
