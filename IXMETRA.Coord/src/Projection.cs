using System;
using System.Linq;

namespace IXMETRA.Coord
{
    /// <summary>
    /// A Projection implementation provides transformations between 3D and 2D positions.
    /// Each positional is uniquely represented in both coordinates so the transformations are invertabile.
    /// </summary>
    public abstract class Projection
    {
        /// <summary>
        /// Owned by the base class; subclasses reach it only through the Spheroid property, so
        /// every change passes through SetSpheroid and the SpheroidChange notification.
        /// </summary>
        private Spheroid spheroid;

        /// <summary>
        /// Clones this
        /// </summary>
        public abstract Projection Clone();

        /// <summary>
        /// Return true if this is Properly configured
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// Converts grid to geo position
        /// </summary>
        /// <param name="grid">Input in Grid coordinates</param>
        /// <param name="geog">Output in Geog coordinates</param>
        /// <returns>True for Success</returns>
        public abstract bool GridToGeog(Grid grid, Geog geog);

        /// <summary>
        /// Converts geog to grid position
        /// </summary>
        /// <param name="geog">Input in Geog coordinates</param>
        /// <param name="grid">Output in Grid coordinates</param>
        /// <returns>True for Success</returns>
        public abstract bool GeogToGrid(Geog geog, Grid grid);

        /// <summary>
        /// Default Constructor uses WGS84 for Spheroid.
        /// </summary>
        public Projection()
        {
            spheroid = Spheroid.WGS84;
        }

        /// <summary>
        /// Constructor with Spheroid set
        /// </summary>
        /// <param name="_spheroid">The Spheroid to use</param>
        public Projection(Spheroid _spheroid)
        {
            spheroid = _spheroid;
        }

        /// <summary>
        /// Strict equality operator
        /// </summary>
        /// <param name="proj1">First Projection</param>
        /// <param name="proj2">Second Projection</param>
        /// <returns>True if the parameters are the same</returns>
        public static bool operator ==(Projection proj1, Projection proj2)
        {
            // Null-safe: two null operands compare equal and one null operand compares unequal, so
            // callers may compare against null with == without a reference check first.
            return IsTheSameAs(proj1, proj2);
        }

        /// <summary>
        /// Strict in-Equality operator
        /// </summary>
        /// <param name="proj1">First Projection</param>
        /// <param name="proj2">Second Projection</param>
        /// <returns>True if the parameters are different in any way</returns>
        public static bool operator !=(Projection proj1, Projection proj2)
        {
            return !IsTheSameAs(proj1, proj2);
        }

        /// <summary>
        /// For standard Equals
        /// </summary>
        /// <param name="obj">The other Projection</param>
        /// <returns>True if the same</returns>
        public override bool Equals(object obj)
        {
            // Any non-Projection, including null, is unequal; the type check in IsTheSameAs then
            // also rejects different subclasses.
            if (!(obj is Projection))
            {
                return false;
            }
            Projection other = obj as Projection;
            return IsTheSameAs(this, other);
        }

        /// <summary>
        /// Hash code consistent with Equals, for use in HashSets
        /// </summary>
        /// <returns>Hash code for this object</returns>
        public override int GetHashCode()
        {
            // Only the spheroid feeds the hash, which stays consistent with Equals because equal
            // projections must share a spheroid; subclass body differences just produce
            // collisions.
            return spheroid.GetHashCode();
        }


        /// <summary>
        /// Tests if Projections are equivalent
        /// </summary>
        /// <param name="proj1">First Projection</param>
        /// <param name="proj2">Second Projection</param>
        /// <returns>True if they are the same</returns>
        public static bool IsTheSameAs(Projection proj1, Projection proj2)
        {
            // Order matters: the null checks come first so the later member access never runs on a
            // null reference.
            if (object.ReferenceEquals(proj1, null) && object.ReferenceEquals(proj2, null)) { return true; }
            if (object.ReferenceEquals(proj1, null) || object.ReferenceEquals(proj2, null)) { return false; }
            // Exact runtime type must match, so a subclass never equals its base or a sibling even
            // with the same spheroid.
            if (proj1.GetType() != proj2.GetType()) { return false; }
            if (proj1.spheroid != proj2.spheroid) { return false; }
            // Called only after the types match, so an override of IsSameBody may cast its
            // argument to its own type.
            if (!proj1.IsSameBody(proj2)) { return false; }
            return true;
        }

        /// <summary>
        /// System dependent test of body of Projection
        /// </summary>
        /// <param name="proj">The other Projection</param>
        /// <returns>True if the bodies are the same</returns>
        public virtual bool IsSameBody(Projection proj)
        {
            // The base has no body of its own, so by default projections of the same type and
            // spheroid are equal.
            return true;
        }

        /// <summary>
        /// The Spheroid used by this Projection
        /// </summary>
        public Spheroid Spheroid
        {
            get
            {
                return spheroid;
            }
            set
            {
                // Routed through SetSpheroid so subclasses can rebuild any values cached from the
                // old spheroid.
                SetSpheroid(value);
            }
        }


        /// <summary>
        /// Notifies of Spheroid change on subclass
        /// </summary>
        /// <param name="spheroid">The new Spheroid</param>
        public virtual void SpheroidChange(Spheroid spheroid) { }

        /// <summary>
        /// Directly from Grid to ECEF via Geog
        /// Can be overridden for more efficient implementations.
        /// </summary>
        /// <param name="grid">Grid in</param>
        /// <param name="ecef">ECEF out</param>
        /// <returns>True for Success</returns>
        public virtual bool GridToECEF(Grid grid, ECEF ecef)
        {
            Geog geog = new Geog();
            // On failure the ECEF output is left untouched and false is returned.
            if (!this.GridToGeog(grid, geog))
            {
                return false;
            }
            this.GeogToECEF(geog, ecef);
            return true;
        }


        /// <summary>
        /// Directly from ECEF to GridVia Geog
        /// Can be overridden for more efficient implementations.
        /// </summary>
        /// <param name="ecef">ECEF in</param>
        /// <param name="grid">Grid out</param>
        /// <returns>True for Success</returns>
        public virtual bool ECEFToGrid(ECEF ecef, Grid grid)
        {
            Geog geog = new Geog();
            // ECEF to geographic has no failure result here, so only the grid step can report
            // failure.
            this.ECEFToGeog(ecef, geog);
            return this.GeogToGrid(geog, grid);
        }

        /// <summary>
        /// Converts ECEF to Geog position according to this Projection's Spheroid.
        /// </summary>
        /// <param name="ecef">ECEF position</param>
        /// <param name="geog">Geog position</param>
        public void ECEFToGeog(ECEF ecef, Geog geog)
        {
            spheroid.ECEFToGeog(ecef, geog);
        }

        /// <summary>
        /// Converts Geog to ECEF position according to this Projection's Spheroid.
        /// </summary>
        /// <param name="geog">Geog position</param>
        /// <param name="ecef">ECEF position</param>
        public void GeogToECEF(Geog geog, ECEF ecef)
        {
            spheroid.GeogToECEF(geog, ecef);
        }

        /// <summary>
        /// Estimates the ScaleFactor at a Grid Position.
        /// </summary>
        /// <param name="grid">A position in grid coordinates</param>
        /// <returns>The ScaleFactor</returns>
        public virtual double GetScaleFactor(Grid grid)
        {
            return GetShiftScaleFactor(grid);
        }

        /// <summary>
        /// Estimates the grid convergence at a Grid Position
        /// </summary>
        /// <param name="grid">A position in grid coordinates</param>
        /// <returns>Grid convergence</returns>
        public virtual Angle GetConvergence(Grid grid)
        {
            return GetShiftConvergence(grid);
        }


        /// <summary>
        /// Estimates the ScaleFactor at a Grid Position.
        /// Uses the GridToGeog and GeogToGrid Translations to discover the result.
        /// </summary>
        /// <param name="grid">A position in grid coordinates</param>
        /// <returns>The ScaleFactor</returns>
        public double GetShiftScaleFactor(Grid grid)
        {
            // Convert to geographic coordinates
            Geog geog1 = new Geog();
            // The GridToGeog result is not checked; if it fails the estimate is built on whatever
            // geog1 holds.
            this.GridToGeog(grid, geog1);

            // Go 10m up a meridian
            Geog geog2 = new Geog();
            // The scale factor is estimated by finite difference: a 10 m geodesic step north,
            // mapped back to grid. For example, a 9.996 m grid distance gives 0.9996.
            const double testDistance = 10.0;
            Geog.Delta geogDelta1 = new Geog.Delta(Angle.Zero, testDistance);
            Angle dummy = new Angle();
            Vincenty.Direct(spheroid, geog1, geogDelta1, geog2, dummy);

            // Convert back to Grid
            Grid gridMet = new Grid();
            this.GeogToGrid(geog2, gridMet);

            // Go 10m in Grid
            Grid.Delta gridDelta = gridMet - grid;
            // This is the scale along the meridian only, measured over 10 m, so it is an
            // approximation that assumes the scale barely changes over that step.
            return gridDelta.Distance2D / testDistance;
        }

        /// <summary>
        /// Estimates grid-to-true convergence from this Projection for the specified Grid position.
        /// </summary>
        /// <param name="grid">A position in grid coordinates</param>
        /// <returns>Grid convergence</returns>
        public Angle GetShiftConvergence(Grid grid)
        {
            // Convert to geographic coordinates
            Geog geog1 = new Geog();
            this.GridToGeog(grid, geog1);

            // Go 10m up a meridian
            Geog geog2 = new Geog();
            const double testDistance = 10.0;
            Geog.Delta geogDelta1 = new Geog.Delta(Angle.Zero, testDistance);
            Angle dummy = new Angle();
            // The back-azimuth output is not used; only the end point is needed.
            Vincenty.Direct(spheroid, geog1, geogDelta1, geog2, dummy);

            // Convert back to Grid
            Grid gridMet = new Grid();
            this.GeogToGrid(geog2, gridMet);

            // Go 10m in Grid
            Grid.Delta gridDelta = gridMet - grid;
            // Angle of the grid displacement of a true-north step, measured from grid north. A
            // step drifting east gives a positive ArcTan, and the sign flip makes the convergence
            // negative.
            return - Angle.ArcTan(gridDelta.dEast, gridDelta.dNorth);
        }

        /// <summary>
        /// Set the Spheroid and notify the Projection.
        /// </summary>
        /// <param name="_spheroid">The new Spheroid</param>
        void SetSpheroid(Spheroid _spheroid)
        {
            spheroid = _spheroid;
            // The field is assigned before notifying, so a subclass reading Spheroid during
            // SpheroidChange sees the new value.
            SpheroidChange(spheroid);
        }

    }
}
