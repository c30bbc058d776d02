/*
 * Holds one LBand message: an id, a type string returned by both InfoType and Description, a
 * Timer.Now stamp set at construction, and bytes whose setter stores a clone of the value given.
 */
using System;
using IXMETRA;
using IXMETRA.AppDefn;
namespace Lorlerix.API.CorrectionDevice
{
    using Lorlerix.API.Device;
    public class LBandInfo : ILBandMessage {
		public LBandInfo(int _ident, string _type) {
			ident = _ident;
			type = _type;
			TimeStamp = Timer.Now;
			content = new IXMETRA.IO.Bytes();
		}
		private int ident;
		public int InfoID { get { return ident; } }
		private string type;
		public string InfoType { get { return type; } }
		public string Description { get { return type; } }
		private IXMETRA.IO.Bytes content;
		public IXMETRA.IO.Bytes Content { 
			get { return content; } 
			set { content = value.Clone(); } 
		}
		public DateTime TimeStamp { get; set; }
	}
}
