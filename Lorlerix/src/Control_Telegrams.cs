using Thrift.Protocol;
using Thrift.Transport;

namespace Lorlerix
{
	/// <summary>
	/// Values used in the second and third header bytes for control messages. Several constants
	/// share the same value across different headers.
	/// </summary>
	public class Control_Telegrams
	{
		/// <summary>
		/// A template value for sends and matching, meaning to ignore the field
		/// </summary>
		public const sbyte MatchAny = -128 ;
		/// <summary>
		/// Header for Telegram Control telegrams
		/// </summary>
		public const sbyte TelegramControl = 1 ;
		/// <summary>
		/// Subscribe to the telegram
		/// </summary>
		public const sbyte Subscribe = 0 ;
		/// <summary>
		/// Unsubscribe from the telegram
		/// </summary>
		public const sbyte Unsubscribe = 1 ;
		/// <summary>
		/// Request the telegram
		/// </summary>
		public const sbyte Poll = 2 ;
		/// <summary>
		/// Request for the telegram to stop
		/// </summary>
		public const sbyte StopPoll = 3 ;
		/// <summary>
		/// Request list of available telegrams
		/// </summary>
		public const sbyte AvailableTelegramsRequest = 4 ;
		/// <summary>
		/// Information about available telegrams in response to AvailableTelegramsRequest
		/// </summary>
		public const sbyte AvailableTelegramsResponse = 5 ;
		/// <summary>
		/// Header for Heartbeat telegrams
		/// </summary>
		public const sbyte Heartbeat = 2 ;
		/// <summary>
		/// Header for login telegrams
		/// </summary>
		public const sbyte LoginControl = 3 ;
		/// <summary>
		/// Send Receiver rudimentary login credentials
		/// </summary>
		public const sbyte Login = 0 ;
		/// <summary>
		/// Login response sent to client
		/// </summary>
		public const sbyte LoginResponse = 1 ;
	}
}
