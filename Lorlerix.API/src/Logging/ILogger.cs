using System;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{

    /// <summary>
    /// Logged data: a static block with its change event, and a live byte stream.
    /// </summary>
    public interface ILogger
    {

        ALFStream.Type DataType { get; }
        ALFStream.Type CompType { get; }

        Bytes StaticData { get; }
        event EventHandler StaticDataChanged;

        event BytesHandler LiveStream;

    }

    /// <summary>
    /// The loggers of one device, by index.
    /// </summary>
    public interface ILoggerSet : IXMETRA.IArray<ILogger> { }

}
