using System.Xml.Serialization;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.NBFLogger
{
    /// <summary>
    /// One logged input: the TCP port its data is read from, its kind and the index of its data.
    /// </summary>
    public class InputConfig
    {
        private int port;
        private InputMode mode = InputMode.Ascii;
        private Index index = new Index(ALFStream.RTCMIOBaseIndex);

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public InputMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        [XmlIgnore]
        public Index Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}
