using System;
using System.Collections.Generic;
using System.IO;

// The ALF log file ("A Log File"): a sequence of records, each a 10-byte header (16-bit stream
// handle, 32-bit time stamp in ms since the file's start time, 32-bit body length; PC byte order)
// and a body. Handle 0 (ALFMessage.ControlID) holds control records whose body starts with a
// 16-bit ALFMessage.ControlSubID. A file written by ALFWriter starts with its header block:
//   Version, State (start time + stream table), Name (next file, padded), Size (records + end
//   time), Start, the static data of each stream (one data record per stream), Live;
// the live data records follow. ALFReader, ALFDevice and ALFHeader read this layout.

namespace IXMETRA.IO
{
	/// <summary>
	/// One logged stream: its record handle and the types of its data and of the device it came from.
	/// </summary>
	public class ALFStream
	{
		/// <summary>
		/// A stream type: an ident and a name. Types are equal when their idents are.
		/// </summary>
		public class Type
		{
			private int ident;
			private string name;

			public Type()
			{
				name = string.Empty;
			}

			public Type(int _ident, string _name)
			{
				ident = _ident;
				name = _name ?? string.Empty;
			}

			public int Ident { get { return ident; } }
			public string Name { get { return name; } }

			public bool IsTheSameAs(Type other)
			{
				return other != null && other.ident == ident && other.name == name;
			}

			public void Copy(Type other)
			{
				ident = other.ident;
				name = other.name;
			}

			public bool ReadFrom(BinaryReader reader)
			{
				try
				{
					ident = reader.ReadInt32();
					name = reader.ReadString();
					return true;
				}
				catch (Exception) { return false; }
			}

			public void WriteTo(BinaryWriter writer)
			{
				writer.Write(ident);
				writer.Write(name);
			}

			public override string ToString()
			{
				return name;
			}
		}

		public static readonly Type IODataType        = new Type(1, "IO Data");
		public static readonly Type IODeviceType      = new Type(2, "IO Device");
		public static readonly Type GPSNavDataType    = new Type(3, "GPS Navigation Data");
		public static readonly Type GPSNavDeviceType  = new Type(4, "GPS Navigation Device");
		public static readonly Type GloNavDataType    = new Type(5, "Glonass Navigation Data");
		public static readonly Type GloNavDeviceType  = new Type(6, "Glonass Navigation Device");
		public static readonly Type AlmanacDataType   = new Type(7, "Almanac Data");
		public static readonly Type AlmanacDeviceType = new Type(8, "Almanac Device");

		/// <summary>
		/// First index level under which the RTCM input streams are numbered.
		/// </summary>
		public static int RTCMIOBaseIndex = 1;

		private int handle;
		private Type dataType;
		private Type deviceType;

		public ALFStream()
		{
			dataType = new Type();
			deviceType = new Type();
		}

		public ALFStream(int _handle, Type _dataType, Type _deviceType)
		{
			handle = _handle;
			dataType = _dataType;
			deviceType = _deviceType;
		}

		public int Handle { get { return handle; } }
		public Type DataType { get { return dataType; } }
		public Type DeviceType { get { return deviceType; } }

		public bool ReadFrom(BinaryReader reader)
		{
			try { handle = reader.ReadInt16(); }
			catch (Exception) { return false; }
			dataType = new Type();
			deviceType = new Type();
			return dataType.ReadFrom(reader) && deviceType.ReadFrom(reader);
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((short)handle);
			dataType.WriteTo(writer);
			deviceType.WriteTo(writer);
		}
	}

	/// <summary>
	/// The table of streams of a log file.
	/// </summary>
	public class ALFStreamSet
	{
		private List<ALFStream> streams = new List<ALFStream>();

		public int Count { get { return streams.Count; } }

		public ALFStream this[int i] { get { return streams[i]; } }

		public void Add(ALFStream stream)
		{
			streams.Add(stream);
		}

		public ALFStream Find(int handle)
		{
			foreach (ALFStream stream in streams)
				if (stream.Handle == handle) return stream;
			return null;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			streams.Clear();
			int n;
			try { n = reader.ReadInt16(); }
			catch (Exception) { return false; }
			for (int i = 0; i < n; i++)
			{
				ALFStream stream = new ALFStream();
				if (!stream.ReadFrom(reader)) return false;
				streams.Add(stream);
			}
			return true;
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((short)streams.Count);
			foreach (ALFStream stream in streams) stream.WriteTo(writer);
		}
	}

	/// <summary>
	/// Version of the file format.
	/// </summary>
	public class ALFVersion
	{
		public const int CurrentMajor = 1;
		public const int CurrentMinor = 0;

		private int major = CurrentMajor;
		private int minor = CurrentMinor;

		public int Major { get { return major; } }
		public int Minor { get { return minor; } }

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				major = reader.ReadInt16();
				minor = reader.ReadInt16();
				return true;
			}
			catch (Exception) { return false; }
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((short)major);
			writer.Write((short)minor);
		}

		public override string ToString()
		{
			return major + "." + minor;
		}
	}

	/// <summary>
	/// One record of a log file: the header fields and the body.
	/// </summary>
	public class ALFMessage
	{
		/// <summary>
		/// Record handle of control records.
		/// </summary>
		public const int ControlID = 0;

		public const int HeaderSize = 10;

		public enum ControlSubID : short
		{
			StateID = 1,
			NameID,
			StartID,
			SizeID,
			VersionID,
			LiveID,
			LoggerID,
			ChangeID
		}

		public struct HeaderInfo
		{
			public int Handle;
			public uint TimeStamp;
			public int Length;

			/// <summary>
			/// The record's time: the file's start time plus the time stamp.
			/// </summary>
			public DateTime CalcTime(DateTime start)
			{
				return start.AddMilliseconds(TimeStamp);
			}
		}

		private int handle;
		private uint timeStamp;
		private Bytes data = new Bytes();

		public int Handle { get { return handle; } }
		public uint TimeStamp { get { return timeStamp; } }
		public Bytes Data { get { return data; } }

		/// <summary>
		/// Reads the next record header; false at the end of the stream.
		/// </summary>
		public static bool ReadHeader(Stream stream, ref HeaderInfo info)
		{
			if (stream == null) return false;
			byte[] head = new byte[HeaderSize];
			if (!ReadFully(stream, head, HeaderSize)) return false;
			info.Handle = BitConverter.ToInt16(head, 0);
			info.TimeStamp = BitConverter.ToUInt32(head, 2);
			info.Length = BitConverter.ToInt32(head, 6);
			return info.Length >= 0;
		}

		/// <summary>
		/// Reads the body of the record whose header was just read.
		/// </summary>
		public bool ReadBody(Stream stream, HeaderInfo info)
		{
			byte[] body = new byte[info.Length];
			if (!ReadFully(stream, body, info.Length)) return false;
			handle = info.Handle;
			timeStamp = info.TimeStamp;
			data = new Bytes(body);
			return true;
		}

		public static bool SkipBody(Stream stream, HeaderInfo info)
		{
			if (stream.CanSeek)
			{
				if (stream.Position + info.Length > stream.Length) return false;
				stream.Seek(info.Length, SeekOrigin.Current);
				return true;
			}
			return ReadFully(stream, new byte[info.Length], info.Length);
		}

		/// <summary>
		/// Writes one record.
		/// </summary>
		public static void Write(Stream stream, int handle, uint timeStamp, Bytes body)
		{
			int length = body == null ? 0 : body.Length;
			stream.Write(BitConverter.GetBytes((short)handle), 0, 2);
			stream.Write(BitConverter.GetBytes(timeStamp), 0, 4);
			stream.Write(BitConverter.GetBytes(length), 0, 4);
			if (length > 0) stream.Write(body.GetData(), 0, length);
		}

		private static bool ReadFully(Stream stream, byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0) return false;
				read += n;
			}
			return true;
		}
	}

	/// <summary>
	/// The header block of a log file: start time, stream table, version and the static data of
	/// each stream.
	/// </summary>
	public class ALFHeader
	{
		private ALFStreamSet streams = new ALFStreamSet();
		private ALFVersion version = new ALFVersion();
		private Dictionary<int, Bytes> staticData = new Dictionary<int, Bytes>();
		private DateTime startTime;
		private string nextFile = string.Empty;

		public ALFStreamSet Streams { get { return streams; } }
		public ALFVersion Version { get { return version; } }
		public DateTime StartTime { get { return startTime; } }
		public string NextFile { get { return nextFile; } }

		/// <summary>
		/// Reads the header block of the file; false if the file cannot be read.
		/// </summary>
		public bool Read(string path)
		{
			staticData.Clear();
			if (!File.Exists(path)) return false;
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
				ALFMessage message = new ALFMessage();
				int starts = 0;
				while (starts < 2 && ALFMessage.ReadHeader(stream, ref info))
				{
					if (!message.ReadBody(stream, info)) return false;
					if (info.Handle != ALFMessage.ControlID)
					{
						staticData[info.Handle] = message.Data;
						continue;
					}
					OrderedBinaryReader reader = new OrderedBinaryReader(new BytesReader(message.Data), ByteOrder.PC);
					switch ((ALFMessage.ControlSubID)reader.ReadInt16())
					{
						case ALFMessage.ControlSubID.StateID:
							startTime = reader.ReadDateTime();
							streams.ReadFrom(reader);
							break;
						case ALFMessage.ControlSubID.NameID:
							nextFile = reader.ReadString().Trim();
							break;
						case ALFMessage.ControlSubID.VersionID:
							version.ReadFrom(reader);
							break;
						case ALFMessage.ControlSubID.StartID:
						case ALFMessage.ControlSubID.LiveID:
							starts++;
							break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The static data logged for a stream in the header (empty if none).
		/// </summary>
		public Bytes GetStaticData(int handle)
		{
			Bytes bytes;
			if (staticData.TryGetValue(handle, out bytes)) return bytes;
			return new Bytes();
		}
	}

	/// <summary>
	/// Writes one log file: the header block, then timestamped data records per stream handle.
	/// </summary>
	public class ALFWriter : IDisposable
	{
		/// <summary>
		/// Length the next-file name is padded to, so it can be set when the file is closed.
		/// </summary>
		public const int NameLen = 64;

		private FileStream stream;
		private ALFStreamSet streams;
		private DateTime startTime;
		private DateTime lastTime;
		private long nameOffset;
		private long sizeOffset;
		private bool isLive;
		private int nRecord;

		/// <summary>
		/// Creates the file and writes the start of its header block. Stream handles must be 1 or more.
		/// </summary>
		public ALFWriter(string path, DateTime start, ALFStreamSet _streams)
		{
			streams = _streams ?? new ALFStreamSet();
			startTime = start;
			lastTime = start;
			stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);

			new ALFVersion().WriteTo(Control(ALFMessage.ControlSubID.VersionID, out Bytes version));
			WriteControl(version);

			Bytes state;
			OrderedBinaryWriter writer = Control(ALFMessage.ControlSubID.StateID, out state);
			writer.WriteDateTime(startTime);
			streams.WriteTo(writer);
			WriteControl(state);

			nameOffset = stream.Position;
			WriteControl(NameBody(string.Empty));

			sizeOffset = stream.Position;
			WriteControl(SizeBody());

			Bytes startBody;
			Control(ALFMessage.ControlSubID.StartID, out startBody);
			WriteControl(startBody);
		}

		public DateTime StartTime { get { return startTime; } }
		public ALFStreamSet Streams { get { return streams; } }
		public int NmrRecord { get { return nRecord; } }
		public bool IsOpen { get { return stream != null; } }

		/// <summary>
		/// Writes the static data of a stream into the header block; only before the first Write.
		/// </summary>
		public void WriteStatic(int handle, Bytes data)
		{
			if (stream == null || isLive) return;
			ALFMessage.Write(stream, handle, 0, data);
		}

		/// <summary>
		/// Writes a data record of a stream, time-stamped now.
		/// </summary>
		public void Write(int handle, Bytes data)
		{
			Write(handle, DateTime.UtcNow, data);
		}

		public void Write(int handle, DateTime when, Bytes data)
		{
			if (stream == null) return;
			if (!isLive)
			{
				Bytes live;
				Control(ALFMessage.ControlSubID.LiveID, out live);
				WriteControl(live);
				isLive = true;
			}
			if (when < startTime) when = startTime;
			if (when > lastTime) lastTime = when;
			ALFMessage.Write(stream, handle, (uint)(when - startTime).TotalMilliseconds, data);
			nRecord++;
		}

		/// <summary>
		/// A handler that writes what it is given as records of one stream.
		/// </summary>
		public BytesHandler StreamHandler(int handle)
		{
			return delegate(Bytes bytes) { Write(handle, bytes); };
		}

		public void Flush()
		{
			if (stream != null) stream.Flush();
		}

		public void Close()
		{
			Close(null);
		}

		/// <summary>
		/// Completes the header (record count, end time and the name of the file that follows
		/// this one, if any) and closes the file.
		/// </summary>
		public void Close(string nextFile)
		{
			if (stream == null) return;
			if (!isLive)
			{
				Bytes live;
				Control(ALFMessage.ControlSubID.LiveID, out live);
				WriteControl(live);
				isLive = true;
			}
			long end = stream.Position;
			stream.Position = sizeOffset;
			WriteControl(SizeBody());
			if (!string.IsNullOrEmpty(nextFile))
			{
				stream.Position = nameOffset;
				WriteControl(NameBody(nextFile));
			}
			stream.Position = end;
			stream.Close();
			stream = null;
		}

		public void Dispose()
		{
			Close();
		}

		private Bytes NameBody(string name)
		{
			Bytes body;
			OrderedBinaryWriter writer = Control(ALFMessage.ControlSubID.NameID, out body);
			string padded = (name ?? string.Empty);
			if (padded.Length > NameLen) throw new ArgumentException("File name longer than " + NameLen);
			writer.Write(padded.PadRight(NameLen));
			return body;
		}

		private Bytes SizeBody()
		{
			Bytes body;
			OrderedBinaryWriter writer = Control(ALFMessage.ControlSubID.SizeID, out body);
			writer.Write(nRecord);
			writer.WriteDateTime(lastTime);
			return body;
		}

		private static OrderedBinaryWriter Control(ALFMessage.ControlSubID subID, out Bytes body)
		{
			body = new Bytes();
			OrderedBinaryWriter writer = new OrderedBinaryWriter(new BytesWriter(body), ByteOrder.PC);
			writer.Write((short)subID);
			return writer;
		}

		private void WriteControl(Bytes body)
		{
			ALFMessage.Write(stream, ALFMessage.ControlID, 0, body);
		}
	}
}
