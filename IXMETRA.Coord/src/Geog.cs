/*
 * Holds a geographic position as latitude, longitude and height, with deep copying,
 * tolerance-based equality, a rough surface distance and a fixed binary layout for storage. The
 * binary form is the height as a double, then latitude, then longitude, always in PC byte order,
 * and ReadFrom must read in the same order WriteTo writes. A nested Delta class records a move by
 * heading, distance and height change, with an optional reverse heading.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.Coord
{
    public class Geog : IRegularClass<Geog>, ICloneable, IFlattenable
    {
        // deep copy functions - for IRegularClass
        public Geog Clone()
        { return new Geog(latitude.Clone(), longitude.Clone(), height); }
        object ICloneable.Clone()
        { return Clone(); }
        public Geog CreateDefault()
        { return new Geog(); }
        public void SetToDefault()
        { Reset(); }
        public void Copy(Geog t)
        {
            // The setters copy only the angle into the objects this instance already holds, so the
            // clones here are not shared with t.
            this.Latitude = t.Latitude.Clone();
            this.Longitude = t.Longitude.Clone();
            this.Height = t.Height;
        }
        // nullable copy equality functions
        public static bool operator==(Geog g1, Geog g2)
        {
            // Two null references compare equal; one null and one non-null compare unequal;
            // otherwise the tolerance comparison decides.
            if (object.ReferenceEquals(g1, null))
            { return object.ReferenceEquals(g2, null); }
            if (object.ReferenceEquals(g2, null))
            { return false; }
            return g1.IsTheSameAs(g2);
        }
        public static bool operator!=(Geog g1, Geog g2)
        { return !(g1 == g2); }
        public override bool Equals(Object obj)
        {
            Geog g = obj as Geog;
            if (object.ReferenceEquals(g, null))
            { return false; }
            return IsTheSameAs(g);
        }
        public override int GetHashCode()
        { 
            return latitude.GetHashCode() ^ longitude.GetHashCode()
                ^ Height.GetHashCode();
        }
        // full equality functions
        public bool IsTheSameAs(Geog g)
        { return IsTheSameAs(g, 1e-08); }
        /// <summary>
        /// Each of the three components is checked separately against the same tol, and any
        /// component whose Compare result is not 0 makes the positions differ.
        /// </summary>
        public bool IsTheSameAs(Geog g, Double tol)
        {
            if (object.ReferenceEquals(this, g))
            { return true; }
            if (object.ReferenceEquals(this, null) || object.ReferenceEquals(g, null))
            { return false; }
            if (Latitude.Compare(this.Latitude, g.Latitude, tol) != 0)
            { return false; }
            if (Longitude.Compare(this.Longitude, g.Longitude, tol) != 0)
            { return false; }
            if (Number.Compare(this.Height, g.Height, tol) != 0)
            { return false; }
            return true;
        }

        // simple constructors and operations
        public Geog()
        {
            latitude = new Latitude();
            longitude = new Longitude();
            height = 0;
        }
        public Geog(Latitude _latitude, Longitude _longitude, Double _height)
        {
            // Cloning keeps later changes to the caller's latitude and longitude objects from
            // reaching this position.
            latitude = _latitude.Clone();
            longitude = _longitude.Clone();
            height = _height;
        }
        public void Reset()
        {
            // The existing latitude and longitude objects are kept and only their angles are
            // zeroed.
            latitude.AsAngle = Angle.Zero;
            longitude.AsAngle = Angle.Zero;
            Height = 0;
        }
        public Double ApproxKM(Geog geog)
        {
            // Both points are given radius 1, so height takes no part in the distance.
            IXMETRA.Coord.Grid.Polar po1 = new IXMETRA.Coord.Grid.Polar(Phi, Lambda, 1);
            IXMETRA.Coord.Grid.Polar po2 = new IXMETRA.Coord.Grid.Polar(geog.Phi, geog.Lambda, 1);
            // center of xy space
            IXMETRA.Coord.Grid.Delta d1 = new IXMETRA.Coord.Grid.Delta(po1);
            IXMETRA.Coord.Grid.Delta d2 = new IXMETRA.Coord.Grid.Delta(po2);
            // The dot product of the two vectors is the cosine of the angle between the points.
            Double dot = d1.Dot(d2);
            // Rounding can push the dot product just outside [-1, 1], and the clamp keeps the
            // ArcCos argument inside its domain.
            if (dot > 1) { dot = 1; }
            if (dot < -1) { dot = -1; }
            // For example, two points 90 degrees apart give a dot product of 0, ArcCos gives about
            // 1.5708 radians, and 1.5708 times 6500 returns about 10210.
            return SAngle.ArcCos(dot).AsRadian.Value * 6500;
        }

        // IFlattenable members
        public Int32 BytesRequired
        { get { return (8 + Latitude.BytesRequired + Longitude.BytesRequired); } }
        public Boolean Decode(Bytes bytes)
        {
            Stream input = new BytesReader(bytes);
            OrderedBinaryReader br = new OrderedBinaryReader(input, ByteOrder.PC);
            return ReadFrom(br);
        }
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Capacity is reserved up front so the writer does not have to grow the buffer while
            // encoding.
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter bw = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(bw);
            return bytes;
        }
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                // If reading latitude or longitude fails later, Height has already been
                // overwritten, so a false result can leave this position partly updated.
                Height = reader.ReadDouble();
            }
            catch (Exception)
            {
                return false;
            }
            if (!Latitude.ReadFrom(reader))
            { return false; }
            if (!Longitude.ReadFrom(reader))
            { return false; }
            return true;
        }
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(Height);
            Latitude.WriteTo(writer);
            Longitude.WriteTo(writer);
        }

        // data
        private Latitude latitude;
        public Latitude Latitude
        {
            get { return latitude; }
            // Only the angle is copied, so this Geog keeps ownership of its own Latitude object
            // and never holds the caller's instance.
            set { latitude.AsAngle = value.AsAngle; }
        }
        private Longitude longitude;
        public Longitude Longitude
        {
            get { return longitude; }
            set { longitude.AsAngle = value.AsAngle; }
        }
        private Double height; //kilometers
        public Double Height
        {
            get { return height; }
            set { height = value; }
        }
        
        // deprecated wrappers -- for backwards compatibility
        [XmlIgnore]
        public Angle Phi { get { return latitude.AsAngle; } set { latitude.AsAngle = value; } }
        [XmlIgnore]
        public Angle Lambda { get { return longitude.AsAngle; } set { longitude.AsAngle = value; } }


        //----------
        // nested container for a transition over the earth's surface, at constant height
        public class Delta
        {
            public Angle Heading;
            public Double Distance;
            public Double DHeight;
            
            /// <summary>
            /// The reverse heading is valid only while hasReverse is true; otherwise Reverse
            /// reports zero.
            /// </summary>
            bool hasReverse; 
            Angle reverse;

            public Delta()
            { Reset(); }
            public Delta(Angle heading, Double distance)
            { Set(heading, distance, 0); }
            public Delta(Angle heading, Double distance, Double dHeight)
            { Set(heading, distance, dHeight); }

            public void Reset()
            { Set(Angle.Zero, 0, 0); }
            public void Set(Angle heading, Double distance)
            { Set(heading, distance, 0); }
            public void Set(Angle _heading, Double _distance, Double _dHeight)
            {
                Heading = new Angle(_heading);
                Distance = _distance;
                DHeight = _dHeight;
                // Any change of heading, distance or height change drops a stored reverse heading,
                // so SetReverse must be called after Set.
                ClearReverse();
            }
            public void SetReverse(Angle _reverse)
            {
                hasReverse = true;
                // The angle is copied so that later changes to the argument do not alter the
                // stored reverse.
                reverse = new Angle(_reverse);
            }
            public void ClearReverse()
            {
                hasReverse = false;
                reverse = Angle.Zero;
            }
            public bool HasReverse { get { return hasReverse; } }
            public Angle Reverse
            {
                // Callers must check HasReverse, because a stored reverse of zero and no reverse
                // at all return the same value.
                get { return hasReverse ? reverse : Angle.Zero; }
                set { SetReverse(value); }
            }
        }
    }
}
