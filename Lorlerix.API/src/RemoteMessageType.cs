namespace IXMETRA.Device
{
    /// <summary>
    /// Telegram ids of the remote demodulator link: the target and the two kinds sent to it
    /// (the ids DemodulatorStub and its watchdog listen on).
    /// </summary>
    public enum RemoteMessageType
    {
        TargetDemod = 0x42,
        RoB = 0x55,
        RoCd = 0x33
    }
}

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// First telegram id of the logger set link (LoggerSetProxy and LoggerSetStub). LoggerSetStub
    /// gives it to its logger stubs, whose proxies listen on FullLoggerStub.OneID, so it is that id.
    /// </summary>
    public enum SocketIdMessageType
    {
        Logging = FullLoggerStub.OneID
    }
}

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Second telegram id of the correction device watchdog (CorrectionDeviceProxy listens on 0x42, 0x33).
    /// </summary>
    public enum WatchDogStubMessageType
    {
        Heartbeat = 0x33
    }
}
