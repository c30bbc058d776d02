/*
 * Parses a tracking status message into solution status, position type, elevation cutoff and
 * channel count, keeping the header week and time alongside. SetFrom clears state, rejects queries
 * and other types, then reads the four body fields; a failed read zeroes them again. Cutoff
 * exposes the parsed value.
 */
using System;

using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel {
	/// <summary>
	/// Welterex TrackStat messages.
	/// </summary>
	public class TrackStat : GPSRawInfo, IWelterexInfo {
		/// <summary>
		/// Type.
		/// </summary>
		public static string type = "TrackStat";
		/// <summary>
		/// Identifier.
		/// </summary>
		public static int Ident = 83;

		private int wnc;
		private TypeHolder<float> tow;

		private SolStatus solStat;
		private PosType posType;
		private TypeHolder<float> cutOff;
		private uint chans;
		private bool isValid;

		// Public Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public TrackStat()
			: base(type) {
			Zero();
		}

		/// <summary>
		/// wnc and tow are not reset here and keep the last header values.
		/// </summary>
		public void Zero() {
			solStat = SolStatus.unauthorized;
			posType = PosType.none;
			cutOff = 0.0f;
			chans = 0;
			isValid = false;
		}

		public virtual bool SetFrom(Message message) {

			Zero();

			if (message.IsQuery)
				return false;
			if (message.GetType() != "Raw")
				return false;

			bool ok = true;
			try {
				OrderedBinaryReader reader = message.Reader;

				When = message.When;
				wnc = message.wnc;
				tow = (float)message.tow;

				// Body fields are read in fixed order: status, position type, cutoff as a float,
				// then channel count.
				solStat = (SolStatus)reader.ReadULong();
				posType = (PosType)reader.ReadULong();
				cutOff = reader.ReadSingle();
				chans = reader.ReadULong();
			}
			catch (Exception) {
				ok = false;
			}

			if (!ok)
				Zero();

			return ok;
		}

		/// <summary>
		/// IGPSInfo methods.
		/// </summary>
		public double Cutoff {
			// Widens the stored float to double.
			get { return (float)cutOff; }
		}
	}
}
