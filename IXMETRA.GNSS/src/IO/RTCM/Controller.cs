using System;

using IXMETRA.AppDefn;

// ================================
// class IXMETRA.IO.RTCM.Controller
// Serves as basic connection
//  to other RTCM utilities.
//
// It looks like new RTCM messages
// can be easily added, so long
// as they are not composite types.
// Then, all new messages need
// an output connection here.

namespace IXMETRA.IO.RTCM {
/// <summary>
/// Turns incoming bytes into RTCM messages and pushes both the raw message and, where one of the
/// handled types matches, a typed decode.
/// </summary>
public class Controller : IXMETRA.AppDefn.Component {

    // PRIVATE:
    private Decoder decoder;

    // Connections:
    private Node<Bytes>         bytesIO;
    private Node<Message>       messageIO;
    private Node<MessageType>   messageType;

    // PUBLIC:
    public Controller(int threadID)  :  base(threadID) {
        decoder = new Decoder();

        // Node order and modes define the component's connections; DecodedMessage is output only,
        // so nothing is ever received on it.
        bytesIO         = AddNode<Bytes>(NodeMode.BothFlow);
        messageIO       = AddNode<Message>(NodeMode.BothFlow);
        messageType     = AddNode<MessageType>(NodeMode.OutputOnly);

        bytesIO.SetReceiveAction(this.OnNodeBytesIn);
        messageIO.SetReceiveAction(this.OnNodeMessageIn);
    }

    // Node<Bytes> BytesIO
    //  input: byte stream
    //  output:ignored
    public Node<Bytes> BytesIO {
        get {
            return bytesIO;
        }
    }

    // Node<Message> MessageIO
    //  input: RTCM messages
    //  output:these may be ignored
    //          if Message is decoded
    public Node<Message> MessageIO {
        get {
            return messageIO;
        }
    }

    // Node<MessageType> DecodedMessage
    //  input: ignored
    //  output:RTCM messages that have been
    //          decoded
    public Node<MessageType>    DecodedMessage {
        get {
            return messageType;
        }
    }

    // virtual public
    // Equivalent to GUI event loop check
    public override void Cycle() {
    }

    public Decoder TheDecoder {
        get {
            return decoder;
        }
    }

    /// <summary>
    /// Has no body, so messages received on MessageIO go no further than this.
    /// </summary>
    public void SendMessage(Message message) {

    }

    /// <summary>
    /// The raw message is always sent first, even when no typed decode follows or SetFrom fails.
    /// </summary>
    public void OnDecodeMessage(Message message) {
        messageIO.Send(message);


        // Only the first matching type is decoded and the method returns after it; a message whose
        // SetFrom returns false yields no typed output.
        if(message.GetType() == Type59.Type) {
            Type59 rtcm59 = new Type59();
            if(rtcm59.SetFrom(message)) {
                messageType.Send(rtcm59);
            }
            return;
        }
        if(message.GetType() == Type16.Type) {
            Type16 rtcm16 = new Type16();
            if(rtcm16.SetFrom(message)) {
                messageType.Send(rtcm16);
            }
            return;
        }
        if(message.GetType() == Type3.Type) {
            Type3 rtcm3 = new Type3();
            if(rtcm3.SetFrom(message)) {
                messageType.Send(rtcm3);
            }
            return;
        }
        if(message.GetType() == Type1.Type) {
            Type1 rtcm1 = new Type1();
            if(rtcm1.SetFrom(message)) {
                messageType.Send(rtcm1);
            }
            return;
        }
    }

    // PRIVATE:

    private void OnNodeBytesIn(Bytes bytes) {
        // Empty input returns straight away without touching decoder state.
        if(bytes.Length < 1) {
            return;
        }

        for(int i=bytes.Length,k=0; k<i; k++) {
            Decoder.State state = decoder.AddByte(bytes[k]);
            // Only completed messages produce output; Searching, Reading and Fail bytes are
            // dropped silently.
            switch(state) {
                case Decoder.State.Searching: break;
                case Decoder.State.Reading: break;
                case Decoder.State.Fail: break;
                case Decoder.State.NewMessage: {
                    OnDecodeMessage(decoder.GetMessage());
                } break;
                default: break;
            }
        }
    }

    private void OnNodeMessageIn(Message message) {
        SendMessage(message);
    }

} //Controller                                                      
} //IXMETRA.IO.RTCM
