/*
 * Static helpers shared by the installer for file system work, running external programs, matching
 * file lists and logging. The file helpers make a target path exist, be removed, be copied or be
 * moved, whether the path names a file or a directory, and they delete whatever is in the way
 * first. Logging writes to a log file named by PrepareLog, which should run before the first Log
 * call so that entries do not go to the default relative path. CurrentDirectory and the log
 * settings are static state shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Lorlerix.FirmwareMgr
{
    class Utils
    {
        private static string currentWorkingDirectory;
        public static string CurrentDirectory
        {
            get { return Utils.currentWorkingDirectory; }
            set { Utils.currentWorkingDirectory = value; }
        }

        static Utils()
        {
            // The directory of the executing assembly's code base is the starting value of
            // CurrentDirectory.
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            Utils.currentWorkingDirectory = Path.GetDirectoryName(codeBase);
        }

        public static bool Exists(string fileOrDir)
        {
            return File.Exists(fileOrDir) || Directory.Exists(fileOrDir);
        }

        /// <summary>
        /// A file with the same name is deleted so that a directory can take its place.
        /// </summary>
        public static void EnsureDirectory(string directory)
        {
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
        /// Depth-first: a subdirectory's files come before the files of its parent. The pattern
        /// filters file names only, and every subdirectory is searched whatever its name.
        /// </summary>
        static string[] GetFilesRecursively(string path, string searchPattern)
        {
            List<string> combinedList = new List<string>();

            foreach (String directory in Directory.GetDirectories(path))
            {
                combinedList.AddRange(GetFilesRecursively(directory, searchPattern));
            }

            foreach (String file in Directory.GetFiles(path, searchPattern))
            {
                combinedList.Add(file);
            }

            return combinedList.ToArray();
        }

        /// <summary>
        /// The pattern filters which directories are returned at each level, but the search still
        /// descends into every subdirectory.
        /// </summary>
        static string[] GetDirectoriesRecursively(string path, string searchPattern)
        {
            List<string> combinedList = new List<string>();

            foreach (String directory in Directory.GetDirectories(path))
            {
                combinedList.AddRange(GetDirectoriesRecursively(directory, searchPattern));
            }

            foreach (String directory in Directory.GetDirectories(path, searchPattern))
            {
                combinedList.Add(directory);
            }

            return combinedList.ToArray();
        }

        /// <summary>
        /// Passes every file and subdirectory through EnsureWritable before the recursive delete
        /// removes the whole tree.
        /// </summary>
        public static void RemoveDirectory(string directory)
        {
            foreach (string file in GetFilesRecursively(directory, "*"))
            {
                EnsureWritable(file);
            }

            foreach (string subDir in GetDirectoriesRecursively(directory, "*"))
            {
                EnsureWritable(subDir);
            }

            Directory.Delete(directory, true);
        }

        public static void EnsureWritable(string path)
        {
        }

        public static void EnsureCopy(string source, string destination)
        {
            // Handling if copying a file or copying a folder.
            if (File.Exists(source))
            {
                // Case 1) File -> Folder. This overload allows the
                // user to copy a file to a directory with the same name.
                if (Directory.Exists(destination))
                {
                    // A file copied into an existing folder keeps its own name, for example source
                    // C:\s\a.txt with destination C:\d gives C:\d\a.txt.
                    destination = Path.Combine(destination, Path.GetFileName(source));
                }
                // Case 2) File -> File. The destination is not a directory,
                // but we possibly need to create its parent directory.
                else
                {
                    string destPath = Path.GetDirectoryName(destination);
                    EnsureDirectory(destPath);
                }

                File.Copy(source, destination, true);
            }
            else
            {
                // Case 3) Folder -> Folder. Create the destination folder first.
                Directory.CreateDirectory(destination);

                // Need to create all directories in the
                // heirarchy in destination.
                // We keep a record of our current directory and restore it
                // at the end.
                string currentDir = CurrentDirectory;
                // Resolved before CurrentDirectory is changed, so a relative destination stays
                // tied to the caller's directory.
                string destFullPath = Path.GetFullPath(destination);
                try
                {
                    // The finally block restores the previous value, even if a copy throws.
                    CurrentDirectory = source;

                    // All directories are created first, so each file copy below has its target
                    // folder in place.
                    foreach (string foundDirectory in GetDirectoriesRecursively(CurrentDirectory, "*"))
                    {
                        // Only the leading source path is removed. For example, with source C:\a
                        // and C:\a\b\c found, it gives \b\c and then b\c.
                        string subPath = foundDirectory.Substring(CurrentDirectory.Length);
                        subPath = subPath.TrimStart('\\');

                        string combinedPath = Path.Combine(destFullPath, subPath);
                        Directory.CreateDirectory(combinedPath);
                    }

                    // Copy each file into its new directory.
                    foreach (string file in GetFilesRecursively(CurrentDirectory, "*"))
                    {
                        string subPath = file.Substring(CurrentDirectory.Length);
                        subPath = subPath.TrimStart('\\');

                        string combinedPath = Path.Combine(destFullPath, subPath);
                        // Existing destination files are overwritten.
                        File.Copy(file, combinedPath, true);
                    }
                }
                finally
                {
                    CurrentDirectory = currentDir;
                }
            }
        }

        public static void EnsureMoved(string source, string destination)
        {
            if (File.Exists(source))
            {
                if (Directory.Exists(destination))
                {
                    // The file keeps its name inside the target folder, and any file already there
                    // with that name is deleted first.
                    destination = Path.Combine(destination, Path.GetFileName(source));
                    EnsureWritable(destination);
                    File.Delete(destination);
                }
                else
                {
                    // Clears a file or directory at the destination path so the move does not
                    // collide with it.
                    EnsureRemoved(destination);
                }

                File.Move(source, destination);
            }
            else
            {
                Directory.Move(source, destination);
            }
        }

        public static string Execute(string pathToExe, params string[] cmdLineArguments)
        {
            ProcessStarter starter = new ProcessStarter(pathToExe);
            starter.AllowNonZeroExit = false;
            // Arguments are joined with single spaces and no quoting, so an argument that contains
            // spaces should be wrapped with Quote first.
            starter.CommandLineArguments = String.Join(" ", cmdLineArguments);

            return starter.ExecuteAndReadOutput();
        }

        /// <summary>
        /// Same as the overload above, but output goes to the handler as it arrives instead of
        /// being returned at the end.
        /// </summary>
        public static void Execute(string pathToExe, ProcessStarter.StreamOutHandler outputHandler, params string[] cmdLineArguments)
        {
            ProcessStarter starter = new ProcessStarter(pathToExe);
            starter.AllowNonZeroExit = false;
            starter.CommandLineArguments = String.Join(" ", cmdLineArguments);

            starter.ExecuteAndReadIncremental(outputHandler);
        }

        public static void AssertFileSystemTypes(string test1, string test2)
        {
            bool test1IsFile = File.Exists(test1);
            bool test2IsFile = File.Exists(test2);
            bool test1IsDir = Directory.Exists(test1);
            bool test2IsDir = Directory.Exists(test2);

            // Throws only when one path is an existing file and the other an existing directory; a
            // missing path never causes a failure.
            if (((test1IsFile && test2IsDir != false) ||
                (test2IsFile && test1IsDir != false)))
            {
                throw new ArgumentException("Input parameters incompatible");
            }
        }

        /// <summary>
        /// Splits on '|' and expands each item inside searchDirectory only, with no subfolders
        /// searched. Only an item that contains '*' is matched, against both files and directories;
        /// any other item is combined with the folder without a check that it exists. For example,
        /// "*.dll|a.xml" in folder F gives every matching file and directory under F, then F\a.xml.
        /// </summary>
        public static List<string> Glob(string input, string searchDirectory)
        {
            string[] splitInput = input.Split('|');
            List<string> result = new List<string>();
            foreach (string listItem in splitInput)
            {
                if (listItem.Contains("*"))
                {
                    //it has wildcards, process it
                    string[] foundFiles = Directory.GetFiles(searchDirectory, listItem);
                    foreach (string file in foundFiles)
                    {
                        result.Add(Path.Combine(searchDirectory, Path.GetFileName(file)));
                    }

                    string[] foundDirs = Directory.GetDirectories(searchDirectory, listItem);
                    foreach (string dir in foundDirs)
                    {
                        result.Add(Path.Combine(searchDirectory, Path.GetFileName(dir)));
                    }
                }
                else
                {
                    //it has no wildcards, just use it as passed in
                    result.Add(Path.Combine(searchDirectory, listItem));
                }
            }

            return result;
        }

        public static string Quote(string parameter)
        {
            return "\"" + parameter + "\"";
        }

        /// <summary>
        /// Default target is relative to the working directory and is used until PrepareLog sets a
        /// real file.
        /// </summary>
        static string logFile = @".\unnamed.log";
        static LogVerbosity logVerbosity = LogVerbosity.Summary;

        public static string PrepareLog(string folder, string logPrefix, string scriptName)
        {
            // Hyphens replace colons so the timestamp can be part of a file name.
            string timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");
            // The file name has the form prefix.LD5WinCE.timestamp.log inside the given folder.
            logFile = Path.Combine(folder, String.Join(".", new string[] { logPrefix, "LD5WinCE", timestamp, "log" }));

            // Write initial log entry.
            Log(LogVerbosity.Summary, String.Format("Install started with script '{0}', executing within '{1}'", scriptName, folder));

            return logFile;
        }

        public delegate void LogHandler(string message);
        public static event LogHandler LogEntry;

        public static string LogFile
        {
            get { return logFile; }
        }

        public static LogVerbosity LogVerbosity
        {
            get { return logVerbosity; }
            set { logVerbosity = value; }
        }

        public static void Log(LogVerbosity level, string message)
        {
            // Silent turns off all logging; otherwise a message is written only if its level's
            // integer value is no greater than the current setting's.
            if (logVerbosity == LogVerbosity.Silent || (int)level > (int)logVerbosity)
            {
                return;
            }

            // "hh" is the 12-hour clock, so entry times carry no AM/PM marker.
            string logEntry = DateTime.Now.ToString("hh:mm:ss.fff") + ": " + message;

            // The file is opened and closed for each entry, and AppendText creates it if it is
            // missing.
            using (StreamWriter logger = File.AppendText(LogFile))
            {
                logger.WriteLine(logEntry);
            }

            // Subscribers receive the same timestamped line that was written to the file.
            if (Utils.LogEntry != null)
            {
                Utils.LogEntry(logEntry);
            }
        }
    }
}
