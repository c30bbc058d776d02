/*
 * Wraps a CartesianPosition as a position feature with the fixed type ID 112 and its description,
 * so it can be built empty, from a value, or from another feature.
 */
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API
{
	/// <summary>
	/// A Cartesian position
	/// </summary>
	public class CartesianPositionFeature : 
		RegularPositionFeature<CartesianPosition>
	{
		public const int CARTESIANPOSITION_ID   = 112;
		public const string CARTESIANPOSITION_DESC = "Cartesian Position";
		public CartesianPositionFeature() : base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC)
		{
		}

		public CartesianPositionFeature(CartesianPosition pos) : base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC)
		{
			SetValue(pos);
		}

		public CartesianPositionFeature(CartesianPositionFeature posFeature) : base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC, posFeature)
		{
		}

		/// <summary>
		/// Returns a new empty instance with the same ID, while Clone passes this feature to the
		/// copy constructor, which hands it to the base.
		/// </summary>
		public override IPositionFeature CreateDefault()
		{
			return new CartesianPositionFeature();
		}
		public override IPositionFeature Clone()
		{
			return new CartesianPositionFeature(this);
		}
	}
}
