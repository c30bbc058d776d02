using System.Linq;


namespace IXMETRA.Coord
{
	/// <summary>
	/// represents up, down, left, right relationship between points.
	/// </summary>
	public interface IOffset
	{
		/// <summary>
		/// Right is relative to forward; ie. positive for right
		/// </summary>
		double Right { get; }

		/// <summary>
		/// Forward is along the direction of travel; ie. positive for forward
		/// </summary>
		double Forward { get; }

		/// <summary>
		/// Up is straight up.
		/// </summary>
		double Up { get; }

		/// <summary>
		/// Calculates the dot product of this offset with another one.
		/// See: http://en.wikipedia.org/wiki/Vector_dot_product
		/// </summary>
		/// <param name="o">The other offset to use in the calculation.</param>
		/// <returns></returns>
		double Dot(IOffset o);

		/// <summary>
		/// Calculates the 2 dimensional dot product of this offset with another one.
		/// </summary>
		/// <param name="o">The other offset to use in the calculation.</param>
		/// <returns></returns>
		double Dot2D(IOffset o);

		/// <summary>
		/// Calculates the distance of this offset from the origin.
		/// </summary>
		/// <returns>The length of this offset.</returns>
		double Magnitude();

		/// <summary>
		/// Calculates the distance of this offset from the origin.
		/// </summary>
		/// <returns>The length of this offset.</returns>
		double Distance();

		/// <summary>
		/// What's returned by the Distance() method of point...
		/// </summary>
		/// <returns>The distance ignoring the height.</returns>
		double Distance2D();

		/// <summary>
		/// Calulates the azimuth of the offset relative to forward.
		/// Azimuth is the angle between the offset projection in the horizontal plane and the forward direction,
		///adjusted to account for clockwise sense (right is positive).
		/// </summary>
		/// <returns>Azimuth.</returns>
		Angle CalcAzimuth();

		/// <summary>
		/// Calculates the elevation angle of the offset, which is the angle between the horizonal plane and the normal linee
		/// from the point to the plane.
		/// </summary>
		/// <returns>Elevation.</returns>
		Angle CalcElevation();

		/// <summary>
		/// gets the reciprocal of this offset, that is negates the sign
		/// </summary>
		IOffset Reciprocal { get; }
	}
}
