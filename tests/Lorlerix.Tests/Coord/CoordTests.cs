/*
 * Tests the coordinate library: geographic and ECEF conversion on WGS84, Vincenty inverse and
 * direct solutions, a datum transform that only changes spheroids, the flat-earth local
 * projection, offsets relative to heading with pitch and roll, and copies that stay independent.
 * Most tests use worked examples or round trips. The third argument of each Assert.Equal on
 * doubles is the number of decimal places both values are rounded to before comparing.
 */
using System.Threading.Tasks;
using IXMETRA;
using IXMETRA.Coord;
using Xunit;

namespace Lorlerix.Tests
{
    public class CoordTests
    {
        /// <summary>
        /// Builds a Geog from decimal degrees; the published examples use degree, minute, second
        /// and hemisphere constructors instead.
        /// </summary>
        static Geog DegGeog(double lat, double lon, double height)
        {
            return new Geog(new Latitude(Angle.FromDegrees(lat)), new Longitude(Angle.FromDegrees(lon)), height);
        }

        // The EPSG guidance example (method 9602) on WGS84, both ways.
        [Fact]
        public void SpheroidConvertsGeogAndECEF()
        {
            Geog geog = new Geog(new Latitude(53, 48, 33.820, 'N'), new Longitude(2, 7, 46.380, 'E'), 73.0);
            ECEF ecef = new ECEF();
            Spheroid.WGS84.GeogToECEF(geog, ecef);
            // Three decimals of metres, so ECEF is checked to the millimetre.
            Assert.Equal(3771793.968, ecef.X, 3);
            Assert.Equal(140253.342, ecef.Y, 3);
            Assert.Equal(5124304.349, ecef.Z, 3);

            Geog back = new Geog();
            Spheroid.WGS84.ECEFToGeog(ecef, back);
            // Nine decimal places of a degree is about 0.1 mm of latitude (1e-9 × 111 km), so the
            // round trip must be essentially exact.
            Assert.Equal(geog.Phi.AsDegree.Value, back.Phi.AsDegree.Value, 9);
            Assert.Equal(geog.Lambda.AsDegree.Value, back.Lambda.AsDegree.Value, 9);
            Assert.Equal(73.0, back.Height, 4);
        }

        // The geodesic example of Geoscience Australia: Flinders Peak to Buninyong on GRS80.
        [Fact]
        public void VincentySolvesInverseAndDirect()
        {
            // Built from the GRS80 semi-major axis and inverse flattening rather than a predefined
            // instance.
            Spheroid grs80 = new Spheroid("GRS80", 6378137.0, 298.257222101);
            Geog flinders = new Geog(new Latitude(37, 57, 3.72030, 'S'), new Longitude(144, 25, 29.52440, 'E'), 0);
            Geog buninyong = new Geog(new Latitude(37, 39, 10.15610, 'S'), new Longitude(143, 55, 35.38390, 'E'), 0);

            Geog.Delta delta = new Geog.Delta();
            Vincenty.Inverse(grs80, flinders, buninyong, delta);
            Assert.Equal(54972.271, delta.Distance, 2);
            // The expected bearing is 306°52'05.37" in decimal degrees: 306 + 0.866667 + 0.001492
            // = 306.868158.
            Assert.Equal(306 + 52 / 60.0 + 5.37 / 3600.0, delta.Heading.AsHeading.Value, 4);

            Geog reached = new Geog();
            Angle reverse = new Angle();
            // Feeds the inverse's heading and distance back into the direct solution; reverse
            // receives the bearing at the far end.
            Vincenty.Direct(grs80, flinders, new Geog.Delta(delta.Heading, delta.Distance), reached, reverse);
            Assert.Equal(buninyong.Phi.AsDegree.Value, reached.Phi.AsDegree.Value, 7);
            Assert.Equal(buninyong.Lambda.AsDegree.Value, reached.Lambda.AsDegree.Value, 7);
            // 127°10'25.07" = 127 + 0.166667 + 0.006964 = 127.173631, which is not simply the
            // start bearing minus 180°.
            Assert.Equal(127 + 10 / 60.0 + 25.07 / 3600.0, reverse.AsHeading.Value, 4);
        }

        // Nearly antipodal points, where the longitude iteration does not settle, still give a
        // result.
        [Fact]
        public void VincentyInverseReturnsForNearlyAntipodalPoints()
        {
            Geog.Delta delta = new Geog.Delta();
            Task inverse = Task.Run(() => Vincenty.Inverse(Spheroid.WGS84, DegGeog(0.0, 0.0, 0.0), DegGeog(0.5, 179.7, 0.0), delta));
            // Only checks that Inverse returns within 10 s, without hanging the run; the result
            // values are not checked.
            Assert.True(inverse.Wait(10000));
        }

        // A datum shift that moves nothing in ECEF: what changes is only the spheroid the result
        // is read on (International 1924 is 251 m wider at the equator than WGS84).
        class NoShift : Datum.Transform
        {
            /// <summary>
            /// Converts from WGS84 to ED50.
            /// </summary>
            public NoShift() : base(Datum.WGS84, Datum.ED50) { }
            public override Datum.Transform Clone() { return new NoShift(); }
            /// <summary>
            /// Copying ECEF unchanged leaves the spheroid as the only thing the transform changes.
            /// </summary>
            public override bool ForwardECEF(ECEF from, ECEF to) { to.Copy(from); return true; }
            public override bool ReverseECEF(ECEF to, ECEF from) { from.Copy(to); return true; }
        }

        [Fact]
        public void DatumTransformReadsAndWritesOnEachSpheroid()
        {
            Datum.Transform transform = new NoShift();
            Geog wgs = DegGeog(0.0, 10.0, 0.0);
            Geog ed50 = new Geog();
            Assert.True(transform.ForwardGeog(wgs, ed50));
            // A WGS84 point on the equator at zero height lies 6378137 m from the centre; read on
            // the 6378388 m International 1924 equator, it sits 251 m below that surface, so its
            // height is -251.
            Assert.Equal(6378137.0 - 6378388.0, ed50.Height, 4);
            // Longitude depends only on ECEF X and Y, which are copied, so it stays at 10°.
            Assert.Equal(10.0, ed50.Lambda.AsDegree.Value, 9);

            Geog back = new Geog();
            Assert.True(transform.ReverseGeog(ed50, back));
            Assert.Equal(0.0, back.Height, 4);

            // Without a target datum, ForwardGeog reports failure by returning false.
            Assert.False(new NoShift { ToDatum = null }.ForwardGeog(wgs, ed50));
        }

        // A point 1 km north and 20 m up from the origin lands there on the local plane, and
        // comes back through ECEF.
        [Fact]
        public void FlatEarthProjectsAndInverts()
        {
            Geog origin = DegGeog(51.5, -0.12, 45.0);
            FlatEarth proj = new FlatEarth(origin);
            // The point due north therefore lands at east 500, not 0.
            proj.FalseEasting = 500.0;

            Geog north = new Geog();
            // The arguments are heading 0°, 1000 m along the surface and 20 m up; the end bearing
            // is discarded.
            Vincenty.Direct(Spheroid.WGS84, origin, new Geog.Delta(Angle.FromDegrees(0.0), 1000.0, 20.0), north, new Angle());
            Grid grid = new Grid();
            Assert.True(proj.GeogToGrid(north, grid));
            Assert.Equal(500.0, grid.east, 3);
            // North and height are compared after rounding to whole metres.
            Assert.Equal(1000.0, grid.north, 0);
            Assert.Equal(20.0, grid.height, 0);

            ECEF ecef = new ECEF();
            // The inverse path must take the false easting off again, or the round trip below
            // would miss by 500 m.
            Assert.True(proj.GridToECEF(grid, ecef));
            Geog back = new Geog();
            Spheroid.WGS84.ECEFToGeog(ecef, back);
            Assert.Equal(north.Phi.AsDegree.Value, back.Phi.AsDegree.Value, 9);
            Assert.Equal(north.Lambda.AsDegree.Value, back.Lambda.AsDegree.Value, 9);
            Assert.Equal(north.Height, back.Height, 4);
        }

        // The grid origin, false offsets included, maps back to the geographic origin.
        [Fact]
        public void FlatEarthGridOriginMapsToTheOrigin()
        {
            FlatEarth proj = new FlatEarth();
            proj.SetParameters(new Latitude(Angle.FromDegrees(51.5)), new Longitude(Angle.FromDegrees(-0.12)), 500.0, 1000.0);
            Geog back = new Geog();
            // GridOrigin carries the 500 m and 1000 m false offsets, so GridToGeog must subtract
            // them to land on 51.5°, -0.12°.
            Assert.True(proj.GridToGeog(proj.GridOrigin, back));
            Assert.Equal(51.5, back.Phi.AsDegree.Value, 9);
            Assert.Equal(-0.12, back.Lambda.AsDegree.Value, 9);
        }

        // Offsets are right, forward, up; at heading 90 forward is east and right is south.
        [Fact]
        public void OffsetAtHeadingAppliesAndComesBack()
        {
            Grid start = new Grid(1000.0, 2000.0, 10.0);
            Heading heading = new Heading(90.0);
            // At heading 90, 10 m forward adds 10 to east (1010), 2 m right subtracts 2 from north
            // (1998), and 1 m up adds 1 to height (11).
            Grid moved = start.ApplyOffset(new Offset(2.0, 10.0, 1.0), heading);
            Assert.Equal(1010.0, moved.east, 9);
            Assert.Equal(1998.0, moved.north, 9);
            Assert.Equal(11.0, moved.height, 9);

            Offset back = start.CalcOffsetTo(moved, heading);
            Assert.Equal(2.0, back.Right, 9);
            Assert.Equal(10.0, back.Forward, 9);
            Assert.Equal(1.0, back.Up, 9);
        }

        // Pitch tips the upright towards forward (north at heading 0), roll towards right (east).
        [Fact]
        public void PitchAndRollTipTheUpright()
        {
            Grid start = new Grid(0.0, 0.0, 0.0);
            Offset mast = new Offset(0.0, 0.0, 2.0);
            // A 2 m mast pitched 30° moves 2·sin 30° = 1 m north and keeps a height of 2·cos 30° =
            // √3.
            Grid pitched = start.ApplyOffset(mast, new Heading(0.0), new PitchRoll(SAngle.FromDegrees(30.0), SAngle.Zero));
            Assert.Equal(0.0, pitched.east, 9);
            Assert.Equal(1.0, pitched.north, 9);
            Assert.Equal(System.Math.Sqrt(3.0), pitched.height, 9);

            // Rolled 30°, the same mast moves 1 m east instead.
            Grid rolled = start.ApplyOffset(mast, new Heading(0.0), new PitchRoll(SAngle.Zero, SAngle.FromDegrees(30.0)));
            Assert.Equal(1.0, rolled.east, 9);
            Assert.Equal(0.0, rolled.north, 9);
        }

        // A copy takes its own rotation, so moving its origin works and leaves the original as it was.
        [Fact]
        public void FlatEarthCloneTakesANewOrigin()
        {
            FlatEarth proj = new FlatEarth(DegGeog(51.5, -0.12, 45.0));
            FlatEarth copy = (FlatEarth)proj.Clone();
            copy.Origin = DegGeog(52.0, 1.0, 0.0);

            Grid grid = new Grid();
            Assert.True(copy.GeogToGrid(DegGeog(52.0, 1.0, 0.0), grid));
            Assert.Equal(0.0, grid.east, 6);
            Assert.Equal(0.0, grid.north, 6);
            // Element (0,1) of the rotation is cos 1°, matching the new origin's longitude of 1°,
            // so the copy rebuilt its rotation.
            Assert.Equal(System.Math.Cos(System.Math.PI / 180.0), copy.Transform.GetValue(0, 1), 9);
            // The original keeps its own origin.
            Assert.Equal(51.5, proj.Origin.Phi.AsDegree.Value, 9);
        }

        // Remove undoes Apply, height included.
        [Fact]
        public void RemoveUndoesApply()
        {
            Grid start = new Grid(1000.0, 2000.0, 10.0);
            Offset offset = new Offset(2.0, 10.0, 1.0);
            // Same offset and heading both ways; the result must be the start point in all three
            // axes.
            Grid back = start.Apply(offset, new Heading(90.0)).Remove(offset, new Heading(90.0));
            Assert.Equal(1000.0, back.east, 9);
            Assert.Equal(2000.0, back.north, 9);
            Assert.Equal(10.0, back.height, 9);
        }
    }
}
