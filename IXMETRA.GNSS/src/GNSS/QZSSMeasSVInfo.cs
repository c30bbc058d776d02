/*
 * Holds a satellite's elevation and azimuth together with a validity flag, and serialises them
 * through BinaryWriter and BinaryReader in PC byte order. On the wire there is one boolean byte;
 * elevation and then azimuth follow as single-precision radians only when the flag is set. Encode
 * and Decode wrap a Bytes buffer in a stream and hand off to WriteTo and ReadFrom. ReadFrom fills
 * a temporary value and copies it in only after every read has succeeded.
 */
using System;
using System.IO;

using IXMETRA.IO;
using IXMETRA.IO.RTCM;


namespace IXMETRA.GNSS
{
    /// <summary>
    /// Version of Visibility with precise azimuth elevation
    /// </summary>
    public struct QZSSMeasSVInfo : IRegularClass<QZSSMeasSVInfo>, IFlattenable, ICloneable
    {
        private bool isValid;
        private SAngle elev;
        private SAngle azi;

        public QZSSMeasSVInfo(bool _isValid, SAngle _elev, SAngle _azi)
        {
            isValid = _isValid;
            elev = _elev;
            azi = _azi;
        }

        /// <summary>
        /// All fields are assigned before Copy because a struct constructor must initialise every
        /// field before an instance method may run.
        /// </summary>
        public QZSSMeasSVInfo(QZSSMeasSVInfo info)
        {
            isValid = false;
            elev = SAngle.Zero;
            azi = SAngle.Zero;
            Copy(info);
        }
    
        public void Copy(QZSSMeasSVInfo info)
        {
            isValid = info.isValid; 
            elev = info.elev;
            azi = info.azi;
        }

        #region IRegularClass<QZSSMeasSVInfo> Members

        public QZSSMeasSVInfo Clone()
        {
            return new QZSSMeasSVInfo(this);
        }


        #endregion
  
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        #region IRegular Members

        public void SetToDefault()
        {
            Reset();
        }

        #endregion

        #region IRegularClass<QZSSMeasSVInfo> Members

        /// <summary>
        /// Returns the all-default struct, which reads as not valid.
        /// </summary>
        public QZSSMeasSVInfo CreateDefault()
        {
            return new QZSSMeasSVInfo();
        }

        #endregion

        #region IFlattenable Members

        /// <summary>
        /// A valid entry needs 1 + 2 × 4 = 9 bytes; an invalid one needs just the 1 flag byte.
        /// </summary>
        public int BytesRequired
        {
            get
            {
                return 1 + ((isValid) ? (2 * sizeof(float)) : 0);
            }
        }
        public bool Decode(Bytes bytes)
        {
            Stream bytesReader = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader, ByteOrder.PC);

            return ReadFrom(reader);
        }
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Capacity is preset to the exact encoded size worked out above.
            bytes.Capacity = BytesRequired;

            Stream bytesWriter = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bytesWriter, ByteOrder.PC);
 
            WriteTo(writer);

            return bytes;
        }

        /// <summary>
        /// Angles are narrowed to float radians, so a round trip keeps only single precision. The
        /// order, elevation then azimuth, must match ReadFrom.
        /// </summary>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(isValid);
            if (isValid)
            {
                writer.Write((float)elev.AsRadian.Value);
                writer.Write((float)azi.AsRadian.Value);
            }
        }


        /// <summary>
        /// If the stream ends part way, the exception returns false and this value stays as it was.
        /// When the flag reads false, the angles come back as their default values.
        /// </summary>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                QZSSMeasSVInfo temp = default(QZSSMeasSVInfo);

                temp.isValid = reader.ReadBoolean();
                if (temp.isValid)
                {
                    temp.elev = new Radian(reader.ReadSingle());
                    temp.azi = new Radian(reader.ReadSingle());
                }

                Copy(temp);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        public bool IsValid
        {
            get { return isValid; }
            // Setting the flag alone does not assign the angles; Set assigns both angles and the
            // flag together.
            set { isValid = value; }
        }
        public SAngle Elev
        {
            get
            {
                return elev;
            }
            set
            {
                elev = value;
            }
        }
        public SAngle Azi
        {
            get
            {
                return azi;
            }
            set
            {
                azi = value;
            }
        }

        public void Reset()
        {
            isValid = false;
            elev = SAngle.Zero;
            azi = SAngle.Zero;
        }

        public void Set(SAngle _elev, SAngle _azi)
        {
            isValid = true;
            elev = _elev;
            azi = _azi;
        }
    }
}
