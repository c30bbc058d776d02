/*
 * Holds a float coordinate pair; Point converts it to an integer Point by rounding each coordinate
 * half away from zero.
 */
using System.Drawing;

namespace System.Drawing
{
	/// <summary>
	/// Point with floating point coordinates.
	/// </summary>
	public struct PointF
	{
		#region Constructors

		public PointF(float _x, float _y)
		{
			this.x = _x;
			this.y = _y;
		}
		#endregion

		#region Properties
		public bool IsEmpty { get { return this.x == 0.0 && this.y == 0.0; } }
		public float X { get { return this.x; } set { this.x = value; } }
		public float Y { get { return this.y; } set { this.y = value; } }
		/// <summary>
		/// ClosestInt adds or subtracts 0.5 before truncating, so (2.5, -2.5) becomes (3, -3).
		/// </summary>
		public Point Point { get { return new Point(IXMETRA.Number.ClosestInt(this.x),
			IXMETRA.Number.ClosestInt(this.y)); } }
		#endregion

		#region Members
		private float x, y;
		#endregion
	}
}
