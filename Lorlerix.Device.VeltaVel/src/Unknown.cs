using System;

using IXMETRA.GNSS;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel {
	/// <summary>
	/// Welterex Unknown messages.
	/// </summary>
	public class Unknown : GPSInfo, IWelterexInfo {
		/// <summary>
		/// Type.
		/// </summary>
		public static string Type = "Unknown";
		/// <summary>
		/// Identifier.
		/// </summary>
		public static int Ident = 0;

		/// <summary>
		/// Query a position message.
		/// </summary>
		public static Message Query = new Message(Type, true);

		// Public Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public Unknown()
			: base(Ident, Type, Type) {
			Zero();
		}

		public void Zero() {

		}

		/// <summary>
		/// Always accepts the message and reads nothing from it, so every message is taken as
		/// handled.
		/// </summary>
		public virtual bool SetFrom(Message message) {

			return true;
		}
	}
}
