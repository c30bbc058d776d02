/*
 * Computes 16-bit cyclic redundancy checks over Bytes ranges, byte arrays, files and strings, and
 * appends or verifies them. A CRC instance fixes a Poly, a reverse flag, an initial register value
 * and a complement flag. Calc carries a running register through the Poly's table-driven loop,
 * choosing the forward or bit-reversed body from the flag, and reverses the final register in
 * reverse mode. Poly builds its 256-entry table once, and the shared Reverser supplies the
 * bit-reversed byte table. Each CRC computes at construction the checker value that Assert
 * compares against.
 */
using System;
using System.IO;

namespace IXMETRA.IO
{
  public class CRC
  {
    private static CRC.Reverser theReverse = new CRC.Reverser();
    public static CRC.Poly CCITT = new CRC.Poly(4129);
    public static CRC.Poly CRC16 = new CRC.Poly(32773);
    /// <summary>
    /// Static initializers run in textual order, so theReverse and the Poly fields above are
    /// already set when these constructors run CalcChecker.
    /// </summary>
    public static CRC XModem = new CRC(CRC.CCITT, false, 0, false);
    public static CRC X25 = new CRC(CRC.CCITT, true, ushort.MaxValue, true);
    public static CRC X25Zero = new CRC(CRC.CCITT, true, ushort.MaxValue, false);
    public static CRC StdCCITT = new CRC(CRC.CCITT, true, 0, false);
    public static CRC RevCCITT = new CRC(CRC.CCITT, true, 0, true);
    public static CRC StdCCITTNonReverse = new CRC(CRC.CCITT, false, 0, false);
    private CRC.Poly poly;
    private bool isReverse;
    private ushort init;
    private bool isComplement;
    private ushort checker;

    /// <summary>
    /// Splits a register with hibyte: 0x1234 gives lobyte 0x34 and hibyte 0x12.
    /// </summary>
    public static byte lobyte(ushort x)
    {
      return (byte) (x & byte.MaxValue);
    }

    public static byte hibyte(ushort x)
    {
      return (byte) ((uint) x >> 8);
    }

    /// <summary>
    /// CalcChecker runs last because it calculates with this instance's own polynomial, flags and
    /// init value.
    /// </summary>
    public CRC(CRC.Poly _poly, bool _isReverse, ushort _init, bool _isComplement)
    {
      this.poly = _poly;
      this.isReverse = _isReverse;
      this.init = _init;
      this.isComplement = _isComplement;
      this.CalcChecker();
    }

    public CRC.Poly GetPolynomial()
    {
      return this.poly;
    }

    public ushort GetInitValue()
    {
      return this.init;
    }

    public ushort GetChecker()
    {
      return this.checker;
    }

    public bool IsReverse()
    {
      return this.isReverse;
    }

    public bool IsComplement()
    {
      return this.isComplement;
    }

    public ushort Calculate(Bytes bytes)
    {
      return this.Calculate(bytes, 0, -1);
    }

    /// <summary>
    /// end is exclusive and -1 means the full length. When end is at or before start, nothing is
    /// fed in and the result is the init value, bit-reversed in reverse mode.
    /// </summary>
    public ushort Calculate(Bytes bytes, int start, int end)
    {
      return new CRC.Calc(this, bytes, start, end).GetResult();
    }

    public ushort CalculateForFile(string path)
    {
      int length;
      return this.CalculateForFile(path, out length);
    }

    /// <summary>
    /// Throws ArgumentException when the file does not exist. Otherwise it reads the whole file
    /// into one array, reports its size through length, and then computes over it.
    /// </summary>
    public ushort CalculateForFile(string path, out int length)
    {
      if (!File.Exists(path))
        throw new ArgumentException("Unable to open file " + path);
      using (Stream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        byte[] data = new byte[(int) fileStream.Length];
        fileStream.Read(data, 0, (int) fileStream.Length);
        length = (int) fileStream.Length;
        return this.Calculate(new Bytes(data));
      }
    }

    public ushort CalculateForString(string text)
    {
      return this.Calculate(new Bytes(text));
    }

    /// <summary>
    /// With the complement flag, bits are inverted first, so 0x1234 becomes 0xEDCB. The byte order
    /// then follows the reverse flag: 0x1234 is appended as 0x12, 0x34 normally and as 0x34, 0x12
    /// in reverse mode.
    /// </summary>
    public void AppendTo(ushort checksum, Bytes bytes)
    {
      if (this.isComplement)
        checksum = (ushort) ~checksum;
      byte _byte1 = CRC.hibyte(checksum);
      byte _byte2 = CRC.lobyte(checksum);
      if (this.isReverse)
      {
        bytes.Add(_byte2);
        bytes.Add(_byte1);
      }
      else
      {
        bytes.Add(_byte1);
        bytes.Add(_byte2);
      }
    }

    public void CalcAndAppendTo(Bytes bytes)
    {
      this.CalcAndAppendTo(bytes, 0, -1);
    }

    /// <summary>
    /// The checksum covers start to end only but is added after the last byte of bytes.
    /// </summary>
    public void CalcAndAppendTo(Bytes bytes, int start, int end)
    {
      this.AppendTo(new CRC.Calc(this, bytes, start, end).GetResult(), bytes);
    }

    public bool Assert(Bytes bytes)
    {
      return this.Assert(bytes, 0, -1);
    }

    /// <summary>
    /// Expects the range to end with a checksum written by AppendTo; the CRC over message plus
    /// checksum is compared with checker.
    /// </summary>
    public bool Assert(Bytes bytes, int start, int end)
    {
      return this.Calculate(bytes, start, end) == this.checker;
    }

    public static CRC.Reverser Reverse
    {
      get
      {
        return CRC.theReverse;
      }
    }

    /// <summary>
    /// Feeds an empty message, so the register stays at init, and appends its checksum as AppendTo
    /// would. The CRC of those two bytes is kept as the value Assert expects of valid data.
    /// </summary>
    private void CalcChecker()
    {
      Bytes bytes = new Bytes();
      this.AppendTo(new CRC.Calc(this).GetResult(), bytes);
      this.checker = this.Calculate(bytes);
    }

    /// <summary>
    /// Maps each byte to its bit-reversed value.
    /// </summary>
    public class Reverser
    {
      private byte[] reverse = new byte[256];

      public Reverser()
      {
        byte[] nibbleReverse = new byte[16]
        {
          0,
          8,
          4,
          12,
          2,
          10,
          6,
          14,
          1,
          9,
          5,
          13,
          3,
          11,
          7,
          15
        };
        // Swaps reversed nibbles: for index 0x01, low nibble 1 reverses to 8 and moves up to 0x80,
        // and high nibble 0 gives 0, so the result is 0x80.
        for (int index = 0; index <= byte.MaxValue; ++index)
          this.reverse[index] = (byte) ((uint) nibbleReverse[index & 15] << 4 | nibbleReverse[index >> 4]);
      }

      public byte Byte(byte ch)
      {
        return this.reverse[ch];
      }

      /// <summary>
      /// Reverses all 16 bits: each half is reversed and the halves trade places, so 0x0001 becomes
      /// 0x8000.
      /// </summary>
      public ushort Short(ushort sh)
      {
        return (ushort) (this.reverse[CRC.hibyte(sh)] | (uint) this.reverse[CRC.lobyte(sh)] << 8);
      }

      public byte[] TheArray
      {
        get
        {
          return this.reverse;
        }
      }
    }

    /// <summary>
    /// Holds a 16-bit generator and a table of its one-byte shift results for
    /// most-significant-bit-first CRC.
    /// </summary>
    public class Poly
    {
      private ushort polynomial;
      private ushort[] table;

      public Poly(ushort _polynomial)
      {
        this.polynomial = _polynomial;
        this.table = new ushort[256];
        // table[i] is the register after byte i, placed in the high byte, is shifted through eight
        // steps; the body loops look these up instead of looping over bits.
        for (int index = 0; index <= byte.MaxValue; ++index)
          this.table[index] = this.OneChar((ushort) (index << 8), 0);
      }

      /// <summary>
      /// XORs the data byte into the high byte, then for eight steps shifts left and XORs in the
      /// polynomial whenever the bit shifted out was set. The generator's top term is implied by
      /// that bit leaving the register.
      /// </summary>
      public ushort OneChar(ushort crc, byte onech)
      {
        ushort register = (ushort) (crc ^ (uint) onech << 8);
        for (int index = 0; index < 8; ++index)
        {
          if ((register & 32768) == 32768)
          {
            ushort shifted = (ushort) ((uint) register << 1);
            register = (ushort) (shifted ^ this.polynomial);
          }
          else
            register <<= 1;
        }
        return register;
      }

      public ushort Forward(ushort crc, byte[] buffer)
      {
        return this.Forward(crc, buffer, 0, -1);
      }

      public ushort Reversed(ushort crc, byte[] buffer)
      {
        return this.Reversed(crc, buffer, 0, -1);
      }

      public ushort Forward(ushort crc, byte[] buffer, int offset, int length)
      {
        return this.ForwardBody(crc, buffer, offset, length);
      }

      /// <summary>
      /// The incoming crc is bit-reversed before the loop and the result is reversed back.
      /// </summary>
      public ushort Reversed(ushort crc, byte[] buffer, int offset, int length)
      {
        ushort calc = CRC.Reverse.Short(crc);
        ushort sh = this.ReversedBody(calc, buffer, offset, length);
        return CRC.Reverse.Short(sh);
      }

      public ushort ForwardBody(ushort calc, byte[] buffer)
      {
        return this.ForwardBody(calc, buffer, 0, -1);
      }

      public ushort ReversedBody(ushort calc, byte[] buffer)
      {
        return this.ReversedBody(calc, buffer, 0, -1);
      }

      /// <summary>
      /// A negative length means up to the end of buffer. With a null buffer, length stays
      /// negative, so the loop runs zero times and calc comes back unchanged.
      /// </summary>
      public ushort ForwardBody(ushort calc, byte[] buffer, int offset, int length)
      {
        if (length < 0 && buffer != null)
          length = buffer.Length - offset;
        int end = offset + length;
        for (int index = offset; index < end; ++index)
        {
          byte low = (byte) (calc & byte.MaxValue);
          byte high = (byte) ((uint) calc >> 8);
          // One table step per byte: the data byte XOR the current high byte picks the entry, and
          // the old low byte moves to the high position.
          ushort entry = this.table[buffer[index] ^ high];
          calc = (ushort) (entry ^ (uint) low << 8);
        }
        return calc;
      }

      public ushort ReversedBody(ushort calc, byte[] buffer, int offset, int length)
      {
        if (length < 0 && buffer != null)
          length = buffer.Length - offset;
        byte[] theArray = CRC.Reverse.TheArray;
        int end = offset + length;
        for (int index = offset; index < end; ++index)
        {
          byte low = (byte) (calc & byte.MaxValue);
          byte high = (byte) ((uint) calc >> 8);
          // Same step as ForwardBody, but each data byte is bit-reversed first so a reflected CRC
          // can use the forward table.
          ushort entry = this.table[theArray[buffer[index]] ^ high];
          calc = (ushort) (entry ^ (uint) low << 8);
        }
        return calc;
      }
    }

    /// <summary>
    /// Running register for one CRC configuration. Data may arrive over several Add calls, and
    /// GetResult can be read at any time.
    /// </summary>
    public class Calc
    {
      private CRC crc;
      private ushort calc;

      public Calc(CRC _crc)
      {
        this.crc = _crc;
        this.calc = this.crc.GetInitValue();
      }

      public Calc(CRC _crc, Bytes bytes)
      {
        this.crc = _crc;
        this.Set(bytes, 0, -1);
      }

      public Calc(CRC _crc, Bytes bytes, int start, int end)
      {
        this.crc = _crc;
        this.Set(bytes, start, end);
      }

      public void ReStart()
      {
        this.calc = this.crc.GetInitValue();
      }

      public void Add(byte ch)
      {
        this.Add(new byte[1]{ ch }, 0, 1);
      }

      public void Add(Bytes bytes)
      {
        this.Add(bytes.Data, 0, bytes.Length);
      }

      public void Add(byte[] data)
      {
        this.Add(data, 0, -1);
      }

      /// <summary>
      /// Neither body reverses the register itself; GetResult does that at the end.
      /// </summary>
      public void Add(byte[] data, int offset, int length)
      {
        CRC.Poly polynomial = this.crc.GetPolynomial();
        this.calc = !this.crc.IsReverse() ? polynomial.ForwardBody(this.calc, data, offset, length) : polynomial.ReversedBody(this.calc, data, offset, length);
      }

      public void Set(Bytes bytes)
      {
        this.Set(bytes, 0, -1);
      }

      /// <summary>
      /// The register is always reset to init first, so every Set starts a fresh calculation.
      /// </summary>
      public void Set(Bytes bytes, int start, int end)
      {
        if (end < 0)
          end = bytes.Length;
        this.ReStart();
        if (end <= start)
          return;
        this.Add(bytes.Data, start, end - start);
      }

      public ushort GetResult()
      {
        return !this.crc.IsReverse() ? this.calc : CRC.Reverse.Short(this.calc);
      }
    }
  }
}
