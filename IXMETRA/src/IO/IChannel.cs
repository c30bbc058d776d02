namespace IXMETRA.IO
{

/// <summary>
/// A two way channel of bytes.
/// </summary>
public interface IChannel
{
    /// <summary>
    /// SendFrom and SendTo carry bytes in the two directions; they are paired with the Output and
    /// Input events.
    /// </summary>
    void SendFrom(Bytes bytes);
    void SendTo  (Bytes bytes);

    event BytesHandler Output;
    event BytesHandler Input;
}

}
