/*
 * A latitude, a longitude and a height, with the height's units as a string and its geoid model.
 */
namespace Lorlerix.API.Positioning
{
    public interface IPosition
    {

        double Latitude { get; }
        double Longitude { get; }
        double Height { get; }
        string HeightUnits { get; }
        GeoidModel Model { get; }

    }

}
