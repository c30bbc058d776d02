using System.Linq;


namespace IXMETRA.Coord
{
	/// <summary>
	/// Represents direction in a grid, combined with pitch and roll information.
	/// </summary>
	public class Attitude
	{
		private Angle heading;
		private Angle pitch;
		private Angle roll;
		private Grid.Delta along;
		private Grid.Delta across;
		private Grid.Delta above;

		/// <summary>
		/// Initializes a pure attitude with no roll or pitch.
		/// </summary>
		public Attitude()
		{
			// Init must run first, since Reset and Set write into the fields it creates.
			Init();
			Reset();
		}

		/// <summary>
		/// Initializes a copy of another orientation.
		/// </summary>
		/// <param name="orient">The Orientation to copy.</param>
		public Attitude(Attitude orient)
		{
			Init();
			Copy(orient);
		}

		/// <summary>
		/// Initializes a pure orientation with no roll or pitch.
		/// </summary>
		/// <param name="heading">The heading for the new orientation.</param>
		public Attitude(Angle heading)
		{
			Init();
			// initialize the orientation with no roll or pitch
			Set(heading);
		}

		/// <summary>
		/// Initializes an orientation with roll and pitch.
		/// </summary>
		/// <param name="heading">The heading for the new orientation.</param>
		/// <param name="pitch">The pitch for the new orientation.</param>
		/// <param name="roll">The roll for the new orientation.</param>
		public Attitude(Angle heading, Angle pitch, Angle roll)
		{
			Init();
			Set(heading, pitch, roll);
		}

		/// <summary>
		/// Gets or sets the heading of this orientation.
		/// </summary>
		public Angle Heading
		{
			get
			{
				// The getter returns a clone, so a caller changing the result cannot alter this
				// attitude without going through Calculate.
				return heading.Clone();
			}
			set
			{
				// Each setter recomputes all three axes, so Set and SetPitchRoll end up
				// recalculating more than once.
				heading.Set(value);
				Calculate();
			}
		}

		/// <summary>
		/// Gets or sets the pitch of this orientation.
		/// </summary>
		public Angle Pitch
		{
			get
			{
				return pitch.Clone();
			}
			set
			{
				pitch.Set(value);
				Calculate();
			}
		}

		/// <summary>
		/// Gets or sets the roll of this orientation.
		/// </summary>
		public Angle Roll
		{
			get
			{
				return roll.Clone();
			}
			set
			{
				roll.Set(value);
				Calculate();
			}
		}

		/// <summary>
		/// Gets the along, across, and above vectors of this orientation.
		/// </summary>
		public Grid.Delta
			Along
		{
			get
			{
				// The getters return the live cached vector, not a copy, and Calculate overwrites
				// it on every heading, pitch or roll change.
				return this.along;
			}
		}
		public Grid.Delta
			Across
		{
			get
			{
				return this.across;
			}
		}
		public Grid.Delta
			Above
		{
			get
			{
				return this.above;
			}
		}


		/// <summary>
		/// Determines whether this orientation has roll or pitch.
		/// </summary>
		public bool HasInclination
		{
			get
			{
				return (!this.pitch.IsZero || !this.roll.IsZero);
			}
		}

		/// <summary>
		/// Determines whether this orientation has the same value as another.
		/// </summary>
		/// <returns>
		///   <b>true</b> If the orientations are equal;
		///   <b>false</b> Otherwise.
		/// </returns>
		public static bool
			operator
			== (Attitude orient1, Attitude orient2)
		{
			if (ReferenceEquals(orient1, orient2))
				return true;
			// Only one side is null here, because two nulls were already caught by the reference
			// check.
			if (ReferenceEquals(orient1, null) || ReferenceEquals(orient2, null))
				return false;
			return orient1.IsTheSame(orient2);
		}
		/// <summary>
		/// Determines whether this orientation has the same value as another.
		/// </summary>
		/// <returns>
		///   <b>false</b> If the orientations are equal;
		///   <b>true</b> Otherwise.
		/// </returns>
		public static bool
			operator
			!= (Attitude orient1, Attitude orient2)
		{
			return !(orient1 == orient2);
		}

		/// <summary>
		/// Determines if another object equals this one.
		/// </summary>
		/// <param name="obj">an object to be compared.</param>
		/// <returns>
		///		<b>true</b> if an object is an equal orientation;
		///		<b>false</b> if an object is null, of a different type, or a different orientation.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// object must be the same type of object
			if (obj.GetType() != GetType())
				return false;

			Attitude orient = obj as Attitude;
			return IsTheSame(orient);
		}

		public override int GetHashCode()
		{
			// This XOR combines the same three angles that IsTheSame compares, so equal attitudes
			// hash alike.
			return heading.GetHashCode() ^
					pitch.GetHashCode() ^
					roll.GetHashCode();
		}

		/// <summary>
		/// Determines whether this orientation has the same value as another.
		/// </summary>
		/// <param name="orient">The orientation to compare to this one.</param>
		/// <returns>
		///   <b>true</b> If the orientations are equal;
		///   <b>false</b> Otherwise.
		/// </returns>
		public bool
			IsTheSame(Attitude orient)
		{
			// The comparison goes through the cloning getters, and it fails when orient is null.
			return this.Heading == orient.Heading
				&& this.Pitch == orient.Pitch
				&& this.Roll == orient.Roll
				;
		}


		/// <summary>
		/// Generic Origin Attitude
		/// </summary>
		public static Attitude Origin = new Attitude();

		/// <summary>
		/// removes the inclination from the orientation, leaving a pure orientation
		/// </summary>
		public void Reset()
		{
			Set(Angle.Zero, Angle.Zero, Angle.Zero);
		}

		/// <summary>
		/// copies an orientation
		/// </summary>
		/// <param name="orient">orientation to copy</param>
		public void Copy(Attitude orient)
		{
			this.heading.Set(orient.Heading);
			this.pitch.Set(orient.Pitch);
			this.roll.Set(orient.Roll);
			// The vectors are copied directly instead of recomputed, because the angle setters
			// above have already called Calculate.
			this.along.Copy(orient.along);
			this.across.Copy(orient.across);
			this.above.Copy(orient.above);
		}

		/// <summary>
		/// Sets this orientation to the given heading, pitch, and roll.
		/// </summary>
		/// <param name="heading">The new heading.</param>
		/// <param name="pitch">The new pitch.</param>
		/// <param name="roll">The new roll.</param>
		public void Set(Angle heading, Angle pitch, Angle roll)
		{
			this.Heading = heading;
			this.Pitch = pitch;
			this.Roll = roll;

			Calculate();
		}

		/// <summary>
		///Sets this orientation's heading to a new value.
		/// </summary>
		/// <param name="heading">
		/// The new value for the heading.
		/// </param>
		public void Set(Angle heading)
		{
			Set(heading, Angle.Zero, Angle.Zero);
		}

		/// <summary>
		/// Sets the pitch and roll in one call
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="roll"></param>
		public void SetPitchRoll(Angle pitch, Angle roll)
		{
			this.Pitch = pitch;
			this.Roll = roll;

			Calculate();
		}

		/// <summary>
		/// Initializes the fields to a north heading with no inclination.
		/// </summary>
		private void Init()
		{
			// Every constructor calls Set or Copy afterwards, which overwrites these angles and
			// recomputes the axes.
			heading = Angle.North;
			pitch = Angle.Zero;
			roll = Angle.Zero;
			along = new Grid.Delta();
			across = new Grid.Delta();
			above = new Grid.Delta();
		}

		/// <summary>
		/// Calculates the new inclination matrix
		/// </summary>
		private void Calculate()
		{
			// build a 3d rotation matrix
			// use the calculated pitch and roll.
			PitchRollCalc localMatrix = new PitchRollCalc((SAngle)this.Pitch, (SAngle)this.Roll);

			// direction of the pitch -- along the ground, rotated by heading
			double Cos = this.Heading.Cos;
			double Sin = this.Heading.Sin;

			// calcluate the across orientation
			IOffset axis = localMatrix.RollDirection;
			// Rotates the local right/forward axis about the vertical by the heading. For heading
			// 90, Cos 0 and Sin 1, so forward (0,1,0) gives dEast 1 and dNorth 0.
			this.across.dEast = (Cos * axis.Right) + (Sin * axis.Forward);
			this.across.dNorth = -(Sin * axis.Right) + (Cos * axis.Forward);
			// Height needs no heading rotation, because heading only turns about the vertical.
			this.across.dHeight = axis.Up;

			// calculate the along orientation
			axis = localMatrix.PitchDirection;
			this.along.dEast = (Cos * axis.Right) + (Sin * axis.Forward);
			this.along.dNorth = -(Sin * axis.Right) + (Cos * axis.Forward);
			this.along.dHeight = axis.Up;

			// calculate the above orientation
			axis = localMatrix.UpDirection;
			this.above.dEast = (Cos * axis.Right) + (Sin * axis.Forward);
			this.above.dNorth = -(Sin * axis.Right) + (Cos * axis.Forward);
			this.above.dHeight = axis.Up;

		}

		/// <summary>
		/// transforms a local offset using this inclination
		/// </summary>
		/// <param name="offset">offset from current point</param>
		/// <returns>transformed offsetr</returns>
		public Grid.Delta ApplyTo(IOffset offset)
		{
			// Sums the three unit axes scaled by the offset's components, so the offset's right,
			// forward and up map onto across, along and above.
			return offset.Right * this.across + offset.Forward * this.along + offset.Up * this.above;
		}

		/// <summary>
		/// Returns the offset the given distance away in the direction indicated.
		/// </summary>
		/// <param name="distance">The distance in front of this point.</param>
		/// <returns>The offset in the direction of the bearing at the given distance.</returns>
		public Grid.Delta ExtendTo(double distance)
		{
			// Forward alone means the result lies along the pitched along axis, so it can have a
			// height component.
			return ApplyTo(new Offset(0, distance, 0));
		}

		public Grid.Delta CalculateAlong()
		{
			// This is a flat heading-only axis that ignores pitch and roll, unlike the cached
			// along vector.
			return new Grid.Delta(Heading.Sin, Heading.Cos, 0);
		}

		public Grid.Delta CalculateAcross()
		{
			// This is across with no inclination. It is perpendicular to CalculateAlong, because
			// their dot product is Sin*Cos - Cos*Sin = 0.
			return new Grid.Delta(Heading.Cos, -Heading.Sin, 0);
		}

		public Grid.Delta CalculateAbove()
		{
			return new Grid.Delta(0, 0, 1);
		}

		public override string ToString()
		{
			// Pitch and roll appear only when either one is nonzero. Otherwise just the heading is
			// printed.
			if (this.HasInclination)
				return string.Format("{0}, {1}, {2}", Heading.AsHeading, Pitch.AsDegree, Roll.AsDegree);
			else
				return Heading.AsHeading.ToString();

		}

	};
}
