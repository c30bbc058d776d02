using System;
using System.Collections.Generic;

namespace IXMETRA.AppDefn
{
    //----------IOBase------------
    // Helper class for Node<T>.IOX, a parent connection node object

    //----------InputXX-----------
    // parent class for inputs with / without conversion

    //---------OutputX------------
    // Public Connect / Break members for an output node

    //---------InputX--------------
    // Public Connect / Break members for an input node

    //--------IOX------------
    // Public Connect / Break member for a dual connection node


    public class Node<T>:INode
    {
        /// <summary>
        /// Gives the nested Input/Output/IO handles access to their owning node, so the public
        /// ConnectTo/BreakFrom calls work on the parent nodes.
        /// </summary>
        public class IOBase
        {
            private Node<T> parent;        // access to class state

            //parent access methods
            protected IOBase( Node<T> _parent )
            {
                parent = _parent;
            }

            protected void Init( Node<T> node )
            {
                parent = node;
            } // Init
            // Input between parent and this
            protected void InputAdd( IOBase _base )
            {
                parent.ReceivesFrom( _base.parent );
            } // InputAdd

            // Output between parent and this
            protected void OutputAdd( IOBase _base )
            {
                parent.SendsTo( _base.parent );
            } // OutputAdd

            // Dual input/output between parent and this
            protected void IOAdd( IOBase _base )
            {
                parent.DualConnect(_base.parent);
            } // IOAdd

            // Remove base from connections (bidirectional)
            protected void Remove( IOBase _base )
            {
                parent.BreakConnect( _base.parent );
            } // Remove
        } // IOBase

        
        /// <summary>
        /// Common base so an OutputX can connect to any input handle, including InputX.
        /// </summary>
        public class InputXX:IOBase
        {
            public InputXX( Node<T> parent )
                : base( parent )
            {
            }
        } // InputXX

        public class OutputX:IOBase
        {
            public OutputX( Node<T> parent )
                : base( parent )
            {
            }

            /// <summary>
            /// The link is made from this side, so the Input-only guard in SendsTo applies to this
            /// node's mode.
            /// </summary>
            public void ConnectTo( InputXX toAdd )
            {
                OutputAdd( toAdd );
            }

            public void BreakFrom( InputXX toTake )
            {
                Remove( toTake );
            } // BreakFrom
        } // OutputX
        
        public class InputX:InputXX
        {
            public InputX( Node<T> parent )
                : base( parent )
            {
            }

            /// <summary>
            /// The link is made from this side, so the Output-only guard in ReceivesFrom applies to
            /// this node's mode.
            /// </summary>
            public void ConnectTo( OutputX toAdd )
            {
                InputAdd( toAdd );
            }

            public void BreakFrom( OutputX toTake )
            {
                Remove( toTake );
            } // BreakFrom
        } // InputX

        /// <summary>
        /// Both nodes' delegates are wired, but only the calling node's mode is checked in
        /// DualConnect.
        /// </summary>
        public class IOX:IOBase
        {
            public IOX( Node<T> parent )
                : base( parent )
            {
            }

            public void ConnectTo( IOX toAdd )
            {
                IOAdd( toAdd );
            }

            public void BreakFrom( IOX toTake )
            {
                Remove( toTake );
            } // BreakFrom
        } // IOX
        
        
        //-------------- Node<T> --------

        // class state
        private NodeMode mode;          // input, output, i/o
        private IComponent host;        // object companion (IControl)
        private Callback<T> toReceive;  // method to call for input receive
        private Callback<T> local;      // to call onReceive
        private Callback<T> output;     // for all outputs from this node
        private Connection.Set connections; // for all connected nodes

        private InputX _in;         // parent access for node in
        private OutputX _out;       // " " for node out
        private IOX io;             //   " " for node io

        public Node( NodeMode _mode, IComponent _host )
        {
            mode = _mode;
            host = _host;

            _in = new InputX( this );   // make parent access for input
            _out = new OutputX( this ); // .. for output
            io = new IOX( this );       //  .. for bidirectional

            // The delegate is stored once so the same instance can be added to and removed from
            // other nodes' output chains; a new delegate per call would not be found by the
            // removal in BreakConnect.
            toReceive = new Callback<T>( OnReceive );

            connections = new Connection.Set();
        } // Constructor

        public virtual NodeMode Mode{ get{ return mode; } }
        public virtual Type BaseType{ get{ return typeof( T ); } }

        public virtual int NmrConnection { get{ return connections.NmrConnection; } }

        public virtual IConnection GetConnection( int i )
        {
            return connections[i];
        } // GetConnection

        public event Callback<T> Internal { add{ local += value; }
            remove{ local -= value; }
        } // Internal


        public InputX Input{ get{ return _in; } }
        public OutputX Output{ get{ return _out; } }
        public IOX IO { get{ return io; } }

        public void SetReceiveAction( Callback<T> onChange )
        {
            local += onChange;
        } // SetReceiveAction


        /// <summary>
        /// Invokes every connected receiver, each of which then runs its own node's local handlers.
        /// Nothing is sent when there are no connections.
        /// </summary>
        public void Send( T t )
        {
            OnSend( t );
        } // Send

        public void SendObject( object obj )
        {} // For interface wire<T> compatibility

        // Unidirection input from parameter
        public void ReceivesFrom( Node<T> fromNode )
        {
            // Silently ignored for output-only nodes, with no bookkeeping changed on either side.
            if (mode == NodeMode.Output) return;
            // Each call adds the delegate again. Linking the same pair twice makes every send
            // arrive twice, while the connection set still shows one entry.
            fromNode.output += toReceive;
            connections.Update( fromNode, NodeMode.Input );
            // Both sides record the link, mirrored, so either node can enumerate it.
            fromNode.connections.Update( this, NodeMode.Output );
        } // ReceviesFrom

        // Unidirectional output to parameter
        public void SendsTo( Node<T> toNode )
        {
            if (mode == NodeMode.Input) return;
            output += toNode.toReceive;
            connections.Update( toNode, NodeMode.Output );
            toNode.connections.Update( this, NodeMode.Input );
        } // SendsTo
        
        // Bidirectional connections
        public void DualConnect( Node<T> node )
        {
            // Only this node must be InOut; the other node's mode is not checked.
            if (mode != NodeMode.InOut) return;
            node.output += toReceive;
            output += node.toReceive;
            connections.Update( node, NodeMode.InOut );
            node.connections.Update( this, NodeMode.InOut );
        }

        // Break any connections
        public void BreakConnect( Node<T> node )
        {
            node.output -= toReceive;
            output -= node.toReceive;
            connections.Remove( node );
            node.connections.Remove( this );
        } // BreakConnect



        private void OnSend( T t )
        {
            if (output != null) output( t );
        } // OnSend

        private void OnReceive( T t )
        {
            if (local != null) local( t );
        } // OnReceive
    } // Node
}
