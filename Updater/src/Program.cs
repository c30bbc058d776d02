using System;
using System.Diagnostics;
using System.IO;

namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            // Four or more arguments choose the installer path. Exactly two choose the CAB path,
            // and any other count does nothing.
            if (args.Length > 3) //new updater
            {
                NewUpdaterMain(args);
            }
            else //old updater
            {
                OldUpdaterMain(args);
            }
        }

        private static void NewUpdaterMain(string[] args)
        {
            // Always true here because Main only calls this with more than three arguments, which
            // args[3] below depends on. A fifth or later argument is ignored.
            if (args.Length >= 3) //process id & updater installer file path & app launcher path & delete updater folder? ("Yes"/"No")
            {
                //close the UPOS app
                try
                {
                    var pid = Convert.ToInt32(args[0]);
                    var process = Process.GetProcessById(pid);
                    process.CloseMainWindow();
                    process.Close();
                }
                catch
                {

                }

                var installerFilePath = args[1].Replace('\\', Path.DirectorySeparatorChar);

                //run the installer
                RunInstaller(installerFilePath);

                //try to delete the updater folder
                if (args[3].ToLower() == "yes")
                {
                    // The folder deleted is the one holding the installer, so this runs only after
                    // RunInstaller has returned. IOException and missing access are caught so the
                    // relaunch still runs.
                    try
                    {
                        var appPath = Path.GetDirectoryName(installerFilePath);
                        if (Directory.Exists(appPath)) { Directory.Delete(appPath, true); }
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }

                //execute the path of the application launcher
                ProcessStartInfo procStartInfoLauncher = new ProcessStartInfo();
                // Mono does not map a device path such as \Application\Lorlerix\Launcher.exe to a
                // file without the shell, so the path is given this system's separators.
                procStartInfoLauncher.FileName = args[2].Replace('\\', Path.DirectorySeparatorChar);
                procStartInfoLauncher.Arguments = string.Empty;
                procStartInfoLauncher.UseShellExecute = false;
                try
                {
                    Process.Start(procStartInfoLauncher);
                }
                catch
                {

                }
            }

        }

        private static void OldUpdaterMain(string[] args)
        {
            if (args.Length == 2) //process id & cab file path
            {
                //close the UPOS app
                try
                {
                    var pid = Convert.ToInt32(args[0]);
                    var process = Process.GetProcessById(pid);
                    process.CloseMainWindow();
                    process.Close();
                }
                catch
                {

                }

                var cabFilePath = args[1];

                //install CAB files
                InstallCabFile(cabFilePath);

                //execute the path of the application launcher - "Launcher.exe"
                ProcessStartInfo procStartInfoLauncher = new ProcessStartInfo();
                // The launcher path is fixed here, unlike the new updater, which takes it from
                // args[2].
                procStartInfoLauncher.FileName = "\\Application\\Launcher.exe".Replace('\\', Path.DirectorySeparatorChar);
                procStartInfoLauncher.Arguments = string.Empty;
                procStartInfoLauncher.UseShellExecute = false;
                try
                {
                    Process.Start(procStartInfoLauncher);
                }
                catch
                {

                }
            }
        }

        private static void InstallCabFile(string cabFilePath)
        {
            if (Directory.Exists(cabFilePath))
            {
                // Each CAB is installed in turn, waiting for wceload to exit before starting the
                // next, so installs never overlap. A package that fails to start is skipped.
                var files = Directory.GetFiles(cabFilePath, "*.CAB");
                if (files.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        //--wceload.exe - pocket pc
                        ProcessStartInfo procStartInfo = new ProcessStartInfo();
                        procStartInfo.FileName = "wceload.exe";
                        // The path is quoted so folders with spaces survive. The two switches keep
                        // the install silent with no destination prompt.
                        procStartInfo.Arguments = "/noaskdest /noui \"" + files[i] + "\"";
                        procStartInfo.UseShellExecute = false;
                        try
                        {
                            Process wceLoadProcess = Process.Start(procStartInfo);
                            wceLoadProcess.WaitForExit();
                            wceLoadProcess.Dispose();
                        }
                        catch
                        {
                            
                        }
                    }
                }
            }
        }

        private static void RunInstaller(string installerFilePath)
        {
            // A missing installer is skipped silently, but the app is still relaunched.
            if (File.Exists(installerFilePath))
            {
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                procStartInfo.FileName = installerFilePath;
                procStartInfo.Arguments = "";
                try
                {
                    Process setupProcess = Process.Start(procStartInfo);
                    setupProcess.WaitForExit();
                    setupProcess.Dispose();
                }
                catch
                {

                }
            }

        }
    }

}
