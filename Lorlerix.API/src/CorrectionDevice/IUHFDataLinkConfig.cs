/*
 * Makes five of the link's settings writable; ChannelSpacing and the Supported lists stay
 * read-only.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public interface IUHFDataLinkConfig : IUHFDataLink
    {

        new string Protocol { get; set; }
        new SquelchLevel Squelch { get; set; }
        new string Modulation { get; set; }
        new string ErrorCorrection { get; set; }
        new string LinkName { get; set; }

     }

}
