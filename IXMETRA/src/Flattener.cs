using System;
using IXMETRA.IO;

namespace IXMETRA
{
	/// <summary>
	/// Handles the flattening of 32-bit floats, as an example of a more general flattener
	/// in IXMETRA.  In general it is assumed there is a global binary writer and reader that's
	/// used for writing and reading flattened items (for instance in a binary file).
	/// </summary>
	public class FloatFlattener : IFlattener<float>
	{
		#region IFlattener<float> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(float item)
		{ return ByteOrder.FloatSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref float item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads four bytes as a float.
				item = reader.ReadSingle();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, float item)
		{ writer.Write((float)item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 64-bit doubles.  In general it is assumed there is a global
	/// binary writer and reader that's used for writing and reading flattened items (for
	/// instance in a binary file).
	/// </summary>
	public class DoubleFlattener : IFlattener<double>
	{
		#region IFlattener<double> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(double item)
		{ return ByteOrder.DoubleSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref double item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads eight bytes as a double.
				item = reader.ReadDouble();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, double item)
		{ writer.Write((double)item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 32-bit integers.  In general it is assumed there is a global
	/// binary writer and reader that's used for writing and reading flattened items (for
	/// instance in a binary file).
	/// </summary>
	public class Int32Flattener : IFlattener<Int32>
	{
		#region IFlattener<Int32> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(int item)
		{ return ByteOrder.IntSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref int item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads four bytes as an Int32.
				item = reader.ReadInt32();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, int item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 16-bit integers.  In general it is assumed there is a global
	/// binary writer and reader that's used for writing and reading flattened items (for
	/// instance in a binary file).
	/// </summary>
	public class Int16Flattener : IFlattener<Int16>
	{
		#region IFlattener<Int16> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(Int16 item)
		{ return ByteOrder.ShortSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref Int16 item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads two bytes as an Int16.
				item = reader.ReadInt16();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, Int16 item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 16-bit unsigned integers.  In general it is assumed there is
	/// a global binary writer and reader that's used for writing and reading flattened items
	/// (for instance in a binary file).
	/// </summary>
	public class UInt16Flattener : IFlattener<UInt16>
	{
		#region IFlattener<UInt16> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(UInt16 item)
		{ return ByteOrder.ShortSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref UInt16 item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads two bytes as a UInt16.
				item = reader.ReadUInt16();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, UInt16 item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 32-bit unsigned integers.  In general it is assumed there is
	/// a global binary writer and reader that's used for writing and reading flattened items
	/// (for instance in a binary file).
	/// </summary>
	public class UInt32Flattener : IFlattener<UInt32>
	{
		#region IFlattener<UInt32> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(UInt32 item)
		{ return ByteOrder.IntSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref UInt32 item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads four bytes as a UInt32.
				item = reader.ReadUInt32();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, UInt32 item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 64-bit integers.  In general it is assumed there is a global
	/// binary writer and reader that's used for writing and reading flattened items (for
	/// instance in a binary file).
	/// </summary>
	public class Int64Flattener : IFlattener<Int64>
	{
		#region IFlattener<Int64> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(Int64 item)
		{ return ByteOrder.HugeSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref Int64 item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads eight bytes as an Int64.
				item = reader.ReadInt64();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, Int64 item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of 64-bit unsigned integers.  In general it is assumed there is
	/// a global binary writer and reader that's used for writing and reading flattened items
	/// (for instance in a binary file).
	/// </summary>
	public class UInt64Flattener : IFlattener<UInt64>
	{
		#region IFlattener<UInt64> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(UInt64 item)
		{ return ByteOrder.HugeSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref UInt64 item)
		{
			// Any read failure, including end of stream, becomes a false return.
			try
			{
				// Reads eight bytes as a UInt64.
				item = reader.ReadUInt64();
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, UInt64 item)
		{ writer.Write(item); }
		#endregion
	}

	/// <summary>
	/// Handles the flattening of enumerations as 32-bit integers.  In general it is assumed
	/// there is a global binary writer and reader that's used for writing and reading
	/// flattened items (for instance in a binary file).
	/// </summary>
	public class EnumFlattener<T> : IFlattener<T>
	{
		#region IFlattener<T> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize(T item)
		{ return ByteOrder.IntSize; }

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem(System.IO.BinaryReader reader, ref T item)
		{
			// A T that is not an enum makes ToObject throw, which also becomes a false return.
			try
			{
				// Enums are stored as four bytes whatever their underlying type.
				Int32 n = reader.ReadInt32();
				// ToObject does not check the value, so numbers with no named member still read
				// back.
				item = (T)System.Enum.ToObject (typeof (T), n);
				// Success.
				return true;
			}
			catch (System.Exception)
			{ return false; }
		}


		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem(System.IO.BinaryWriter writer, T item)
		{
			// Unboxing to int only works when the enum's underlying type is int; other underlying
			// types throw here.
			int i = (int) System.Enum.ToObject (typeof (T), item);
			// Writes the four bytes that ReadItem reads back.
			writer.Write (i);
		}
		#endregion
	}

	/// <summary>
	/// Handles the flattening of strings.  In general it is assumed there is a global
	/// binary writer and reader that's used for writing and reading flattened items (for
	/// instance in a binary file).
	/// </summary>
	public class StringFlattener : IFlattener<string>
	{
		/// <summary>
		/// The length of the string in bytes
		/// </summary>
		/// <param name="str">the string in question</param>
		/// <returns>its length in bytes</returns>
		public static int BytesRequired (string str)
		{
			// Must match the byte count BinaryWriter.Write(string) produces, a length prefix plus
			// the encoded text, so that ItemSize agrees with WriteTo.
			return BytesStream.StringBytesRequired (str);
		}

		/// <summary>
		/// Writes the given string into the stream managed by the given writer.
		/// Reading back from this stream will restore the string.
		/// </summary>
		/// <param name="writer">the manager of the stream</param>
		/// <param name="item">the string a read in the stream</param>
		public static void WriteTo(System.IO.BinaryWriter writer, string item)
		{ writer.Write(item); }

		/// <summary>
		/// Reads the string from the stream managed by the reader.  This reads binary written
		/// by WriteTo.
		/// </summary>
		/// <param name="reader">the reader managing the stream</param>
		/// <param name="item">stores the retrieved string</param>
		/// <returns>true only if read OK</returns>
		public static bool ReadFrom (System.IO.BinaryReader reader, ref string item)
		{
			// Any read failure, including a short or malformed stream, becomes a false return.
			try
			{
				// Reads the length-prefixed form that BinaryWriter.Write(string) produces.
				item = reader.ReadString();
				// Success.
				return true;
			}
			catch (Exception)
			{ return false; }
		}


		#region IFlattener<string> Members

		/// <summary>
		/// Returns fize, the tytes required to write this item.
		/// </summary>
		/// <param name="item">the item</param>
		/// <returns>the number of bytes required</returns>
		public int ItemSize (string item)
		{
			// Byte count taken from BytesStream.
			return BytesRequired (item);
		}

		/// <summary>
		/// Reads the item, and if there's an error returns false.
		/// </summary>
		/// <param name="reader">the binary reader</param>
		/// <param name="item">where the result is stored</param>
		/// <returns>true if OK</returns>
		public bool ReadItem (System.IO.BinaryReader reader, ref string item)
		{
			// Same format as the static reader.
			return ReadFrom (reader, ref item);
		}

		/// <summary>
		/// Writes the given item
		/// </summary>
		public void WriteItem (System.IO.BinaryWriter writer, string item)
		{
			// Same format as the static writer; BinaryWriter throws on a null string.
			WriteTo (writer, item);
		}
		#endregion
	}
}
