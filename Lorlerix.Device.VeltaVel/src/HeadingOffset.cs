/*
 * Reads the stored heading and pitch offsets, two little-endian floats in that order, from a
 * message payload and exposes them as properties. A short payload makes the reader throw, which is
 * caught, resets both offsets to zero and returns false.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

//
// This sentence enables users to see the heading and pitch offsets currently
// stored in the database.
//

namespace Lorlerix.Device.VeltaVel
{
  public class HeadingOffset : HeadOffsetInfo, IWelterexInfo
  {
    public static string Type = "HeadingOffset";
    public static int Ident = 1082;

    public HeadingOffset()
        : base(Type)
    {
      Zero();
    }

    public void Zero()
    {
      _hdgOffset = 0.0f;
      _pitchOffset = 0.0f;
    }

    public virtual bool SetFrom(Message message)
    {
      bool ok = true;

      try
      {
        Bytes raw = message.Data;
        BytesReader rdr = new BytesReader(raw);
        OrderedBinaryReader reader = new OrderedBinaryReader(rdr, ByteOrder.PC);

        When = message.When;

        _hdgOffset = reader.ReadSingle();
        _pitchOffset = reader.ReadSingle();

      }
      catch (Exception)
      {
        ok = false;
      }

      // This also clears a heading offset that was read before the pitch read failed, so the two
      // values never come from different messages.
      if (!ok) { Zero(); }

      return ok;
    }

    #region Properties

    public TypeHolder<Single> HdgOffset { get { return _hdgOffset; } }
    public TypeHolder<Single> PitchOffset { get { return _pitchOffset; } }

    #endregion

    #region Backing Fields

    private TypeHolder<Single> _hdgOffset;
    private TypeHolder<Single> _pitchOffset;

    #endregion

  }

}
