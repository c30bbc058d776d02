/*
 * Gives a read-only view of one correction channel: its stations, band, frequency, rate, signal
 * quality and free-form extras, with IChannelConfig adding setters.
 */
using System.Collections.Generic;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IChannel : IFlattenable
    {
        bool IsPrimaryChannel { get; }
        string ChannelID { get; }
        IStation ReferenceStation { get; }
        ICollection<IStation> AllStations { get; }

        ChannelBandType Band { get; }
        string Name { get; }
        double Frequency { get; }
        int TransmissionRate { get; }
        double SignalStrength { get; }
        /// <summary>
        /// Signal strength and SNR each come with a unit string, so a value is read together with
        /// its unit.
        /// </summary>
        string SignalStrengthUnits { get; }
        double SNRatio { get; }
        string SNRatioUnits { get; }

        /// <summary>
        /// Extras are string key/value pairs for data the fixed properties don't carry.
        /// </summary>
        IKeyedDataItems<string, string> ChannelExtras { get; }

    }

}
