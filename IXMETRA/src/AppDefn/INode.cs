using System;

namespace IXMETRA.AppDefn
{

/// <summary>
/// Description of INode.
/// </summary>
public interface INode
{
    //// Query Node mode
    NodeMode Mode { get;}

    //// get the base type: normally type IO Output
    Type BaseType { get;}

    //// the number of connections: buildup of connections
    int NmrConnection { get;}

    //// fetch a connection
    IConnection GetConnection(int i);

}
}
