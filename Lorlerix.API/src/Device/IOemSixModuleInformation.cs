/*
 * Adds a model name and the list of valid models, each with its own change event.
 */
using System.Collections.Generic;

namespace Lorlerix.API.Device
{
    public interface IOemSixModuleInformation : IModuleInformation
    {
        string Model { get; }
        event DataUpdateHandler ModelChanged;

        List<string> ValidModels { get; }
        event DataUpdateHandler ValidModelsChanged;

    }
}
