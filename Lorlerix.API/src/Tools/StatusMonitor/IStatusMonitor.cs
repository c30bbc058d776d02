/*
 * A named status source that exposes an error level, a report text and an enabled flag. It has
 * separate change events for status and for the enabled state, and each event passes the monitor
 * itself.
 */
namespace Lorlerix.API.Tools.StatusMonitor
{
	public delegate void MonitorChangeHandler(IStatusMonitor monitor);

	public interface IStatusMonitor
	{
		event MonitorChangeHandler StatusChange;
		event MonitorChangeHandler EnabledChange;

		string StatusName { get; }
		ErrorLevelMode ErrorLevel	{ get; }
		string StatusReport { get; }
		bool Enabled { get; }
	}
}
