using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  /// <summary>
  /// Decodes the SBAS control log into switch, system type, PRN and test mode.
  /// </summary>
  public class SBASControl : SBASControlInfo, IWelterexInfo
  {
    #region Enums and Structures

    public enum eSwitch : int
    {
      DISABLE = 0x00000000,
      ENABLE = 0x00000001,
    }

    public enum eSystemTypes : int // I have not enumerated all those available
    {
      NONE = 0x00000000, // no ranging from any SBAS satellites in WAAS_PRN
      AUTO = 0x00000001,
      ANY = 0x00000002, // any SBAS system that has a satellite in acquisition
      WAAS = 0x00000003,
      EGNOS = 0x00000004,
      MSAS = 0x00000005,
      GAGAN = 0x00000006,
      QZSS = 0x00000007, // (recognized in OEM6 GPSCard, not in Manual)
    }

    public enum eTestMode : int
    {
      NONE = 0x00000000, // Turn off SBAS testmode
      ZEROTOTWO = 0x00000001, // Turns on testmode, sets IODF to 00, changes L1 carrier phase and L1 C/A pseudoranges on all SBAS SVs
      IGNOREZERO = 0x00000002, // Turns on testmode, ignore SBAS sub frame 1 (IODF == 00), but change carrier phase and pseudorange on all SBAS SVs
    }

    public static string Type = "SbasCtrl";
    public static int Ident = 652;               // 28C Message ID,hex,652

    #endregion

    #region Construction

    public SBASControl() : base(Type) { Zero(); }

    public void Zero()
    {
      swtch = eSwitch.DISABLE;
      sTypes = eSystemTypes.AUTO;
      prn = 0;
      testMode = eTestMode.NONE;
    }

    #endregion

    /// <summary>
    /// Unlike the time and version decoders, there is no query or type check here; any message with
    /// enough data is decoded.
    /// </summary>
    public virtual bool SetFrom(Message message)
    {
      bool ok = true;

      try
      {
        Bytes raw = message.Data;
        BytesReader rdr = new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);

        When = message.When;

        // msg 652 SBASCONTROLA response from SV 
        swtch = (eSwitch)reader.ReadULong();
        // Values outside the enums are cast through unchanged, so a switch on them may fall to
        // default.
        sTypes = (eSystemTypes)reader.ReadULong();
        prn = reader.ReadULong();
        testMode = (eTestMode)reader.ReadULong();

      }
      catch (Exception)
      {        
        ok = false;
      }

      // Any read failure zeroes all four fields, so partial state is never kept.
      if (!ok) { Zero(); }

      return ok;
    }

    #region Properties

    public eSwitch Swtch          { get { return swtch; } }
    public eSystemTypes STypes    { get { return sTypes; } }
    public uint PRN               { get { return prn; } }
    
    #endregion

    #region Backing Fields

    private eSwitch swtch;
    private eSystemTypes sTypes;
    private uint prn;
    private eTestMode testMode;

    #endregion

  }

}
