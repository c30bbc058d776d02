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
    InOut
}

}
