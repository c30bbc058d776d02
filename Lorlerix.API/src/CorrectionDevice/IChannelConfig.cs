/*
 * Gives a writable view of a channel: selected IChannel properties gain setters, and the extras
 * are edited through a configurable collection.
 */
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IChannelConfig : IChannel, IFlattenable
    {

        /// <summary>
        /// Only ReferenceStation, Band, Frequency, TransmissionRate, SignalStrength and SNRatio
        /// gain setters; ChannelID, Name, the unit strings and AllStations stay read-only.
        /// </summary>
        new IStation ReferenceStation { get; set; }

        new ChannelBandType Band { get; set; }
        new double Frequency { get; set; }
        new int TransmissionRate { get; set; }
        new double SignalStrength { get; set; }
        new double SNRatio { get; set; }

        IKeyedDataItemsConfig<string, string> ChannelExtrasConfig { get; }


    }

}
