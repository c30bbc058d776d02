/*
 * Squelch settings for the UHF link; High is value zero, so an unset level reads as High.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public enum SquelchLevel
    {

        High, 
        Medium, 
        Low

    }

}
