using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// The GPS measurement SV info.
    /// </summary>
    /// <remarks>Any changes to this structure must also be made to the
    /// memberwise copy in the Copy method.
    /// </remarks>
    public struct GPSMeasSVInfo : IFlattenable, IRegularClass<GPSMeasSVInfo>
    {
        private bool isValid;
        private SAngle elev;
        private SAngle azi;

        public GPSMeasSVInfo(bool _isValid, SAngle _elev, SAngle _azi)
        {
            isValid = _isValid;
            elev = _elev;
            azi = _azi;
         }

        public GPSMeasSVInfo(GPSMeasSVInfo info)
        {
            // A struct constructor must assign all fields before it calls an instance method such
            // as Copy.
            isValid = false;
            elev = SAngle.Zero;
            azi = SAngle.Zero;
            Copy(info);
         }

        public void Copy(GPSMeasSVInfo info)
        {
            isValid = info.isValid;
            elev = info.elev;
            azi = info.azi;
        }

        public GPSMeasSVInfo Clone()
        {
            return new GPSMeasSVInfo(this);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public GPSMeasSVInfo CreateDefault()
        {
            return new GPSMeasSVInfo();
        }

        /// <summary>
        /// Returns the size of the GPS meas SV Info in bytes (used for encoding.)
        /// </summary>
        /// <returns></returns>
        public int BytesRequired
        {
            get
            {
                // One byte holds the valid flag; only when valid do two 4-byte floats follow, so
                // the size is 1 or 9.
                return 1 + (isValid ? 8 : 0);
            }
        }

        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader obr = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(obr);
        }

        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter obw = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(obw);
            return bytes;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(isValid);
            if (isValid)
            {
                // Angles are narrowed to float radians, so a decoded angle can differ slightly
                // from the one written.
                writer.Write((float)elev.AsRadian.Value);
                writer.Write((float)azi.AsRadian.Value);
            }
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Decodes into a local copy and applies it only on success; an invalid record
                // keeps zero angles.
                GPSMeasSVInfo newInfo = new GPSMeasSVInfo();
                // for a little efficiency, store them in floats
                newInfo.isValid = reader.ReadBoolean();
                if (newInfo.isValid)
                {
                    newInfo.elev = (SAngle)new Radian(reader.ReadSingle());
                    newInfo.azi = (SAngle)new Radian(reader.ReadSingle());
                }
                Copy(newInfo);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Gets or sets whether this object's internals is
        /// considered valid.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
		/// <remarks>
		/// The elevation is the angle of a line drawn from the center of 
		/// the earth to the satellite as measured from the local horizon of the GPS receiver. 
		/// </remarks>
        public SAngle Elev
        {
            get { return elev; }
            set { elev = value; }
        }

        /// <summary>
        /// Gets or sets the azimuth.
        /// </summary>
		/// <remarks>
		/// The azimuth is the angle of a line from the SA through true north on the horizon of the GPS 
		/// receiver.
		/// </remarks>
        public SAngle Azi
        {
            get { return azi; }
            set { azi = value; }
        }

        /// <summary>
        /// Resets the values of the GPSMeasSVInfo.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            elev = SAngle.Zero;
            azi = SAngle.Zero;
        }

        /// <summary>
        /// Sets the elevation and azimuth.
        /// </summary>
        /// <param name="_elev">The elevation.</param>
        /// <param name="_azi">The azimuth.</param>
        public void Set(SAngle _elev, SAngle _azi)
        {
            isValid = true;
            elev = _elev;
            azi = _azi;
        }
    };
}
