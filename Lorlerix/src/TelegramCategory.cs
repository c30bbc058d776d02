namespace Lorlerix
{
	/// <summary>
	/// Values for the first header byte, which selects the service category.
	/// </summary>
	public class TelegramCategory
	{
		/// <summary>
		/// Telegram category ControlTelegram
		/// </summary>
		public const sbyte ControlTelegram = 1 ;
		/// <summary>
		/// Telegram category CMTelegram
		/// </summary>
		public const sbyte CMTelegram = 2 ;
		/// <summary>
		/// Telegram category VerifixTelegram
		/// </summary>
		public const sbyte VerifixTelegram = 3 ;
		/// <summary>
		/// Telegram category LBandTelegram
		/// </summary>
		public const sbyte LBandTelegram = 4 ;
		/// <summary>
		/// Telegram category GNSSTelegram
		/// </summary>
		public const sbyte GNSSTelegram = 5 ;
		/// <summary>
		/// Telegram category MFTelegram
		/// </summary>
		public const sbyte MFTelegram = 6 ;
		/// <summary>
		/// Telegram category UHFTelegram
		/// </summary>
		public const sbyte UHFTelegram = 7 ;
		/// <summary>
		/// Telegram category RouterTelegram
		/// </summary>
		public const sbyte RouterTelegram = 8 ;
		/// <summary>
		/// Telegram category EventLoggerTelegram
		/// </summary>
		public const sbyte EventLoggerTelegram = 9 ;
		/// <summary>
		/// Telegram category DataLoggerTelegram
		/// </summary>
		public const sbyte DataLoggerTelegram = 10 ;
		/// <summary>
		/// Telegram category EventTelegram
		/// </summary>
		public const sbyte EventTelegram = 11 ;
		/// <summary>
		/// Telegram category CardManagerTelegram
		/// </summary>
		public const sbyte CardManagerTelegram = 12 ;
		/// <summary>
		/// Telegram category CrossServiceTelegram
		/// </summary>
		public const sbyte CrossServiceTelegram = 13 ;
		/// <summary>
		/// Telegram category RTCMTelegram
		/// </summary>
		public const sbyte RTCMTelegram = 14 ;
		/// <summary>
		/// Telegram category ServiceServerTelegram
		/// </summary>
		public const sbyte ServiceServerTelegram = 15 ;
		/// <summary>
		/// Telegram category HardwareSpecificTelegram
		/// </summary>
		public const sbyte HardwareSpecificTelegram = 16 ;
		/// <summary>
		/// Telegram category AsteRxTelegram
		/// </summary>
		public const sbyte AsteRxTelegram = 17 ;
	}
}
