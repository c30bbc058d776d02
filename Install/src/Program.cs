/*
 * Entry point: picks the install script and runs the installer on it. With an argument, that path
 * is made absolute. Otherwise the script is the ".inst" file beside the executable, so
 * C:\tools\setup.exe gives C:\tools\setup.inst. The script's folder is passed as the working
 * directory.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lorlerix.Tests")]

namespace Install {
    static class Program {
		[MTAThread]
        static void Main(string[] args) {
		string instFile = "";
		if (args.Length > 0) {
			instFile = Path.GetFullPath(args[0]);
            } else {
			// Use batch file of the same name and path as executable (excluding extension)
			string exeFile = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
			string baseName = Path.GetFileNameWithoutExtension(exeFile);
			baseName += ".inst";
			instFile = Path.Combine(Path.GetDirectoryName(exeFile), baseName);
            }
		// Set working directory
		string workingDir = Path.GetDirectoryName(instFile);
		Trace.WriteLine(instFile);
		Trace.WriteLine(workingDir);

		Application.Run(new Install(instFile, workingDir));
        }
    }
}
