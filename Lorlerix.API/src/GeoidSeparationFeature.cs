/*
 * Ties a geoid separation value to a position feature whose identifier and description are fixed
 * constants, passed to the base class by every constructor.
 */
namespace Lorlerix.API
{
	public class GeoidSeparationFeature : RegularPositionFeature<GeoidSeparation>
	{
		public const int GEOIDSEPARATION_ID = 111;
		public const string GEOIDSEPARATION_DESC = "Geoid Separation";
		public GeoidSeparationFeature()
			: base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC)
		{ }

		/// <summary>
		/// Stores the given value through SetValue once the base constructor has run.
		/// </summary>
		public GeoidSeparationFeature(GeoidSeparation gs)
			: base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC)
		{ this.SetValue(gs); }

		public GeoidSeparationFeature(GeoidSeparationFeature feature)
			: base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC, feature)
		{ }
	}
}
