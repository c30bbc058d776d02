/*
 * Models the output ports and the NMEA messages each can emit. IPort gives per-message support
 * flags by property, index or name, plus an output interval. IPorts holds the ports along with a
 * current one. The Config forms hide the same members with writable message and port configs.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.GNSSDevice
{

    /// <summary>
    /// A port is enumerable as IMessageSupport, so foreach walks its messages; fourteen messages
    /// also have named properties.
    /// </summary>
    public interface IPort : IEnumerable<IMessageSupport>
    {

        string Ident { get; }

        IMessageSupport GGA { get; }
        IMessageSupport GLL { get; }
        IMessageSupport VTG { get; }
        IMessageSupport SVG { get; }
        IMessageSupport GGADP { get; }
        IMessageSupport GNS { get; }
        IMessageSupport GRS { get; }
        IMessageSupport GSA { get; }
        IMessageSupport GST { get; }
        IMessageSupport GSV { get; }
        IMessageSupport MSS { get; }
        IMessageSupport RMC { get; }
        IMessageSupport ZDA { get; }
        IMessageSupport HDT { get; }

        /// <summary>
        /// Count and the indexer give positional access, while Find looks a message up by its name
        /// string.
        /// </summary>
        int Count { get; }
        IMessageSupport this[int index] { get; }

        IMessageSupport Find(string name);

        /// <summary>
        /// Interval is a string and settable even on the read-only IPort; Changed uses
        /// EventHandler.
        /// </summary>
        string Interval { get; set; }
        event EventHandler Changed;

    }

    /// <summary>
    /// IPortConfig inherits both IEnumerable&lt;IMessageSupport&gt; and
    /// IEnumerable&lt;IMessageSupportConfig&gt;, so a foreach straight over it can't choose an
    /// element type; use Configs for the writable items or cast to one IEnumerable.
    /// </summary>
    public interface IPortConfig : IPort, IEnumerable<IMessageSupport>, IEnumerable<IMessageSupportConfig>
    {

        new IMessageSupportConfig GGA { get; }
        new IMessageSupportConfig GLL { get; }
        new IMessageSupportConfig VTG { get; }
        new IMessageSupportConfig SVG { get; }
        new IMessageSupportConfig GGADP { get; }
        new IMessageSupportConfig GNS { get; }
        new IMessageSupportConfig GRS { get; }
        new IMessageSupportConfig GSA { get; }
        new IMessageSupportConfig GST { get; }
        new IMessageSupportConfig GSV { get; }
        new IMessageSupportConfig MSS { get; }
        new IMessageSupportConfig RMC { get; }
        new IMessageSupportConfig ZDA { get; }
        new IMessageSupportConfig HDT { get; }
        
        new IMessageSupportConfig this[int index] { get; }
        IEnumerable<IMessageSupportConfig> Configs { get; }
        new IMessageSupportConfig Find(string name);

    }

    /// <summary>
    /// Length counts the ports; Current is the selected port and is paired with CurrentChanged.
    /// </summary>
    public interface IPorts : IEnumerable<IPort>
    {

        int Length { get; }
        IPort this[int index] { get; }

        IPort Find(string name);

        IPort Current { get; }
        event EventHandler CurrentChanged;

    }

    /// <summary>
    /// Like IPortConfig, this inherits two IEnumerable element types, so iterate Configs or cast
    /// before a foreach.
    /// </summary>
    public interface IPortsConfig : IPorts, IEnumerable<IPort>, IEnumerable<IPortConfig>
    {

        int Length { get; }
        new IPortConfig this[int index] { get; }
        new IPortConfig Find(string name);
        /// <summary>
        /// Current stays typed IPort but gains a setter; the writable IPortConfig is reached
        /// through the indexer or Find.
        /// </summary>
        new IPort Current { get; set; }
        IEnumerable<IPortConfig> Configs { get; }
    
    }

}
