using System;

namespace Router
{
    /// <summary>
    /// Carries bytes received from a socket or a com port
    /// </summary>
    public class BytesEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bytes">Received bytes</param>
        public BytesEventArgs(Bytes bytes)
        {
            Bytes = bytes;
        }

        /// <summary>
        /// Received bytes
        /// </summary>
        public Bytes Bytes { get; private set; }
    }
}
