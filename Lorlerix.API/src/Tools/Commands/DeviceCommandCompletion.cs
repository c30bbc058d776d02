namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// The return type specifies whether the action of invoking this delegate will
	/// change the state of the ErrorBox.
	/// 
	/// If true is returned, the state of the box up to the first great error (Error/Unknown) are taken
	/// as the indicator of what to do, otherwise no action is taken and we assume that the connection has been lost.
	/// </summary>
	public delegate bool DeviceCommandCompletion();
}
