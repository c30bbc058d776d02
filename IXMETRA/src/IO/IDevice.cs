using System;

namespace IXMETRA.IO
{

/// <summary>
/// The members are meant to be used from the controlling thread.
/// </summary>
public interface IDevice : IDisposable
{
    //// Member functions: to be executed in controlling thread
    bool   IsOpen { get; }

    event  EventHandler IsOpenChanged;

    void   SendBytes(Bytes bytes);
    
    event BytesHandler OnBytes;
    event TimedInputHandler TimedInputReceived;
    
    /// <summary>
    /// Raised for bytes this device has sent, as opposed to OnBytes for bytes received.
    /// </summary>
    event BytesHandler OnSendBytes;
}

}
