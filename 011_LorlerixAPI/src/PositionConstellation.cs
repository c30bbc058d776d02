namespace Lorlerix.API
{
    /// <summary>
    /// Which constellations a fix used.
    /// </summary>
    public enum PositionConstellation
    {

        NotApplicable,
        GPSOnly,
        GPSGlonass,
        GlonassOnly,
        MultiConst

    }

}
