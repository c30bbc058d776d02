namespace IXMETRA.Coord
{
	using System;

	/// <summary>
	/// Rotation matrix of a pitch and roll. Pitch turns about the right axis and moves up towards
	/// forward; roll turns about the forward axis and moves up towards right. Roll is applied first.
	/// </summary>
	public class PitchRollCalc
	{
		/// <summary>
		/// Images of the unit right, forward and up axes.
		/// </summary>
		private Offset rollDirection;
		private Offset pitchDirection;
		private Offset upDirection;

		public PitchRollCalc(PitchRoll pr) : this(pr.Pitch, pr.Roll)
		{
		}

		public PitchRollCalc(SAngle pitch, SAngle roll)
		{
			double cp = pitch.Cos;
			double sp = pitch.Sin;
			double cr = roll.Cos;
			double sr = roll.Sin;
			rollDirection = new Offset(cr, -sr * sp, -sr * cp);
			pitchDirection = new Offset(0.0, cp, -sp);
			upDirection = new Offset(sr, cr * sp, cr * cp);
		}

		/// <summary>
		/// The right axis after pitch and roll
		/// </summary>
		public IOffset RollDirection { get { return rollDirection; } }

		/// <summary>
		/// The forward axis after pitch and roll
		/// </summary>
		public IOffset PitchDirection { get { return pitchDirection; } }

		/// <summary>
		/// The up axis after pitch and roll
		/// </summary>
		public IOffset UpDirection { get { return upDirection; } }

		/// <summary>
		/// Rotates an offset by the pitch and roll
		/// </summary>
		public Offset ApplyTo(IOffset offset)
		{
			return new Offset(
				offset.Right * rollDirection.Right + offset.Forward * pitchDirection.Right + offset.Up * upDirection.Right,
				offset.Right * rollDirection.Forward + offset.Forward * pitchDirection.Forward + offset.Up * upDirection.Forward,
				offset.Right * rollDirection.Up + offset.Forward * pitchDirection.Up + offset.Up * upDirection.Up);
		}
	}
}
