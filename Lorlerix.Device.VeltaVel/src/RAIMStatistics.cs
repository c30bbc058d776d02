/*
 * Decodes a RAIM statistics message into time of week, week number, an integrity flag, four float
 * limits named herl and verl for position and velocity, and an overall model value. SetFrom clears
 * everything, rejects query messages and mismatched type strings, then reads from message.Reader
 * in fixed order while counting bytes in n. Sentinel values (0xFFFFFFFF, 0xFFFF and -2e10) mark
 * the decode as failed without stopping the reads. Any failure or exception ends with Zero and a
 * false result.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class RAIMStatistics : GPSPositionInfo, IWelterexInfo
    {
        public static string Type = "RAIMStatistics";
        public static int Ident = 4011;

        /// <summary>
        /// Both scale factors are private to this class, unlike the public TowScaleFactor in the
        /// other message classes.
        /// </summary>
        const double TowScaleFactor = 0.001;
        const double OverallModelScaleFactor = 2.0e-5;

        uint tow;
        ushort wnc;
        byte integrityFlag;
        TypeHolder<float> herlPosition;
        TypeHolder<float> verlPosition;
        TypeHolder<float> herlVelocity;
        TypeHolder<float> verlVelocity;
        ushort overallModel;

        public RAIMStatistics()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            tow = 0;
            wnc = 0;
            integrityFlag = 0;
            herlPosition = 0;
            verlPosition = 0;
            herlVelocity = 0;
            verlVelocity = 0;
            overallModel = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();
            if (message.IsQuery)
            {
                return false;
            }
            if (message.GetType() != Type)
            {
                return false;
            }
            bool failure = true;
            var reader = message.Reader;

            When = message.When;
            try
            {
                // n tallies the bytes read: 4+2+1+1+4*4+2, which is 24 after overallModel.
                int n = 0;

                tow = reader.ReadULong(); n += 4;
                if (tow == 0xFFFFFFFF)
                {
                    failure = false;
                }
                wnc = reader.ReadUShort(); n += 2;
                if (wnc == 0xFFFF)
                {
                    failure = false;
                }
                integrityFlag = reader.ReadByte(); n += 1;
                // One byte after integrityFlag is consumed and dropped so the float limits are
                // read from the right offset.
                reader.ReadByte(); n += 1;

                herlPosition = reader.ReadSingle(); n += 4;
                // An exact match with -2e10 in any of the four limits fails the decode.
                if (herlPosition == -2e10F)
                {
                    failure = false;
                }

                verlPosition = reader.ReadSingle(); n += 4;
                if (verlPosition == -2e10F)
                {
                    failure = false;
                }

                herlVelocity = reader.ReadSingle(); n += 4;
                if (herlVelocity == -2e10F)
                {
                    failure = false;
                }

                verlVelocity = reader.ReadSingle(); n += 4;
                if (verlVelocity == -2e10F)
                {
                    failure = false;
                }

                overallModel = reader.ReadUInt16(); n += 2;
                // 0xFFFF in overallModel fails the decode; any other raw value is kept and scaled
                // when read.
                if (overallModel == 0xFFFF)
                {
                    failure = false;
                }
            }
            catch (Exception)
            {
                failure = false;
            }

            if (!failure)
            {
                Zero();
            }
            return failure;
        }

        public double ToW
        {
            get
            {
                // A tow of 12345 gives 12.345.
                return TowScaleFactor * tow;
            }
        }

        public ushort WNc
        {
            get
            {
                return wnc;
            }
        }

        public byte IntegrityFlag
        {
            get
            {
                return integrityFlag;
            }
        }

        public TypeHolder<float> HERLPosition
        {
            get
            {
                return herlPosition;
            }
        }

        public TypeHolder<float> VERLPosition
        {
            get
            {
                return verlPosition;
            }
        }

        public TypeHolder<float> HERLVelocity
        {
            get
            {
                return herlVelocity;
            }
        }

        public TypeHolder<float> VERLVelocity
        {
            get
            {
                return verlVelocity;
            }
        }

        /// <summary>
        /// Raw value times 2.0e-5, so 50000 gives 1.0 and the largest accepted raw value, 65534,
        /// gives 1.31068.
        /// </summary>
        public double OverallModel
        {
            get
            {
                return (OverallModelScaleFactor * overallModel);
            }
        }


    }
}
