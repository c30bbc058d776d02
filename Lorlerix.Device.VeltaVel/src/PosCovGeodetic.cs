/*
 * Decodes a geodetic position covariance message: time of week, week number, mode and error bytes,
 * and ten float terms named from phi, lambda, h and b, four single-name terms followed by six
 * paired terms. SetFrom clears the header fields, rejects query messages and mismatched type
 * strings, then reads every field in order from message.Reader. Each field has a sentinel:
 * 0xFFFFFFFF for tow, 0xFFFF for wnc and -2e10 for every covariance term. A sentinel marks the
 * decode as failed but reading continues, and on failure or exception Zero runs and false is
 * returned.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PosCovGeodetic : GPSPositionInfo, IWelterexInfo
    {
        public static string Type = "PosCovGeodetic";
        public static int Ident = 5906;

        public const double TowScaleFactor = 0.001;
        uint tow;
        ushort wnc;
        byte mode;
        byte error;
        TypeHolder<float> cov_phi;
        TypeHolder<float> cov_lambda;
        TypeHolder<float> cov_h;
        TypeHolder<float> cov_b;
        TypeHolder<float> cov_phiLambda;
        TypeHolder<float> cov_phiH;
        TypeHolder<float> cov_phiB;
        TypeHolder<float> cov_lambdaH;
        TypeHolder<float> cov_lambdaB;
        TypeHolder<float> cov_hB;

        public PosCovGeodetic()
            : base(Type)
        {
            // The header starts at zero before any message is applied.
            Zero();
        }

        public void Zero()
        {
            tow = 0;
            wnc = 0;
            mode = 0;
            error = 0;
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
            // Reads from message.Reader instead of building a new reader over message.Data.
            var reader = message.Reader;

            // When is copied before the try, so it is set even when decoding later fails.
            When = message.When;
            try
            {
                tow = reader.ReadULong();
                // An all-ones tow or wnc fails the decode.
                if (tow == 0xFFFFFFFF)
                {
                    failure = false;
                }
                wnc = reader.ReadUShort();
                if (wnc == 0xFFFF)
                {
                    failure = false;
                }
                mode = reader.ReadByte();
                // mode and error are stored raw; SolutionType and Error interpret them.
                error = reader.ReadByte();

                cov_phi = reader.ReadSingle();
                // Exact comparison with -2e10f; any of the ten terms holding this value fails the
                // whole decode while reading goes on.
                if (cov_phi == -2e10f)
                {
                    failure = false;
                }
                cov_lambda = reader.ReadSingle();
                if (cov_lambda == -2e10f)
                {
                    failure = false;
                }
                cov_h = reader.ReadSingle();
                if (cov_h == -2e10f)
                {
                    failure = false;
                }
                cov_b = reader.ReadSingle();
                if (cov_b == -2e10f)
                {
                    failure = false;
                }

                cov_phiLambda = reader.ReadSingle();
                if (cov_phiLambda == -2e10f)
                {
                    failure = false;
                }
                cov_phiH = reader.ReadSingle();
                if (cov_phiH == -2e10f)
                {
                    failure = false;
                }
                cov_phiB = reader.ReadSingle();
                if (cov_phiB == -2e10f)
                {
                    failure = false;
                }
                cov_lambdaH = reader.ReadSingle();
                if (cov_lambdaH == -2e10f)
                {
                    failure = false;
                }
                cov_lambdaB = reader.ReadSingle();
                if (cov_lambdaB == -2e10f)
                {
                    failure = false;
                }
                cov_hB = reader.ReadSingle();
                if (cov_hB == -2e10f)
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

        /// <summary>
        /// Raw tow times 0.001, so 345600000 gives 345600.0.
        /// </summary>
        public double ToW
        {
            get
            {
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

        /// <summary>
        /// Keeps only the bits of mode selected by 0x50 and casts the result, so mode 0x54 gives
        /// 0x50 and mode 0x04 gives 0.
        /// </summary>
        public PVTSolutionType SolutionType
        {
            get
            {
                return (PVTSolutionType)(mode & 0x50);
            }
        }

        /// <summary>
        /// The raw error byte is cast without a range check.
        /// </summary>
        public PVTError Error
        {
            get
            {
                return (PVTError)error;
            }
        }

        public TypeHolder<float> Phi
        {
            get
            {
                return cov_phi;
            }
        }

        public TypeHolder<float> Lambda
        {
            get
            {
                return cov_lambda;
            }
        }

        public TypeHolder<float> H
        {
            get
            {
                return cov_h;
            }
        }

        public TypeHolder<float> B
        {
            get
            {
                return cov_b;
            }
        }

        /// <summary>
        /// The six paired properties, PhiLambda through HB, return the cross terms in the order
        /// they were read.
        /// </summary>
        public TypeHolder<float> PhiLambda
        {
            get
            {
                return cov_phiLambda;
            }
        }

        public TypeHolder<float> PhiH
        {
            get
            {
                return cov_phiH;
            }
        }

        public TypeHolder<float> PhiB
        {
            get
            {
                return cov_phiB;
            }
        }

        public TypeHolder<float> LambdaH
        {
            get
            {
                return cov_lambdaH;
            }
        }

        public TypeHolder<float> LambdaB
        {
            get
            {
                return cov_lambdaB;
            }
        }

        public TypeHolder<float> HB
        {
            get
            {
                return cov_hB;
            }
        }
   }
}
