/*
 * Display description of a correction service: name, abbreviation, rank, day and night colours,
 * image name and a GLONASS flag.
 */
using IXMETRA;

namespace Lorlerix.API
{
    public interface IServiceDesc
    {

        string Name { get; }
        string Abbrev { get; }
        int Rank { get; }
        IColour Colour { get; }
        IColour NightColour { get; }
        string ImageName { get; }
        bool IsGlonass { get; }

    }

}
