/*
 * Network endpoint of a device: a host with one configuration port and two data ports.
 */
namespace Lorlerix.API.Device
{
    public interface IConnectivity
    {

        string Host { get; }
        int ConfigPort { get; }
        int PrimaryDataPort { get; }
        int SecondaryDataPort { get; }

    }

}
