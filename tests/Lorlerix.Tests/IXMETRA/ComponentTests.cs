/*
 * Checks node connections. An output node delivers to a connected input until the link is broken,
 * BothFlow and IO nodes deliver both ways, and a receive-only node delivers nothing even when
 * given a target.
 */
using System.Collections.Generic;
using IXMETRA.AppDefn;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Component nodes: what one component's node sends reaches the nodes connected to it.
    /// </summary>
    public class ComponentTests
    {
        [Fact]
        public void OutputNodeDeliversToConnectedInput()
        {
            Component source = new Component(1);
            Component sink = new Component(1);
            Node<string> output = source.AddOutputNode<string>();
            Node<string> input = sink.AddInputNode<string>();
            List<string> received = new List<string>();
            input.SetReceiveAction(received.Add);

            output.Output.ConnectTo(input.Input);
            output.Send("one");
            // After BreakFrom, "two" reaches no one, so received holds only "one". NmrNode counts
            // the single node added to source.
            output.Output.BreakFrom(input.Input);
            output.Send("two");

            Assert.Equal(new[] { "one" }, received);
            Assert.Equal(1, source.NmrNode);
        }

        [Fact]
        public void BothFlowNodesDeliverBothWays()
        {
            Component a = new Component(1);
            Component b = new Component(1);
            Node<int> left = a.AddNode<int>(NodeMode.BothFlow);
            Node<int> right = b.AddIONode<int>();
            int atLeft = 0, atRight = 0;
            left.SetReceiveAction(delegate(int v) { atLeft += v; });
            right.SetReceiveAction(delegate(int v) { atRight += v; });

            left.IO.ConnectTo(right.IO);
            left.Send(2);
            right.Send(5);

            // Each side receives only what the other sent: 5 at left, 2 at right.
            Assert.Equal(5, atLeft);
            Assert.Equal(2, atRight);
        }

        [Fact]
        public void InputOnlyNodeSendsNothing()
        {
            Component a = new Component(1);
            Node<int> receiveOnly = a.AddNode<int>(NodeMode.Receive);
            Node<int> other = a.AddInputNode<int>();
            int got = 0;
            other.SetReceiveAction(delegate(int v) { got += v; });

            // Despite SendsTo, a node created with NodeMode.Receive delivers nothing, so got stays
            // 0.
            receiveOnly.SendsTo(other);
            receiveOnly.Send(1);

            Assert.Equal(0, got);
        }
    }
}
