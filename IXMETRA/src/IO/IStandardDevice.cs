/*
 * A byte device with a liveness flag, settable parameters with a change event, and a bytes server.
 */
namespace IXMETRA.IO
{

// Standard Ethernet device

public interface IStandardDevice : IDevice
{
    bool          IsLive  { get; }

    StandardParam   Param { get; set; }
    event System.EventHandler ParamChanged;
    
    IBytesServer BytesServer { get; }
}

}
