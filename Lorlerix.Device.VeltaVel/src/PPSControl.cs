/*
 * Decodes a pulse-per-second control message into switch mode, polarity, period and pulse width,
 * exposed through read-only properties. SetFrom copies When, then reads four fields in PC byte
 * order: two unsigned longs cast to the enums, a double for the period and an unsigned long for
 * the width. Any exception resets every field through Zero to disabled, negative, zero and zero,
 * and the method returns false.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PPSControl : PPSControlInfo, IWelterexInfo
    {
        public static string Type = "PpsCtrl";
        public static int Ident = 613;

        public enum eSwitch
        {
            DISABLE = 0x0,
            ENABLE = 0x01,
            ENABLE_FINETIME = 0x02,
            ENABLE_FINETIME_MINUTEALIGN = 0x03
        }

        public enum ePolarity
        {
            NEGATIVE = 0x00000000,
            POSITIVE = 0x00000001
        }

        eSwitch swtch;
        ePolarity polarity;
        TypeHolder<double> period;
        uint pulseW;

        public PPSControl()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            swtch = eSwitch.DISABLE;
            polarity = ePolarity.NEGATIVE;
            period = 0;
            pulseW = 0;
        }

        /// <summary>
        /// Reads are positional, so the order of the four reads must match the payload layout;
        /// swapping two of them shifts every later field.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            bool failure = true;

            try
            {
                var data = message.Data;
                var bytesReader = new IXMETRA.IO.BytesReader(data);
                var reader = new IXMETRA.IO.OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);

                When = message.When;

                // A numeric value with no eSwitch member, such as 7, still casts without error and
                // is stored unchanged.
                swtch = (eSwitch)reader.ReadULong();
                polarity = (ePolarity)reader.ReadULong();
                period = reader.ReadDouble();
                pulseW = reader.ReadULong();
            }
            catch(Exception)
            {
                failure = false;
            }

            if (!failure)
            {
                Zero();
            }
            return failure;
        }

        public eSwitch Swtch
        {
            get
            {
                return swtch;
            }
        }

        public ePolarity Polarity
        {
            get
            {
                return polarity;
            }
        }

        public TypeHolder<double> Period
        {
            get
            {
                return period;
            }
        }

        public uint PulseW
        {
            get
            {
                return pulseW;
            }
        }
     }
}
