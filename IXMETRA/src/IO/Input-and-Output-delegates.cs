/*
 * Callback signatures for bytes, static data and timed input, and the stages of an open state.
 */
namespace IXMETRA.IO
{
public delegate void BytesHandler(Bytes bytes);
public delegate Bytes ALFStaticData();
public delegate void TimedInputHandler(TimedInput input);

public enum ComOpenState {
    Waiting,
    Opening,
    CompletedOpen,
    Open,
    Suspended
}

}
