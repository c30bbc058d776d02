namespace IXMETRA.Coord
{
	using System;

	/// <summary>
	/// A body-frame offset: right, forward and up in metres relative to a point and its direction of travel.
	/// </summary>
	public class Offset : IOffset
	{
		private double right;
		private double forward;
		private double up;

		/// <summary>
		/// Constructor in the order of the members: right, forward, up.
		/// </summary>
		public Offset(double _right, double _forward, double _up)
		{
			right = _right;
			forward = _forward;
			up = _up;
		}

		public double Right { get { return right; } }

		public double Forward { get { return forward; } }

		public double Up { get { return up; } }

		public double Dot(IOffset o)
		{
			return right * o.Right + forward * o.Forward + up * o.Up;
		}

		public double Dot2D(IOffset o)
		{
			return right * o.Right + forward * o.Forward;
		}

		public double Magnitude()
		{
			return Math.Sqrt(Dot(this));
		}

		public double Distance()
		{
			return Magnitude();
		}

		public double Distance2D()
		{
			return Math.Sqrt(Dot2D(this));
		}

		public Angle CalcAzimuth()
		{
			return Angle.ArcTan(right, forward);
		}

		public Angle CalcElevation()
		{
			return Angle.ArcTan(up, Distance2D());
		}

		public IOffset Reciprocal
		{
			get { return new Offset(-right, -forward, -up); }
		}

		/// <summary>
		/// Variances and covariances of an offset's right, forward and up parts.
		/// </summary>
		public class Covar
		{
			public double rightVar;

			public double forwardVar;

			public double upVar;

			public double rightForwardCovar;

			public double rightUpCovar;

			public double forwardUpCovar;
		}
	}
}
