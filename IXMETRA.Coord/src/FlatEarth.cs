namespace IXMETRA.Coord
{
    /// <summary>
    /// Local tangent-plane projection about a geographic origin.
    /// False Easting and Northing offsets give the grid a false origin.
    /// </summary>
    public class FlatEarth : Projection
    {
        /// <summary>
        /// False Easting offset in grid coordinates
        /// </summary>
        public double FalseEasting;

        /// <summary>
        /// False Northing offset in grid coordinates
        /// </summary>
        public double FalseNorthing;

        /// <summary>
        /// Yes if the origin is set.
        /// If false, the system will not work
        /// </summary>
        private bool isValid;

        /// <summary>
        /// The geographic origin of the system
        /// </summary>
        private Geog geog;

        /// <summary>
        /// The ECEF coordinates of the system
        /// </summary>
        private ECEF origin;

        /// <summary>
        /// Direction of true East
        /// </summary>
        private ECEF.Delta east;

        /// <summary>
        /// Direction of true north
        /// </summary>
        private ECEF.Delta north;

        /// <summary>
        /// Direction of Up
        /// </summary>
        private ECEF.Delta up;

        /// <summary>
        /// Rotation matrix between Grid (East, North, Height) and ECEF
        /// </summary>
        private IXMETRA.LinearAlgebra.Matrix transform;

        /// <summary>
        /// Constructor.
        /// Projection not valid.
        /// </summary>
        public FlatEarth() : base()
        {
            // Init allocates every vector first, so a later SetOrigin can write into origin and
            // geog in place.
            Init();
            isValid = false;
            this.FalseEasting = 0.0;
            this.FalseNorthing = 0.0;
        }
        
        /// <summary>
        /// Constructor with all elements up
        /// </summary>
        /// <param name="geog">Coordinates of the projection origin</param>
        public FlatEarth(Geog geog)
        {
            Init();
            // Set before Origin, because SetOrigin converts the origin to ECEF with the current
            // spheroid. Setting the spheroid afterwards would also work, since SpheroidChange
            // recomputes once the object is valid.
            this.Spheroid = Spheroid.WGS84;
            this.Origin = geog;
        }

        /// <summary>
        /// Constructor with all elements up
        /// </summary>
        /// <param name="geog">Geographic origin</param>
        /// <param name="spheroid">Mathematical model of the Earth</param>
        public FlatEarth(Geog geog, Spheroid spheroid)
        {
            Init();
            this.Spheroid = spheroid;
            this.Origin = geog;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public FlatEarth(FlatEarth proj)
        {
            // No Init call here: every reference field except transform is cloned from the source,
            // and transform is allocated and filled from the copied origin below.
            this.Spheroid = proj.Spheroid;
            this.isValid = proj.isValid;
            this.geog = proj.geog.Clone();
            this.origin = proj.origin.Clone();
            this.east = proj.east.Clone();
            this.north = proj.north.Clone();
            this.up = proj.up.Clone();
            LinearAlgebra.SquareMatrix sq = new LinearAlgebra.SquareMatrix(3);
            this.transform = new LinearAlgebra.Matrix(sq);
            CalcDirections();
            this.FalseEasting = proj.FalseEasting;
            this.FalseNorthing = proj.FalseNorthing;
        }

        /// <summary>
        /// Resets the object
        /// </summary>
        public void Reset()
        {
            // Only the flag is cleared; origin and directions keep their old values and
            // conversions still run on them.
            isValid = false;
        }


        /// <summary>
        /// Yes if the object is ready for use
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        /// <summary>
        /// Notifies of the Spheroid Change
        /// </summary>
        /// <param name="spheroid">The new Spheroid</param>
        public override void SpheroidChange(Spheroid spheroid)
        {
            // Before an origin is set there is nothing to recompute. After one is set, the
            // geographic origin is kept and its ECEF position and axes are rederived on the new
            // spheroid.
            if (!isValid) { return; }
            GeogToECEF(this.geog, this.origin);
            CalcDirections();
        }


        /// <summary>
        /// Project from the local grid to Geog
        /// </summary>
        /// <param name="grid">The grid in</param>
        /// <param name="geog">The geog out</param>
        /// <returns>True for Success</returns>
        public override bool GridToGeog(Grid grid, Geog geog)
        {
            // The false offsets are removed before scaling the unit axes, so a grid point equal to
            // (FalseEasting, FalseNorthing, 0) maps exactly to the origin.
            double distEast = grid.east - FalseEasting;
            double distNorth = grid.north - FalseNorthing;
            // The grid is a flat tangent plane, so a point 1000 m east lies on the plane and sits
            // above the ellipsoid. The geographic height it returns therefore grows with distance
            // from the origin.
            ECEF ecefTo = origin + distEast * east + distNorth * north + grid.height * up;
            this.ECEFToGeog(ecefTo, geog);
            return true;
        }

        /// <summary>
        /// Project Geog to local grid
        /// </summary>
        /// <param name="geog">Geog in</param>
        /// <param name="grid">Grid out</param>
        /// <returns>True for Success</returns>
        public override bool GeogToGrid(Geog geog, Grid grid)
        {
            ECEF ecefFrom = new ECEF();
            this.GeogToECEF(geog, ecefFrom);
            ECEF.Delta deltaFrom = ecefFrom - origin;
            // Dot products with the orthonormal east, north and up axes give the inverse of
            // GridToGeog's linear combination exactly.
            grid.east = deltaFrom.Dot(east) + FalseEasting;
            grid.north = deltaFrom.Dot(north) + FalseNorthing;
            grid.height = deltaFrom.Dot(up);
            return true;
        }

        /// <summary>
        /// Project Grid to ECEF
        /// </summary>
        /// <param name="grid">Grid in</param>
        /// <param name="ecef">ECEF out</param>
        /// <returns>True for Success</returns>
        public override bool GridToECEF(Grid grid, ECEF ecef)
        {
            double distEast = grid.east - FalseEasting;
            double distNorth = grid.north - FalseNorthing;
            ECEF ecefTo = origin + distEast * east + distNorth * north + grid.height * up;
            // Copies the values into the caller's object, because the method must fill the
            // instance it was given.
            ecef.Set(ecefTo.X, ecefTo.Y, ecefTo.Z);
            return true;
        }

        /// <summary>
        /// Project ECEF to Grid
        /// </summary>
        /// <param name="ecef">ECEF in</param>
        /// <param name="grid">Grid out</param>
        /// <returns>True for Success</returns>
        public override bool ECEFToGrid(ECEF ecef, Grid grid)
        {
            ECEF.Delta deltaEcef = ecef - origin;
            grid.east = deltaEcef.Dot(east) + FalseEasting;
            grid.north = deltaEcef.Dot(north) + FalseNorthing;
            grid.height = deltaEcef.Dot(up);
            return true;
        }


        /// <summary>
        /// Clones this object
        /// </summary>
        public override Projection Clone()
        {
            return new FlatEarth(this);
        }


        /// <summary>
        /// Sets the Origin
        /// </summary>
        /// <param name="geogWhere">The new origin</param>
        public void SetOrigin(Geog geogWhere)
        {
            // The flag is set first, but this has no effect on the Spheroid notification because
            // nothing here triggers one.
            isValid = true;
            this.geog = geogWhere.Clone();
            GeogToECEF(this.geog, this.origin);
            CalcDirections();
        }

        /// <summary>
        /// Sets the Origin
        /// </summary>
        /// <param name="ecefWhere">The new origin</param>
        public void SetOrigin(ECEF ecefWhere)
        {
            isValid = true;
            // ECEFToGeog writes into the existing geog instance, which was allocated by Init or
            // copied, so it must not be null here.
            this.origin = ecefWhere.Clone();   // Where to center grid
            ECEFToGeog(this.origin, this.geog);
            CalcDirections();
        }

        /// <summary>
        /// Sets the geographic origin information
        /// </summary>
        /// <param name="lat">Geographic Latitude</param>
        /// <param name="lon">Geographic Longitude</param>
        /// <param name="_falseEasting">False Easting offset in grid coordinates</param>
        /// <param name="_falseNorthing">False Northing offset in grid coordinates</param>
        public void SetParameters(Latitude lat, Longitude lon, double _falseEasting, double _falseNorthing)
        {
            // The origin is placed at zero height, so the tangent plane touches the ellipsoid
            // surface.
            this.SetOrigin(new Geog(lat, lon, 0.0));
            this.FalseEasting = _falseEasting;
            this.FalseNorthing = _falseNorthing;
        }
        

        /// <summary>
        /// The geographic origin
        /// </summary>
        public Geog Origin
        {
            get { return geog; }
            set { SetOrigin(value); }
        }

        /// <summary>
        /// The coordinates of the origin in grid
        /// </summary>
        public Grid GridOrigin
        {
            // The false offsets are the origin's grid position.
            get { return new Grid(FalseEasting, FalseNorthing, 0.0); }
        }

        /// <summary>
        /// The coordinates of the origin in ECEF space
        /// </summary>
        public ECEF ECEFOrigin
        {
            // The internal instance is returned, not a copy, so a caller that changes it moves the
            // grid without the axes being recomputed.
            get { return origin; }
        }

        /// <summary>
        /// The geographic latitude of the origin
        /// </summary>
        public Latitude OriginLatitude
        {
            get { return geog.Latitude; }
        }

        /// <summary>
        /// The geographic longitude of the origin
        /// </summary>
        public Longitude OriginLongitude
        {
            get { return geog.Longitude; }
        }

        /// <summary>
        /// The height of the origin
        /// </summary>
        public double OriginHeight
        {
            get { return geog.Height; }
        }


        /// <summary>
        /// Allocates the position, direction and rotation objects of the class
        /// </summary>
        private void Init()
        {
            origin = new ECEF();
            geog = new Geog();
            east = new ECEF.Delta();
            north = new ECEF.Delta();
            up = new ECEF.Delta();
            // transform is allocated once here and only its entries are overwritten later, so the
            // Transform reference stays stable.
            LinearAlgebra.SquareMatrix sq = new LinearAlgebra.SquareMatrix(3);
            transform = new LinearAlgebra.Matrix(sq);
        }


        /// <summary>
        /// Compute ECEF directions from Geog coodinates
        /// </summary>
        private void CalcDirections()
        {
            Angle phi = this.geog.Phi;      // Latitude
            Angle lam = this.geog.Lambda;   // Longitude

            double sinPhi = phi.Sin;
            double cosPhi = phi.Cos;
            double sinLam = lam.Sin;
            double cosLam = lam.Cos;

            // The columns of this rotation matrix are the directions of the coordinate axes at the given (lat,long)

            // Direction of East in ECEF coordinates
            this.east.dX = -sinLam;
            // East is horizontal (dZ 0) and perpendicular to the meridian plane. At latitude 0 and
            // longitude 0 the axes are east (0,1,0), north (0,0,1) and up (1,0,0).
            this.east.dY = cosLam;
            this.east.dZ = 0.0;

            // Direction of North in ECEF coordinates
            this.north.dX = -cosLam * sinPhi;
            this.north.dY = -sinLam * sinPhi;
            this.north.dZ = cosPhi;

            // Direction of Up in ECEF coordinates
            this.up.dX = cosPhi * cosLam;
            this.up.dY = cosPhi * sinLam;
            this.up.dZ = sinPhi;

            // Rotation matrix from ECEF to ENH
            this.transform.SetValue(0, 0, this.east.dX);
            this.transform.SetValue(0, 1, this.east.dY);
            this.transform.SetValue(0, 2, this.east.dZ);
            this.transform.SetValue(1, 0, this.north.dX);
            this.transform.SetValue(1, 1, this.north.dY);
            this.transform.SetValue(1, 2, this.north.dZ);
            this.transform.SetValue(2, 0, this.up.dX);
            this.transform.SetValue(2, 1, this.up.dY);
            this.transform.SetValue(2, 2, this.up.dZ);
        }


        /// <summary>
        /// The rotation matrix relating ECEF to ENH directions
        /// </summary>
        public IXMETRA.LinearAlgebra.Matrix Transform
        {
            get
            {
                return transform;
            }
        }


        /// <summary>
        /// Computes the ENH vector from the origin to an ECEF given position.
        /// </summary>
        /// <param name="sv">An ECEF position</param>
        /// <returns>East, North and Height from the origin</returns>
        public Grid.Delta CalculateTo(ECEF sv)
        {
            ECEF.Delta deltaEcef = sv - origin;
            // No false offsets are applied here, unlike ECEFToGrid, because this is a displacement
            // from the origin.
            return new Grid.Delta(deltaEcef.Dot(east), deltaEcef.Dot(north), deltaEcef.Dot(up));
        }


        /// <summary>
        /// Direction of true East
        /// </summary>
        public ECEF.Delta EastDirection
        {
            get { return east; }
        }
    }
}
