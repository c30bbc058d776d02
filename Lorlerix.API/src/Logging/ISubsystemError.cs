/*
 * An error from a subsystem: a type string, numeric code, message and time, with GetDescription
 * giving a text form.
 */
using System;
using IXMETRA;

namespace Lorlerix.API.Logging
{
    public interface ISubsystemError : IFlattenable
    {

        string Type { get; }
        int ErrorCode { get; }
        string Message { get; }
        DateTime TimeStamp { get; }

        string GetDescription();

    }
}
