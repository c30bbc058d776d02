using System;
using System.Collections.Generic;

namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Base of the components of the node graph. A component owns its nodes (created by AddNode and
	/// its short forms) and is cycled by its owner on the thread whose ID it was given.
	/// </summary>
	public class Component : IComponent, IDisposable
	{
		private int threadID;
		private List<INode> nodes;
		private bool disposed;

		public Component(int _threadID)
		{
			threadID = _threadID;
			nodes = new List<INode>();
		}

		/// <summary>
		/// The ID of the thread (TimerThread) that cycles this component.
		/// </summary>
		public int ThreadID { get { return threadID; } }

		public int NmrNode { get { return nodes.Count; } }

		public INode GetNode(int i)
		{
			return nodes[i];
		}

		public void AddINode(INode node)
		{
			if (!nodes.Contains(node)) nodes.Add(node);
		}

		public void RemoveNode(INode node)
		{
			nodes.Remove(node);
		}

		public void RemoveAllNodes()
		{
			nodes.Clear();
		}

		/// <summary>
		/// Creates a node of this component with the given mode. Whatever reaches a node is handed
		/// to its receive action on the sender's thread as it arrives (BufferPassive included: the
		/// component need not be cycled for it).
		/// </summary>
		public Node<T> AddNode<T>(NodeMode mode)
		{
			Node<T> node = new Node<T>(mode, this);
			AddINode(node);
			return node;
		}

		public Node<T> AddIONode<T>()
		{
			return AddNode<T>(NodeMode.InOut);
		}

		public Node<T> AddInputNode<T>()
		{
			return AddNode<T>(NodeMode.Input);
		}

		public Node<T> AddOutputNode<T>()
		{
			return AddNode<T>(NodeMode.Output);
		}

		/// <summary>
		/// One step of the component's work; called by its owner on the component's thread.
		/// </summary>
		public virtual void Cycle()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;
			disposed = true;
			if (disposing) RemoveAllNodes();
		}
	}
}
