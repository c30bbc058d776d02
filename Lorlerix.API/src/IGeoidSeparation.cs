/*
 * Declares read-only access to a separation value, its validity flag and its GeoidModel.
 */
using IXMETRA;

namespace Lorlerix.API
{
    public interface IGeoidSeparation
    {
        bool IsValid 
        {
            get;
        }

        double Separation
        {
            get;
        }

        GeoidModel GeoidModel
        {
            get;
        }
    }
} // End of namespace
