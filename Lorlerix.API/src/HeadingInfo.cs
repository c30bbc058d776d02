/*
 * Keeps one heading value together with the time it was set and a validity flag, and serializes
 * them to a variable-length binary form. SetHeading, also reached through the Value setter, stamps
 * the current time and marks the heading valid; Copy, CopyI and ReadFrom restore both from another
 * source. Age measures seconds from the stamp to IXMETRA.Timer.Now. WriteTo and ReadFrom share a
 * layout of a boolean flag followed, only when the flag is true, by the heading's own bytes and
 * the timestamp as a 64-bit UTC file time.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    //===============
    // Heading
    //
    // 
    public class HeadingInfo : IHeadingInfo, IFlattenable, IRegularClass<HeadingInfo>, ICloneable
    {

        IXMETRA.Heading heading;
        DateTime headingWhen;
        bool isValid;

        public HeadingInfo()
        {
            Reset();
        }

        public HeadingInfo(IHeadingInfo info)
        {
            CopyI(info);
        }

        public void Reset()
        {
            heading = IXMETRA.Heading.North;
            headingWhen = new DateTime();
            isValid = false;
        }

        public HeadingInfo CreateDefault()
        {
            return new HeadingInfo();
        }

        public HeadingInfo Clone()
        {
            return new HeadingInfo(this);
        }

        Object ICloneable.Clone()
        {
            return this.Clone();
        }

        public void SetToDefault()
        {
            this.Reset();
        }

        public void Copy(HeadingInfo info)
        {
            this.heading = info.heading;
            this.headingWhen = info.headingWhen;
            this.isValid = info.IsValid;
        }

        public void CopyI(IHeadingInfo info)
        {
            // A HeadingInfo source gives its exact timestamp; any other IHeadingInfo exposes only
            // Age, so the timestamp is rebuilt as now minus that many seconds, e.g. Age 2.5 yields
            // a time 2.5 s before Timer.Now.
            HeadingInfo local = info as HeadingInfo;
            if(local != null)
            {
                Copy(local);
            }
            else
            {
                this.heading = info.Value;
                this.headingWhen = IXMETRA.Timer.Now - TimeSpan.FromSeconds(info.Age);
                this.isValid = info.IsValid;
            }
        }
        #region IFlattenable methods

        public int BytesRequired
        {
            get 
            {
                // One byte for the validity flag; a valid heading adds the heading's own size plus
                // 8 bytes for the file-time value, so an invalid heading encodes as a single byte.
                int size = 1;
                if(isValid)
                {
                    size += this.heading.BytesRequired;
                    size += sizeof(long); //int64 for 64-bit DateTime
                }

                return size;
            }
        }

        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            Stream source = new BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader reader = new IXMETRA.IO.OrderedBinaryReader(source, IXMETRA.ByteOrder.PC);
            return ReadFrom(reader);
        }

        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            bytes.Capacity = BytesRequired;
            Stream dest = new BytesWriter(bytes);
            IXMETRA.IO.OrderedBinaryWriter writer = new IXMETRA.IO.OrderedBinaryWriter(dest, IXMETRA.ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Reset first so the fields stay at their defaults when the stored flag is false;
                // a read failure part way resets again and returns false.
                Reset();

                this.isValid = reader.ReadBoolean();
                if(this.isValid)
                {
                    this.heading.ReadFrom(reader);
                    this.headingWhen = System.DateTime.FromFileTimeUtc(reader.ReadInt64());
                }
            }
            catch(Exception)
            {
                Reset();
                return false;
            }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(this.isValid);
            if(this.isValid)
            {
                this.heading.WriteTo(writer);
                // ToFileTimeUtc here pairs with FromFileTimeUtc in ReadFrom, so the stamp
                // round-trips as UTC.
                writer.Write(this.headingWhen.ToFileTimeUtc());
            }
        }

        #endregion  // IFlattenable methods
        #region IHeadingInfo

        public IXMETRA.Heading Value
        {
            get
            {
                return heading;
            }

            set
            {
                SetHeading(value);
            }
        }

        public double Age
        {
            get
            {
                // Recomputed on each call, so the value grows as time passes without any update.
                return (IXMETRA.Timer.Now - headingWhen).TotalSeconds;
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        #endregion

        public void SetHeading(IXMETRA.Heading _heading)
        {
            headingWhen = IXMETRA.Timer.Now;
            heading = _heading;
            isValid = true;
        }

    } // End of class HeadingInfo

} // End of namespace Lorlerix.API
