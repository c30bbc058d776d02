using System;
using System.Security.Cryptography;
using System.Text;

namespace IXMETRA
{
	/// <summary>
	/// Functionality for obtaining and setting primitive types in a determinant byte order.
	/// Note PC = LittleEndian = Intel byte order
	/// and UNIX = BigEndian = Motorola byte order
	/// </summary>
	public struct ByteOrder
	{
		/// <summary>
		/// tPC is little-endian and tUnix is big-endian; only equality with the shared System value
		/// matters, not the enum numbers.
		/// </summary>
		public enum Type
		{
			tPC,
			tUnix,
		}

		/// <summary>
		/// the size of a double in bytes
		/// </summary>
		public const int DoubleSize = 8;
		/// <summary>
		/// the size of a float in bytes
		/// </summary>
		public const int FloatSize = 4;
		/// <summary>
		/// the size of a int in bytes
		/// </summary>
		public const int IntSize = 4;
		/// <summary>
		/// then size of a long in bytes (on all systems)
		/// </summary>
		public const int LongSize = 4;
		/// <summary>
		/// the size of a enormous in bytes
		/// </summary>
		public const int HugeSize = 8;
		/// <summary>
		/// the size of a short in bytes
		/// </summary>
		public const int ShortSize = 2;
		/// <summary>
		/// the size of a byte in bytes (for consistency)
		/// </summary>
		public const int ByteSize = 1;

		/// <summary>
		/// The pc order type.
		/// This can be changed at run time.
		/// </summary>
		private static Type System = Type.tPC;

		/// <summary>
		/// Set the current pc type (defaults to Intel)
		/// </summary>
		/// <param name="_type"></param>
		public static void SetSystem(Type _type)
		{
			// This changes one static value that every ByteOrder instance reads, so flipping it at
			// run time changes the meaning of all existing instances at once.
			System = _type;
		}

		/// <summary>
		/// Static instance of PC type byte order
		/// </summary>
		public static ByteOrder PC = new ByteOrder(Type.tPC);

		/// <summary>
		/// Static instance of Unix type byte order
		/// </summary>
		public static ByteOrder Unix = new ByteOrder(Type.tUnix);

		/// <summary>
		/// Static instance of Little Endian type byte order
		/// </summary>
		public static ByteOrder LittleEndian = new ByteOrder(Type.tPC);

		/// <summary>
		/// Static instance of Big Endian type byte order
		/// </summary>
		public static ByteOrder BigEndian = new ByteOrder(Type.tUnix);

		/// <summary>
		/// Static instance of Intel type byte order
		/// </summary>
		public static ByteOrder Intel = new ByteOrder(Type.tPC);

		/// <summary>
		/// Static instance of Motorola type byte order
		/// </summary>
		public static ByteOrder Motorola = new ByteOrder(Type.tUnix);

		/// <summary>
		/// Static instance of Motorola byte order (Unix order)
		/// </summary>
		public static ByteOrder Network = new ByteOrder(Type.tUnix);

		/// <summary>
		/// Create using current type
		/// </summary>
		/// <param name="_type"></param>
		public ByteOrder(Type _type)
		{
			// Several static instances share a type; for example PC, LittleEndian and Intel all
			// hold tPC and behave identically.
			type = _type;
		}

		/// <summary>
		/// Copy an existing byte order
		/// </summary>
		/// <param name="bo"></param>
		public void Copy(ByteOrder bo)
		{
			// ByteOrder is a struct, so this changes only the copy it is called on, not a stored
			// static instance reached by value.
			type = bo.type;
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public double GetDouble(byte[] buffer)
		{
			return GetDouble(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public float GetFloat(byte[] buffer)
		{
			return GetFloat(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public int GetLong(byte[] buffer)
		{
			return GetLong(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public uint GetULong(byte[] buffer)
		{
			return GetULong(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public short GetShort(byte[] buffer)
		{
			return GetShort(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public ushort GetUShort(byte[] buffer)
		{
			return GetUShort(buffer, 0);
		}

		/// <summary>
		/// Read into from the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public long GetHuge(byte[] buffer)
		{
			return GetHuge(buffer, 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public double GetDouble(byte[] buffer, int offset)
		{
			// BitConverter reads in the machine's native order, which this code takes to be the
			// order in System; a mismatch is handled by reading a reversed copy instead.
			if (IsSystemType)
			{
				return BitConverter.ToDouble(buffer, offset);
			}
			// Reverse copies DoubleSize bytes into a new array, so the source buffer is never
			// modified and the conversion reads from index zero.
			return BitConverter.ToDouble(Reverse(buffer, offset, DoubleSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public float GetFloat(byte[] buffer, int offset)
		{
			if (IsSystemType)
			{
				return BitConverter.ToSingle(buffer, offset);
			}
			return BitConverter.ToSingle(Reverse(buffer, offset, FloatSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public int GetLong(byte[] buffer, int offset)
		{
			// "Long" here means 4 bytes, matching LongSize and IntSize, not the 8-byte C# long
			// that GetHuge reads.
			if (IsSystemType)
			{
				return BitConverter.ToInt32(buffer, offset);
			}
			return BitConverter.ToInt32(Reverse(buffer, offset, IntSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public uint GetULong(byte[] buffer, int offset)
		{
			if (IsSystemType)
			{
				return BitConverter.ToUInt32(buffer, offset);
			}
			return BitConverter.ToUInt32(Reverse(buffer, offset, IntSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public short GetShort(byte[] buffer, int offset)
		{
			if (IsSystemType)
			{
				return BitConverter.ToInt16(buffer, offset);
			}
			return BitConverter.ToInt16(Reverse(buffer, offset, ShortSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public ushort GetUShort(byte[] buffer, int offset)
		{
			if (IsSystemType)
			{
				return BitConverter.ToUInt16(buffer, offset);
			}
			return BitConverter.ToUInt16(Reverse(buffer, offset, ShortSize), 0);
		}

		/// <summary>
		/// Read into from the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public long GetHuge(byte[] buffer, int offset)
		{
			if (IsSystemType)
			{
				return BitConverter.ToInt64(buffer, offset);
			}
			return BitConverter.ToInt64(Reverse(buffer, offset, HugeSize), 0);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="d"></param>
		public void SetDouble(byte[] buffer, double d)
		{
			SetDouble(buffer, 0, d);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="f"></param>
		public void SetFloat(byte[] buffer, float f)
		{
			SetFloat(buffer, 0, f);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="l"></param>
		public void SetLong(byte[] buffer, int l)
		{
			SetLong(buffer, 0, l);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="ul"></param>
		public void SetULong(byte[] buffer, uint ul)
		{
			SetULong(buffer, 0, ul);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="s"></param>
		public void SetShort(byte[] buffer, short s)
		{
			SetShort(buffer, 0, s);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="us"></param>
		public void SetUShort(byte[] buffer, ushort us)
		{
			SetUShort(buffer, 0, us);
		}

		/// <summary>
		/// Set at the head of the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="huge"></param>
		public void SetHuge(byte[] buffer, long huge)
		{
			SetHuge(buffer, 0, huge);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="d"></param>
		public void SetDouble(byte[] buffer, int offset, double d)
		{
			byte[] bytes = BitConverter.GetBytes(d);
			// Bytes come from BitConverter in native order; when this order differs from System
			// they are written back to front, for example 0x01020304 goes to the buffer as 01 02
			// 03 04 instead of 04 03 02 01.
			CopyToBuffer(buffer, offset, DoubleSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="f"></param>
		public void SetFloat(byte[] buffer, int offset, float f)
		{
			byte[] bytes = BitConverter.GetBytes(f);
			CopyToBuffer(buffer, offset, FloatSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="l"></param>
		public void SetLong(byte[] buffer, int offset, int l)
		{
			byte[] bytes = BitConverter.GetBytes(l);
			CopyToBuffer(buffer, offset, IntSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="ul"></param>
		public void SetULong(byte[] buffer, int offset, uint ul)
		{
			byte[] bytes = BitConverter.GetBytes(ul);
			CopyToBuffer(buffer, offset, IntSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="s"></param>
		public void SetShort(byte[] buffer, int offset, short s)
		{
			byte[] bytes = BitConverter.GetBytes(s);
			CopyToBuffer(buffer, offset, ShortSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="us"></param>
		public void SetUShort(byte[] buffer, int offset, ushort us)
		{
			byte[] bytes = BitConverter.GetBytes(us);
			CopyToBuffer(buffer, offset, ShortSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Set at the given location in the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="huge"></param>
		public void SetHuge(byte[] buffer, int offset, long huge)
		{
			byte[] bytes = BitConverter.GetBytes(huge);
			CopyToBuffer(buffer, offset, HugeSize, bytes, !IsSystemType);
		}

		/// <summary>
		/// Is this byte order in the system order?
		/// </summary>
		public bool IsSystemType
		{
			get
			{
				// The result depends on the static System setting at call time, not on when the
				// instance was built.
				return type == System;
			}
		}

		private Type type;

		/// <summary>
		/// Reverse a buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		private byte[] Reverse(byte[] buffer, int offset, int length)
		{
			byte[] outArray = new byte[length];
			for (int i = 0; i < length; i++)
			{
				// Reads buffer[offset] through buffer[offset + length - 1]; an offset too close to
				// the end throws IndexOutOfRangeException.
				outArray[i] = buffer[offset + length - 1 - i];
			}
			return outArray;
		}

		/// <summary>
		/// Copy into buffer, maybe reverse bytes
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <param name="source"></param>
		/// <param name="reverse"></param>
		private void CopyToBuffer(byte[] buffer, int offset, int length, byte[] source, bool reverse)
		{
			if (reverse)
			{
				// When reversing, the first source byte goes to the last slot of the slice and the
				// fill proceeds backwards toward offset.
				int bufferOffset = offset + length - 1;
				for (int i = 0; i < length; i++)
				{
					buffer[bufferOffset - i] = source[i];
				}
			}
			else
			{
				for (int i = 0; i < length; i++)
				{
					buffer[offset + i] = source[i];
				}
			}
		}
	}
}
