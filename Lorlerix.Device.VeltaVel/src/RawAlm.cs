using System;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel {
	/// <summary>
	/// Welterex RawAlm messages.
	/// </summary>
	public class RawAlm : GPSInfo, IWelterexInfo {

		/// <summary>
		/// Raw almanac block.
		/// </summary>
		public struct sRawAlmSV {
			private List<string> body;
			public ushort id;
			public byte[] pageData;

			public void Reset() {
				body = new List<string>();

				body.Clear();
				id = 0;
				pageData = new byte[30];
			}

			public bool SetFrom(OrderedBinaryReader reader) {

				Reset();
				try {
					id = reader.ReadUShort();
					for (int index = 0; index < 30; index++)
						pageData[index] = reader.ReadByte();
				}
				catch (Exception) {
					return false;
				}

				return true;
			}
		}

		public class SV {
			public sRawAlmSV local;

			public SV() {
			}

			public virtual bool SetFrom(OrderedBinaryReader reader) {
				try {
					if (!local.SetFrom(reader))
						return false;
				}
				catch (Exception) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Type.
		/// </summary>
		public static string Type = "RawAlm";
		/// <summary>
		/// Identifier.
		/// </summary>
		public static int Ident = 74;

		/// <summary>
		/// Query a position message.
		/// </summary>
		public static Message Query = new Message(Type, true);

		private uint wnc;
		private uint tow;
		private uint subf;

		private GPSTime toi;
		private bool isValid;

		private List<SV> sv;

		private IAlmanacGPSSVSet svs;
		private int idx;

		// Public Methods

		public RawAlm()
			: base(Ident, Type, Type) {
			sv = new List<SV>();
			Zero();
		}

		public void Zero() {
			subf = 0;
			isValid = false;
			sv.Clear();
			idx = 0;
		}

		public virtual bool SetFrom(Message message) {

			Zero();

			if (message.IsQuery)
				return false;
			if (message.GetType() != Type)
				return false;

			bool ok = true;
			try {
				OrderedBinaryReader reader = message.Reader;

				When = message.When;
				// Week, time of week and subframe count are read from the message body itself, not
				// from the header as the range messages do.
				wnc = reader.ReadULong();
				tow = reader.ReadULong();
				subf = reader.ReadULong();

				// subf gives the number of 32-byte pages that follow (2-byte id plus 30 data
				// bytes).
				for (uint num = 0; num < subf; num++) {

					SV local = new SV();
					if (local.SetFrom(reader))
						sv.Add(local);
					else {
						Zero();
						return false;
					}
				}
			}
			catch (Exception) {
				ok = false;
			}

			if (!ok)
				Zero();

			return ok;
		}

		/// <summary>
		/// Extract methods.
		/// </summary>
		public bool Extract(AlmanacGPSSV alm) {

			byte[] page = new byte[8];

			// Bytes 2..9 of the page are copied, and the first two of these are read as the PRN.
			Buffer.BlockCopy(sv[idx].local.pageData, 2, page, 0, 8);

			PRN prn = new PRN(BitConverter.ToInt16(page, 0)); // PRN not SV_ID
			alm.PRN = prn;

			// Only the PRN is decoded; every orbital term is zeroed.
			alm.ToA = GPSTime.Zero;
			alm.ToI = GPSTime.Zero;
			alm.Health = 0;
			alm.Eccent = 0.0;
			alm.I0 = SAngle.Zero;
			alm.OmegaDot = SAngle.Zero;
			alm.RootA = 0.0;
			alm.Omega0 = SAngle.Zero;
			alm.Omega = SAngle.Zero;
			alm.M0 = SAngle.Zero;
			alm.Af0 = 0.0;
			alm.Af1 = 0.0;

			// idx moves the cursor to the next page, so calls must follow record order; it is
			// reset by Zero and GetGPSAlmanac, and one call too many indexes past the list.
			idx++;

			return true;
		}

		/// <summary>
		/// IGPSInfo methods.
		/// </summary>
		public IAlmanacGPSSVSet GetGPSAlmanac() {

			svs = new AlmanacGPSSVSet();
			idx = 0;
			foreach (SV s in sv) {
				AlmanacGPSSV alm = new AlmanacGPSSV();
				// One Extract per page keeps idx in step with the loop, provided idx starts at
				// zero.
				Extract(alm);
				((List<IAlmanacGPSSV>)svs.SVs).Add(alm);
			}
			return svs;
		}
	}
}
