/*
 * Holds one serial port's settings as plain fields behind get/set properties. Apart from Number,
 * every value is kept as text and is never checked or converted. ToString joins them into one
 * display line.
 */
namespace Lorlerix.Mmi
{
    public class ComPort
    {
        private int number;
        private string name;
        private string baudrate;
        private string databits;
        private string stopbits;
        private string parity;
        private string socket;
        private string moduleSocket;
        private string protocol;

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Baudrate
        {
            get { return baudrate; }
            set { baudrate = value; }
        }

        public string Databits
        {
            get { return databits; }
            set { databits = value; }
        }

        public string Stopbits
        {
            get { return stopbits; }
            set { stopbits = value; }
        }

        public string Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        public string Socket
        {
            get { return socket; }
            set { socket = value; }
        }

        public string ModuleSocket
        {
            get { return moduleSocket; }
            set { moduleSocket = value; }
        }

        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// Name and Number run together, and the serial settings are split by slashes. For example,
        /// Name "COM", Number 2, Protocol "P", Baudrate "9600", Databits "8", Stopbits "1", Parity
        /// "N", Socket "S1" and ModuleSocket "M1" give "COM2:P 9600/8/1/N -&gt; S1/M1". A null
        /// value formats as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}:{2} {3}/{4}/{5}/{6} -> {7}/{8}", Name, Number, Protocol, Baudrate, Databits, Stopbits, Parity, Socket, ModuleSocket);
        }
    }
}
