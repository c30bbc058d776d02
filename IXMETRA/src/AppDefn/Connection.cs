/*
 * Records one link from a node to a remote node together with its direction mode. The nested Set
 * keeps a list of these links with at most one entry per remote node. Update changes the mode of
 * an existing entry or appends a new one, and Remove deletes the entry. Every lookup is a linear
 * scan through FindNode.
 */
using System.Collections.Generic;

namespace IXMETRA.AppDefn
{
    public class Connection:IConnection
    {
        private NodeMode mode;
        /// <summary>
        /// Fixed at construction; only Mode can change later, which lets Set.Update redirect a link
        /// without replacing its entry.
        /// </summary>
        private INode remote;

        //-------------Constructors-----------
        public Connection( NodeMode _mode, INode _remote )
        {
            mode = _mode;
            remote = _remote;
        } // Constructors

        //------------ IConnection -----------
        public virtual NodeMode Mode
        {
            get{ return mode; }
            set{ mode = value; }
        }
        public virtual INode Remote
        {
            get{ return remote; }
        }

        //--------- Set ---------
        public class Set
        {
            private List<Connection> connections;

            public Set()
            {
                connections = new List<Connection>();
            }

            /// <summary>
            /// Does nothing when the node has no entry. Because Update never appends a second entry
            /// for the same node, one removal clears it.
            /// </summary>
            public void Remove( INode node )
            {
                int found = FindNode( node );
                if (found >= 0)
                {
                    connections.RemoveAt( found );
                }
            } // Remove

            /// <summary>
            /// If node is already listed, only its mode is overwritten; otherwise a new entry is
            /// appended. For example, Input followed by InOut for the same node leaves one entry
            /// with mode InOut.
            /// </summary>
            public void Update( INode node, NodeMode mode )
            {
                int found = FindNode( node );
                if (found >= 0)
                {
                    connections[ found ].Mode = mode;
                }
                else
                {
                    connections.Add( new Connection( mode, node ) );
                }
            } // Update

            public int NmrConnection { get{ return connections.Count; } }

            public Connection this[int i]{ get{ return connections[i]; } }

            /// <summary>
            /// Compares by reference, since operands typed as an interface use reference equality.
            /// Returns the first match, or -1 when the node is absent or the list is empty.
            /// </summary>
            public int FindNode( INode node )
            {
                for (int c = NmrConnection, i = 0; i < c; i++)
                {
                    if (connections[i].Remote == node)
                    {
                        return i;
                    }
                }
                return -1;
            } // FindNode
        } // Set
    } // Connection
}
