/*
 * Feeds each incoming byte to an RTCM Decoder and reports it to the base parser according to the
 * decoder state. Searching or failed bytes count as bad, bytes inside a frame as unknown, and the
 * byte completing a frame as a message labelled with its header description, which is also
 * forwarded. A nested Factory offers this parser under the name RTCM.
 */
using System;
using System.Text;

using IXMETRA.IO;

// =====================
// class IXMETRA.IO.RTCM.Parser

namespace IXMETRA.IO.RTCM {
public class Parser : IXMETRA.IO.Parser {

    // PRIVATE:

    private Decoder decoder;

    // PUBLIC:

    public Parser() {
        decoder = new Decoder();
    }

    /// <summary>
    /// Drops any partly assembled frame held by the decoder.
    /// </summary>
    public void     Reset() {
        decoder.Reset();
    }

    // protected virtual
    protected override void Clear() {
        decoder.Reset();
    }


    public override void Parse(Bytes bytes) {

        for(int i=bytes.Length,k=0; k<i; k++) {
            byte c = bytes[k];
            Decoder.State state = decoder.AddByte(c);
            switch(state) {
                case Decoder.State.Searching:
                case Decoder.State.Fail: {
                    base.AddBad(c);
                } break;

                case Decoder.State.Reading: {
                    base.AddUnknown(c);
                } break;

                case Decoder.State.NewMessage: {
                    Message message = decoder.GetMessage();
                    string msg = "\r\n" +  message.TheHeader.Desc;
                    base.AddMessage(c,msg);
                    base.SendMessage(message);
                } break;

                default: {
                    base.AddBad(c);
                } break;
            }
        }

        // Flushed once per chunk, after every byte has been classified.
        base.Flush();
    }

public class Factory : IXMETRA.IO.Parser.Factory {
    // PUBLIC:
    public Factory()  : base("RTCM","Decodes standard RTCM streams.") {

    }
    public override System.Type GetType()  {
        return typeof(Parser);
    }

    // virtual public
    public override IXMETRA.IO.Parser CreateParser() {
        return new Parser();
    }
} //class Factory
} //class Parser

} // namespace IXMETRA.IO.RTCM
