/*
 * Wraps a HeadingInfo as a position feature with the fixed type ID 110, built empty, from a value,
 * or from another HeadingInfoFeature.
 */
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API
{
	/// <summary>
	/// A Heading position
	/// </summary>
	public class HeadingInfoFeature : 
		RegularPositionFeature<HeadingInfo>
	{
		public const int HEADINGINFO_ID   = 110;
		public const string HEADINGINFO_DESC = "Heading Information";
		public HeadingInfoFeature() : base(HEADINGINFO_ID, HEADINGINFO_DESC)
		{
		}

		public HeadingInfoFeature( HeadingInfo hi ) : 
			base(HEADINGINFO_ID, HEADINGINFO_DESC)
		{
			SetValue(hi);
		}

		public HeadingInfoFeature( HeadingInfoFeature fix ) : 
			base(HEADINGINFO_ID, HEADINGINFO_DESC, fix)
		{
		}

		/// <summary>
		/// Returns an empty instance with the same ID; Clone instead passes this feature through
		/// the copy constructor to the base.
		/// </summary>
		public override IPositionFeature CreateDefault()
		{
			return new HeadingInfoFeature();
		}
		public override IPositionFeature Clone()
		{
			return new HeadingInfoFeature(this);
		}
	}
}
