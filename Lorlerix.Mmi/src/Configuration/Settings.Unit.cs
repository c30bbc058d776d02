namespace Lorlerix.Mmi.Configuration
{
    /// <summary>
    /// Unit settings of the administration password and of the Router's control port.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// The administration password. While none is set, the Administration mode stays closed.
        /// </summary>
        private string adminPassword;

        private string routerControlHost = "localhost";
        private int routerControlPort = 6060;

        public string AdminPassword
        {
            get { return adminPassword; }
            set
            {
                adminPassword = value;
                PropertyUpdated();
            }
        }

        public string RouterControlHost
        {
            get { return routerControlHost; }
            set
            {
                routerControlHost = value;
                PropertyUpdated();
            }
        }

        public int RouterControlPort
        {
            get { return routerControlPort; }
            set
            {
                routerControlPort = value;
                PropertyUpdated();
            }
        }
    }
}
