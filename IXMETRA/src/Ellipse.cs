/*
 * Describes an ellipse by its semi-major and semi-minor axes, a direction, and a Percent saying
 * whether the axes are at one standard deviation or at the P95 scale. SetFrom builds it either
 * from x and y variances and their covariance, solved at one standard deviation and then rescaled,
 * or from axes taken as already at the given percent. Artist turns a finished ellipse into drawing
 * points. The binary form holds the percent, the axes as floats and then the direction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
	public class Ellipse : IRegularClass<Ellipse>, ICloneable, IFlattenable
	{
		public enum Percent { P1SD, P95 };

		/// <summary>
		/// Copies the axes and direction into coefficients when it is constructed, so later changes
		/// to the Ellipse do not reach it.
		/// </summary>
		public class Artist
		{
			double	cosX;
			double	sinX;
			double	cosY;
			double	sinY;

			public Artist(Ellipse e)
			{
				Angle		eAngle	= Angle.D90 - e.GetDirection();

				double cosAngle = eAngle.Cos;
				double sinAngle = eAngle.Sin;

			

				double r1 = e.GetSemiMajor();
				double r2 = e.GetSemiMinor();
				// Each coefficient is an axis length times the cosine or sine of D90 minus the
				// direction, so GetPoint rotates (r1·cos t, r2·sin t) by that angle.
				cosX	= r1 * cosAngle;
				sinX	= -r2 * sinAngle;
				cosY	= r2 * cosAngle;
				sinY	= r1 * sinAngle;
			}

			public void GetPoint(Angle angle, ref double x, ref double y)
			{
				double angCos = angle.Cos;
				double angSin = angle.Sin;
				x = cosX * angCos + sinX * angSin;
				y = sinY * angCos + cosY * angSin;
			}

			public void GetPoint(Degree degree, ref double x, ref double y)
			{
				GetPoint(new Angle(degree), ref x, ref y);
			}

			public PointF[] GetPoints(PointF origin, Degree delta, double scale)
			{
				return GetPoints(origin, delta, scale, true);
			}

			public PointF[] GetPoints(Degree delta, double scale)
			{
				return GetPoints(new PointF(0, 0), delta, scale, true);
			}

			public PointF[] GetPoints(Degree delta, double scale, bool invertY)
			{
				return GetPoints(new PointF(0, 0), delta, scale, invertY);
			}

			/// <summary>
			/// Steps the parameter from 0 by delta up to and including 360, so a delta that divides
			/// 360 ends on the start point; 90 gives five points. delta must be above zero after
			/// Degree's normalization, or the loop never ends. invertY subtracts y for a Y axis
			/// that points down.
			/// </summary>
			public PointF[] GetPoints(PointF origin, Degree delta, double scale, bool invertY)
			{
				List<PointF> points = new List<PointF>();

				double x = 0;
				double y = 0;
				double index = 0;
				do
				{
					GetPoint(new Angle(new Heading(index)), ref x, ref y);
					PointF point = origin;
					point.X += (float) (scale * x);
					if (invertY)
					{
						point.Y -= (float) (scale * y);
					}
					else
					{
						point.Y += (float) (scale * y);
					}
					points.Add(point);

					index += delta.Value;
				} while (index <= 360);

				return points.ToArray();
			}
		}


		/// <summary>
		/// The scale at which both axes are stored; SetPercent rescales them when it changes.
		/// </summary>
		Percent percent;
		Angle	direction;
		double	semiMajor;
		double	semiMinor;

		public Ellipse()
		{
			Reset();
		}
		public Ellipse(double xVar, double yVar, double xyCovar)
		{
			SetFrom(xVar, yVar, xyCovar, Percent.P95);
		}

		public Ellipse(double xVar, double yVar, double xyCovar, Percent percent)
		{
			SetFrom(xVar, yVar, xyCovar, percent);
		}

		public Ellipse(double semiMajor, double semiMinor)
		{
			SetFrom(semiMajor, semiMinor, Angle.Zero, Percent.P95);
		}

		public Ellipse(double semiMajor, double semiMinor, Angle direction)
		{
			SetFrom(semiMajor, semiMinor, direction, Percent.P95);
		}

		public Ellipse(double semiMajor, double semiMinor, Angle direction, Percent percent)
		{
			SetFrom(semiMajor, semiMinor, direction, percent);
		}

		public Ellipse(Ellipse ell)
		{
			Reset();
			Copy(ell);
		}

		public Ellipse Clone()
		{
			return new Ellipse(this);
		}

		public void Copy(Ellipse ell)
		{
			SetFrom(ell.semiMajor, ell.semiMinor, ell.direction.Clone(), ell.percent);
		}

		public Ellipse CreateDefault()
		{
			return new Ellipse();
		}

		public void SetToDefault()
		{
			Reset();
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		public void Reset()
		{
			percent		= Percent.P1SD;
			direction	= Angle.Zero;
			semiMajor	= 0.0;
			semiMinor	= 0.0;
		}

		/// <summary>
		/// Takes the principal axis angle from the covariance, then uses Number.Root of the
		/// variance along that angle and across it as the axes. If the second is larger, the axes
		/// swap and the direction turns by D90. The direction is then stored as D90 minus the
		/// angle. percent is set to P1SD before SetPercent so the rescale starts from one standard
		/// deviation.
		/// </summary>
		public void SetFrom(double xVar, double yVar, double xyCovar, Percent pcent)
		{
			Angle angle	= 0.5*Angle.ArcTan(2.0 * xyCovar, xVar - yVar);

			double angleCos = angle.Cos;
			double angleSin = angle.Sin;
			double delta = 2.0 * angleCos * angleSin * xyCovar;

			double cosSqr = angleCos * angleCos;
			double sinSqr  = angleSin * angleSin;

			direction		= angle;
			semiMajor		= Number.Root(xVar * cosSqr + yVar * sinSqr + delta);
			semiMinor		= Number.Root(xVar * sinSqr + yVar * cosSqr - delta);

			if (semiMinor > semiMajor)
			{
				double temp = semiMajor;
				direction += Angle.D90;
				semiMajor = semiMinor;
				semiMinor = temp;
			}

			direction = Angle.D90 - direction;

			percent = Percent.P1SD;
			SetPercent(pcent);
		}

		public void SetFrom(double xVar, double yVar, double xyCovar)
		{
			SetFrom(xVar, yVar, xyCovar, Percent.P95);
		}

		/// <summary>
		/// Stores the axes as already scaled to _percent, without rescaling; a swap turns the
		/// direction by D90 so semiMajor stays the larger.
		/// </summary>
		public void SetFrom(double _semiMajor, double _semiMinor, Angle _direction, Percent _percent)
		{
			percent = _percent;
			if (_semiMajor < _semiMinor)
			{
				this.direction = _direction + Angle.D90;

				this.semiMajor = _semiMinor;
				this.semiMinor = _semiMajor;
			}
			else
			{
				this.direction	= _direction;

				this.semiMajor	= _semiMajor;
				this.semiMinor	= _semiMinor;
			}
		}

		public void SetFrom(double semiMajor, double semiMinor, Angle direction)
		{
			SetFrom(semiMajor, semiMinor, direction, Percent.P95);
		}

		public void SetFrom(double semiMajor, double semiMinor)
		{
			SetFrom(semiMajor, semiMinor, Angle.Zero, Percent.P95);
		}

		public bool CalcCovar(ref double xVar, ref double yVar, ref double xyCovar)
		{
			return false;
		}


		/// <summary>
		/// Scales both axes by the ratio of the two factors. Going from P1SD to P95 multiplies by
		/// 2.447, so axes 2 and 1 become 4.894 and 2.447.
		/// </summary>
		public void SetPercent(Percent pcent)
		{
			if (percent == pcent)
				return;

			double		scale = GetNmrSDs(pcent) / GetNmrSDs(percent);
			percent		= pcent;
			semiMajor	*= scale;
			semiMinor	*= scale;
		}

		static public double GetNmrSDs(Percent pcent)
		{
			switch (pcent)
			{
				case Percent.P1SD:	return 1.0;
				case Percent.P95:	return 2.447;
				// Unknown values, such as an out-of-range byte read by ReadFrom, count as one
				// standard deviation.
				default:			return 1.0;
			}
		}

		public override string ToString()
		{
			return string.Format("{0:f3} {1:f3} {2:f2}", semiMajor, semiMinor, direction.AsHeading);
		}

		public Percent GetPercent()
		{
			return percent;
		}

		public Angle GetDirection()
		{
			return direction;
		}

		double	GetSemiMajor()
		{
			return semiMajor;
		}

		double	GetSemiMinor()
		{
			return semiMinor;
		}

		public double	SemiMajor
		{
			get { return semiMajor; }
		}

		public double	SemiMinor
		{
			get { return semiMinor; }
		}

		public Angle Direction
		{
			get { return direction; }
		}

		public double CalcCircumference()
		{
			// Uses Ramanujan's second approximation, π(a+b)(1 + 3h/(10 + √(4 − 3h))) with h =
			// ((a−b)/(a+b))², where d4 holds 3h. Two zero axes give 0/0 and a NaN result.
			double sum = semiMajor + semiMinor;
			double difRat = (semiMajor - semiMinor)/sum;

			double d4 = 3.0 * difRat * difRat;

			return Radian.PI.Value * sum * (1.0 + d4/(10.0 + Number.Root(4.0 - d4)));
		}

		public double CalcArea()
		{
			return Radian.PI.Value * semiMajor * semiMinor;
		}

		public double CalcRadiusAt(Heading heading)
		{
			// The difference is a Degree in (-180, 180], so a heading of 10 against a direction of
			// 350 gives 20.
			Degree delta = heading - direction.AsHeading;
			return Number.Pythag(semiMajor * delta.Cos, semiMinor * delta.Sin);
		}

		public double	ApproxRadius()
		{
			// Root mean square of the two semi-axes.
			return Number.Root((semiMajor * semiMajor + semiMinor * semiMinor)/2.0);
		}


		public int BytesRequired
		{
			get
			{
				return 2 + direction.BytesRequired + (2 * 8);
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

		/// <summary>
		/// Reads in WriteTo's order. The axes travel as floats, so they come back at single
		/// precision, and fields read before a failure keep their new values.
		/// </summary>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				percent = (Percent) reader.ReadByte();

				semiMajor = reader.ReadSingle();
				semiMinor = reader.ReadSingle();
			}
			catch (Exception)
			{	
				return false;
			}
			return direction.ReadFrom(reader);
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((byte) percent);
			writer.Write((float) semiMajor);
			writer.Write((float) semiMinor);
			direction.WriteTo(writer);
		}

	}
}
