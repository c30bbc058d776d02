using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// Class for writing data into a file
	/// </summary>
	public class FileWriterDevice : Device
	{
		/// <summary>
		/// Construct from given parameters
		/// </summary>
		/// <param name="path"></param>
		public FileWriterDevice(string path)
		{
			// Opening happens at construction; FileMode.Create truncates any existing file at that
			// path.
			SetPath(path);
		}

		/// <summary>
		/// Is this port open?
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				return stream != null;
			}
		}

		/// <summary>
		/// Close this port
		/// </summary>
		public override void Close()
		{
			if (IsOpen)
			{
				stream.Close();
				stream = null;
			}
			base.Close();
		}

		/// <summary>
		/// Write the bytes into the file
		/// </summary>
		/// <param name="bytes"></param>
		public override void SendBytes(Bytes bytes)
		{
			// No open check is made; if the file failed to open, the stream is null and this
			// throws.
			stream.Write(bytes.Data, 0, bytes.Length);
		}

		/// <summary>
		/// Cycle the port
		/// </summary>
		public override void Cycle()
		{
			// nothing to do
		}

		/// <summary>
		/// Path of the file
		/// </summary>
		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				SetPath(value);
			}
		}

		private string path;
		private FileStream stream = null;

		private bool SetPath(string inPath)
		{
			// Setting the same path again is ignored, so it does not truncate the file a second
			// time.
			if (inPath == Path)
			{
				return false;
			}
			Close();
			if (string.IsNullOrEmpty(inPath))
			{
				return false;
			}
			// Missing parent directories are created first so FileStream can create the file; a
			// relative name with no directory skips this.
			string dir = System.IO.Path.GetDirectoryName(inPath);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
            try
            {
                // FileShare.None locks the file against other readers and writers until Close.
                this.stream = new FileStream(inPath, FileMode.Create, FileAccess.Write, FileShare.None);
                this.path = inPath;
                return true;
            }
            catch (Exception)
            {
                this.stream = null;
                // Any failure to open leaves the device closed with the previous path value kept.
                return false;
            }
		} 
	}
}
