/*
 * Array of past event reports whose HistoryLimit can be read and set.
 */
using IXMETRA;

namespace Lorlerix.API.Logging
{
    public interface IEventHistory : IArray<IEventReport>, IFlattenable
    {

        int HistoryLimit { get; set; }

    }

}
