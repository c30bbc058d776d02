/*
 * A timestamped device message: raw Bytes content with a description string.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{

    public interface IMessage
    {

        string Description { get; }
        DateTime TimeStamp { get; }

        Bytes Content { get;  }

     }

}
