using System.Net;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Class for single geneal information.
    /// </summary>
    public class StdConnectivity : IConnectivity
    {
        private string host;
        private int configPort;
        private int primaryDataPort;
        private int secondaryDataPort;

        /// <summary>
        /// Default constructor
        /// </summary>
        public StdConnectivity()
        {
            // The default host is this machine's own name from DNS, and every port is zero.
            this.host = Dns.GetHostName();
            this.configPort = 0;
            this.primaryDataPort = 0;
            this.secondaryDataPort = 0;
        }

        /// <summary>
        /// Constructor with host and port
        /// </summary>
        public StdConnectivity(string host, int configPort)
        {
            // The data ports are not set here and stay at their default of zero.
            this.host = host;
            this.configPort = configPort;
        }

        /// <summary>
        /// Constructor with host and port
        /// </summary>
        public StdConnectivity(string host, int configPort, int primaryDataPort, int secondaryDataPort)
            : this(host, configPort)
        {
            this.primaryDataPort = primaryDataPort;
            this.secondaryDataPort = secondaryDataPort;
        }


        /// <summary>
        /// Constructor with from other
        /// </summary>
        public StdConnectivity(IConnectivity copyFrom)
        {
            // A null source throws here; the values are copied, so later changes to the source do
            // not affect this object.
            this.host = copyFrom.Host;
            this.configPort = copyFrom.ConfigPort;
            this.primaryDataPort = copyFrom.PrimaryDataPort;
            this.secondaryDataPort = copyFrom.SecondaryDataPort;
        }

        #region IConnectivity Members
        /// <summary>
        /// <para>The host as a string.</para>
        /// </summary>
        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        /// <summary>
        /// <para>The configPort as an int.</para>
        /// </summary>
        public int ConfigPort
        {
            get
            {
                return configPort;
            }
            set
            {
                configPort = value;
            }
        }

        /// <summary>
        /// <para>The primaryDataPort as an int.</para>
        /// </summary>
        public int PrimaryDataPort
        {
            get
            {
                return primaryDataPort;
            }
            set
            {
                primaryDataPort = value;
            }
        }

        /// <summary>
        /// <para>The secondaryDataPort as an int.</para>
        /// </summary>
        public int SecondaryDataPort
        {
            get
            {
                return secondaryDataPort;
            }
            set
            {
                secondaryDataPort = value;
            }
        }
        #endregion

        /// <summary>
        /// For example, host "rx" with ports 3001, 3002 and 3003 gives "Host=rx -
        /// C=3001/P=3002/S=3003".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Host={0} - C={1}/P={2}/S={3}",
                this.host, this.configPort, this.primaryDataPort, this.secondaryDataPort);
        }
    }
}
