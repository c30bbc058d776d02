namespace Lorlerix.API.Logging{
	/// <summary>
	/// The values are implicit: InitRequest 0, InitData 1, StayAlive 2.
	/// </summary>
	public enum RemoteLoggerSetMessageType{
		InitRequest,	//Not used
		InitData,		//Not Used
		StayAlive		//Passed through the LoggerSet.  The LoggerSet can do nothing with any messages.
						//Each logger must respond.
	}
}
