/*
 * Extends a status monitor with a Stop call for whatever code manages it.
 */
namespace Lorlerix.API.Tools.StatusMonitor
{
	public interface IStatusMonitorManagement : IStatusMonitor
	{
		void Stop();
	}
}
