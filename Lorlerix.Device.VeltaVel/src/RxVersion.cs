/*
 * Decodes a receiver version message into identification strings. After two 32-bit values, SetFrom
 * reads five 16-character fields and two 12-character fields one char at a time. It appends these
 * characters to strings that Zero has reset to empty. Any read failure resets all fields and
 * returns false.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  public class RxVersion : GPSInfo, IWelterexInfo
  {
    public static string Type                   = "ReceiverVersion";
    public static int    Ident                  = 0x25;

    public RxVersion()
      : base(Ident, Type, Type)
    {
      Zero();
    }

    public void Zero()
    {
      noc       = 0;
      ctype     = CompType.unknown;
      model     = "";
      serialNo  = "";
      hwVer     = "";
      swVer     = "";
      bootVer   = "";
      compDate  = "";
      compTime  = "";
    }

    public virtual bool SetFrom(Message message)
    {

      // Zero must run first: the loops append with +=, so without the reset a second call would
      // add onto the previous text.
      Zero();
      if (message.IsQuery)        { return false; }
      if (message.GetType()!=Type) { return false; }


      bool ok = true;



      try
      {

        Bytes              raw = message.Data;

        BytesReader        rdr=new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);


        When = message.When;


        noc   = reader.ReadULong();
        ctype = (CompType)reader.ReadULong();

        // Fixed width: all 16 characters are appended exactly as read, so padding or terminator
        // characters stay in the string.
        for (int i = 0; i < 16; i++)
        {
          Char ch = reader.ReadChar();
          model += ch.ToString();
        }

        for (int i = 0; i < 16; i++)
        {
          Char ch = reader.ReadChar();
          serialNo += ch.ToString();
        }

        for (int i = 0; i < 16; i++)
        {
          Char ch = reader.ReadChar();
          hwVer += ch.ToString();
        }

        for (int i = 0; i < 16; i++)
        {
          Char ch = reader.ReadChar();
          swVer += ch.ToString();
        }

        for (int i = 0; i < 16; i++)
        {
          Char ch = reader.ReadChar();
          bootVer += ch.ToString();
        }

        // The date and time fields are 12 characters each and are the last part of the payload
        // read here.
        for (int i = 0; i < 12; i++)
        {
          Char ch = reader.ReadChar();
          compDate += ch.ToString();
        }

        for (int i = 0; i < 12; i++)
        {
          Char ch = reader.ReadChar();
          compTime += ch.ToString();
        }

      }
      catch (Exception)
      {
        Zero();

        return false;

      }

      // After the type checks only the exception path returns false; ok itself is never cleared.
      return ok;
    }

    #region Properties

    public string Model       { get { return model;     } }
    public string SerialNo    { get { return serialNo;  } }
    public string HwVer       { get { return hwVer;     } }
    public string SwVer       { get { return swVer;     } }
    public string BootVer     { get { return bootVer;   } }

    #endregion

    #region Data


    #endregion

    #region Backing Fields

    private uint    noc;
    private CompType ctype;

    private string model;
    private string serialNo;
    private string hwVer;
    private string swVer;
    private string bootVer;
    private string compDate;
    private string compTime;

    #endregion

  }

}
