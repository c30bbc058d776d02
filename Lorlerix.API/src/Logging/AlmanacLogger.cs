/*
 * Keeps the encoded form of the current almanac as this logger's static data and raises
 * StaticDataChanged each time an almanac is assigned. The data and component type tags are fixed
 * to the almanac types.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.Logging
{
    public class AlmanacLogger : ILogger
    {
        public AlmanacLogger()
        {
            // The same Bytes instance is kept for the logger's lifetime, and its contents are
            // replaced in place. A reference taken from StaticData therefore always shows the
            // latest encoding.
            staticBytes = new Bytes();
        }

        public IAlmanac Almanac
        {
            get { return almanac; }
            set
            {
                // Every assignment re-encodes and notifies, even when the value is the same object
                // or null.
                almanac = value;
                OnAlmanacChanged(this, EventArgs.Empty);
            }
        }

        public ALFStream.Type DataType { get { return ALFStream.AlmanacDataType; } }
        public ALFStream.Type CompType { get { return ALFStream.AlmanacDeviceType; } }

        public Bytes StaticData { get { return staticBytes; } }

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

        public void OnAlmanacChanged(object sender, EventArgs args)
        {
            // A null almanac empties the buffer, so no stale encoding remains after the almanac is
            // cleared.
            if (almanac == null)
                staticBytes.Empty();
            else
                staticBytes.Copy(almanac.Encode());
            EventHandler handler = staticChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private IAlmanac almanac;
        private Bytes staticBytes;
        private EventHandler staticChanged;
        private BytesHandler bytesOut;
    }
}
