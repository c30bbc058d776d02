/*
 * Connects a StandardDevice to a Bytes node. Bytes arriving on the node are forwarded to the
 * device. Bytes the device reports go first to the Receive delegate and then out through the node.
 * Cycle drives the device, and the device's parameters and open state are passed straight through.
 * Disposing the component closes the device.
 */
using System;
using IXMETRA.AppDefn;
using IXMETRA.IO;

namespace IXMETRA.AppDefn.IO
{
	public class IOComponent : Component
	{
		public BytesHandler Receive;

		public IOComponent(int threadID)
			: base(threadID)
		{
			bytesNode = AddIONode<Bytes>();
			bytesNode.SetReceiveAction(OnNodeBytesIn);
			device = new StandardDevice();
			device.OnBytes += OnDeviceBytesIn;
		}

		public override void Cycle()
		{
			device.Cycle();
		}

		public void SendBytes(Bytes bytes)
		{
			device.SendBytes(bytes);
		}

		public Bytes Send {
			set { SendBytes(value); }
		}

		public StandardParam Param {
			get { return device.Param; }
			set { device.Param = value; }
		}

		public StandardDevice Device {
			get { return device; }
		}

		public Node<Bytes> BytesIO {
			get { return bytesNode; }
		}

		private void OnNodeBytesIn(Bytes bytes)
		{
			if (bytes.Length > 0) device.SendBytes(bytes);
		}

		/// <summary>
		/// Receive sees every device callback, even an empty one, but only non-empty bytes are
		/// passed on to the node.
		/// </summary>
		private void OnDeviceBytesIn(Bytes bytes)
		{
			BytesHandler receive = Receive;
			if (receive != null) receive(bytes);

			if (bytes.Length > 0) bytesNode.Send(bytes);
		}

		public bool IsOpen { get { return device.IsOpen; } }

		public virtual event EventHandler IsOpenChanged {
			add { device.IsOpenChanged += value; }
			remove { device.IsOpenChanged -= value; }
		}

		protected override void Dispose(bool disposing)
		{
			// Get rid of managed resources
			if (disposing && device != null) {
				device.Close();
				device = null;
			}

			// Let the base class free its resources
			base.Dispose(disposing);
		}

		private Node<Bytes> bytesNode;
		private StandardDevice device;
	}
}
