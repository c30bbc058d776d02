/*
 * One NMEA message on a port: whether it is supported and enabled, with the config form making
 * IsEnabled settable and flattenable.
 */
using System;
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{

    public interface IMessageSupport
    {

        string Name { get; }
        bool IsSupported { get; }
        bool IsEnabled { get; }
        /// <summary>
        /// IsEnabledChanged uses the standard EventHandler rather than a DataUpdateHandler.
        /// </summary>
        event EventHandler IsEnabledChanged;

    }

    public interface IMessageSupportConfig : IMessageSupport, IFlattenable
    {
        new bool IsEnabled { get; set; }
    }

}
