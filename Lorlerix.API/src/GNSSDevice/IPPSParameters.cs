/*
 * Pulse-per-second settings: interval, polarity, delay in nanoseconds and timing alignment,
 * read-only here, with the config form adding setters and two update methods.
 */
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    public interface IPPSParameters
    {

        PPSInterval Interval { get; }
        MarkerPolarity Polarity { get; }
        double DelayNS { get; }
        PPSTimingAlignment TimingAlignment { get; }
        /// <summary>
        /// Two events keep changes apart: ParametersChanged, and ParametersChangedFromDevice for
        /// changes that come from the device side, matching Update and UpdateFromDevice in the
        /// config form.
        /// </summary>
        event DataUpdateHandler ParametersChanged;
        event DataUpdateHandler ParametersChangedFromDevice;

    }

    public interface IPPSParametersConfig : IPPSParameters
    {
        new PPSInterval Interval { get; set; }
        new MarkerPolarity Polarity { get; set; }
        new double DelayNS { get; set; }
        new PPSTimingAlignment TimingAlignment { get; set; }

        void Update();
        void UpdateFromDevice();
    }

}
