using System;
using IXMETRA;
using IXMETRA.Coord;

namespace Lorlerix.API
{
    /// <summary>
    /// Represents the Geographical Coordinate of a position
    /// </summary>
    public class GeogFeature : NamedPositionFeature<Geog>
    {
        #region Constructor
        /// <summary>
        /// Constructs an empty geog feature
        /// </summary>
        /// <param name="ident">The Id of the feature</param>
        /// <param name="desc">The description of the geog feature </param>
        public GeogFeature(int ident, string desc) :
            base(ident, desc, new Geog())
        { }
        /// <summary>
        /// Constructs an geog feature
        /// </summary>
        /// <param name="ident">The ID of the feature</param>
        /// <param name="desc">The Description of the Feature</param>
        /// <param name="geog">The Geographical Coordinate </param>
        public GeogFeature(int ident, string desc, Geog geog)
            : base(ident, desc, geog)
        {}
        #endregion

        #region IGeogFeature Members

        /// <summary>
        /// Sets the Geog coordinate
        /// </summary>
        /// <param name="geog">The new Geog coordinate</param>
        public void SetGeog(Geog geog)
        {
            // The fields are copied into the existing Geog instead of replacing it, so any caller
            // holding this.Value sees the change.
            this.Value.Latitude = geog.Latitude;
            this.Value.Longitude = geog.Longitude;
            this.Value.Height = geog.Height;
            // Raised on every call, even when the three fields already hold the same values.
            this.OnValueChanged();
        }        

        /// <summary>
        /// Gets or sets the Geog coordinate
        /// </summary>
        public Geog Geog
        {
       	    get { return this.Value; }
       	    set { this.SetGeog(value); }
        }
        #endregion

        #region IPositionFeature Members

        public override IPositionFeature CreateDefault()
        {
            return new GeogFeature(this.TypeID, this.Description);
        }

        /// <summary>
        /// The new feature receives a copy of this.Geog, so SetGeog on either one leaves the other
        /// unchanged.
        /// </summary>
        public override IPositionFeature Clone()
        {
            return new GeogFeature(this.TypeID, this.Description, this.Geog.Clone());
        }

        public override void Copy(IPositionFeature toCopy)
        {
            try
            {
                GeogFeature obj;
                obj = (GeogFeature)toCopy;
                this.SetGeog(obj.Geog);
            }
            catch(PositionFeature<Geog>.Exception)
            {}
        }

        public override void SetToDefault()
        {
            this.SetGeog(new Geog());
        }

        public override int BytesRequired
        {
            get
            {
                // Three doubles: height, latitude in degrees, longitude in degrees.
                return 8 + 8 + 8;
            }
        }

        /// <summary>
        /// The read order is height, latitude, longitude and must match WriteTo.
        /// </summary>
        public override bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                double Height = reader.ReadDouble();
                double LatDegStr = reader.ReadDouble();
                double LonDegStr = reader.ReadDouble();

                Latitude lat = new Latitude(new IXMETRA.Angle(new IXMETRA.Degree(LatDegStr)));
                Longitude lon = new Longitude(new IXMETRA.Angle(new IXMETRA.Degree(LonDegStr)));
                Geog geog = new Geog(lat, lon, Height);

                // Goes through SetGeog, so a successful read also raises ValueChanged.
                SetGeog(geog);
                return true;
            }
            catch(PositionFeature<Geog>.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The field order here sets the 24-byte layout that ReadFrom expects.
        /// </summary>
        public override void WriteTo(System.IO.BinaryWriter writer)
        {
            Geog geog = this.Value;
            writer.Write((double)geog.Height);
            writer.Write((double)geog.Latitude.AsDegree.Value);
            writer.Write((double)geog.Longitude.AsDegree.Value);
        }
        #endregion
    }
}
