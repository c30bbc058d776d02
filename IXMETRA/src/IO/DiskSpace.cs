using System;
using System.Collections.Generic;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// An amount of disk space, in bytes.
	/// </summary>
	public class DiskSpace
	{
		private long bytes;

		public DiskSpace(long _bytes)
		{
			bytes = _bytes;
		}

		public long Bytes { get { return bytes; } }

		/// <summary>
		/// Free space on the disk that holds the path.
		/// </summary>
		public static DiskSpace FreeOn(string path)
		{
			string root = Path.GetPathRoot(Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path));
			return new DiskSpace(new DriveInfo(root).AvailableFreeSpace);
		}
	}

	/// <summary>
	/// Keeps a reserve of free space on the disk of a log folder by deleting its oldest log files.
	/// </summary>
	public class DiskSpaceMonitor
	{
		private string path;
		private DiskSpace reserve;

		public DiskSpaceMonitor(string _path, DiskSpace _reserve)
		{
			path = _path;
			reserve = _reserve;
		}

		/// <summary>
		/// While free space is below the reserve, deletes the oldest file of the folder (the file
		/// being written, the newest, stays).
		/// </summary>
		public void CleanUp()
		{
			if (reserve == null || string.IsNullOrEmpty(path)) return;
			string directory = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return;

			List<FileInfo> files = new List<FileInfo>(new DirectoryInfo(directory).GetFiles());
			files.Sort(delegate(FileInfo a, FileInfo b) { return a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc); });

			for (int i = 0; i < files.Count - 1; i++)
			{
				if (DiskSpace.FreeOn(directory).Bytes >= reserve.Bytes) return;
				try { files[i].Delete(); }
				catch (Exception) { }
			}
		}
	}
}
