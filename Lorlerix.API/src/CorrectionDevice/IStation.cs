/*
 * Read-only view of a reference station: a string UID and a numeric StationID, a name, an overall
 * selection flag, per-stream selection and string data items.
 */
using System.Collections.Generic;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IStation : IFlattenable
    {

        string UID { get; }
        int StationID { get; }
        string Name { get; }


        /// <summary>
        /// Selected is one overall flag, separate from the per-stream answers of
        /// SelectionForStream.
        /// </summary>
        bool Selected { get; }
        ICollection<string> StreamIDs { get; }
        bool SelectionForStream(string streamID);

        IKeyedDataItems<string, string> DataItems { get; }


    }

}
