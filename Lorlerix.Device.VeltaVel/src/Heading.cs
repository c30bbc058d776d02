/*
 * Decodes a heading solution message from a little-endian payload. The payload holds a solution
 * status, a position type, a float that is read and not kept, and the heading value. An
 * invalid-fix status or a read exception resets the fields through Zero and returns false.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
  public class Heading : HeadInfo, IWelterexInfo
  {
    public static string Type = "Heading";
    public static int Ident = 971;

    public Heading()
        : base(Type)
    {
      Zero();
    }

    public void Zero()
    {
      solStat = SolStatus.unauthorized;
      posType = PosType.none;
      _hdg = 0.0f;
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

        solStat = (SolStatus)reader.ReadULong();
        if (solStat == SolStatus.insufficientObs) { ok = true;  }
        // Only invalidFix clears ok; the insufficientObs line leaves it true, so that status still
        // yields a stored heading.
        if (solStat == SolStatus.invalidFix)      { ok = false; }

        posType = (PosType)reader.ReadULong();
        Single length = reader.ReadSingle();
        _hdg = reader.ReadSingle();

      }
      catch (Exception)
      {
        ok = false;
      }

      // Zero sets the status to unauthorized, so a failed parse shows through SolStat as well as
      // through the return value.
      if (!ok) { Zero(); }

      return ok;
    }

    #region Properties

    public SolStatus SolStat { get { return solStat; } }
    public TypeHolder<Single> hdg { get { return _hdg; } }

    #endregion

    #region Backing Fields

    private SolStatus solStat;
    private PosType posType;
    private TypeHolder<Single> _hdg;

    #endregion
  
  }
}
