namespace IXMETRA.Coord
{
	using System;

	/// <summary>
	/// Mathematical model of the Earth: an ellipsoid of revolution given by its semi-major axis
	/// and flattening. Converts between geographic (latitude, longitude, height) and ECEF positions.
	/// </summary>
	public class Spheroid
	{
		/// <summary>
		/// Name of the spheroid
		/// </summary>
		public readonly string Name;

		private readonly double semiMajor;
		private readonly double flattening;

		/// <summary>
		/// Constructor from the semi-major axis (metres) and the inverse flattening
		/// </summary>
		public Spheroid(string _name, double _semiMajor, double _inverseFlattening)
		{
			Name = _name;
			semiMajor = _semiMajor;
			flattening = 1.0 / _inverseFlattening;
		}

		/// <summary>
		/// Equatorial radius in metres
		/// </summary>
		public double SemiMajor { get { return semiMajor; } }

		/// <summary>
		/// Polar radius in metres
		/// </summary>
		public double SemiMinor { get { return semiMajor * (1.0 - flattening); } }

		/// <summary>
		/// Flattening (a-b)/a
		/// </summary>
		public double Flattening { get { return flattening; } }

		/// <summary>
		/// First eccentricity squared
		/// </summary>
		private double E2 { get { return flattening * (2.0 - flattening); } }

		/// <summary>
		/// Converts a geographic position on this spheroid to ECEF.
		/// </summary>
		/// <param name="geog">Geog position in</param>
		/// <param name="ecef">ECEF position out</param>
		public void GeogToECEF(Geog geog, ECEF ecef)
		{
			double sinPhi = geog.Phi.Sin;
			double cosPhi = geog.Phi.Cos;
			double e2 = E2;
			// Radius of curvature in the prime vertical
			double n = semiMajor / Math.Sqrt(1.0 - e2 * sinPhi * sinPhi);
			double h = geog.Height;
			ecef.X = (n + h) * cosPhi * geog.Lambda.Cos;
			ecef.Y = (n + h) * cosPhi * geog.Lambda.Sin;
			ecef.Z = (n * (1.0 - e2) + h) * sinPhi;
		}

		/// <summary>
		/// Converts an ECEF position to a geographic position on this spheroid.
		/// </summary>
		/// <param name="ecef">ECEF position in</param>
		/// <param name="geog">Geog position out</param>
		public void ECEFToGeog(ECEF ecef, Geog geog)
		{
			double e2 = E2;
			double p = Math.Sqrt(ecef.X * ecef.X + ecef.Y * ecef.Y);
			double lambda = Math.Atan2(ecef.Y, ecef.X);
			// Iterate latitude and height (converges to below a micrometre in a few rounds)
			double phi = Math.Atan2(ecef.Z, p * (1.0 - e2));
			double h = 0.0;
			for (int i = 0; i < 10; i++)
			{
				double sinPhi = Math.Sin(phi);
				double n = semiMajor / Math.Sqrt(1.0 - e2 * sinPhi * sinPhi);
				double cosPhi = Math.Cos(phi);
				if (Math.Abs(cosPhi) > 1.0e-10)
				{
					h = p / cosPhi - n;
				}
				else
				{
					h = Math.Abs(ecef.Z) - n * (1.0 - e2);
				}
				double next = Math.Atan2(ecef.Z, p * (1.0 - e2 * n / (n + h)));
				bool done = Math.Abs(next - phi) < 1.0e-14;
				phi = next;
				if (done) { break; }
			}
			geog.Phi = Angle.FromRadians(phi);
			geog.Lambda = Angle.FromRadians(lambda);
			geog.Height = h;
		}

		/// <summary>
		/// Equal when both axes are equal
		/// </summary>
		public override bool Equals(object obj)
		{
			Spheroid other = obj as Spheroid;
			if (Object.ReferenceEquals(null, other)) { return false; }
			return other.semiMajor == this.semiMajor && other.flattening == this.flattening;
		}

		/// <summary>
		/// Hash code consistent with Equals
		/// </summary>
		public override int GetHashCode()
		{
			return semiMajor.GetHashCode() ^ flattening.GetHashCode();
		}

		/// <summary>
		/// World Geodetic System 1984
		/// </summary>
		public static readonly Spheroid WGS84 = new Spheroid("WGS84", 6378137.0, 298.257223563);

		/// <summary>
		/// Airy 1830 (OSGB36)
		/// </summary>
		public static readonly Spheroid Airy1830 = new Spheroid("Airy1830", 6377563.396, 299.3249646);

		/// <summary>
		/// International 1924 (Hayford, ED50)
		/// </summary>
		public static readonly Spheroid International1924 = new Spheroid("International1924", 6378388.0, 297.0);
	}
}
