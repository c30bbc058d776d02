/*
 * Declares read-only access to a heading, its age and its validity flag.
 */
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public interface IHeadingInfo
    {
        IXMETRA.Heading        Value   {  get;   }
        double              Age     {  get;   }
        bool                IsValid {  get;   }
    }
} // End of namespace
