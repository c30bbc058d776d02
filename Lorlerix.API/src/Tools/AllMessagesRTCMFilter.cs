/*
 * Accepts every RTCM message, regardless of its header or content.
 */
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    public class AllMessagesRTCMFilter : IRTCMFilter
    {

        #region IRTCMFilter Members

        public bool AcceptMessage(Message ignoredMessage)
        {
            return true;
        }

        #endregion
    }
}
