/*
 * Pairs a stream ID and a numeric ID, both fixed at construction, with a Selected flag that stays
 * writable.
 */
namespace Lorlerix.API.CorrectionDevice
{
	public class StationRequest
	{
		public StationRequest(string streamID, bool selected, int id)
		{
			StreamID = streamID;
			Selected = selected;
			ID = id;
		}

		public string StreamID { get; private set; }

		public bool Selected { get; set; }
		
		public int ID { get; private set; }
	}

}
