/*
 * Checks NMEA decoding along three paths: raw text fed to NMEAParser comes out as typed messages
 * through its MessageDecoded event, single sentences go through a type's Builder after
 * Telegram.CreateFromString, and NMEAComponent does the same work behind component nodes.
 * Positions are written as ddmm.mmm and dddmm.mmm, so each expected angle is whole degrees plus
 * minutes over 60.
 */
using System.Collections.Generic;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.IO.NMEA;
using Xunit;

namespace Lorlerix.Tests
{
    public class NMEATests
    {
        /// <summary>
        /// The list is returned straight after Parse, so the tests rely on the event firing during
        /// that call and in input order.
        /// </summary>
        static List<IMessage> Parse(string text)
        {
            List<IMessage> messages = new List<IMessage>();
            NMEAParser parser = new NMEAParser();
            parser.MessageDecoded += messages.Add;
            parser.Parse(new IXMETRA.IO.Bytes(text));
            return messages;
        }

        // The parser builds GGA, GSV (over its telegrams), VTG and HDT; a sentence with a wrong
        // checksum gives nothing.
        [Fact]
        public void ParserBuildsItsSentenceTypes()
        {
            // Six sentences give four messages. The two GSV telegrams, numbered 1 and 2 of 2,
            // combine into one GSVMessage. The two HDT lines differ only in their checksum: the
            // one ending *04 is dropped, and the *03 form decodes in the component test.
            List<IMessage> messages = Parse(
                "$GPGGA,123519.00,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*69\r\n" +
                "$GPGSV,2,1,08,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*75\r\n" +
                "$GPGSV,2,2,08,15,30,050,40,17,45,120,,22,10,280,35,24,60,100,50*7A\r\n" +
                "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K,A*25\r\n" +
                "$GPHDT,274.07,T*04\r\n" +
                "$GPHDT,274.07,T*03\r\n");
            Assert.Equal(4, messages.Count);

            GGAMessage gga = Assert.IsType<GGAMessage>(messages[0]);
            Assert.True(gga.HasPosition);
            // 4807.038 is 48 degrees 7.038 minutes, about 48.1173 degrees; 01131.000 gives 11 +
            // 31/60, about 11.5167.
            Assert.Equal(48.0 + 7.038 / 60.0, gga.TheLatitude.AsDegree.Value, 9);
            Assert.Equal(11.0 + 31.0 / 60.0, gga.TheLongitude.AsDegree.Value, 9);
            Assert.Equal(545.4, gga.TheHeight, 9);
            Assert.Equal(46.9, gga.Geoid, 9);
            Assert.Equal(1, gga.Quality);
            Assert.Equal(8, gga.NmrSV);
            Assert.Equal(0.9, gga.DOP, 9);
            // The time field 123519.00 splits into 12 h 35 min 19 s.
            Assert.Equal(12, gga.Time.GetHMS().Hour);
            Assert.Equal(35, gga.Time.GetHMS().Minute);
            Assert.Equal(19.0, gga.Time.GetHMS().Second, 6);
            // The age-of-correction field before the checksum is empty, so HasAge is false.
            Assert.False(gga.HasAge);

            GSVMessage gsv = Assert.IsType<GSVMessage>(messages[1]);
            Assert.Equal(8, gsv.NmrSV);
            // Index 5 counts across both telegrams: 01, 02, 12 and 14 from the first, then 15 and
            // 17 from the second. PRN 17's SNR field is empty, which HasSNR reports instead of a
            // zero.
            Assert.Equal(17, gsv[5].PRN);
            Assert.False(gsv[5].HasSNR);
            Assert.Equal(45.0, gsv[5].Elevation.AsDegree.Value, 9);
            Assert.Equal(50.0, gsv.MaxSNR, 9);
            Assert.Equal(24, gsv.MaxPRN);

            VTGMessage vtg = Assert.IsType<VTGMessage>(messages[2]);
            Assert.Equal(54.7, vtg.COG, 9);
            Assert.Equal(34.4, vtg.COGMagnetic, 9);
            Assert.Equal(5.5, vtg.Knots, 9);
            Assert.Equal(10.2, vtg.KMH, 9);
            Assert.Equal('A', vtg.Mode);

            HDTMessage hdt = Assert.IsType<HDTMessage>(messages[3]);
            Assert.Equal(274.07, hdt.Heading.Value, 9);
        }

        /// <summary>
        /// The parser is not used here: the builder must accept the telegram's type, and
        /// Construct's result, which may be null, is returned unchecked so callers can assert on
        /// rejection.
        /// </summary>
        static IMessage Build(IMessageBuilder builder, string text)
        {
            Telegram telegram = Telegram.CreateFromString(text);
            Assert.NotNull(telegram);
            Assert.True(builder.Accepts(telegram.Type));
            return builder.Construct(telegram);
        }

        // GLL (in the field order its builder and CreateTelegram use, that of GGA), GSA and GST
        // come from their own builders.
        [Fact]
        public void BuildersReadGLLGSAAndGST()
        {
            GLLMessage gll = Assert.IsType<GLLMessage>(Build(new GLLMessage.Builder(),
                "$GPGLL,123519.00,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*6F"));
            Assert.Equal(48.0 + 7.038 / 60.0, gll.TheLatitude.AsDegree.Value, 9);
            Assert.Equal(35, gll.Time.GetHMS().Minute);
            Assert.Equal(8, gll.NmrSV);

            GSAMessage gsa = Assert.IsType<GSAMessage>(Build(new GSAMessage.Builder(),
                "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39"));
            Assert.Equal(GSASelectionMode.Automatic, gsa.SelectionMode);
            Assert.Equal(GSAFixMode.Fix3D, gsa.FixMode);
            // Of the twelve satellite slots only 04, 05, 09, 12 and 24 are filled, so empty slots
            // are not counted.
            Assert.Equal(5, gsa.SVs.Count);
            Assert.True(gsa.ContainsSV(24));
            Assert.False(gsa.ContainsSV(6));
            Assert.Equal(2.5, gsa.PDOP, 9);
            Assert.Equal(1.3, gsa.HDOP, 9);
            Assert.Equal(2.1, gsa.VDOP, 9);

            GSTMessage gst = Assert.IsType<GSTMessage>(Build(new GSTMessage.Builder(),
                "$GPGST,172814.0,0.006,0.023,0.020,273.6,0.023,0.020,0.031*6A"));
            // 172814.0 splits into 17 h 28 min 14 s. The fields after it are RMS, semi-major,
            // semi-minor, orientation, then latitude, longitude and height standard deviations.
            Assert.Equal(17, gst.Time.GetHMS().Hour);
            Assert.Equal(28, gst.Time.GetHMS().Minute);
            Assert.Equal(0.006, gst.RMS, 9);
            Assert.Equal(0.023, gst.SemiMajor, 9);
            Assert.Equal(273.6, gst.Orientation.Value, 9);
            Assert.Equal(0.023, gst.LatitudeSD, 9);
            Assert.Equal(0.031, gst.HeightSD, 9);

            // A field that is there but not a number rejects the GST sentence.
            Assert.Null(Build(new GSTMessage.Builder(), "$GPGST,172814.0,x,0.023,0.020,273.6,0.023,0.020,0.031*3A"));
        }

        // The component the API's position feed listens to: bytes in on BytesIO, messages out
        // on MessageOut.
        [Fact]
        public void ComponentTurnsBytesIntoMessages()
        {
            NMEAComponent component = new NMEAComponent(0);
            Node<IXMETRA.IO.Bytes> source = new Node<IXMETRA.IO.Bytes>(NodeMode.Output, null);
            source.SendsTo(component.BytesIO);
            List<IMessage> messages = new List<IMessage>();
            Node<IMessage> sink = new Node<IMessage>(NodeMode.Input, null);
            sink.ReceivesFrom(component.MessageOut);
            sink.SetReceiveAction(messages.Add);

            // The first chunk holds a whole HDT but only half a GGA. The GGA appears only after
            // the second chunk completes it, so the component keeps unfinished input between
            // sends.
            source.Send(new IXMETRA.IO.Bytes("$GPHDT,274.07,T*03\r\n$GPGGA,123519.00,4807.038,N,"));
            source.Send(new IXMETRA.IO.Bytes("01131.000,E,1,08,0.9,545.4,M,46.9,M,,*69\r\n"));

            Assert.Equal(2, messages.Count);
            Assert.IsType<HDTMessage>(messages[0]);
            Assert.Equal(545.4, Assert.IsType<GGAMessage>(messages[1]).TheHeight, 9);
        }

        // A VTG in the older eight-field layout, without the mode field, is decoded too.
        [Fact]
        public void ParserReadsVTGWithoutMode()
        {
            // Only eight data fields come before the checksum, with nothing after K.
            List<IMessage> messages = Parse("$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48\r\n");
            VTGMessage vtg = Assert.IsType<VTGMessage>(Assert.Single(messages));
            Assert.Equal(54.7, vtg.COG, 9);
            Assert.Equal(10.2, vtg.KMH, 9);
            Assert.False(vtg.HasMode);
        }
    }
}
