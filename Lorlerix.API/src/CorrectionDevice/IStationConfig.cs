/*
 * Writable station: sets the overall selection or the selection for one stream ID, and edits data
 * items through DataItemsConfig.
 */
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IStationConfig : IStation, IFlattenable
    {

        new bool Selected { get; set; }
        void SetSelectionForStream(string streamID, bool selection);

        IKeyedDataItemsConfig<string, string> DataItemsConfig { get; }

    }

}
