using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// Class that reads from a file as through it were real time
	/// </summary>
	public class ALFDevice : Device
	{
		/// <summary>
		/// The device's settings
		/// </summary>
		public class Param
		{
			/// <summary>
			/// File path to ALF
			/// </summary>
			public string Path;
			/// <summary>
			/// Waveform handle to read
			/// </summary>
			public int Handle;
			/// <summary>
			/// Speed to read (convenience for external use)
			/// </summary>
			public int Speed;
		}

		/// <summary>
		/// The construction parameters
		/// </summary>
		private Param settings;

		/// <summary>
		/// Construct from given parameters
		/// </summary>
		/// <param name="path"></param>
		/// <param name="handle"></param>
		/// <param name="speed"></param>
		public ALFDevice(string path, int handle, int speed)
		{
			settings = new Param();
			settings.Path = path;
			settings.Handle = handle;
			settings.Speed = speed;
			// On any failure Init leaves isValid false, so the device reports closed and Cycle
			// does nothing.
			Init();
		}

		/// <summary>
		/// Is this port open?
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				return isValid;
			}
		}

		/// <summary>
		/// Can't send stuff over this device
		/// </summary>
		/// <param name="bytes"></param>
		public override void SendBytes(Bytes bytes)
		{
			// can't send stuff over file reader
		}

		/// <summary>
		/// Receive device data from the file we're reading
		/// </summary>
		public override void Cycle()
		{
			if (!IsOpen)
			{
				return;
			}
			ClockTick tick = new ClockTick();
			// Real milliseconds since the previous Cycle; this drives the replay clock at
			// real-time speed.
			int delta = tick - clockTick;
			clockTick = tick;
			// The uint timestamp advances by the elapsed time, so replay follows the recorded
			// timing as long as Cycle is called regularly.
			nowTimeStamp += (uint)delta;
			Bytes bytes = new Bytes();
			if (Receive(bytes))
			{
				ReceiveBytes(bytes);
			}
		}

		/// <summary>
		/// The device's settings
		/// </summary>
		public Param Settings
		{
			get
			{
				return settings;
			}
		}

		/// <summary>
		/// Starting timestamp of next message
		/// </summary>
		private uint nextTimeStamp;

		/// <summary>
		/// Data of next message
		/// </summary>
		private Bytes nextData;

		/// <summary>
		/// Is the device state valid for reading
		/// </summary>
		private bool isValid;

		/// <summary>
		/// The AgeMS representing the current time we've read until
		/// </summary>
		private uint nowTimeStamp;

		/// <summary>
		/// The clock tick that nowTimeStamp is correct for
		/// </summary>
		private ClockTick clockTick;

		/// <summary>
		/// The ALF stream we're reading
		/// </summary>
		private Stream stream;

		/// <summary>
		/// Initialize for reading
		/// </summary>
		/// <returns></returns>
		private bool Init()
		{
			isValid = false;
			if (!File.Exists(settings.Path))
			{
				return false;
			}
			try
			{
				stream = new FileStream(settings.Path, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (Exception)
			{
				return false;
			}
            if (!ReadNextMessage())
            {
                return false;
            }
            // The replay clock starts at the first matching message's timestamp, so the recording
            // plays from its first message without waiting out the time before it.
            nowTimeStamp = nextTimeStamp;
            clockTick = new ClockTick();
            isValid = true;
            return true;
		}

		/// <summary>
		/// Skip the header
		/// </summary>
		/// <returns></returns>
		private bool SkipHeader()
		{
			ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
			// Walks messages until a control message carrying LiveID is found; control data is
			// read with PC byte order.
			while (ALFMessage.ReadHeader(stream, ref info))
			{
				if (info.Handle == ALFMessage.ControlID)
				{
					// watch for live
					ALFMessage message = new ALFMessage();
					if (message.ReadBody(stream, info))
					{
						try
						{
							// A control body that fails to parse is ignored, and the scan goes on
							// to the next header.
							BytesReader byteReader = new BytesReader(message.Data);
							OrderedBinaryReader reader = new OrderedBinaryReader(byteReader, ByteOrder.PC);
							ALFMessage.ControlSubID code = (ALFMessage.ControlSubID)reader.ReadInt16();
							if (code == ALFMessage.ControlSubID.LiveID)
							{
								return true;
							}
						}
						catch (Exception)
						{
						}
					}
					else
					{
						// A control body that cannot be read ends the scan as a failure.
						return false;
					}
				}
				else
				{
					if (!ALFMessage.SkipBody(stream, info))
					{
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Read until we find a message on our handle
		/// </summary>
		/// <returns></returns>
		private bool ReadNextMessage()
		{
			bool recvAny = false;
			ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
			// Messages for other handles are skipped by body length, so only the matching handle's
			// data is kept.
			while (ALFMessage.ReadHeader(stream, ref info))
			{
				if (info.Handle == settings.Handle)
				{
					ALFMessage message = new ALFMessage();
					if (!message.ReadBody(stream, info))
					{
						return false;
					}
					// Only one message is buffered ahead; Receive sends it when its timestamp
					// comes due.
					nextTimeStamp = message.TimeStamp;
					nextData = message.Data;
					return true;
				}
				// not our handle, skip it
				else
				{
					if (!ALFMessage.SkipBody(stream, info))
					{
						return false;
					}
				}
			}
			// Reaching the end of the stream without a match returns false, so the caller treats
			// end of file as the end of replay.
			return recvAny;
		}

		/// <summary>
		/// Receive as many bytes as we should, update our state
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns>true if we received any bytes</returns>
		private bool Receive(Bytes bytes)
		{
			// see if it's time for our next waveform yet
			bool recvAny = false;
			// Strictly less than: a message whose timestamp equals the clock waits one more cycle.
			// Several overdue messages are joined into one Bytes batch.
			while (nextTimeStamp < nowTimeStamp)
			{
				bytes.Add(nextData);
				recvAny = true;
				if (!ReadNextMessage())
				{
					// At end of file the last buffered message has already been added, so it is
					// still delivered before the device reports closed.
					isValid = false;
					return recvAny;
				}
			}
			return recvAny;
		}

		/// <summary>
		/// Close all ports
		/// </summary>
		public override void Close()
		{
			if (stream != null)
			{
				stream.Close();
				stream = null;
			}
			base.Close();
		}
	}
}
