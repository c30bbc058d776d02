/*
 * Defines four logging detail levels, ordered from Silent up to Verbose.
 */
using System.Windows.Forms;

namespace Lorlerix.FirmwareMgr
{
	public enum LogVerbosity
	{
		Silent,
		Summary,
		Detailed,
		Verbose
	}
}
