/*
 * Lists the bands a channel can report; MediumFrequency is an alias that shares MF's value.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public enum ChannelBandType
    {

        Unknown,
        HF,
        MF,
        LBand,
        UHF,
        MediumFrequency = MF

    }

}
