/*
 * Holds the four PPS pulse settings (interval, marker polarity, delay in nanoseconds and timing
 * alignment) as plain fields. Setters only store. Listeners learn of changes only when a caller
 * invokes Update, which raises ParametersChanged, or UpdateFromDevice, which raises
 * ParametersChangedFromDevice, so local edits and device reports stay on separate events. Copy and
 * the copy constructor transfer the four settings but no event subscriptions.
 */
using System;
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// A concrete PPS pulse implementation
    /// </summary>
    public class PPSParameters : IPPSParametersConfig, ICloneable
    {
        public PPSParameters()
        {
            SetToDefault();
        }

        /// <summary>
        /// Defaults are applied first, then Copy overwrites every field; a null source throws when
        /// Copy reads its properties.
        /// </summary>
        public PPSParameters(IPPSParameters toCopy)
        {
            SetToDefault();
            Copy(toCopy);
        }

        public event DataUpdateHandler ParametersChanged;
        public event DataUpdateHandler ParametersChangedFromDevice;

        public IPPSParameters CreateDefault()
        {
            return new PPSParameters();
        }

        public IPPSParameters Clone()
        {
            return new PPSParameters(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Defaults are one pulse per second, a rising-edge marker, zero delay and Adjust
        /// alignment.
        /// </summary>
        public void SetToDefault()
        {
            ppsInterval = PPSInterval.PerSecond;
            markerPolarity = MarkerPolarity.Rising;
            delayNS = 0.0;
            alignment = PPSTimingAlignment.Adjust;
        }

        public void Copy(IPPSParameters toCopy)
        {
            ppsInterval = toCopy.Interval;
            markerPolarity = toCopy.Polarity;
            delayNS = toCopy.DelayNS;
            alignment = toCopy.TimingAlignment;
        }

        public PPSInterval Interval
        {
            get { return ppsInterval; }
            set { ppsInterval = value; }
        }

        public MarkerPolarity Polarity
        {
            get { return markerPolarity; }
            set { markerPolarity = value; }
        }

        public double DelayNS
        {
            get { return delayNS; }
            set { delayNS = value; }
        }

        public PPSTimingAlignment TimingAlignment
        {
            get { return alignment;  }
            set { alignment = value; }
        }

        /// <summary>
        /// Property setters raise nothing, so after changing settings a caller must call this for
        /// ParametersChanged subscribers to react.
        /// </summary>
        public void Update()
        {
            if (ParametersChanged != null)
                ParametersChanged();
        }

        public void UpdateFromDevice()
        {
            if (ParametersChangedFromDevice != null)
                ParametersChangedFromDevice();
        }

        private PPSInterval ppsInterval;
        private MarkerPolarity markerPolarity;
        private double delayNS;
        private PPSTimingAlignment alignment;
    }
}
