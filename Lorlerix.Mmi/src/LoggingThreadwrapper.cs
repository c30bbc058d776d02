/*
 * Wraps data logger start-up in one instance method that initialises the logger and then starts
 * it.
 */
using Lorlerix.Mmi.Logger;

namespace Lorlerix.Mmi
{
	public class LoggingThreadwrapper
	{
		public LoggingThreadwrapper()
		{
		}

		public void doWork()
		{
			Lorlerix.Mmi.Logger.App.InitDataLogger();
			Lorlerix.Mmi.Logger.App.Start();
		}
	}
}
