/*
 * Accumulates bytes in a growable buffer. data is the storage, and its size is the capacity;
 * dataLength counts the bytes in use, and bytes past it are leftovers. Each Add reserves room
 * through Reserve, which by default rounds the capacity up to a power of two and copies the used
 * part into a new array. The contents can be copied out as sub-ranges, strings or hex text, read
 * from and written to files, and serialized with a 16-bit length prefix (ReadFrom/WriteTo) or a
 * 32-bit one (BigReadFrom/BigWriteTo).
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace IXMETRA.IO
{
/// <summary>
/// A Byte array class to accumulate byte information
/// </summary>

public class Bytes : 
       IEnumerable<byte>, 
       IRegularClass<Bytes>, 
       ICloneable,
       IFlattenable,
       IEquatable<Bytes>
{
    /// <summary>
    /// Null until the first reservation, and again after Reset or after Trim on empty contents; it
    /// may be longer than dataLength.
    /// </summary>
    private byte[] data;
    /// <summary>
    /// Count of bytes in use; methods that raise it reserve capacity first.
    /// </summary>
    private int  dataLength;

    public Bytes()
    {
        dataLength = 0;
    }

    public Bytes(Bytes bytes)
    {
        dataLength = 0;
        Add(bytes);
    }

    public Bytes(byte[] bytes)
    {
        dataLength = 0;
        Add(bytes);
    }

    public Bytes(string str)
    {
        dataLength = 0;
        Add(str);
    }

    public Bytes CreateDefault()
    {
        return new Bytes();
    }

    public Bytes Clone()
    {
        return new Bytes(this);
    }

    object ICloneable.Clone() 
    {
        return Clone();
    }

    public bool IsTheSameAs(Bytes bytes)
    {
        // Only the used bytes are compared, so spare capacity and leftovers past the length don't
        // matter.
        int n = Length;
        if (n != bytes.Length) {
            return false;
        }
        for (int i = 0; i < n; ++i) {
            if (data[i] != bytes[i]) {
                return false;
            }
        }
        return true;
    }

    bool IEquatable<Bytes>.Equals(Bytes bytes)
    {
        return IsTheSameAs(bytes);
    }

    public bool IsValid
    {
        // False only while no buffer exists; emptied contents with a kept buffer still count as
        // valid.
        get { return data != null; }
    }

    public bool IsEmpty
    {
        get { return Length == 0; }
    }

// If CapacityInPowersOfTwo is set to true,
// we round the capacity up to a power of two

    public static bool CapacityInPowersOfTwo = true;

    public void Reserve(int capacity)
    {
        // Never shrinks. The shifts copy the highest set bit of capacity-1 into every lower bit,
        // and adding one gives the next power of two: 100 becomes 99, then 127, then 128, while 64
        // stays 64. Only the first dataLength bytes move to the new array, so leftovers past the
        // length are dropped on growth.
        if (capacity <= Capacity) return;

        if (CapacityInPowersOfTwo) {
            int from = capacity;
            from--;
            from = from >> 1 | from;
            from = from >> 2 | from;
            from = from >> 4 | from;
            from = from >> 8 | from;
            from = from >> 16 | from;
            from++;
            capacity = from;
        }

        byte[] newData = new byte[capacity];
        for (int i = 0; i < dataLength; ++i) {
            newData[i] = data[i];
        }
        data = newData;
    }

    public void ReserveExtra(int atLeast)
    {
        Reserve(Length + atLeast);
    }

    public int Capacity {
        get {
            return IsValid ? data.Length : 0;
        }
        set {
            Reserve(value);
        }
    }

    public int Length {
        get {
            return dataLength;
        }
        set {
            SetLength(value, true);
        }
    }

    public void SetLength(int length)
    {
        SetLength(length, true);
    }

    public void SetLength(int length, bool andZero)
    {
        // Growing with andZero clears the bytes between the old and the new length, which may hold
        // leftovers. Shrinking only lowers the count and leaves the bytes in the buffer.
        if (length > Capacity) Reserve(length);

        if (andZero) {
            for (int i = dataLength; i < length; ++i) {
                data[i] = 0;
            }
        }
        dataLength = length;
    }

    public void SetByte(int index, byte _byte)
    {
        data[index] = _byte;
    }

    public byte this [int i] {
        get {
            return data[i];
        }
        set {
            SetByte(i, value);
        }
    }

    public void Reset()
    {
        // Drops the buffer entirely, while Empty keeps it for reuse.
        data = null;
        dataLength = 0;
    }

    public void SetToDefault()
    {
        Reset();
    }

    public void Copy(Bytes bytes)
    {
        Empty();
        Add(bytes);
    }

    public void Empty()
    {
        dataLength = 0;
    }

    public void Add(char _char)
    {
        // Only the low 8 bits of the character are kept; Add(string) stores UTF-8 instead.
        Reserve(dataLength+1);
        data[dataLength] = (byte)_char;
        dataLength += 1;
    }

    public void Add(byte _byte)
    {
        Reserve(dataLength+1);
        data[dataLength] = _byte;
        dataLength += 1;
    }

    public void Add(char[] toAdd)
    {
        Add(toAdd, 0, -1);
    }

    public void Add(byte[] toAdd)
    {
        Add(toAdd, 0, -1);
    }

    public void Add(char[] toAdd, int length)
    {
        Add(toAdd, 0, length);
    }

    public void Add(byte[] toAdd, int length)
    {
        Add(toAdd, 0, length);
    }

    public void Add(char[] toAdd, int start, int length)
    {
        // A negative length means everything from start to the end of the array. A null array, or
        // a resulting length of zero or less, adds nothing, and each character keeps only its low
        // 8 bits.
        if (toAdd == null) return;
        if (length < 0) length = toAdd.Length - start;
        if (length <= 0) return;
        int newLength = dataLength+length;
        Reserve(newLength);
        for (int i = 0; i < length; ++i) {
            data[dataLength+i] = (byte)toAdd[i+start];
        }
        dataLength = newLength;
    }

    public void Add(byte[] toAdd, int start, int length)
    {
        // Same rules as the char[] overload, but the bytes are copied as they are.
        if (toAdd == null) return;
        if (length < 0) length = toAdd.Length - start;
        if (length <= 0) return;
        int newLength = dataLength+length;
        Reserve(newLength);
        for (int i = 0; i < length; ++i) {
            data[dataLength+i] = toAdd[i+start];
        }
        dataLength = newLength;
    }

    public void Add(List<byte> toAdd)
    {
        Add(toAdd, 0, -1);
    }

    public void Add(List<byte> toAdd, int length)
    {
        Add(toAdd, 0, length);
    }

    public void Add(List<byte> toAdd, int start, int length)
    {
        if (toAdd == null) return;
        if (length < 0) length = toAdd.Count - start;
        if (length <= 0) return;
        int newLength = dataLength+length;
        Reserve(newLength);
        for (int i = 0; i < length; ++i) {
            data[dataLength+i] = toAdd[start+i];
        }
        dataLength = newLength;
    }

    public void Add(Bytes bytes)
    {
        // Passes the other object's length, not its capacity, so its leftovers are not copied; an
        // empty source with a null buffer adds nothing.
        Add(bytes.data, bytes.Length);
    }

    public void Add(string text)
    {
        if (String.IsNullOrEmpty(text)) return;
        // One character can add several bytes here. DirectString maps bytes back one to one, so it
        // reverses this only for ASCII text.
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        int newLength = dataLength + bytes.Length;
        Reserve(newLength);
        bytes.CopyTo(data, dataLength);
        dataLength = newLength;
    }

    public Bytes SubBytes(int start) 
    {
        return SubBytes(start, -1);
    }

    public Bytes SubBytes(int start, int length) 
    {
        // A negative length, or one running past the end, is cut to the bytes left after start:
        // with 10 bytes, SubBytes(4, 20) returns the 6 bytes from index 4. The result owns a new
        // array of exactly that size.
        if (length < 0 || start+length > dataLength) {
             length = dataLength - start;
        }
        Bytes subBytes = new Bytes();
        if (length <= 0) return subBytes;

        subBytes.data = new byte[length];
        for (int i = 0; i < length; ++i) {
            subBytes.data[i] = data[start+i];
        }
        subBytes.dataLength = length;
        return subBytes;
    }

    public void ShortenBy(int length)
    {
        // The count never drops below zero, and the removed bytes stay in the buffer.
        if (length <= 0) return;
        dataLength -= length;
        if (dataLength < 0) dataLength = 0;
    }

    // Remove bytes from the front of the array

    public void RemoveFront(int length) 
    {
        // The remaining bytes shift down to index 0. With 10 bytes, RemoveFront(3) moves bytes 3
        // to 9 into 0 to 6 and leaves a length of 7; removing more than the length empties the
        // contents.
        if (length <= 0) return;
        int len0 = dataLength - length;
        for (int i = 0; i < len0; ++i) {
            data[i] = data[length + i];
        }
        dataLength -= length;
        if (dataLength < 0) dataLength = 0;
    }

    public string DirectString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Capacity = dataLength;
        // Each byte becomes the char with the same code, 0 to 255, with no decoding.
        for (int i = 0; i < dataLength; ++i) {
            sb.Append((char)data[i]);
        }
        return sb.ToString();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Capacity = 4*dataLength;
        for (int i = 0; i < dataLength; ++i) {
            if (i > 0) sb.Append(" ");
            // At most 15 bytes are shown in hex; with 20 bytes the first 15 are followed by "... +
            // 5 more Bytes".
            if (i > 14) {
                string more = 
                   String.Format("... + {0:} more Bytes", 
                                 (dataLength-i));
                sb.Append(more);
                return sb.ToString();
            }
            sb.Append(String.Format("{0:X2}", data[i]));
        }
        return sb.ToString();
    }

    public string PrintHexBytes()
    {
        StringBuilder sb = new StringBuilder();
        sb.Capacity = 4*dataLength;
        for (int i = 0; i < dataLength; ++i) {
            if (i > 0) sb.Append(" ");
            sb.Append(String.Format("{0:X2}", data[i]));
        }
        return sb.ToString();
    }

    public byte GetByte(int index)
    {
        return data[index];
    }

    /// <summary>
    /// The getter returns the internal array itself, which may be longer than Length. The setter
    /// adopts the given array as it is and takes its whole length as the contents.
    /// </summary>
    public byte[] Data {
        get {
            return data;
        }
        set {
            data = value;
            dataLength = data == null ? 0 : data.Length;
        }
    }

    public byte[] GetData()
    {
        return data;
    }

    public void Trim()
    {
        // Shrinks the capacity to exactly the length, and releases the buffer when the contents
        // are empty.
        if (data == null || dataLength == data.Length) return;
        if (dataLength == 0) {
            data = null;
            return;
        }
        byte[] newData = new byte[dataLength];
        for (int i = 0; i < dataLength; ++i) {
            newData[i] = data[i];
        }
        data = newData;
    }

    public OrderedBinaryReader Reader
    {
        get { return CreateReader(); }
    }

    public OrderedBinaryWriter Writer
    {
        // Each access creates a new writer. Capacity 100 becomes 128 while powers of two are on,
        // and setting Capacity never shrinks a larger existing buffer.
        get { return CreateWriter(100); }
    }

    public OrderedBinaryWriter CreateWriter(int capacity)
    {
        if (capacity > 0) Capacity = capacity;
        BytesWriter writer = new BytesWriter(this);
        return new OrderedBinaryWriter(writer);
    }

    public OrderedBinaryReader CreateReader()
    {
        BytesReader reader = new BytesReader(this);
        return new OrderedBinaryReader(reader);
    }

    public bool ReadFrom(string path)
    {
        // Replaces the contents with the whole file; a missing file or any exception returns
        // false.
        if (!File.Exists(path)) return false;
        try {
            using (FileStream file = 
                new FileStream(path, FileMode.Open, FileAccess.Read)) {
                int len = (int)file.Length;
                Empty();
                Capacity = len;
                if (len > 0) {
                    file.Read(data, 0, len);
                }
                dataLength = len;
                file.Close();
            }
        }
        catch (Exception) {
            return false;
        }
        return true;
    }

    public bool WriteTo(string path)
    {
        // Creates a missing directory first and replaces any existing file. Exceptions are not
        // caught here, so whenever the method returns normally it returns true.
        string dir = Path.GetDirectoryName(path);
        if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
        }
        using (FileStream file = 
          new FileStream(path, FileMode.Create, FileAccess.Write)) {
            file.Write(data, 0, dataLength);
            file.Close();
        }
        return true;
    }

    public bool AppendTo(string path)
    {
        // Same as WriteTo, except that the bytes go after the end of an existing file.
        string dir = Path.GetDirectoryName(path);
        if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
        }
        using (FileStream file = 
          new FileStream(path, FileMode.Append, FileAccess.Write)) {
            file.Write(data, 0, dataLength);
            file.Close();
        }
        return true;
    }

    public static Bytes CreateFromFile(string path)
    {
        Bytes bytes = new Bytes();
        return bytes.ReadFrom(path) ? bytes : null;
    }

   // IEnumerable<byte> support

    public IEnumerator<byte> GetEnumerator()
    {
       // Yields lazily and rereads dataLength at each step, so changes made during enumeration are
       // seen.
       for (int i = 0; i < dataLength; i++) { yield return data[i]; }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
       return GetEnumerator();
    }

    public int BytesRequired
    {
        // Size of the WriteTo form: a two-byte length followed by the data.
        get { return 2+dataLength; }
    }

    public static int BytesRequiredForString(string str)
    {
        return 2+str.Length;
    }

    public bool Decode(Bytes bytes)
    {
        // Reads the WriteTo layout with ByteOrder.PC, so the contents are replaced only when the
        // stored length is non-zero.
        Stream stream = new BytesReader(bytes);
        OrderedBinaryReader reader = 
          new OrderedBinaryReader(stream, ByteOrder.PC);
        return ReadFrom(reader);
    }

    public Bytes Encode()
    {
        Bytes bytes = new Bytes();
        // The target is sized for the whole encoded form before writing.
        bytes.Capacity = BytesRequired;
        Stream stream = new BytesWriter(bytes);
        OrderedBinaryWriter writer = 
          new OrderedBinaryWriter(stream, ByteOrder.PC);
        WriteTo(writer);
        return bytes;
    }

    public bool ReadFrom(BinaryReader reader)
    {
        try {
            // The length is an unsigned 16-bit value; zero leaves the contents untouched.
            int length = reader.ReadUInt16();
            if (length > 0) {
                // Capacity is set before Empty so the buffer grows only once. At the end of the
                // stream ReadBytes may return fewer bytes, and only those are added.
                Capacity = length;
                Empty();
                Add(reader.ReadBytes(length)); 
            }
        }
        catch (Exception) {
            return false;
        }
        return true;
    }

    public void WriteTo(BinaryWriter writer)
    {
        // The two-byte header holds lengths up to 65535; a longer one is refused, not wrapped.
        if (dataLength > ushort.MaxValue) throw new InvalidOperationException("Bytes too long for a 16-bit length");
        writer.Write((ushort)dataLength);
        WriteBytes(writer);
    }

    public int BigBytesRequired
    {
        get { return 4+dataLength; }
    }

    public bool BigReadFrom(BinaryReader reader)
    {
        try {
            int length = reader.ReadInt32();
            // A zero or negative length leaves the contents untouched and still returns true.
            if (length > 0) {
                Empty();
                AddFromReader(reader, length);
            }
        }
        catch (Exception) {
            return false;
        }
        return true;
    }

    // Read in portions so the buffer only grows with the data actually present

    private void AddFromReader(BinaryReader reader, int length)
    {
        const int portion = 65536;
        while (length > 0) {
            byte[] part = reader.ReadBytes(Math.Min(length, portion));
            // ReadBytes returns an empty array at the end of the stream. Stopping there keeps what
            // was read, so the contents can be shorter than the length header without any error.
            if (part.Length == 0) break;
            Add(part);
            length -= part.Length;
        }
    }

    public void BigWriteTo(BinaryWriter writer)
    {
        // A signed 32-bit length, which BigReadFrom expects.
        writer.Write(dataLength);
        WriteBytes(writer);
    }

    // Do not write the length: assumed to be known

    public void WriteBytes(BinaryWriter writer)
    {
        if (dataLength > 0) {
            writer.Write(data, 0, dataLength); 
        }
    }

    public static Bytes CreateFrom(BinaryReader reader)
    {
        Bytes bytes = new Bytes();
        // Returns null when reading throws; a zero length gives an empty object.
        return bytes.ReadFrom(reader) ? bytes : null;
    }

    public static Bytes CreateFromBig(BinaryReader reader)
    {
        Bytes bytes = new Bytes();
        return bytes.BigReadFrom(reader) ? bytes : null;
    }

} // class

} // IXMETRA.IO
