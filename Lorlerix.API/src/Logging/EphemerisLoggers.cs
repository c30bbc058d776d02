/*
 * Holds the encoded form of one ephemeris value as a logger's static data and raises
 * StaticDataChanged on each assignment. GPSEphemLogger and GlonassEphemerisLogger differ only in
 * the data and component type tags they report.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// The IFlattenable constraint supplies the Encode call that fills the static data.
    /// </summary>
    public abstract class EphemerisLogger<EphemerisType> : ILogger
        where EphemerisType : IFlattenable
    {
        public EphemerisLogger()
        {
            // The static buffer is created once and then updated in place, so the StaticData
            // reference stays valid.
            staticBytes = new Bytes();
        }

        public EphemerisType Ephemeris
        {
            get { return ephem; }
            set
            {
                ephem = value;
                // Assigning the same value or null still re-encodes and raises StaticDataChanged.
                OnEphemerisChanged(this, EventArgs.Empty);
            }
        }

        public abstract ALFStream.Type DataType { get; }
        public abstract ALFStream.Type CompType { get; }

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

        public void OnEphemerisChanged(object sender, EventArgs args)
        {
            // When the ephemeris is null the buffer is emptied rather than left holding the
            // previous encoding. If EphemerisType is a value type, this comparison is always
            // false.
            if (ephem == null)
                staticBytes.Empty();
            else
                staticBytes.Copy(ephem.Encode());
            EventHandler handler = staticChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private EphemerisType ephem;
        private Bytes staticBytes;
        private EventHandler staticChanged;
        private BytesHandler bytesOut;
    }

    /// <summary>
    /// Only the two type tags are supplied here; storage, encoding and events come from the generic
    /// base.
    /// </summary>
    public class GPSEphemLogger : EphemerisLogger<IGPSEphemeris>
    {
        public override ALFStream.Type DataType { get { return ALFStream.GPSNavDataType; } }
        public override ALFStream.Type CompType { get { return ALFStream.GPSNavDeviceType; } }
    }

    public class GlonassEphemerisLogger : EphemerisLogger<IGlonassEphemeris>
    {
        public override ALFStream.Type DataType { get { return ALFStream.GloNavDataType; } }
        public override ALFStream.Type CompType { get { return ALFStream.GloNavDeviceType; } }
    }
}
