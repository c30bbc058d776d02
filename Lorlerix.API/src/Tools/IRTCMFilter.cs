/*
 * A predicate over RTCM messages: implementations return whether a given message is accepted.
 */
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
	public interface IRTCMFilter
	{
		bool AcceptMessage( Message message );
	}
}
