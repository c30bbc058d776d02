namespace IXMETRA.AppDefn
{
/// <summary>
/// Description of IConnection.
/// </summary>
public interface IConnection
{
  /// <summary>
  /// The mode of the connection and the node at its far end.
  /// </summary>
  NodeMode Mode { get; }
  INode Remote { get; }
}
}
