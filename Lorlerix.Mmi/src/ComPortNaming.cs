using System;
using Lorlerix.API;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Names of the data streams that a front-panel COM port can carry.
    /// </summary>
    public static class ComPortNaming
    {
        /// <summary>
        /// The display name of the stream at the socket, as the routing file gives it; the socket
        /// number when the file does not name it.
        /// </summary>
        public static string GetPortLabel(int socket)
        {
            try
            {
                RoutingConfig routingConfig = IXMETRA.Utility.LoadFromXML<RoutingConfig>(Configuration.Settings.Instance.RoutingFilePath);
                DataSourceIOConfig source = routingConfig == null ? null : routingConfig.FindSource(socket);
                if (source != null && !string.IsNullOrEmpty(source.DisplayName))
                {
                    return source.DisplayName;
                }
            }
            catch (Exception)
            {
            }
            return socket.ToString();
        }
    }
}
