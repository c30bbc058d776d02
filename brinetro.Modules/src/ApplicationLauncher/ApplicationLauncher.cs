/*
 * Starts programs from a shared list of ApplicationInfo entries as processes and records on each
 * entry the process and whether the start worked. launch handles one entry, and launchAll walks
 * the list given at construction. The entries are the caller's objects, so the statuses set here
 * are the ones the caller later checks. A watchdog interface with one test method sits alongside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Runtime.ExceptionServices;

namespace brinetro.Modules.ApplicationLauncher
{
	class Launcher
	{
        List<ApplicationInfo> applicationInfo;
        public Launcher(List<ApplicationInfo> applicationInfo)
        {
            this.applicationInfo = applicationInfo;
        }

		public void launch(ApplicationInfo appInfo)
		{
            // A missing file is skipped silently: no process is made and the entry keeps its old
            // status.
            if (File.Exists(appInfo.Path))
            {
                ProcessStartInfo si = new ProcessStartInfo();
                // A device path (\Application\...) is opened here with the system's separator.
                si.FileName = appInfo.Path.Replace('\\', Path.DirectorySeparatorChar);

                Process newProcess = new Process();
                newProcess.StartInfo = si;

                try
                {
                    newProcess.Start();
                    appInfo.ApplicationProcess = newProcess;
                    appInfo.ApplicationStatus = ApplicationInfo.Status.STARTED;
                }
                catch (System.ComponentModel.Win32Exception we)
                {
                    Console.WriteLine(we.ToString());
                    appInfo.ApplicationStatus = ApplicationInfo.Status.START_FAILED;
                }
            }
		}

		public void launchAll()
        {
            // launch all that are not running
            foreach (ApplicationInfo info in applicationInfo)
            {
                // Entries marked RUNNING are left alone, and so are entries already STARTED or
                // STOPPED.
                if (info.ApplicationStatus != ApplicationInfo.Status.RUNNING)
                {
                    launch(info);
                    // Two seconds pass after each start, so five entries to start block the caller
                    // for about ten seconds.
                    Thread.Sleep(2000);
                }
            }
        }
	}
}

namespace brinetro.Modules.ApplicationList
{
	interface IWatchDog
	{
		bool TestWatchDog();
	}
}
