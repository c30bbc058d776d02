namespace IXMETRA.IO
{
	/// <summary>
	/// A class that reads from a given file, like an open device, and sends the interesting bytes
	/// </summary>
	public class ALFReaderDevice : Device
	{
		/// <summary>
		/// Construct the device
		/// </summary>
		/// <param name="_reader"></param>
		/// <param name="_handle"></param>
		public ALFReaderDevice(ALFReader _reader, int _handle)
		{
			// Data is pushed by the shared ALFReader through the per-handle event rather than
			// pulled in Cycle.
			reader = _reader;
			handle = _handle;
			// The handler stays subscribed for the reader's lifetime; nothing here removes it.
			reader.ByteData[handle] += new BytesHandler(ReceiveFromReader);
		}

		/// <summary>
		/// Cannot send bytes through this device
		/// </summary>
		/// <param name="bytes"></param>
		public override void SendBytes(Bytes bytes)
		{
			// can't send stuff over file reader
		}

		/// <summary>
		/// This is dealt with by the reader host - nothing to do
		/// </summary>
		public override void Cycle()
		{
		}

		/// <summary>
		/// Handle an incoming byte set, send it up
		/// </summary>
		/// <param name="bytes"></param>
		public void ReceiveFromReader(Bytes bytes)
		{
			// Forwards each batch straight to the host without buffering.
			ReceiveBytes(bytes);
		}

		/// <summary>
		/// Is open?
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				// Data arrives whenever the reader pushes it, so the device counts as open.
				return true;
			}
		}

		/// <summary>
		/// file reader
		/// </summary>
		private ALFReader reader;
		private int handle;
	}
}
