namespace IXMETRA.Coord
{
	using System;
	
	/// <summary>
	/// Pitch and Roll angle information
	/// </summary>
	public struct PitchRoll
	{
		/// <summary>
		/// Angle about East
		/// </summary>
		private SAngle pitch;

		/// <summary>
		/// Angle about North
		/// </summary>
		private SAngle roll;

		/// <summary>
		/// Constructor with both angles known
		/// </summary>
		/// <param name="_pitch">Angle about East</param>
		/// <param name="_roll">Angle about North</param>
		public PitchRoll(SAngle _pitch, SAngle _roll)
		{
			pitch = _pitch;
			roll = _roll;
		}

		/// <summary>
		/// Sets pitch and roll from angles
		/// </summary>
		/// <param name="_pitch">Angle about East</param>
		/// <param name="_roll">Angle about North</param>
		public void Set(SAngle _pitch, SAngle _roll)
		{
			pitch = _pitch;
			roll = _roll;
		}

		
		/// <summary>
		/// Angle about East
		/// </summary>
		public SAngle Pitch
		{
			get
			{
				return pitch;
			}
			set
			{
				pitch = value;
			}
		}

		/// <summary>
		/// Angle about North
		/// </summary>
		public SAngle Roll
		{
			get
			{
				return roll;
			}
			set
			{
				roll = value;
			}
		}

		public override string ToString()
		{
			// Each angle is formatted with two decimals, for example "1.50P -0.25R", provided
			// SAngle supports the F format.
			return String.Format("{0:F2}P {1:F2}R", pitch, roll);
		}

		
		/// <summary>
		/// Singleton zero
		/// </summary>
		public static PitchRoll Zero
		{
			get
			{
				return zero;
			}
		}

		
		/// <summary>
		/// Static representing zero attitude
		/// </summary>
		private static PitchRoll zero = default(PitchRoll);


		/// <summary>
		/// Creates an Up vector of a certain height having applied this Pitch and Roll.
		/// Starting from Up = 0,0,1, the resultant vector will be moved towards North through the pitch angle and towards East through the Roll angle.
		/// </summary>
		/// <param name="upright">The upright offset to which the attitude is applied</param>
		/// <returns>Resultant vector.</returns>
        public Offset ApplyTo(IOffset upright)
		{
			// A new calculator is built for every call, so repeated use of one attitude repeats
			// its setup.
			PitchRollCalc calc = new PitchRollCalc(this);
			return calc.ApplyTo(upright);
		}

	}
}
