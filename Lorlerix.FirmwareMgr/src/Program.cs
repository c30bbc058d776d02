/*
 * Entry point: swaps the first trace listener for a DefaultTraceListener, starts the IXMETRA UI
 * timer, and runs the FirmwareMgr form on fixed config, manifest and firmware paths until the form
 * closes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


using IXMETRA;


namespace Lorlerix.FirmwareMgr
{
	internal static class Program
	{
		private static void Main( string[] args )
		{
			Trace.Listeners.RemoveAt(0);
			DefaultTraceListener dtl = new DefaultTraceListener();
			Trace.Listeners.Add(dtl);
			string configFile = @"\Application\Lorlerix\config\FirmwareDetails.XML";
			string manifestXmlFile = "\\Application\\Lorlerix\\Firmware\\Manifest.xml";
			string firmwareFolder = "\\Application\\Lorlerix\\Firmware\\";
			try
			{
				IXMETRA.Timer.InitUITimer(50d);
				IXMETRA.Timer.StartUI();

				Application.Run( new FirmwareMgr( configFile, manifestXmlFile, firmwareFolder ) );
				
				IXMETRA.Timer.StopUI();
				
				
			}
			catch (Exception)
			{
				// Any exception from the timer setup or the form ends up here and is reported
				// through the listener's Fail.
				dtl.Fail("Fatal error in Firmware Manager");
			}
		}
	}
}
