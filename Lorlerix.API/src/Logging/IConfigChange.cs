/*
 * Records who changed a configuration value, with the old and new values as strings.
 */
using IXMETRA;

namespace Lorlerix.API.Logging
{
    public interface IConfigChange : IFlattenable
    {

        string User { get; }
        string OldValue { get; }
        string NewValue { get; }

    }

}
