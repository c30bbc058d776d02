/*
 * Passes input through unparsed: every received byte is reported as good, and no message is ever
 * built. The shared static TheFactory, or any Factory instance, creates new instances.
 */
using System;

namespace IXMETRA.IO
{
  public class NullParser : Parser
  {
    public static NullParser.Factory TheFactory = new NullParser.Factory();

    public NullParser()
    {
    }

    /// <summary>
    /// Every byte is marked good and the buffered results are flushed once per call.
    /// </summary>
    public override void Parse(Bytes bytes)
    {
      // An empty Bytes skips the loop, but Flush is still called.
      int length = bytes.Length;
      for (int index = 0; index < length; ++index)
      {
        byte _byte = bytes[index];
        this.AddGood(_byte);
      }
      this.Flush();
    }

    public class Factory : Parser.Factory
    {
      public Factory()
        : base("None", "Passes input data straight through.")
      {
      }

      public override System.Type GetType()
      {
        return typeof (NullParser);
      }

      public override Parser CreateParser()
      {
        return new NullParser();
      }
    }
  }
}
