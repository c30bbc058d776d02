namespace IXMETRA.AppDefn
{
/// <summary>
/// Description of IComponent.
/// </summary>
public interface IComponent
{
  //// store the thread ID
  int ThreadID { get;}
  
  //// add and remove node to distribute or interface with all other components
  void AddINode(INode node);
  /// <summary>
  /// RemoveAllNodes clears every node that AddINode added.
  /// </summary>
  void RemoveNode(INode node);
  void RemoveAllNodes();
  
  //// execute a declaratively determined cycle.
  void Cycle();
}

}
