namespace IXMETRA.AppDefn
{

/// <summary>
/// Direction of a node.
/// </summary>
public enum NodeMode
{
    Input,
    Output,
    /// <summary>
    /// InOut marks a node used in both directions.
    /// </summary>
    InOut,
    /// <summary>
    /// An input whose data is handed to the receive action as it arrives, not in Cycle.
    /// </summary>
    BufferPassive,
    BothFlow = InOut,
    OutputOnly = Output,
    Receive = Input
}

}
