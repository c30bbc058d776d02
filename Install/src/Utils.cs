/*
 * Static helpers shared by the transactions: path checks, forced copy, move and remove, running
 * external programs, '|'/'*' globbing, and a log written to a file and raised as an event.
 * CurrentDirectory is a shared static string that EnsureCopy and ExecTransaction set and restore
 * in try/finally blocks. It is only a stored value, and setting it does not change
 * Environment.CurrentDirectory. Log appends to LogFile, which keeps a relative default until
 * PrepareLog sets it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace Install
{
    class Utils
    {
        private static string currentWorkingDirectory;
        public static string CurrentDirectory {
            get { return currentWorkingDirectory; }
            set { currentWorkingDirectory = value; }
        }

        /// <summary>
        /// Starts from the folder of the executing assembly's code base.
        /// </summary>
        static Utils()
        {
            string pathToExe = Assembly.GetExecutingAssembly().GetName().CodeBase;
            currentWorkingDirectory = Path.GetDirectoryName(pathToExe);
        }

        /// <summary>
        /// True for an existing file or directory; false for a missing path.
        /// </summary>
        public static bool Exists(string fileOrDir)
        {
            return File.Exists(fileOrDir) || Directory.Exists(fileOrDir);
        }

        /// <summary>
        /// Creates the directory along with any missing parents, first removing a plain file that
        /// occupies the same name.
        /// </summary>
        public static void EnsureDirectory(string directory)
        {
            // Silently remove file of same name. It wont be there
            // for long, though...
            if (File.Exists(directory))
            {
                File.Delete(directory);
            }
            if (Directory.Exists(directory))
            {
                EnsureWritable(directory);
            }
            else
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Removes either a file or a whole directory tree; a missing path is ignored.
        /// </summary>
        public static void EnsureRemoved(string path)
        {
            if (File.Exists(path))
            {
                RemoveFile(path);
            }
            else if (Directory.Exists(path))
            {
                RemoveDirectory(path);
            }
        }

        public static void RemoveFile(string file)
        {
            EnsureWritable(file);
            File.Delete(file);
        }

        /// <summary>
        /// Depth-first: files in subfolders come before the folder's own files, and searchPattern
        /// is applied in every folder.
        /// </summary>
        private static string[] GetFilesRecursively(string path, string searchPattern)
        {
            List<string> files = new List<string>();

            foreach (string dir in Directory.GetDirectories(path))
            {
                files.AddRange(GetFilesRecursively(dir, searchPattern));
            }

            foreach (string file in Directory.GetFiles(path, searchPattern))
            {
                files.Add(file);
            }

            return files.ToArray();
        }

        /// <summary>
        /// Every subfolder is walked regardless of the pattern, and descendants come before the
        /// folder's own matching children, so deeper paths appear first.
        /// </summary>
        private static string[] GetDirectoriesRecursively(string path, string searchPattern)
        {
            List<string> dirs = new List<string>();

            foreach (string dir in Directory.GetDirectories(path))
            {
                dirs.AddRange(GetDirectoriesRecursively(dir, searchPattern));
            }

            foreach (string dir in Directory.GetDirectories(path, searchPattern))
            {
                dirs.Add(dir);
            }

            return dirs.ToArray();
        }

        /// <summary>
        /// Calls EnsureWritable on every file and folder in the tree, then deletes the tree
        /// recursively.
        /// </summary>
        public static void RemoveDirectory(string directory)
        {
            foreach (string file in GetFilesRecursively(directory, "*"))
            {
                EnsureWritable(file);
            }
            foreach (string dir in GetDirectoriesRecursively(directory, "*"))
            {
                EnsureWritable(dir);
            }
            Directory.Delete(directory, true);
        }

        public static void EnsureWritable(string path)
        {
			
        }

        /// <summary>
        /// File source: if the destination is an existing directory, the file goes into it under
        /// its own name; any other destination is taken as the target file path, and its folder is
        /// created. Existing files are overwritten. Directory source: the tree is merged into the
        /// destination, so destination entries absent from the source remain.
        /// </summary>
        public static void EnsureCopy(string source, string destination)
        {
            if (File.Exists(source))
            {
                if (Directory.Exists(destination))
                {
                    destination = Path.Combine(destination, Path.GetFileName(source));
                }
                else
                {
                    string dir = Path.GetDirectoryName(destination);
                    EnsureDirectory(dir);
                }
                File.Copy(source, destination, true);
            }
            else
            {
                // This only works if directory is new or writable...
                Directory.CreateDirectory(destination);

                string original = CurrentDirectory;
                // Resolved before CurrentDirectory changes; GetFullPath uses the process working
                // directory, not Utils.CurrentDirectory.
                string destFullPath = Path.GetFullPath(destination);
                try
                {
                    // Set so the relative-path step below strips the source prefix; the finally
                    // block restores the previous value even if a copy fails.
                    CurrentDirectory = source;

                    foreach (string dir in GetDirectoriesRecursively(CurrentDirectory, "*"))
                    {
                        // Relative path by text replacement. For example "C:\src\a\b" with source
                        // "C:\src" gives "\a\b", trimmed to "a\b" (either separator). This relies on the walked paths
                        // starting with the source text exactly.
                        string relative = dir.Replace(CurrentDirectory, "");
                        relative = relative.TrimStart('\\', '/');
                        string absolute = Path.Combine(destFullPath, relative);
                        Directory.CreateDirectory(absolute);
                    }

                    // Directories are created first, so each file's target folder already exists.
                    foreach (string file in GetFilesRecursively(CurrentDirectory, "*"))
                    {
                        string relative = file.Replace(CurrentDirectory, "");
                        relative = relative.TrimStart('\\', '/');
                        string absolute = Path.Combine(destFullPath, relative);
                        File.Copy(file, absolute, true);
                    }
                }
                finally
                {
                    CurrentDirectory = original;
                }
            }
        }

        /// <summary>
        /// File source: if the destination is an existing directory, the file goes into it under
        /// its own name and replaces a same-named file; otherwise any file or folder at the
        /// destination is removed first. Directory source: the folder is moved as is, so the
        /// destination must not already exist.
        /// </summary>
        public static void EnsureMoved(string source, string destination)
        {
            if (File.Exists(source))
            {
                if (Directory.Exists(destination))
                {
                    destination = Path.Combine(destination, Path.GetFileName(source));
                    EnsureWritable(destination);
                    File.Delete(destination);
                }
                else
                {
                    EnsureRemoved(destination);
                }
                File.Move(source, destination);
            }
            else
            {
                Directory.Move(source, destination);
            }
        }

        /// <summary>
        /// Runs the program and returns its output. Arguments are joined with single spaces and are
        /// not quoted, so callers wrap paths with Quote. For example, ("netsh.exe", "firewall show
        /// allowedprogram") passes that text as the command line.
        /// </summary>
        public static string Execute(string pathToExe, params string[] cmdLineArguments)
        {
            ProcessStarter starter = new ProcessStarter(pathToExe);
            starter.AllowNonZeroExit = false;
            starter.CommandLineArguments = string.Join(" ", cmdLineArguments);
            return starter.ExecuteAndReadOutput();
        }

        /// <summary>
        /// Works like the overload above but passes output to outputHandler as it is read instead
        /// of returning it.
        /// </summary>
        public static void Execute(string pathToExe, ProcessStarter.StreamOutHandler outputHandler, params string[] cmdLineArguments)
        {
            ProcessStarter starter = new ProcessStarter(pathToExe);
            starter.AllowNonZeroExit = false;
            starter.CommandLineArguments = string.Join(" ", cmdLineArguments);
            starter.ExecuteAndReadIncremental(outputHandler);
        }

        /// <summary>
        /// Throws only when one path is an existing file and the other is an existing directory;
        /// missing paths pass, such as a destination not yet created.
        /// </summary>
        public static void AssertFileSystemTypes(string test1, string test2)
        {
            bool test1file = File.Exists(test1);
            bool test2file = File.Exists(test2);
            bool test1dir = Directory.Exists(test1);
            bool test2dir = Directory.Exists(test2);

            if ((test1file && test2dir) || (test2file && test1dir))
            {
                throw new ArgumentException("Input parameters incompatible");
            }
        }

        /// <summary>
        /// A '|'-separated pattern containing '*' matches files and folders in searchDirectory
        /// only, not below it. Any other pattern is combined with searchDirectory and added even if
        /// nothing exists there. For example, "*.log|readme.txt" in C:\app gives every C:\app entry
        /// matching *.log plus C:\app\readme.txt. Overlapping patterns can add the same path twice.
        /// </summary>
        public static List<string> Glob(string input, string searchDirectory)
        {
            string[] patterns = input.Split('|');
            List<string> results = new List<string>();

            foreach (string pattern in patterns)
            {
                if (pattern.Contains("*"))
                {
                    foreach (string file in Directory.GetFiles(searchDirectory, pattern))
                    {
                        // GetFiles and GetDirectories already return paths that begin with
                        // searchDirectory; with an absolute searchDirectory, Path.Combine keeps
                        // them unchanged.
                        results.Add(Path.Combine(searchDirectory, file));
                    }
                    foreach (string dir in Directory.GetDirectories(searchDirectory, pattern))
                    {
                        results.Add(Path.Combine(searchDirectory, dir));
                    }
                }
                else
                {
                    results.Add(Path.Combine(searchDirectory, pattern));
                }
            }

            return results;
        }

        /// <summary>
        /// Wraps the value in double quotes without escaping any quotes inside it.
        /// </summary>
        public static string Quote(string parameter)
        {
            return "\"" + parameter + "\"";
        }

	#region Logging
	
		/// <summary>
		/// Summary until changed through LogVerbosity.
		/// </summary>
		private static LogVerbosity logVerbosity = LogVerbosity.Summary;
		/// <summary>
		/// Relative default used by Log until PrepareLog sets a real name.
		/// </summary>
		private static string logFile = @".\unnamed.log";
		private static LogHandler logEntry;
		/// <summary>
		/// Guards subscription changes to logEntry.
		/// </summary>
		private static readonly object logEntryLock = new object();

		public delegate void LogHandler(string message);

		public static event LogHandler LogEntry {
			add {
				lock (logEntryLock) { logEntry += value; }
			}
			remove {
				lock (logEntryLock) { logEntry -= value; }
			}
		}

		public static string LogFile {
			get { return logFile; }
		}

		public static LogVerbosity LogVerbosity {
			get { return logVerbosity; }
			set { logVerbosity = value; }
		}

		/// <summary>
		/// Names the log "&lt;prefix&gt;.&lt;fixed tag&gt;.&lt;timestamp&gt;.log" in folder, using
		/// hyphens instead of colons in the time so the name is a valid file name. It then logs the
		/// start line at Summary level and returns the path.
		/// </summary>
		public static string PrepareLog(string folder, string logPrefix, string scriptName)
		{
			logFile = Path.Combine(folder, logPrefix + "." + "LD5WinCE" + "." + DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss") + ".log");
			Log(LogVerbosity.Summary, string.Format("Install started with script '{0}', executing within '{1}'", scriptName, folder));
			return logFile;
		}

		/// <summary>
		/// Drops every message when verbosity is Silent, and otherwise any message whose level
		/// ranks above the verbosity in LogVerbosity's order; at Summary, for example, a Detailed
		/// message is dropped. Kept messages get a 12-hour "hh:mm:ss.fff" stamp, are appended to
		/// LogFile (opened and closed on each call) and then passed to subscribers.
		/// </summary>
		public static void Log(LogVerbosity level, string message) {
			// discard all messages with higher log level than requested
			if (logVerbosity == LogVerbosity.Silent || level > logVerbosity)
				return;

			// prefix message with timestamp
			string logMessage = DateTime.Now.ToString("hh:mm:ss.fff") + ": " + message;

			// write to file
			using (StreamWriter writer = File.AppendText(LogFile)) {
				writer.WriteLine(logMessage);
			}

			// notify delegate
			LogHandler handler = logEntry;
			// Read into a local first, so a subscriber removed on another thread between the check
			// and the call cannot cause a null call.
			if (handler != null)
				handler(logMessage);
		}
		
		#endregion
    }

    /// <summary>
    /// Ordered from least to most output; Log compares levels using this order.
    /// </summary>
    public enum LogVerbosity
    {
        Silent,         // don't log anything
        Summary,        // log transaction summary only
        Detailed,       // log transaction details
        Verbose,        // log extended transaction details, batch file validation details, progress messages etc.
    }
}
