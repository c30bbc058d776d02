/*
 * Decodes a residuals message into a header (time of week, week number, block count and sub-block
 * lengths) and a list of per-satellite Type1SubBlock entries, each optionally followed by up to
 * three Type2SubBlock measurement residuals. SetFrom clears state, rejects queries and mismatched
 * types, reads the header from message.Reader, then has each Type1SubBlock decode itself from the
 * same reader using the two length fields. A Type1SubBlock reads its fixed fields, skips padding
 * up to sb1Length, then reads a Type2SubBlock for each measurement bit set in measInfo, in the
 * order pseudorange, carrier phase, Doppler. Sentinel values in the time fields, or any exception,
 * reset the whole object through Zero.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using System.Collections.Generic;
    using Lorlerix.API;
    using IXMETRA.IO;

    public class PVTResiduals : GPSPositionInfo, IWelterexInfo
    {
        public static string Type = "PVTResiduals";
        public static int Ident = 4009;

        public const double TowScaleFactor = 0.001;
        /// <summary>
        /// Raw time of week; ToW multiplies it by TowScaleFactor, so 345600000 becomes 345600.0.
        /// </summary>
        uint tow;
        ushort wnc;
        byte n;
        byte sb1Length;
        byte sb2Length;
        List<Type1SubBlock> subBlocks;

        /// <summary>
        /// One residual record for one measurement kind; the kind selects the scale that MBD
        /// applies.
        /// </summary>
        public struct Type2SubBlock
        {
            public enum Type
            {
                PseudoRange = 0,
                Doppler = 1,
                CarrierPhase = 2
            }

            TypeHolder<float> e_i;
            ushort w_i;
            ushort mdb;
            Type type;

            /// <summary>
            /// Only the kind comes from the argument; the other fields start at zero until SetFrom
            /// fills them.
            /// </summary>
            public Type2SubBlock(Type _type)
            {
                type = _type;
                e_i = 0;
                w_i = 0;
                mdb = 0;
            }

            /// <summary>
            /// type is left untouched, so a block keeps its measurement kind across resets.
            /// </summary>
            public void Reset()
            {
                e_i = 0;
                w_i = 0;
                mdb = 0;
            }

            /// <summary>
            /// Reads four bytes of e_i and two each of w_i and mdb, eight in all, then skips length
            /// minus eight padding bytes so the next block starts where the layout expects. With
            /// length 12, four padding bytes are skipped; with a length below eight, nothing is
            /// skipped. Returns false only when a read throws.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader, int length)
            {
                Reset();
                try
                {
                    int n = 0;

                    e_i = reader.ReadSingle(); n += 4;
                    w_i = reader.ReadUInt16(); n += 2;
                    mdb = reader.ReadUInt16(); n += 2;
                    while (n < length)
                    {
                        reader.ReadByte();
                        n += 1;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            public double E_i
            {
                get
                {
                    return e_i;
                }
            }

            public double W_i
            {
                get
                {
                    return w_i * TowScaleFactor;
                }
            }

            /// <summary>
            /// Scales the raw value by kind: pseudorange by 0.1, carrier phase and Doppler by 0.01,
            /// so a raw 250 gives 25.0 or 2.5. A kind outside the three returns the raw value.
            /// </summary>
            public double MBD
            {
                get
                {
                    switch (type)
                    {
                        case Type.PseudoRange:
                            return mdb * 0.1;
                        case Type.CarrierPhase:
                            return mdb * 0.01;
                        case Type.Doppler:
                            return mdb * 0.01;
                    }
                    return mdb;
                }
            }

            public Type BlockType
            {
                get
                {
                    return type;
                }
                set
                {
                    type = value;
                }
            }
        }

        /// <summary>
        /// Per-satellite header block; each of its three Type2SubBlock fields is present in the
        /// data only when the matching measInfo bit is set.
        /// </summary>
        public struct Type1SubBlock
        {
            public byte svid;
            public byte freqNr;
            public byte type;
            public byte refSVID;
            public byte refFreqNr;
            public byte measInfo;
            public ushort iode;
            public ushort corrAge;

            Type2SubBlock pseudoRange;
            Type2SubBlock carrierPhase;
            Type2SubBlock doppler;

            public void Reset()
            {
                svid = 0;
                freqNr = 0;
                type = 0;
                refSVID = 0;
                refFreqNr = 0;
                measInfo = 0;
                iode = 0;
                corrAge = 0;
                pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);
            }

            /// <summary>
            /// Reads ten bytes of fixed fields, counting them in n, then skips bytes until n
            /// reaches length, so with length 12 two padding bytes are skipped. A corrAge of 0xFFFF
            /// makes the result false, but reading continues so the reader stays aligned. The Type2
            /// blocks are then recreated with their kinds and read from the same reader, each
            /// taking sb2length bytes; a failing Type2 read returns false at once.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader, int length, int sb2length)
            {
                Reset();
                bool failure = true;
                try
                {
                    int n = 0;
                    svid = reader.ReadByte(); n++;
                    freqNr = reader.ReadByte(); n++;
                    type = reader.ReadByte(); n++;
                    refSVID = reader.ReadByte(); n++;
                    refFreqNr = reader.ReadByte(); n++;
                    measInfo = reader.ReadByte(); n++;

                    iode = reader.ReadUInt16(); n += 2;
                    corrAge = reader.ReadUInt16(); n += 2;
                    if (corrAge == 0xFFFF)
                    {
                        failure = false;
                    }

                    while (n < length)
                    {
                        reader.ReadByte(); n += 1;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // Fresh blocks hold zero values for any measurement whose bit is clear.
                pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);

                if (HasPseudoRange)
                {
                    if (!pseudoRange.SetFrom(reader, sb2length))
                    {
                        return false;
                    }
                }

                if (HasCarrierPhase)
                {
                    if (!carrierPhase.SetFrom(reader, sb2length))
                    {
                        return false;
                    }
                }

                if (HasDoppler)
                {
                    if (!doppler.SetFrom(reader, sb2length))
                    {
                        return false;
                    }
                }

                return failure;
            }

            /// <summary>
            /// Bit 0x4 of measInfo flags a pseudorange block, 0x8 carrier phase and 0x10 Doppler; a
            /// measInfo of 0x14 therefore reads a pseudorange block and then a Doppler block.
            /// </summary>
            public bool HasPseudoRange
            {
                get
                {
                    return (0 != (measInfo & 0x4));
                }
            }

            public bool HasCarrierPhase
            {
                get
                {
                    return (0 != (measInfo & 0x8));
                }
            }

            public bool HasDoppler
            {
                get
                {
                    return (0 != (measInfo & 0x10));
                }
            }

            public int SVID
            {
                get
                {
                    return svid;
                }
            }

            public byte FreqNr
            {
                get
                {
                    return freqNr;
                }
            }

            public byte Type
            {
                get
                {
                    return type;
                }
            }

            public byte RefSVID
            {
                get
                {
                    return refSVID;
                }
            }

            public byte RefFreqNr
            {
                get
                {
                    return refFreqNr;
                }
            }

            public byte MeasInfo
            {
                get
                {
                    return measInfo;
                }
            }

            public int Iode
            {
                get
                {
                    return iode;
                }
            }

            public int CorrAge
            {
                get
                {
                    return corrAge;
                }
            }

            public Type2SubBlock PseudoRange
            {
                get
                {
                    return pseudoRange;
                }
            }

            public Type2SubBlock CarrierPhase
            {
                get
                {
                    return carrierPhase;
                }
            }

            public Type2SubBlock Doppler
            {
                get
                {
                    return doppler;
                }
            }

            public SignalType TypeOfSignal
            {
                get
                {
                    return (SignalType)SignalNumber;
                }
            }

            /// <summary>
            /// The low five bits of type give the signal number; for type 0x23 this is 3.
            /// </summary>
            public int SignalNumber
            {
                get
                {
                    return (type & 0x1F);
                }
            }

            /// <summary>
            /// Masks the top three bits without shifting, so the result is one of 0, 32, 64 up to
            /// 224; type 0x23 gives 32.
            /// </summary>
            public int AntennaID
            {
                get
                {
                    return (type & 0xE0);
                }
            }
        }


        public PVTResiduals()
            : base(Type)
        {
            Zero();
            // The list is created here and replaced by Zero on each reset.
            subBlocks = new List<Type1SubBlock>();
        }

        public void Zero()
        {
            tow = 0;
            wnc = 0;
            n = 0;
            sb1Length = 0;
            sb2Length = 0;
            subBlocks = new List<Type1SubBlock>();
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
            // Reading comes from message.Reader rather than from a new reader built over
            // message.Data.
            var reader = message.Reader;

            When = message.When;

            try
            {


                tow = reader.ReadULong();
                // 0xFFFFFFFF in tow and 0xFFFF in wnc mark the decode as failed, but the header is
                // still read through.
                if (tow == 0xFFFFFFFF)
                {
                    failure = false;
                }
                wnc = reader.ReadUShort();
                if (wnc == 0xFFFF)
                {
                    failure = false;
                }
                n = reader.ReadByte();
                sb1Length = reader.ReadByte();
                sb2Length = reader.ReadByte();
                // Three bytes after the length fields are consumed without being stored, so
                // sub-blocks are read from the bytes that follow them.
                reader.ReadBytes(3);

                var mark = reader.BaseStream.Position;
                // n comes from the payload, so up to 255 sub-blocks are read; a sub-block that
                // fails to decode makes the method return false at once.
                for (int i = 0; i < n; i++)
                {
                    Type1SubBlock subBlock = new Type1SubBlock();
                    if (!subBlock.SetFrom(reader, sb1Length, sb2Length))
                    {
                        return false;
                    }                    
                    subBlocks.Add(subBlock);
                }
                reader.BaseStream.Position = mark + sb1Length;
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

        public byte N
        {
            get
            {
                return n;
            }
        }

        public byte SB1Length
        {
            get
            {
                return sb1Length;
            }
        }

        public byte SB2Length
        {
            get
            {
                return sb2Length;
            }
        }

        /// <summary>
        /// index must be below NmrResids; otherwise List throws ArgumentOutOfRangeException.
        /// </summary>
        public Type1SubBlock GetSubBlock(int index)
        {
            return subBlocks[index];
        }

        public int NmrResids
        {
            get
            {
                return subBlocks.Count;
            }
        }

        /// <summary>
        /// Returns the list itself; a later SetFrom replaces it through Zero, so a held reference
        /// keeps the earlier entries.
        /// </summary>
        public IEnumerable<Type1SubBlock> Resids
        {
            get
            {
                return subBlocks;
            }
        }
    }
}
