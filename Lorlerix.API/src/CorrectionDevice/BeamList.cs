using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
	public class BeamList
	{
		List<Beam> beams;

		public BeamList()
		{
			beams = new List<Beam>();
		}

		/// <summary>
		/// Rejects a beam whose channel ID is already present. The list never holds two beams with
		/// the same ID.
		/// </summary>
		public bool Add(Beam newBeam)
		{
			if(BeamExists(newBeam.ChannelID)) return false;
			beams.Add(newBeam);
			return true;
		}

		/// <summary>
		/// Look through the list of beams for one with the same channel id.
		/// </summary>
		/// <param name="channelID"></param>
		/// <returns></returns>
		public bool BeamExists(string channelID)
		{
			return(this[channelID] != null);
		}

		/// <summary>
		/// Return the name of a beam from its channel id.
		/// </summary>
		/// <param name="channelID"></param>
		/// <returns></returns>
		public string GetName(string channelID)
		{
			Beam beam = this[channelID];
			if(beam != null) return beam.Name;
			// A missing channel yields the literal "Unknown" rather than null, so callers can
			// display the result directly.
			return "Unknown";
		}

		public int Count
		{
			get{return beams.Count;}
		}

		public int IndexOf(Beam beam)
		{
			return beams.IndexOf(beam);
		}

		public Beam this[int i]
		{
			get{return beams[i];}
		}

		/// <summary>
		/// Linear search by channel ID. It returns the first match, or null when no beam has that
		/// ID.
		/// </summary>
		public Beam this[string id]
		{
			get
			{
				foreach( Beam beam in beams)
				{
					if(beam.ChannelID == id) return beam;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Removes only the first beam with this ID. An unknown ID is silently ignored.
		/// </summary>
		public void Delete(string id)
		{
			Beam foundBeam = null;
			foreach( Beam beam in beams)
			{
				if(beam.ChannelID == id) 
				{
					foundBeam = beam;
					break;
				}
			}
			if(foundBeam != null)
			{
				beams.Remove(foundBeam);
			}
			
		}
	}
}
