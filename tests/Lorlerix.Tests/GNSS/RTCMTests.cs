/*
 * Checks RTCM SC-104 by round trip. Type1Message builds a Type 1 correction message, Encode turns
 * it into frame bytes, and Parser, used directly or inside Controller, finds frames in a byte
 * stream and raises each decoded Message. Type1.SetFrom reads the corrections back, and Type48 is
 * built from words set by hand. Each z-count used is a whole number of 0.6 s steps, the header's
 * unit, so the 1234.2 checked below survives encoding.
 */
using System.Collections.Generic;
using IXMETRA.AppDefn;
using IXMETRA.GNSS;
using Bytes = IXMETRA.IO.Bytes;
using IXMETRA.IO.RTCM;
using Xunit;

namespace Lorlerix.Tests
{
    public class RTCMTests
    {
        /// <summary>
        /// At the standard's 0.02 m resolution, 16 bits reach only about ±655 m. The second
        /// satellite's -700.0 is beyond that, which is why it comes back with its scale-factor bit
        /// set.
        /// </summary>
        static Message Type1Message(int station, double zCount, double prc)
        {
            Type1 corrections = new Type1();
            corrections.AddSV(new PRN(5), prc, -0.05, 1, 77);
            corrections.AddSV(new PRN(12), -700.0, 0.1, 0, 3);
            Message message = new Message();
            corrections.WriteToMessage(message);
            message.TheHeader.stationID = station;
            message.TheHeader.zCount = zCount;
            message.TheHeader.sequence = 3;
            return message;
        }

        /// <summary>
        /// The cast assumes every object raised on MessageOut is a Message, and decoding must
        /// happen during Parse for the list to be filled.
        /// </summary>
        static List<Message> Decode(Bytes bytes)
        {
            List<Message> decoded = new List<Message>();
            Parser parser = new Parser();
            parser.MessageOut += m => decoded.Add((Message)m);
            parser.Parse(bytes);
            return decoded;
        }

        // Two frames back to back (the second's parity follows on from the first's last bits),
        // after line noise, decode to the same Type 1 corrections.
        [Fact]
        public void ParserDecodesConsecutiveFrames()
        {
            // was29 and was30 carry the last two bits of the previous word from one Encode call
            // into the next. frame is reused, and its bytes are appended to stream after each
            // call.
            bool was29 = false, was30 = false;
            Bytes stream = new Bytes("noise\r\n");
            Bytes frame = new Bytes();
            Type1Message(123, 1234.2, 12.34).Encode(ref was29, ref was30, frame, false, false);
            stream.Add(frame.Data, frame.Length);
            Type1Message(124, 1235.4, -3.5).Encode(ref was29, ref was30, frame, false, false);
            stream.Add(frame.Data, frame.Length);

            // The leading text is not an RTCM frame and yields no message.
            List<Message> decoded = Decode(stream);
            Assert.Equal(2, decoded.Count);

            Header header = decoded[0].TheHeader;
            Assert.Equal(1, header.TypeID);
            Assert.Equal(123, header.StationID);
            Assert.Equal(3, header.SequenceNumber);
            Assert.Equal(1234.2, header.zCount, 6);
            Assert.Equal(124, decoded[1].TheHeader.StationID);

            Type1 first = new Type1();
            Assert.True(first.SetFrom(decoded[0]));
            Assert.Equal(2, first.NmrSV);
            Assert.Equal(new PRN(5), first.GetSV(0).prn);
            Assert.Equal(12.34, first.GetSV(0).prc, 6);
            Assert.Equal(-0.05, first.GetSV(0).rate, 6);
            Assert.Equal(1, first.GetSV(0).udre);
            Assert.Equal(77, first.GetSV(0).iode);
            Assert.True(first.GetSV(1).sf);
            // With the scale-factor bit set, the correction is kept in 0.32 m steps, so -700.0
            // returns as -2188 × 0.32 = -700.16.
            Assert.Equal(-700.16, first.GetSV(1).prc, 6);

            Type1 second = new Type1();
            Assert.True(second.SetFrom(decoded[1]));
            Assert.Equal(-3.5, second.GetSV(0).prc, 6);
        }

        // A frame with a flipped data bit fails its parity and is dropped; the next frame is
        // still found.
        [Fact]
        public void ParserDropsFrameWithBadParity()
        {
            Bytes stream = new Bytes();
            Type1Message(200, 600.0, 1.0).Encode(stream, true, true);
            // XOR with 0x04 flips a single bit of byte 12, which lies inside the first frame.
            stream[12] = (byte)(stream[12] ^ 0x04);
            Bytes frame = new Bytes();
            Type1Message(201, 600.6, 2.0).Encode(frame, true, true);
            stream.Add(frame.Data, frame.Length);

            List<Message> decoded = Decode(stream);
            Assert.Single(decoded);
            Assert.Equal(201, decoded[0].TheHeader.StationID);
        }

        // The component form: bytes in on BytesIO give the raw message on MessageIO and the
        // decoded Type 1 on DecodedMessage.
        [Fact]
        public void ControllerSendsRawAndDecodedMessages()
        {
            Controller controller = new Controller(0);
            Node<Bytes> source = new Node<Bytes>(NodeMode.Output, null);
            source.SendsTo(controller.BytesIO);
            List<Message> raw = new List<Message>();
            Node<Message> rawSink = new Node<Message>(NodeMode.Input, null);
            rawSink.ReceivesFrom(controller.MessageIO);
            rawSink.SetReceiveAction(raw.Add);
            List<MessageType> typed = new List<MessageType>();
            Node<MessageType> typedSink = new Node<MessageType>(NodeMode.Input, null);
            typedSink.ReceivesFrom(controller.DecodedMessage);
            typedSink.SetReceiveAction(typed.Add);

            Bytes frame = new Bytes();
            Type1Message(7, 6.0, 0.5).Encode(frame, false, false);
            // One frame through the source gives exactly one message on each of the two outputs.
            source.Send(frame);

            Assert.Equal(7, Assert.Single(raw).TheHeader.StationID);
            Type1 decoded = Assert.IsType<Type1>(Assert.Single(typed));
            Assert.Equal(0.5, decoded.GetSV(0).prc, 6);
        }

        // A Type 48 message of five words carrying one GLONASS orbit (slot 1 in the mask)
        // decodes to that one orbit.
        [Fact]
        public void Type48WithOneOrbitDecodes()
        {
            Message message = new Message();
            message.SetType(Type48.Type);
            message.Length = 5;
            // The 24-bit mask 0x800000 has only its top bit set, which the decoder reads as slot
            // 1, giving one orbit.
            message.SetUInt(0x800000, 1, 9, 24); // mask
            message.SetUInt(5, 2, 9, 7);         // tb
            message.SetSInt(-3, 2, 16, 13);      // delta X

            Type48 orbits = new Type48(message);
            Assert.True(orbits.IsValid);
            Assert.Equal(1, orbits.NmrSV);
            Assert.Equal(1, orbits.GetOrbit(0).Slot.Value);
            Assert.Equal(5, orbits.GetOrbit(0).Tb);
        }
    }
}
