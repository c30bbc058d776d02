namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Host, port and logging switch for rebroadcasting input RTCM messages over sockets.
    /// </summary>
    public interface IRTCMSettings
    {
        // Port to rebroadcast RTCM messages that are input to this device
        // Using RTCPI sockets
        string      RTCMHost        { get; }
        int         RTCMPort        { get; }
        
        bool        RTCMLogging     { get; }
    }
}
