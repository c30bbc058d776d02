/*
 * Passes raw bytes through: each buffer given to LiveBytesInput goes straight to LiveStream
 * subscribers, and the static data stays an empty buffer. The type tags default to the IO types
 * but can be set through the constructor or the properties.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class IOLogger : ILogger
    {
        /// <summary>
        /// The parameterless form chains to the two-argument constructor with the IO tags.
        /// </summary>
        public IOLogger()
            : this(ALFStream.IODataType, ALFStream.IODeviceType)
        { }
        
        public IOLogger(ALFStream.Type dataType, ALFStream.Type compType)
        {
            staticBytes = new Bytes();
            this.dataType = dataType;
            this.compType = compType;
        }
        

        public ALFStream.Type DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public ALFStream.Type CompType
        {
            get { return compType; }
            set { compType = value; }
        }

        public Bytes StaticData { get { return staticBytes; } }

        /// <summary>
        /// Subscribers receive the caller's Bytes instance itself, not a copy.
        /// </summary>
        public void LiveBytesInput(Bytes bytes)
        {
            BytesHandler handler = bytesOut;
            if (handler != null)
                handler(bytes);
        }

        public event EventHandler StaticDataChanged
        {
            add { staticChanged += value; }
            remove { staticChanged -= value; }
        }

        public event BytesHandler LiveStream
        {
            add { bytesOut += value; }
            remove { bytesOut -= value; }
        }

        /// <summary>
        /// These initializers are overwritten by the constructor, which always assigns both tags.
        /// </summary>
        private ALFStream.Type dataType = ALFStream.IODataType;
        private ALFStream.Type compType = ALFStream.IODeviceType;
        private Bytes staticBytes;
        private EventHandler staticChanged;
        private BytesHandler bytesOut;
    }
}
