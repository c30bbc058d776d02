using System;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Represents the NMEA GPVTG message.
    /// </summary>
    public class VTGMessage : IMessage
    {
        /// <summary>
        /// No. digits after the decimal point course over ground.
        /// </summary>
        public int COGDP;

        /// <summary>
        /// No. digits after the decimal point for velocity.
        /// </summary>
        public int SpeedDP;

        string talker;
        double cog;
        bool hasCOG;
        double cogMagnetic;
        bool hasCOGMagnetic;
        double knots;
        bool hasKnots;
        double kmh;
        bool hasKmh;
        char mode;
        bool hasMode;
        VTGMode vtgMode;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VTGMessage()
        {
            Reset();
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="message"></param>
        public VTGMessage(VTGMessage message)
        {
            Talker = message.Talker;
            COGDP = message.COGDP;
            SpeedDP = message.SpeedDP;
            cog = message.cog;
            hasCOG = message.hasCOG;
            cogMagnetic = message.cogMagnetic;
            hasCOGMagnetic = message.hasCOGMagnetic;
            knots = message.knots;
            hasKnots = message.hasKnots;
            kmh = message.kmh;
            hasKmh = message.hasKmh;
            mode = message.mode;
            hasMode = message.hasMode;
            vtgMode = message.vtgMode;
        }

        /// <summary>
        /// == operator.
        /// </summary>
        public static bool operator ==(VTGMessage msg1, VTGMessage msg2)
        {
            if (object.ReferenceEquals(msg1, msg2)) return true;
            if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return false;
            if (msg1.Talker != msg2.Talker) return false;

            // Each value is compared only when both messages have it, so a set value equals a
            // missing one.
            if ((msg1.hasCOG && msg2.hasCOG) && (msg1.cog != msg2.cog)) return false;
            if ((msg1.hasCOGMagnetic && msg2.hasCOGMagnetic) && (msg1.cogMagnetic != msg2.cogMagnetic)) return false;
            if ((msg1.hasKnots && msg2.hasKnots) && (msg1.knots != msg2.knots)) return false;
            if ((msg1.hasKmh && msg2.hasKmh) && (msg1.kmh != msg2.kmh)) return false;
            if ((msg1.hasMode && msg2.hasMode) && (msg1.mode != msg2.mode)) return false;
            if (msg1.vtgMode != msg2.vtgMode) return false;

            return true;
        }

        /// <summary>
        ///  != operator.
        /// </summary>
        public static bool operator !=(VTGMessage msg1, VTGMessage msg2)
        {
            // This repeats the == checks with the results flipped; the two operators must be kept
            // in step.
            if (object.ReferenceEquals(msg1, msg2)) return false;
            if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return true;
            if (msg1.Talker != msg2.Talker) return true;

            if ((msg1.hasCOG && msg2.hasCOG) && (msg1.cog != msg2.cog)) return true;
            if ((msg1.hasCOGMagnetic && msg2.hasCOGMagnetic) && (msg1.cogMagnetic != msg2.cogMagnetic)) return true;
            if ((msg1.hasKnots && msg2.hasKnots) && (msg1.knots != msg2.knots)) return true;
            if ((msg1.hasKmh && msg2.hasKmh) && (msg1.kmh != msg2.kmh)) return true;
            if ((msg1.hasMode && msg2.hasMode) && (msg1.mode != msg2.mode)) return true;
            if (msg1.vtgMode != msg2.vtgMode) return true;

            return false;
        }

        /// <summary>
        /// Overrides Equals.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this)) return true;
            VTGMessage vtg = obj as VTGMessage;
            if (object.ReferenceEquals(vtg, null)) return false;

            return vtg == this;
        }

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Only the talker and vtgMode go into the hash, since they are the only parts that ==
            // always compares.
            return (talker == null ? 0 : talker.GetHashCode()) ^ vtgMode.GetHashCode();
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns></returns>
        public VTGMessage Clone() { return new VTGMessage(this); }

        /// <summary>
        /// Resets attributes for reuse.
        /// </summary>
        public void Reset()
        {
            Talker = string.Empty;
            COGDP = 1;
            SpeedDP = 2;
            cog = 0;
            hasCOG = false;
            cogMagnetic = 0;
            hasCOGMagnetic = false;
            knots = 0;
            hasKnots = false;
            kmh = 0;
            hasKmh = false;
            // The mode has a default character, but hasMode stays false, so it is written only
            // when set on purpose.
            mode = 'A'; // autonomous mode
            hasMode = false;
            vtgMode = VTGMode.Default;
        }

        /// <summary>
        /// Name.
        /// </summary>
        public static string Name = "VTG";

        // ----------- ITalker implementation ------------

        /// <summary>
        /// Talker string
        /// </summary>
        public virtual string Talker
        {
            get { return talker; } 
            set { talker = value; }
        }

        /// <summary>
        /// Message type
        /// </summary>
        public virtual string Type { get { return Name; } }

        //------------------- wireless --------------------

        /// <summary>
        /// Creates a telegram.
        /// </summary>
        /// <returns></returns>
        public virtual Telegram CreateTelegram()
        {
            // Fields are: true course, T, magnetic course, M, knots, N, km/h, K, then the mode.
            // Readers find them by place.
            Telegram telegram = new Telegram(Type, Talker, string.Empty);

            if (hasCOG)
                telegram.AddItem(Utility.CreateFormatString(0, 3, COGDP), cog);
            else
                telegram.AddEmptyItem();
            telegram.AddItem("T");

            if (hasCOGMagnetic)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 3, COGDP), cogMagnetic);
                telegram.AddItem("M");
            }
            else
            {
                telegram.AddEmptyItem();
                telegram.AddEmptyItem();
            }

            if (hasKnots)
                telegram.AddItem(Utility.CreateFormatString(0, -1, SpeedDP), knots);
            else
                telegram.AddEmptyItem();
            telegram.AddItem("N");

            if (hasKmh)
                telegram.AddItem(Utility.CreateFormatString(0, -1, SpeedDP), kmh);
            else
                telegram.AddEmptyItem();
            telegram.AddItem("K");

            // The mode field is only written in Default VTGMode; in other modes the telegram has
            // eight items.
            if (vtgMode == VTGMode.Default)
            {
                if (hasMode)
                    telegram.AddItem("{0}", mode);
                else
                    telegram.AddEmptyItem();
            }

            return telegram;
        }

        /// <summary>
        /// True, if course over ground is available.
        /// </summary>
        public bool HasCOG { get { return hasCOG; } }

        /// <summary>
        /// Course over ground.
        /// </summary>
        public double COG 
        { 
            get
            {
                return cog;
            } 
            set
            {
                cog = value;
                hasCOG = true;
            }
        }

        /// <summary>
        /// True, if magnetic course over ground is available.
        /// </summary>
        public bool HasCOGMagnetic { get { return hasCOGMagnetic; } }
        
        /// <summary>
        /// Magnetic course over ground.
        /// </summary>
        public double COGMagnetic
        {
            get
            {
                return cogMagnetic;
            }
            set
            {
                cogMagnetic = value;
                hasCOGMagnetic = true;
            }
        }

        /// <summary>
        /// True, if speed in knots is available.
        /// </summary>
        public bool HasKnots { get { return hasKnots; } }

        /// <summary>
        /// Speed in knots.
        /// </summary>
        public double Knots
        {
            get
            {
                return knots;
            }
            set
            {
                knots = value;
                hasKnots = true;
            }
        }

        /// <summary>
        /// True, if speed in km/h is available.
        /// </summary>
        public bool HasKMH { get { return hasKmh; } }

        /// <summary>
        /// Speed in km/h.
        /// </summary>
        public double KMH 
        { 
            get 
            {
                return kmh;
            } 
            set
            {
                kmh = value;
                hasKmh = true;
            }
        }

        /// <summary>
        /// True, if mode is indicated.
        /// </summary>
        public bool HasMode { get { return hasMode; } }

        /// <summary>
        /// Mode
        /// </summary>
        public char Mode
        {
            get 
            {
                return mode;
            } 
            set
            {
                mode = value;
                hasMode = true;
            }
        }

        /// <summary>
        /// VTG mode applied.
        /// </summary>
        public VTGMode NMEAMode
        {
            get { return vtgMode; }
            set { vtgMode = value; }
        }

        // ------------ Builder -------------

        /// <summary>
        /// Message builder.
        /// </summary>
        public class Builder : IMessageBuilder
        {
            VTGMessage message;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
                message = new VTGMessage();
                Reset();
            }


            /// <summary>
            /// Resets builder for reuse.
            /// </summary>
            public IMessage Reset()
            {
                message.Reset();
                return null;
            }

            /// <summary>
            /// Checks whether a type matched.
            /// </summary>
            /// <param name="type">string</param>
            /// <returns>true, if yes
            /// 
            /// </returns>
            public virtual bool Accepts(string type)
            {
                return string.Compare(type, Name, true) == 0;
            }

            /// <summary>
            /// Builds a message from an appropriate telegram.
            /// </summary>
            /// <param name="telegram">NMEA telegram</param>
            /// <returns>message or null
            /// 
            /// </returns>
            public virtual IMessage Construct(Telegram telegram)
            {
                // Eight items are needed; the mode field is read only when present. The
                // unit letters at 1, 3, 5 and 7 are not checked.
                if (telegram.NmrItem < 8)  // 0 - 7
                    return null;

                VTGMessage msg = new VTGMessage();
                msg.Talker = telegram.Talker;

                // COG
                if (telegram.OKForNumber(0))
                    msg.COG = telegram.GetNumber(0);

                // COG magnetic
                if (telegram.OKForNumber(2))
                    msg.COGMagnetic = telegram.GetNumber(2);

                // speed in knots
                if (telegram.OKForNumber(4))
                    msg.Knots = telegram.GetNumber(4);

                // speed in kmh
                if (telegram.OKForNumber(6))
                    msg.KMH = telegram.GetNumber(6);

                // mode
                if (telegram.NmrItem > 8 && telegram.OKForText(8))
                    msg.Mode = telegram.GetText(8)[0];

                return msg;
            }
        }
    }
}
