/*
 * Holds the fixed header that comes before every telegram body: two marker values, the three-part
 * address, the body length and a CRC of the body. Write and Read handle the fields one after
 * another in the same order, with no field identifiers, so the two methods must stay in step with
 * each other and with the comma count in TelegramDecoder. Telegram.Encode writes the header and
 * TelegramDecoder reads it back.
 */
using System;
using System.Text;
using Thrift.Protocol;
using Thrift.Transport;

namespace Lorlerix.SocketComms
{
  [Serializable]
  public class TelegramHeader : TBase
  {
    private sbyte _firstChar = TelegramHeaderConstants.FirstChar;
    private sbyte _secondChar = TelegramHeaderConstants.SecondChar;
    private sbyte _headerOne;
    private sbyte _headerTwo;
    private sbyte _headerThree;
    private short _bodyLength;
    private int _crc;

    public sbyte FirstChar
    {
      get
      {
        return _firstChar;
      }
      set
      {
        _firstChar = value;
      }
    }

    public sbyte SecondChar
    {
      get
      {
        return _secondChar;
      }
      set
      {
        _secondChar = value;
      }
    }

    public sbyte HeaderOne
    {
      get
      {
        return _headerOne;
      }
      set
      {
        _headerOne = value;
      }
    }

    public sbyte HeaderTwo
    {
      get
      {
        return _headerTwo;
      }
      set
      {
        _headerTwo = value;
      }
    }

    public sbyte HeaderThree
    {
      get
      {
        return _headerThree;
      }
      set
      {
        _headerThree = value;
      }
    }

    public short BodyLength
    {
      get
      {
        return _bodyLength;
      }
      set
      {
        _bodyLength = value;
      }
    }

    public int Crc
    {
      get
      {
        return _crc;
      }
      set
      {
        _crc = value;
      }
    }

    public TelegramHeader() {
			_firstChar = TelegramHeaderConstants.FirstChar;
			_secondChar = TelegramHeaderConstants.SecondChar;
    }

    /// <summary>
    /// Read overwrites the markers with whatever arrives; TelegramDecoder has already checked their
    /// text before calling it.
    /// </summary>
    public void Read (TProtocol iprot)
    {
      FirstChar = iprot.ReadByte();
      SecondChar = iprot.ReadByte();
      HeaderOne = iprot.ReadByte();
      HeaderTwo = iprot.ReadByte();
      HeaderThree = iprot.ReadByte();
      // BodyLength is a 16-bit value, so it can count at most 32767 body bytes.
      BodyLength = iprot.ReadI16();
      // Crc is a signed 32-bit value, which matches the int cast of Crc32.Compute in Telegram.
      Crc = iprot.ReadI32();
    }

    public void Write(TProtocol oprot) {
      oprot.WriteByte(FirstChar);
      oprot.WriteByte(SecondChar);
      oprot.WriteByte(HeaderOne);
      oprot.WriteByte(HeaderTwo);
      oprot.WriteByte(HeaderThree);
      oprot.WriteI16(BodyLength);
      oprot.WriteI32(Crc);
    }

    /// <summary>
    /// Lists every field in Write order, for logging or debugging.
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder("TelegramHeader(");
      __sb.Append("FirstChar: ");
      __sb.Append(FirstChar);
      __sb.Append(",SecondChar: ");
      __sb.Append(SecondChar);
      __sb.Append(",HeaderOne: ");
      __sb.Append(HeaderOne);
      __sb.Append(",HeaderTwo: ");
      __sb.Append(HeaderTwo);
      __sb.Append(",HeaderThree: ");
      __sb.Append(HeaderThree);
      __sb.Append(",BodyLength: ");
      __sb.Append(BodyLength);
      __sb.Append(",Crc: ");
      __sb.Append(Crc);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
