namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Message Types for IRemotePPSParam Communications
    /// </summary>
    public enum RemotePPSParamMessageType
	{
		/// <summary>
		/// The later members take implicit values: RequestInit 1, DataUpdate 2, UpdateMethodCall 3.
		/// </summary>
		Init = 0,				//PPSParam initialized		For the RemotePPSParam.IDEnable() to know which updates go to which display
		RequestInit,			//Not used
		DataUpdate,				//Data updated
		UpdateMethodCall		//Method calls
	}
}
