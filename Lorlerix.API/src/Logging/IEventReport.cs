/*
 * One logged event: description, time, type, source and related strings, plus config-change or
 * subsystem-error details; EventType lists the kinds.
 */
using System;
using IXMETRA;

namespace Lorlerix.API.Logging
{
    public enum EventType
    {

        Warning,
        WarningAck,
        Alarm,
        AlarmAck,
        Good,
        ConfigChange,
        Update,
        Information,
        Exception,
        // Names used by 005, 012, 013 and 014.
        Error,
        Fatal,
        Status,
        Run,
        Success,
        Minor,
        Major,
        Default,
        Cleared,
        NotSet,
        Unknown,
        SentDeviceMessage,
        Info = Information

    }

    public interface IEventReport : IFlattenable
    {

        string Desc { get; }
        DateTime When { get; }
        EventType Type { get; }
        string Source { get; }
        string Param { get; }
        string App { get; }
        string Tag { get; }
        IConfigChange ConfigChange { get; }
        ISubsystemError SubsystemError { get; }

    }

}
