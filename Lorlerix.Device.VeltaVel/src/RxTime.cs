/*
 * Decodes a receiver time message from a little-endian payload: a millisecond time of week and a
 * week number, then calendar fields and a sync byte. SetFrom clears state first and rejects
 * queries and other message types. It marks the result invalid when any calendar field holds the
 * -128 sentinel. The GPS property rebuilds a GPSTime from the raw week and time of week.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  /// <summary>
  /// TIME Message implementation
  ///   This message contains the receiver time information.
  /// </summary>
  public class RxTime : GPSInfo, IWelterexInfo
  {
    #region Types and Structures

    #region Message definition

    public static string Type = "ReceiverTime";
    public static int Ident = 101; // (65H) 
    public static Message Query = new Message(Type, true);

    #endregion

    #endregion

    #region Construction

    public RxTime()
      : base(Ident, Type, Type)
    {
      Zero();
    }

    public void Zero()
    {
      tow = 0;
      wnc = 0;
      clockStatus = eClockStatus.invalid;
      year = 0;
      month = 0;
      day = 0;
      hour = 0;
      min = 0;
      sec = 0;
      delta = 0;
      sync = 0;
    }

    #endregion

    public virtual bool SetFrom(Message message)
    {
      // Clearing up front means a rejected message returns false with zeroed fields.
      Zero();

      if (message.IsQuery) { return false; }
      if (message.GetType() != Type) { return false; }

      bool ok = true;

      try
      {
        Bytes raw = message.Data;
        BytesReader rdr = new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);

        When = message.When;

        tow = reader.ReadULong();
        wnc = reader.ReadUShort();

        // -0x80 (-128) marks a missing value; ok is cleared but reading continues and the decoded
        // values stay in place, unlike the exception path, which zeroes them.
        year = reader.ReadSByte(); if (year == -0x80) { ok = false; }
        month = reader.ReadSByte(); if (month == -0x80) { ok = false; }
        day = reader.ReadSByte(); if (day == -0x80) { ok = false; }

        hour = reader.ReadSByte(); if (hour == -0x80) { ok = false; }
        min = reader.ReadSByte(); if (min == -0x80) { ok = false; }
        sec = reader.ReadSByte(); if (sec == -0x80) { ok = false; }

        delta = reader.ReadSByte(); if (delta == -0x80) { ok = false; }
        sync = reader.ReadByte();

      }
      catch (Exception)
      {
        Zero();

        return false;
      }

      return ok;
    }

    #region Properties

    /// <summary>
    /// tow is in milliseconds: 604799000 gives 604799.0 s in week wnc.
    /// </summary>
    public GPSTime GPS { get { return new GPSTime(wnc, tow * 0.001); } }

    #endregion

    #region Data

    /// <summary>
    /// Public and writable, so GPS reflects any direct change a caller makes to these two fields.
    /// </summary>
    public uint tow;
    public ushort wnc;

    private eClockStatus clockStatus;

    #endregion

    #region Backing Fields

    private sbyte year;
    private sbyte month;
    private sbyte day;
    private sbyte hour;
    private sbyte min;
    private sbyte sec;
    private sbyte delta;
    private byte sync;

    #endregion

  }


}
