namespace Lorlerix.API.GNSSDevice{
	/// <summary>
	/// Observer control messages, rinex ephemerides, etc.
	/// </summary>
	public enum ObsControlMessageType{
		/// <summary>
		/// Requests for ephemeris and almanac data from the GPS unit.
		/// </summary>
		RequestGPSEphem					= 0,	// request GPS Ephemerides from GPS Unit
		RequestGlonassEphem				= 1,	// request Glonass Ephemerides from GPS Unit
		RequestAlm						= 2,	// request Almanac from GPS Unit
		RequestEphemerides				= 3,	// request Ephemerides from GPS Unit:For Trimble use
	}
}
