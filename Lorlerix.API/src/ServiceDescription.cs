/*
 * Holds fixed descriptive data for one positioning service: its PositionService, constellation,
 * display name and abbreviation, day and night colours, image name and a rank. The fields are
 * assigned only in the constructor and exposed only through getters. Three constructors fill in
 * defaults and chain to the full one. ServiceDirectory orders its list by rank and compares ranks
 * to pick thresholds.
 */
using IXMETRA;

namespace Lorlerix.API
{
    /*==============================================================================*\
    |   ServiceDescription                                                          |
    |                                                                               |
    |   Contains string names, colour for each mode,and other information for each  |
    |   PositionMode.           |
    \*==============================================================================*/
    public class ServiceDescription : IServiceDesc
    {
        PositionService service;
        PositionConstellation constel;
        string name;
        string abbrev;
        IColour colour;
        IColour nightColour;
        string imageName;
        int rank;

        /// <summary>
        /// Defaults the constellation to PositionConstellation.NotApplicable, which
        /// ServiceDirectory.GetDesc treats as the fallback match for a service.
        /// </summary>
        public ServiceDescription(
            PositionService _service, 
            string _name,
            string _abbrev,
            int _rank,
            IColour _colour,
            IColour _nightColour,
            string _imageName
            )
            :
            this(_service,PositionConstellation.NotApplicable, _name, _abbrev, _rank, _colour, _nightColour, _imageName)
		{
		}
        /// <summary>
        /// Shortest form: constellation becomes NotApplicable and the single colour serves as both
        /// day and night colour.
        /// </summary>
        public ServiceDescription(
            PositionService _service, 
            string _name,
            string _abbrev,
            int _rank,
            IColour _colour,
            string _imageName
            )
            :
            this(_service, PositionConstellation.NotApplicable, _name, _abbrev, _rank, _colour, _colour, _imageName)
		{
		}

        /// <summary>
        /// Uses the one colour for both day and night.
        /// </summary>
        public ServiceDescription(
            PositionService _service,
            PositionConstellation _constel,
            string _name,
            string _abbrev,
            int _rank,
            IColour _colour,
            string _imageName
            )
            :
            this(_service, _constel, _name, _abbrev, _rank, _colour, _colour, _imageName)
        {
        }

        public ServiceDescription(
            PositionService _service,
            PositionConstellation _constel,
            string _name,
            string _abbrev,
            int _rank,
            IColour _colour,
            IColour _nightColour,
            string _imageName
            )
        {
            service = _service;
            constel = _constel;
            name = _name;
            abbrev = _abbrev;
            colour = _colour;
            nightColour = _nightColour;
            imageName = _imageName;

            // Lower rank sorts earlier in ServiceDirectory's list; equal ranks keep insertion
            // order.
            rank = _rank;
        }

		#region ServiceDescription Members

        public PositionService Service
        {
            get
            {
                return service;
            }
        }

        public PositionConstellation Constellation
        {
            get
            {
                return constel;
            }
        }

        /// <summary>
        /// Rank also serves as the identity key in ServiceDirectory.GetThreshold, which compares
        /// ranks rather than instances.
        /// </summary>
        public int Rank
        {
            get
            {
                return rank;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Abbrev
        {
            get
            {
                return abbrev;
            }
        }

        public IColour Colour
        {
            get
            {
                return colour;
            }
        }
        public IColour NightColour
        {
            get
            {
                return nightColour;
            }
        }

        public string ImageName
        {
            get
            {
                return imageName;
            }
        }

        /// <summary>
        /// True only for GlonassOnly and GPSGlonass; every other constellation, NotApplicable and
        /// MultiConst included, gives false.
        /// </summary>
        public bool IsGlonass
        {
            get
            {
                return constel == PositionConstellation.GlonassOnly 
                    || constel == PositionConstellation.GPSGlonass;
            }
        }
		#endregion
    }  // End of class ServiceDescription
} // End of namespace Lorlerix.API
