/*
 * Maps numeric message idents to type names so a message kind can be found by either.
 * MessageTypeList fills a fixed table in its constructor from the decoder classes' static Ident
 * and Type fields. Find looks up an index by name or by ident for use with the indexer. Lookups
 * are linear and return the first match.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	public class MessageType
	{
		int ident;
		string name;
		
		public MessageType(int _ident, string _name) 
		{
			ident = _ident;
			name  = _name;
		}
		
		public int Ident	{ get {return ident; } }
		public string Name	{ get {return name; } }
	}
	
    public class MessageTypeList
	{
		List <MessageType> type;

		public MessageTypeList() 
		{
			type = new List<MessageType>();
			// Unknown must stay at index 0, because Find(int) returns index 0 for any ident it
			// does not match.
			type.Add(new MessageType(Unknown.Ident, Unknown.Type));
			type.Add(new MessageType(BestXYZ.Ident, BestXYZ.Type));
			type.Add(new MessageType(ChanConfigList.Ident, ChanConfigList.Type));
			type.Add(new MessageType(DOP.Ident, DOP.Type));
			type.Add(new MessageType(ElevationCutoff.Ident, ElevationCutoff.Type));
			type.Add(new MessageType(GGAQuality.Ident,  GGAQuality.Type));
			type.Add(new MessageType(GloAlmanac.Ident, GloAlmanac.Type));
			type.Add(new MessageType(GloEphem.Ident, GloEphem.Type));
			type.Add(new MessageType(GloRawEphem.Ident, GloRawEphem.Type));
			type.Add(new MessageType(GloRawAlmanac.Ident, GloRawAlmanac.Type));
			type.Add(new MessageType(GPSAlm.Ident, GPSAlm.Type));
			type.Add(new MessageType(GPSEphem.Ident, GPSEphem.Type));
			type.Add(new MessageType(GPSRawEphem.Ident, GPSRawEphem.Type));
			type.Add(new MessageType(Heading.Ident, Heading.Type));
			type.Add(new MessageType(HeadingOffset.Ident, HeadingOffset.Type));
			type.Add(new MessageType(IonUtc.Ident, IonUtc.Type));
			type.Add(new MessageType(LogList.Ident, LogList.Type) );
			type.Add(new MessageType(NMEAFORMAT.Ident, NMEAFORMAT.Type));
			type.Add(new MessageType(PPPControl.Ident, PPPControl.Type));
			type.Add(new MessageType(PPPELEVMASK.Ident, PPPELEVMASK.Type));
			type.Add(new MessageType(PPPPOS.Ident, PPPPOS.Type));
			type.Add(new MessageType(PPSControl.Ident, PPSControl.Type));
			type.Add(new MessageType(PSRELEVMASK.Ident, PSRELEVMASK.Type));
			type.Add(new MessageType(PSRPOS.Ident, PSRPOS.Type));
			// These entries use literal names instead of a Type field; TrackStat's ident is
			// registered under "Raw", so a name lookup for it must use "Raw".
			type.Add(new MessageType(Range.Ident, "Range"));
			type.Add(new MessageType(RangeCmp.Ident, "RangeCmp"));
			type.Add(new MessageType(RangeCmp2.Ident, "RangeCmp2"));
			type.Add(new MessageType(RawAlm.Ident, RawAlm.Type));
			type.Add(new MessageType(RxVersion.Ident, RxVersion.Type));
			type.Add(new MessageType(RxTime.Ident, RxTime.Type));
			type.Add(new MessageType(SBASControl.Ident, SBASControl.Type));
			type.Add(new MessageType(SERIALCFG.Ident, SERIALCFG.Type));
			type.Add(new MessageType(TrackStat.Ident, "Raw"));
			type.Add(new MessageType(ValidModel.Ident, ValidModel.Type));
			type.Add(new MessageType(LorlerixBestSolution.Ident, LorlerixBestSolution.Type));
			type.Add(new MessageType(LorlerixSolutions.Ident, LorlerixSolutions.Type));
			type.Add(new MessageType(LorlerixTrackStat.Ident, LorlerixTrackStat.Type));
		}
		
		
		public int Count { get { return type.Count; } }
		public MessageType this[int i] { get{return type[i]; } }

		/// <summary>
		/// Returns -1 when no entry has the name; the comparison is exact and case-sensitive.
		/// </summary>
		public int Find(string name)
		{
			int siz = type.Count;
			for (int i=0; i<siz; i++)
			{
				if (type[i].Name == name)
				{
					return i;
				}
			}	
			return -1;
		}
		
		/// <summary>
		/// Unlike the name lookup, an unmatched ident returns index 0, the Unknown entry, so a miss
		/// looks the same as a match on Unknown; -1 comes only from an empty list, which the
		/// constructor never leaves.
		/// </summary>
		public int Find(int id)				
		{
			int siz = type.Count;
			for (int i=0; i<siz; i++)
			{
				if (type[i].Ident == id)
				{
					return i;
				}
			}
			return type.Count > 0 ? 0 : -1;
		}
	}
}
