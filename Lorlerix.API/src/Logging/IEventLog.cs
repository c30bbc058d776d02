/*
 * Event log that takes reports through Add, exposes them by index and as a history, and raises
 * events for counter changes and for new events.
 */
using System;

namespace Lorlerix.API.Logging
{

    public interface IEventLog
    {

        void Add(IEventReport report);

        IEventHistory History { get; }

        int Counter { get; }
        int Count { get; }
        IEventReport this[int i] { get; }

        event EventHandler CounterChanged;

        event EventReportHandler NewEvent;
    }

    public delegate void EventReportHandler(IEventReport report);

}
