using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// A class that reads from a given file, like an open device
	/// </summary>
	public class FileReaderDevice : Device
	{
		/// <summary>
		/// The number of bytes per second to stream
		/// </summary>
		public int BytesPerSec;

		/// <summary>
		/// The minimum number of bytes to read at a time
		/// </summary>
		public int MinimumRead;

		/// <summary>
		/// Construct the device
		/// </summary>
		/// <param name="path"></param>
		/// <param name="bytesPerSec"></param>
		/// <param name="minRead"></param>
		public FileReaderDevice(string path, int bytesPerSec, int minRead)
		{
			// SetPath runs before the fields it compares against are set; path is still null here,
			// so any non-null path opens the file.
			SetPath(path);
			BytesPerSec = bytesPerSec;
			MinimumRead = minRead;
			when = new ClockTick();
		}

		/// <summary>
		/// Is the device open?
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				if (stream == null)
				{
					return false;
				}
				// CanRead turns false once the stream is closed, so a disposed stream also counts
				// as not open.
				return stream.CanRead;
			}
		}

		/// <summary>
		/// Close the port
		/// </summary>
		public override void Close()
		{
			if (stream != null)
			{
				stream.Close();
			}
			stream = null;
			base.Close();
		}

		/// <summary>
		/// Cannot send bytes through this device
		/// </summary>
		/// <param name="bytes"></param>
		public override void SendBytes(Bytes bytes)
		{
			// can't send stuff over file reader
		}

		/// <summary>
		/// Read any data from our file that's ready and send it up to the host device
		/// </summary>
		public override void Cycle()
		{
			Bytes bytes = new Bytes();
			if (Receive(bytes))
			{
				ReceiveBytes(bytes);
			}
		}

		/// <summary>
		/// The path to the file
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

		private ClockTick when;

		/// <summary>
		/// Restart the stream
		/// </summary>
		public void ReStart()
		{
			if ((stream != null) && stream.CanSeek)
			{
				stream.Position = 0;
			}
		}

		/// <summary>
		/// Set a new path for reading. Clears current info
		/// </summary>
		/// <param name="inPath"></param>
		/// <returns></returns>
		private bool SetPath(string inPath)
		{
			if (inPath == Path)
			{
				return false;
			}
			// The current file is closed before the new one is checked, so a missing new file
			// leaves the device closed with the new path recorded.
			Close();
			this.path = inPath;
			if (!File.Exists(inPath))
			{
				return false;
			}
            try
            {
                this.stream = new FileStream(inPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                this.path = inPath;
                return true;
            }
            catch (Exception)
            {
                this.stream = null;
                return false;
            }
		}

		private bool Receive(Bytes bytes)
		{
			if (!IsOpen)
			{
				return false;
			}
			// The cast to int assumes fewer than about 2 GB remain in the file.
			int avail = (int)(stream.Length - stream.Position);
			if (avail == 0)
			{
				return false;
			}
			// Milliseconds since the last accounted read; it grows until enough time has passed to
			// meet MinimumRead.
			int tickdelta = when.AgeMS;

			// Integer arithmetic: for example 9600 bytes/s over 250 ms gives 2400 bytes. The
			// product is taken as a long so long idle periods do not overflow it.
			long desired = (long)BytesPerSec * tickdelta / 1000;

			// Nothing is read until the budget reaches MinimumRead, so data arrives in chunks of
			// at least that size, except that the last chunk of the file may be smaller.
			if (desired < MinimumRead)
			{
				return false;
			}
			// Read at most the time budget, but never more than the bytes left in the file.
			int toread = avail;
			if (avail > desired)
			{
				toread = (int)desired;
			}

			byte[] buffer = new byte[toread];
			int amountRead = stream.Read(buffer, 0, toread);
			// A short read drops the bytes just read without advancing the clock, and those bytes
			// are not sent on.
			if (amountRead != toread)
			{
				return false;
			}
			bytes.Add(buffer);
			// account for time taken
			when.Tick += tickdelta;

			return true;
		} 
	}
}
