using System;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Represents the NMEA GPHDT message.
    /// </summary>
    public class HDTMessage : IMessage
    {
        string talker;
        Heading heading;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HDTMessage()
        {
            Reset();
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="message"></param>
        public HDTMessage(HDTMessage message)
        {
            Talker = message.Talker;
            // Heading is assigned directly.
            Heading = message.Heading;
        }

        /// <summary>
        /// == operator.
        /// </summary>
        public static bool operator ==(HDTMessage msg1, HDTMessage msg2)
        {
            if (object.ReferenceEquals(msg1, msg2)) return true;
            if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return false;
            if (msg1.Talker != msg2.Talker) return false;
            // Uses Heading's own != operator, so what counts as equal is set by the Heading type.
            if (msg1.Heading != msg2.Heading) return false;

            return true;
        }

        /// <summary>
        ///  != operator.
        /// </summary>
        public static bool operator !=(HDTMessage msg1, HDTMessage msg2)
        {
            if (object.ReferenceEquals(msg1, msg2)) return false;
            if (object.ReferenceEquals(msg1, null) || object.ReferenceEquals(msg2, null)) return true;
            if (msg1.Talker != msg2.Talker) return true;
            if (msg1.Heading != msg2.Heading) return true;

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
            HDTMessage hdt = obj as HDTMessage;
            if (object.ReferenceEquals(hdt, null)) return false;

            return hdt == this;
        }

        /// <summary>
        /// Overrides GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // talker is not null-checked here; a null Talker throws.
            return talker.GetHashCode() ^ heading.GetHashCode();
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns></returns>
        public HDTMessage Clone() { return new HDTMessage(this); }

        /// <summary>
        /// Resets attributes for reuse.
        /// </summary>
        public void Reset()
        {
            Talker = string.Empty;
            // A reset heading is North and there is no has-flag, so a missing heading can't be
            // told apart from a real north.
            Heading = Heading.North;
        }
 
        /// <summary>
        /// Name.
        /// </summary>
        public static string Name = "HDT";

        /// <summary>
        /// Talker string
        /// </summary>
        public virtual string Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        /// <summary>
        /// Heading.
        /// </summary>
        public Heading Heading
        {
            get { return heading; }
            set { heading = value; }
        }

        /// <summary>
        /// Message type
        /// </summary>
        public virtual string Type { get { return Name; } }

        /// <summary>
        /// Creates a telegram.
        /// </summary>
        /// <returns></returns>
        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(Type, Talker, string.Empty);

            // The heading is always written, since it has no flag to leave it empty.
            telegram.AddItem("{0:rf2}", Heading);
            telegram.AddItem("T");

            return telegram;
        }

        // ------------ Builder -------------

        /// <summary>
        /// Message builder.
        /// </summary>
        public class Builder : IMessageBuilder
        {
            HDTMessage message;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
                message = new HDTMessage();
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
                // Reuses one builder message, reset first so that a heading left from the last
                // telegram never goes into the clone.
                try
                {
                    message.Reset();
                    message.Talker = telegram.Talker;

                    if (telegram.OKForNumber(0))
                        message.Heading = new Heading(telegram.GetNumber(0));

                    // A clone is returned so that later telegrams do not change a message already
                    // handed out.
                    return message.Clone();
                }
                catch (Exception) // bad message
                {
                    return Reset();
                }
            }
        }
    }
}
