/*
 * Describes a UHF radio link: protocol, squelch, modulation, error correction, channel spacing and
 * link name, each with a change event. Protocol, modulation and error correction are strings, and
 * each also has a list of supported strings.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IUHFDataLink
    {

        string Protocol { get; }
        event DataUpdateHandler ProtocolChanged;
        ICollection<string> SupportedProtocols { get; }

        SquelchLevel Squelch { get; }
        event DataUpdateHandler SquelchChanged;

        string Modulation { get; }
        event DataUpdateHandler ModulationChanged;
        ICollection<string> SupportedModulations { get; }

        string ErrorCorrection { get; }
        event DataUpdateHandler ErrorCorrectionChanged;
        ICollection<string> SupportedErrorCorrections { get; }

        /// <summary>
        /// ChannelSpacing gets no setter in IUHFDataLinkConfig, so it can only be read.
        /// </summary>
        double ChannelSpacing { get; }
        event DataUpdateHandler ChannelSpacingChanged;

        string LinkName { get; }
        event DataUpdateHandler LinkNameChanged;

    }

}
