/*
 * Geoid model a position's height refers to, read through Positioning.IPosition.Model.
 */
namespace Lorlerix.API.Positioning
{
    public enum GeoidModel
    {

        EGM96,
        EGM08,
        WGS84

    }

}
