using System;
using System.IO;
using IXMETRA.IO;
using System.Xml.Serialization;

namespace IXMETRA.Coord
{
	/// <summary>
	/// The fields are XmlIgnore'd so that XmlSerializer writes each value once, through the East,
	/// North and Height properties.
	/// </summary>
	public class Grid : IRegularClass<Grid>, ICloneable, IFlattenable
	{
		/// <summary>
		/// This is one shared mutable instance, so Set, Add or Reset on it changes it for every
		/// user.
		/// </summary>
		public static Grid Origin = new Grid();

		// Members:
		[XmlIgnore]
		public double east;

		[XmlIgnore]
		public double north;

		[XmlIgnore]
		public double height;

		// Standard constructors:
		public Grid()
		{
			Set(0.0, 0.0, 0.0);
		}

		public Grid(Grid grid)
		{
			Copy(grid);
		}

		public Grid(double east, double north)
		{
			Set(east, north, 0.0);
		}

		public Grid(double east, double north, double height)
		{
			Set(east, north, height);
		}

		// Standard methods:
		public Grid Clone()
		{
			return new Grid(this);
		}

		public Grid CreateDefault()
		{
			return new Grid();
		}

		public void SetToDefault()
		{
			Reset();
		}

		// ICloneable method:
		Object ICloneable.Clone()
		{
			return Clone();
		}

		// Equality methods:
		// Equality tests:
		public static bool operator==(Grid g1, Grid g2)
		{
			return IsTheSame(g1,g2);
		}

		public static bool operator!=(Grid g1, Grid g2)
		{
			return !IsTheSame(g1,g2);
		}

		private static bool IsTheSame(Grid g1, Grid g2)
		{
			if (object.ReferenceEquals(g1, g2))
			{
				return true;
			}
			if (object.ReferenceEquals(g1, null) || object.ReferenceEquals(g2, null))
			{
				return false;
			}
			return g1.IsTheSame(g2);
		}

		public override bool Equals(Object obj)
		{
			Grid other = obj as Grid;
			if (object.ReferenceEquals(null, other))
			{
				return false;
			}
			return IsTheSame(other);
		}

		public override int GetHashCode()
		{
			return east.GetHashCode() ^ north.GetHashCode() ^ height.GetHashCode();
		}

		// Subtract grid from grid:
		public static Delta operator-(Grid a, Grid b)
		{
			return new Grid.Delta(a.east-b.east, a.north-b.north, a.height-b.height);
		}

		// Add offset to grid:
		public static Grid operator+(Grid a, Delta d)
		{
			return Add(a, d);
		}

		// Subtract offset from grid:
		public static Grid operator-(Grid a, Delta d)
		{
			return Add(a, -d);
		}

		// Create delta from offset and heading:
		public static Delta RotateOffset(IOffset offset, Heading heading)
		{
			return new Grid.Delta(offset, heading);
		}

		// Calc offset between this grid and another grid at the given heading:
		public Offset CalcOffsetTo(Grid grid, Heading heading)
		{
			Grid.Delta delta = grid - this; // Subtract this from grid
			return delta.CalcOffsetAt(heading); // Calc what that delta looks like from heading
		}

		public Grid ApplyOffset(IOffset offset, Heading heading)
		{
			return this + RotateOffset(offset, heading);
		}

		public Grid ApplyOffset(
			IOffset offset,
			Heading heading,
			PitchRoll pr)
		{
			// Pitch and roll act on the body-frame offset first, and only then is it turned by
			// heading into east, north and up.
			Offset boffset = pr.ApplyTo(offset);
			return this + RotateOffset(boffset, heading);
		}

		// Methods:
		public bool IsTheSame(Grid g)
		{
			// The comparison is exact, so values that differ only by rounding compare unequal.
			return east == g.east && north == g.north && height == g.height;
		}

		public double GetEast()
		{
			return east;
		}

		public double GetNorth()
		{
			return north;
		}

		public double GetHeight()
		{
			return height;
		}

		public void SetEast(double _east)
		{
			east = _east;
		}

		public void SetNorth(double _north)
		{
			north = _north;
		}

		public void SetHeight(double _height)
		{
			height = _height;
		}

		// Properties:
		public double East
		{
			get
			{
				return east;
			}
			set
			{
				east = value;
			}
		}

		public double North
		{
			get
			{
				return north;
			}
			set
			{
				north = value;
			}
		}

		public double Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public void Reset()
		{
			Set(0.0, 0.0, 0.0);
		}

		public void Copy(Grid grid)
		{
			east = grid.east;
			north = grid.north;
			height = grid.height;
		}

		public void Set(double _east, double _north)
		{
			Set(_east, _north, 0.0);
		}

		public void Set(double _east, double _north, double _height)
		{
			east = _east; north = _north; height = _height;
		}

		// Binary operations on Grids, producing Deltas:
		// Same as operator:
		public static Delta Subtract(Grid one, Grid two)
		{
			return new Grid.Delta(one.east-two.east, one.north-two.north, one.height-two.height);
		}

		// Binary operations on Delta and Grid, producing Grid:
		public static Grid Add(Grid one, Delta delta)
		{
			return new Grid(one.east+delta.dEast, one.north+delta.dNorth, one.height+delta.dHeight);
		}

		// Same as operator!
		public Delta Subtract(Grid g)
		{
			return new Grid.Delta(east-g.east, north-g.north, height-g.height);
		}

		/// <summary>
		/// Unlike the static Add and the operators, this changes the grid in place.
		/// </summary>
		public void Add(Delta delta)
		{
			east += delta.dEast;
			north += delta.dNorth;
			height += delta.dHeight;
		}

		public Grid Apply(Offset offset, Heading heading)
		{
			return Add(this, new Grid.Delta(offset, heading));
		}

		public Grid Remove(Offset offset, Heading heading)
		{
			// Negating the whole delta undoes Apply, so offset.Up is subtracted from height.
			return Add(this, -new Grid.Delta(offset, heading));
		}

		public double DistanceTo(Grid grid)
		{
			return (this-grid).Distance;
		}

		public double HorizontalDistanceTo(Grid grid)
		{
			return (this-grid).Distance2D;
		}

		public Heading HeadingTo(Grid grid)
		{
			Grid.Delta delta = grid - this; // Subtract this from grid
			return delta.Azimuth.AsHeading; // Azimuth of that delta as heading
		}

		// String conversion:
		public override String ToString()
		{
			return String.Format("{0}, {1}, {2}", east, north, height);
		}

		// Encoding:
		public int BytesRequired
		{
			get
			{
				// Three 8-byte doubles, in the order WriteTo writes them.
				return 24;
			}
		}

		public bool Decode(Bytes bytes)
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			// Any read error, including a short buffer, resets all three values to zero, so no
			// half-read grid remains.
			try
			{
				east = reader.ReadDouble();
				north = reader.ReadDouble();
				height = reader.ReadDouble();
			}

			catch (Exception)
			{
				// Failed:
				Reset();
				return false;
			}

			// Success:
			return true;
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(east);
			writer.Write(north);
			writer.Write(height);
		}

		#region Delta
		// Delta class:
		// A difference between two grids:
		public class Delta
		{
			// Members:
			public double dEast;

			public double dNorth;

			public double dHeight;

			// Standard constructors:
			public Delta()
			{
				Set(0.0, 0.0, 0.0);
			}

			public Delta(Delta delta)
			{
				Copy(delta);
			}

			public Delta(Grid.Polar polar)
			{
				Set(polar);
			}

			public Delta(double dEast, double dNorth, double dHeight)
			{
				Set(dEast, dNorth, dHeight);
			}

			public Delta(IOffset offset, Heading heading)
			{
				Set(offset, heading);
			}

			// Create delta with distance at heading in horizontal plane:
			public Delta(double distance, Heading heading)
			{
				Set(distance, heading);
			}

			// Unary ops:
			public static Grid.Delta operator-(Grid.Delta delta)
			{
				return new Grid.Delta(-delta.dEast, -delta.dNorth, -delta.dHeight);
			}

			// Binary ops on Deltas:
			public static Grid.Delta operator+(Grid.Delta one, Grid.Delta two)
			{
				Grid.Delta tot = new Grid.Delta(one);
				tot.Add(two);
				return tot;
			}

			public static Grid.Delta operator-(Grid.Delta one, Grid.Delta two)
			{
				Grid.Delta tot = new Grid.Delta(one);
				tot.Add(-two);
				return tot;
			}

			// Binary ops on Deltas and scalars:
			public static Grid.Delta operator*(Grid.Delta delta, double factor)
			{
				// delta = (factor * delta)
				Grid.Delta tot = new Grid.Delta(delta);
				tot.Times(factor);
				return tot;
			}

			public static Grid.Delta operator/(Grid.Delta delta, double factor)
			{
				// delta = delta / factor = (1/factor)*delta;
				Grid.Delta tot = new Grid.Delta(delta);
				// A zero factor gives infinite components, or NaN where a component is itself
				// zero.
				tot.Times(1.0 / factor);
				return tot;
			}

			public static Grid.Delta operator*(double factor, Grid.Delta delta)
			{
				return delta * factor;
			}

			// Calc reversal of delta:
			public Grid.Delta Reverse()
			{
				Grid.Delta disp = new Grid.Delta(this);
				disp.dEast = -dEast;
				disp.dNorth = -dNorth;
				disp.dHeight = -dHeight;

				return disp;
			}

			// Methods:
			public void Reset()
			{
				Set(0.0, 0.0, 0.0);
			}

			public void Copy(Grid.Delta delta)
			{
				dEast = delta.dEast;
				dNorth = delta.dNorth;
				dHeight = delta.dHeight;
			}

			public void Set(double _dEast, double _dNorth, double _dHeight)
			{
				dEast = _dEast; dNorth = _dNorth; dHeight = _dHeight;
			}

			// Set from grid with GHCS heading:
			public void Set(IOffset offset, Heading heading)
			{
				// Heading counts clockwise from north: forward points north and right points east
				// at heading 0. Example: heading 90, forward 10, right 2 gives dEast 10 and dNorth
				// -2.
				double cosHeading = heading.Cos;
				double sinHeading = heading.Sin;

				// Calculate relative position offset from body frame to ENU frame
				dEast = sinHeading * offset.Forward + cosHeading * offset.Right;

				dNorth = cosHeading * offset.Forward - sinHeading * offset.Right;

				dHeight = offset.Up;
			}

			// Set from heading in the horizontal plane:
			public void Set(double distance, Heading heading)
			{
				// Example: distance 2 at heading 30 gives dEast 1.0 and dNorth 1.732. Height is
				// always 0 here.
				double cosHeading = heading.Cos;
				double sinHeading = heading.Sin;

				// Set the actual position
				dEast = sinHeading * distance;
				dNorth = cosHeading * distance;
				dHeight = 0;
			}

			// Set from polar coordinates:
			public void Set(Grid.Polar polar)
			{
				// Azimuth counts from north toward east and elevation from the horizontal.
				// Example: range 10, elevation 30, azimuth 90 gives dEast 8.66, dNorth 0 and
				// dHeight 5.
				double cosEl = polar.elevation.Cos;
				double sinEl = polar.elevation.Sin;
				double cosAz = polar.azimuth.Cos;
				double sinAz = polar.azimuth.Sin;

				this.dEast = polar.range*cosEl*sinAz;
				this.dNorth = polar.range*cosEl*cosAz;
				this.dHeight = polar.range*sinEl;
			}

			/// <summary>
			/// Together with NormalComponent this inverts Set(offset, heading): Component returns
			/// offset.Forward and NormalComponent returns offset.Right.
			/// </summary>
			public double Component(Heading heading)
			{
				// The component at heading is the dot product between this delta and a unit-vector
				// at heading.
				// heading.cos and heading.sin are the north and east components of such a vector.
				double cosHeading = heading.Cos;
				double sinHeading = heading.Sin;

				// Calculate the dot product between the angle and the unit vector (by using just two dims)
				return sinHeading * dEast + cosHeading * dNorth;
			}

			public double NormalComponent(Heading heading)
			{
				// The normal component at heading is the dot product between this delta and a unit-vector
				// at heading+90 - i.e. the unit normal to heading. If heading is grid heading (i.e. the
				// normal of the grid north vector) then NormalComponent(heading) yields what an observer
				// sees when he/she is facing north, i.e. the east distance measured by the observer, a.k.a.
				// the observed delta!
				double cosHeading = heading.Cos;
				double sinHeading = heading.Sin;
				return cosHeading* dEast - sinHeading * dNorth;
			}

			// Compute a delta, by rotating by an angle:
			public Grid.Delta RotateBy(SAngle angle)
			{
				AngleRotator rotator = new AngleRotator(angle);
				double x = dEast;
				double y = dNorth;
				rotator.Rotate(ref x, ref y);
				return new Grid.Delta(x, y, dHeight); // Returns an enu vector
			}

			// Offset at heading:
			public Offset CalcOffsetAt(Heading heading)
			{
				AngleRotator rotator = new AngleRotator((SAngle)heading); // Initialize rotator with heading
				double forward = dEast;
				double right = dNorth;
				rotator.RotateBack(ref forward, ref right); // Rotate the input values into frame defined by heading angle
				return new Offset(forward, right, dHeight); // New offset from rotated values
			}

			// Dot product:
			public double Dot(Grid.Delta delta)
			{
				return this.dEast*delta.dEast + this.dNorth*delta.dNorth + this.dHeight*delta.dHeight;
			}

			// Calc dot, but just on the heading plane:
			public double Dot2D(Grid.Delta delta)
			{
				return this.dEast*delta.dEast + this.dNorth*delta.dNorth;
			}

			// Cross product:
			public Grid.Delta Cross(Grid.Delta delta)
			{
				// Right-handed in east, north, up order: east cross north gives (0, 0, 1).
				return new Grid.Delta(this.dNorth*delta.dHeight-this.dHeight*delta.dNorth,
					this.dHeight*delta.dEast-this.dEast*delta.dHeight,
					this.dEast*delta.dNorth-this.dNorth*delta.dEast);
			}

			public void Times(double factor)
			{
				dEast *= factor;
				dNorth *= factor;
				dHeight *= factor;
			}

			public void Add(Grid.Delta delta)
			{
				dEast += delta.dEast;
				dNorth += delta.dNorth;
				dHeight += delta.dHeight;
			}

			// Delta is the vector between two grids. The distance is the magnitude of the vector.
			public double Magnitude
			{
				get
				{
					return Number.Pythag(dEast, dNorth, dHeight);
				}
			}

			public double Distance
			{
				get
				{
					return Magnitude;
				}
			}

			public double Distance2D
			{
				get
				{
					return Number.Pythag(dEast, dNorth);
				}
			}

			// Azimuth, elevation and heading:
			public Angle Azimuth
			{
				// Abs azimuth in Ang - just calling ArcTan
				get
				{
					// East is passed first, the same pairing Polar.Set inverts with sin for east,
					// so the angle counts from north toward east.
					return Angle.ArcTan(dEast, dNorth);
				}
			}

			public Angle Elevation
			{
				get
				{
					double range = Distance2D;
					return Angle.ArcTan(dHeight, range);
				}
			}

			public Heading HAzimuth
			{
				get
				{
					return (SAngle.ArcTan(dEast, dNorth).AsHeading);
				}
			}

			public Degree DElevation
			{
				get
				{
					double range = Distance2D;
					return (SAngle.ArcTan(dHeight, range).AsDegree);
				}
			}

			// Normal unit vectors. Return false if length is zero:
			public bool Normalise()
			{
				double mag = 0.0;
				return Normalise(ref mag);
			}

			// Same, but output magnitude:
			public bool Normalise(ref double magnitude)
			{
				// On a zero vector the components stay as they are and magnitude is reported as 0.
				magnitude = Magnitude;
				if (magnitude == 0.0)
				{
					return false;
				}

				dEast /= magnitude; dNorth /= magnitude; dHeight /= magnitude;
				return true;
			}

			// Properties:
			public double DEast
			{
				get
				{
					return dEast;
				}
				set
				{
					dEast = value;
				}
			}

			public double DNorth
			{
				get
				{
					return dNorth;
				}
				set
				{
					dNorth = value;
				}
			}

			public double DHeight
			{
				get
				{
					return dHeight;
				}
				set
				{
					dHeight = value;
				}
			}

			// String conversion:
			public override String ToString()
			{
				return String.Format("{0}, {1}, {2}", dEast, dNorth, dHeight);
			}
		}
		#endregion

		#region Polar
		// Polar class: Alternative to Delta with elevation, azimuth and range
		public class Polar
		{
			// Members:
			public SAngle elevation;

			public SAngle azimuth;

			public double range;

			// Standard constructors:
			public Polar()
			{
				Reset();
			}
			public Polar(Grid.Delta delta)
			{
				Set(delta);
			}

			public Polar(SAngle elev, SAngle azi, double range)
			{
				Set(elev, azi, range);
			}

			// Unary ops:
			public static Grid.Polar operator-(Grid.Polar pol)
			{
				// Negating both angles negates the east and height parts of the equivalent delta
				// while north keeps its sign. It is not the same as Delta's unary minus.
				return new Grid.Polar(-pol.elevation, -pol.azimuth, pol.range);
			}


			// Methods:
			public void Reset()
			{
				Set(SAngle.Zero, SAngle.Zero, 0.0);
			}


			public void Set(SAngle elev, SAngle azi, double _range)
			{
				elevation = elev;
				azimuth = azi;
				range = _range;
			}


			public void Set(Grid.Delta delta)
			{
				// Get 3D-magnitude
				range = delta.Magnitude;
				
				// Reset when zero-length vector (all dims zero)
				if (range == 0.0)
				{
					Reset();
					return;
				}
				// Get azimuth from atan(east/north)
				azimuth = SAngle.ArcTan(delta.dEast, delta.dNorth);
				
				// Elevation is the arcsine of the height over the total range
				elevation = SAngle.ArcSin(delta.dHeight/range);
			}

			// Properties:
			public SAngle Elevation
			{
				get
				{
					return elevation;
				}
				set 
				{
					elevation = value;
				}
			}

			public SAngle Azimuth
			{
				get
				{
					return azimuth;
				}
				set
				{
					azimuth = value;
				}
			}

			public double Range
			{
				get
				{
					return range;
				}
				set
				{
					range = value;
				}
			}

			// String conversion:
			public override String ToString()
			{
				return String.Format("{0}, {1}, {2}", elevation, azimuth, range);
			}
		}
		#endregion

		#region Covar
		public class Covar
		{
			// Members:
			public double eastVar;

			public double northVar;

			public double heightVar;

			public double eastNorthCovar;

			public double eastHeightCovar;

			public double northHeightCovar;

			// Standard constructors:
			public Covar()
			{
				Reset();
			}

			public Covar(Grid.SD sd)
			{
				SetFrom(sd);
			}

			public Covar(double pdop, double measSD)
			{
				// The position variance is split so the three parts sum to it: a quarter each to
				// east and north, half to height. Example: pdop 2 and measSD 1.5 give posVar 9, so
				// eastVar 2.25, northVar 2.25 and heightVar 4.5.
				double measVar = measSD*measSD;
				double posVar = pdop*pdop*measVar;

				eastVar = 0.25*posVar;
				northVar = 0.25*posVar;
				heightVar = 0.5*posVar;
				eastNorthCovar = 0.0;
				eastHeightCovar = 0.0;
				northHeightCovar = 0.0;
			}

			public Covar(double hdop, double vdop, double measSD)
			{
				// The hdop-based variance is split equally between east and north, and height
				// takes all of the vdop variance. Example: hdop 1.2, vdop 2, measSD 1 give 0.72,
				// 0.72 and 4.
				double measVar = measSD*measSD;
				double posEast = hdop*hdop*measVar;
				double posNorth = hdop*hdop*measVar;
				double posHeight = vdop*vdop*measVar;

				eastVar = 0.5*posEast;
				northVar = 0.5*posNorth;
				heightVar = posHeight;
				eastNorthCovar = 0.0;
				eastHeightCovar = 0.0;
				northHeightCovar = 0.0;
			}

			// Properties:
			public bool IsInvalid()
			{
				// Only negative variances are rejected. NaN compares false, so NaN variances pass
				// this test.
				return eastVar < 0.0 || northVar < 0.0 || heightVar < 0.0;
			}

			public void Reset()
			{
				// The default is unit variances, not zero, so a reset covariance reads as 1 m SD
				// on each axis.
				eastVar = 1.0;
				northVar = 1.0;
				heightVar = 1.0;
				eastNorthCovar = 0.0;
				eastHeightCovar = 0.0;
				northHeightCovar = 0.0;
			} 

			// Creates this covar matrix from the input sddev vector [m]
			public void SetFrom(Grid.SD sd) // sd => Standard deviations...
			{
				// Yield the normal SDs of percentage
				double normPerc = Number.NormalSDs(sd.percent);
				// SDs given at sd.percent are divided by that many standard deviations to get
				// one-sigma variances. Example: if NormalSDs gives 2, sd.east 0.5 yields eastVar
				// 0.0625.
				double normSD = 1.0 / (normPerc * normPerc);

				eastVar = normSD * sd.east * sd.east;
				northVar = normSD * sd.north * sd.north;
				heightVar = normSD * sd.height * sd.height;

				// Covariances from the SDs and correlations:
				eastNorthCovar = normSD * sd.east * sd.north * sd.eastNorthCorrel;
				eastHeightCovar = normSD * sd.east * sd.height * sd.eastHeightCorrel;
				northHeightCovar = normSD * sd.north * sd.height * sd.northHeightCorrel;
			}

			public void GetENEllipse(Ellipse ellipse, Ellipse.Percent percent)
			{
				ellipse.SetFrom(eastVar, northVar, eastNorthCovar, percent);
			}

			public void GetENEllipse(Ellipse ellipse)
			{
				GetENEllipse(ellipse, Ellipse.Percent.P1SD);
			}


			// String conversion - show as SD:
			public override String ToString()
			{
				// The values are shown at NormPercent.N95, the percentage SD.SetFrom(covar) uses.
				// An invalid covariance prints zeros.
				Grid.SD sd = new Grid.SD(this);
				return sd.ToString();
			}
		}
		#endregion

		// Standard deviation vector:
		#region SD
		public class SD : IRegularClass<Grid.SD>, ICloneable, IFlattenable
		{
			// Members:
			public Number.NormPercent percent;

			public double east;

			public double north;

			public double height;

			public double eastNorthCorrel;

			public double eastHeightCorrel;

			public double northHeightCorrel;

			// Standard constructors:
			public SD()
			{
				Reset();
			}

			public SD(Grid.Covar covar)
			{
				SetFrom(covar);
			}

			public SD(Grid.Covar covar, Number.NormPercent percent)
			{
				SetFrom(covar, percent);
			}

			public SD(Grid.SD sd)
			{
				Copy(sd);
			}

			// Standard methods:
			public Grid.SD Clone()
			{
				return new Grid.SD(this);
			}

			public void Copy(Grid.SD sd)
			{
				percent = sd.percent;
				east = sd.east;
				north = sd.north;
				height = sd.height;
				eastNorthCorrel = sd.eastNorthCorrel;
				eastHeightCorrel = sd.eastHeightCorrel;
				northHeightCorrel = sd.northHeightCorrel;
			}

			public Grid.SD CreateDefault()
			{
				return new Grid.SD();
			}

			public void SetToDefault()
			{
				Reset();
			}

			// ICloneable method:
			Object ICloneable.Clone()
			{
				return Clone();
			}

			// Methods:
			public void Reset()
			{
				percent = Number.NormPercent.N1SD;
				east = 1.0;
				north = 1.0;
				height = 1.0;
				eastNorthCorrel = 0.0;
				eastHeightCorrel = 0.0;
				northHeightCorrel = 0.0;
			}

			public bool SetFrom(Grid.Covar covar, Number.NormPercent _percent)
			{
				// Negative variances? Then the square roots do not exist
				if (covar.IsInvalid())
				{
					// Every field is left untouched. SD(covar) then keeps its zero-initialised
					// fields, because Reset is not called.
					return false;
				}

				// Default percentage:
				percent = Number.NormPercent.N1SD;

				// Root of variances gives position sd
				east = Number.Root(covar.eastVar);
				north = Number.Root(covar.northVar);
				height = Number.Root(covar.heightVar);

				// Correlation = covariance scaled by the SDs along both axes
				eastNorthCorrel = covar.eastNorthCovar/(east*north);
				// A zero variance on either axis makes the divisor zero, so the affected
				// correlation becomes NaN or infinity.
				eastHeightCorrel = covar.eastHeightCovar/(east*height);
				northHeightCorrel = covar.northHeightCovar/(north*height);

				// The roots above are taken as belonging to NormPercent.N1SD, which is why percent
				// is set first. SetPercent rescales them to the requested percentage and does
				// nothing when N1SD is requested.
				SetPercent(_percent);
				return true;
			}

			// Get the default percentage:
			public bool SetFrom(Grid.Covar covar)
			{
				return SetFrom(covar, Number.NormPercent.N95);
			}

			// Set the SD percentage, adjusting the sds accordingly:
			public void SetPercent(Number.NormPercent _percent)
			{
				if (percent == _percent)
				{
					// No change:
					return;
				}

				// The ratio of SD multiples: moving from a percentage worth 1 SD to one worth 2
				// doubles east, north and height. Correlations do not depend on scale and are left
				// unchanged.
				double rescale = Number.NormalSDs(_percent) / Number.NormalSDs(percent);
				percent = _percent;
				east *= rescale;
				north *= rescale;
				height *= rescale;
			}

			public void GetENEllipse(Ellipse ellipse, Ellipse.Percent outPercent)
			{
				// The SDs are converted back to one-sigma variances, as Covar.SetFrom does, before
				// the ellipse is built at outPercent.
				double normPercent = 1.0 / Number.NormalSDs(percent);
				double normSD = normPercent * normPercent;

				// Variances of the east and north components:
				double eastVar = normSD * east * east;
				double northVar = normSD * north * north;

				// Covariance between the components:
				double enCovar = normSD * east * north * eastNorthCorrel;
				ellipse.SetFrom(eastVar, northVar, enCovar, outPercent);
			}

			public void GetENEllipse(Ellipse ellipse)
			{
				GetENEllipse(ellipse, Ellipse.Percent.P1SD);
			}

			// Encoding:
			public int BytesRequired
			{
				get
				{
					// One byte for percent plus six 8-byte doubles. This must agree with the field
					// order in WriteTo and ReadFrom.
					return 49;
				}
			}

			public bool Decode(Bytes bytes)
			{
				Stream stream = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
				return ReadFrom(reader);
			}

			public Bytes Encode()
			{
				Bytes bytes = new Bytes();
				bytes.Capacity = BytesRequired;
				Stream stream = new BytesWriter(bytes);
				OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
				WriteTo(writer);
				return bytes;
			}

			public bool ReadFrom(BinaryReader reader)
			{
				// Unlike Grid.ReadFrom, a failure does not reset: fields read before the error
				// keep their new values.
				try
				{
					percent = (Number.NormPercent) reader.ReadByte();
					east = reader.ReadDouble();
					north = reader.ReadDouble();
					height = reader.ReadDouble();
					eastNorthCorrel = reader.ReadDouble();
					eastHeightCorrel = reader.ReadDouble();
					northHeightCorrel = reader.ReadDouble();
				}

				catch (Exception)
				{
					// Failed:
					return false;
				}

				// Success:
				return true;
			}

			public void WriteTo(BinaryWriter writer)
			{
				writer.Write((Byte) percent);
				writer.Write(east);
				writer.Write(north);
				writer.Write(height);
				writer.Write(eastNorthCorrel);
				writer.Write(eastHeightCorrel);
				writer.Write(northHeightCorrel);
			}

			// String conversion:
			public override String ToString()
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				builder.AppendFormat("e:{0:F4} ", east);
				builder.AppendFormat("n:{0:F4} ", north);
				builder.AppendFormat("h:{0:F4} ", height);
				builder.AppendFormat("eN:{0:F4} ", eastNorthCorrel);
				builder.AppendFormat("eH:{0:F4} ", eastHeightCorrel);
				builder.AppendFormat("nH:{0:F4} ", northHeightCorrel);
				return builder.ToString();
			}
		}
		#endregion

		#region Intercept
		public class Intercept
		{
			// Members:
			private bool exists; // Exist yes or no

			private bool failed; // Error yes or no

			private double alpha;

			private double beta;

			private Grid grid;

			private double betaHeight;

			/// <summary>
			/// Solves start + alpha*toEnd = lineStart + beta*lineToEnd in the east/north plane
			/// only, so heights take no part in the solve. Succeeded means the two infinite lines
			/// cross. Exists also needs alpha and beta both in [0, 1], so the segments meet, ends
			/// included. On failure Where stays null and BetaHeight stays 0.
			/// </summary>
			public Intercept(Grid start, Grid.Delta toEnd, Grid lineStart, Grid.Delta lineToEnd)
			{
				exists = false;
				failed = true;
				alpha = 0.0;
				beta = 0.0;

				// Zero delta is invalid start:
				if (toEnd.dEast == 0.0 && toEnd.dNorth == 0.0)
				{
					return;
				}

				// Solve:
				double det = start.north*toEnd.dEast-start.east*toEnd.dNorth;
				double detBack = lineStart.north*toEnd.dEast-lineStart.east*toEnd.dNorth;
				// Crossing both sides with toEnd cancels alpha and leaves cross(lineToEnd, toEnd)
				// as the divisor. It is zero for parallel lines or a zero-length second segment.
				double detSolve = toEnd.dEast*lineToEnd.dNorth-toEnd.dNorth*lineToEnd.dEast;

				// Singular:
				if (detSolve == 0.0)
				{
					return;
				}

				// Example: start (0,0), toEnd (10,0), lineStart (5,-5) and lineToEnd (0,10) give
				// det 0, detBack -50 and detSolve 100, so beta = 0.5. Then alpha = 0.5 and Where
				// is (5,0).
				beta = (det-detBack)/detSolve;

				// Divide by whichever horizontal component is non-zero. The zero-delta check above
				// guarantees that at least one is.
				if (toEnd.dEast != 0.0)
				{
					alpha = (lineStart.east-start.east+beta*lineToEnd.dEast)/toEnd.dEast;
				}
				else
				{
					alpha = (lineStart.north-start.north+beta*lineToEnd.dNorth)/toEnd.dNorth;
				}

				// Calc intercept point grid:
				grid = start + alpha*toEnd;

				// Calc height on the line:
				betaHeight = lineStart.height + beta*lineToEnd.dHeight;

				// Record existence:
				failed = false;
				if (beta < 0.0 || beta > 1.0)
				{
					return;
				}

				if (alpha < 0.0 || alpha > 1.0)
				{
					return;
				}

				exists = true;
			}

			// Properties:
			public bool Exists
			{
				get
				{
					return exists;
				}
			}

			public bool Succeeded
			{
				get
				{
					return !failed;
				}
			}

			public bool Failed
			{
				get
				{
					return failed;
				}
			}


			public double Alpha
			{
				get
				{
					return alpha;
				}
			}

			public double Beta
			{
				get
				{
					return beta;
				}
			}

			/// <summary>
			/// Its height is interpolated along the first segment. BetaHeight is the height on the
			/// second segment, and the two differ unless the segments meet in 3D.
			/// </summary>
			public Grid Where
			{
				get
				{
					return grid;
				}
			}


			public double BetaHeight
			{
				get
				{
					return betaHeight;
				}
			}
		}
		#endregion
	}
}
