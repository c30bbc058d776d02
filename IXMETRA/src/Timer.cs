/*
 * Schedules event handlers per thread and runs them from a polling method, Cycle, which fires each
 * due event and then drops completed events and windows whose control handle was destroyed. Each
 * Timer records its owning thread. Calls made on that thread change the event list directly, while
 * other threads queue additions and removals under a lock for the next Cycle to merge. A static
 * map ties threads to timers for Current and FireASAP, and InitUITimer builds a timer whose Cycle
 * runs on each tick of a Windows Forms timer. All times come from a replaceable static time
 * source. Event holds one schedule, TimerEventArgs lets a handler change that schedule while it
 * runs, and WindowManager ties an event to a control's handle lifetime.
 */
namespace IXMETRA
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    public class Timer
    {
        /// <summary>
        /// Maps each registered thread to its timer. Register keeps the first timer for a thread
        /// and ignores later ones.
        /// </summary>
        private static Dictionary<Thread, Timer> all = new Dictionary<Thread, Timer>();
        private List<Event> events;
        private List<WindowManager> windows;
        /// <summary>
        /// threadAdd and threadRemove are filled by other threads and guarded by locking this
        /// timer; Cycle moves their contents into events.
        /// </summary>
        private List<Event> threadAdd;
        private List<EventHandler> threadRemove;
        /// <summary>
        /// Set to the creating thread and replaced by Register. AddEvent and RemoveEvent compare it
        /// with the calling thread to choose the direct or the queued path.
        /// </summary>
        private int threadID;
        /// <summary>
        /// Captured when the type is first used; the standard time source and StartTime both
        /// measure from it.
        /// </summary>
        private static DateTime RefTime = DateTime.UtcNow;
        private static StandardTimeSource StandardSource = new StandardTimeSource(RefTime);
        private static ITimeSource TimeSource = StandardSource;
        private static Timer ui;
        private static System.Windows.Forms.Timer wfTimer;

        public Timer()
        {
            this.events = new List<Event>();
            this.windows = new List<WindowManager>();
            this.threadAdd = new List<Event>();
            this.threadRemove = new List<EventHandler>();
            this.threadID = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Passes the wait as the period with a count of one, so the handler fires once, msWait
        /// after now.
        /// </summary>
        public void AddWait(int msWait, EventHandler handler)
        {
            this.AddRepeat(-1, msWait, 1, handler, null);
        }

        /// <summary>
        /// A negative period makes the event fire on every Cycle, and a count of -1 never reaches
        /// zero, so the handler runs until removed.
        /// </summary>
        public void AddCycle(EventHandler handler)
        {
            this.AddRepeat(-1, -1, -1, handler, null);
        }

        public void AddRepeat(int msPeriod, EventHandler handler)
        {
            this.AddRepeat(-1, msPeriod, -1, handler, null);
        }

        public void AddRepeat(int msWait, int msPeriod, EventHandler handler)
        {
            this.AddRepeat(msWait, msPeriod, -1, handler, null);
        }

        public void AddRepeat(int msWait, int msPeriod, int nCount, EventHandler handler)
        {
            this.AddRepeat(msWait, msPeriod, nCount, handler, null);
        }

        public void RepeatOnWindow(Control ctrl, int msPeriod, EventHandler handler)
        {
            this.AddRepeat(-1, msPeriod, -1, handler, ctrl);
        }

        public void AddRepeat(int msWait, int msPeriod, int nCount, EventHandler handler, Control ctrl)
        {
            this.AddRepeat(msWait, msPeriod, nCount, handler, ctrl, false);
        }

        /// <summary>
        /// With a control, the event is held by a WindowManager and enters the event list only once
        /// the control is visible or its handle is created.
        /// </summary>
        public void AddRepeat(int msWait, int msPeriod, int nCount, EventHandler handler, Control ctrl, bool isDialog)
        {
            Event newEvent = new Event(handler, msWait, msPeriod, nCount);
            if (ctrl != null)
            {
                this.windows.Add(new WindowManager(this, ctrl, newEvent));
            }
            else
            {
                this.AddEvent(newEvent);
            }
        }

        /// <summary>
        /// A period of -1 fires at the next Cycle, and a count of 1 ends the event there.
        /// </summary>
        public void FireNextCycle(EventHandler handler)
        {
            this.AddRepeat(-1, -1, 1, handler, null);
        }

        public void FireDialogNextCycle(EventHandler handler)
        {
            this.AddRepeat(-1, -1, 1, handler, null);
        }

        public void FireEvery(TimeSpan interval, EventHandler handler)
        {
            // Aligns the first firing to a multiple of the interval since midnight. With a
            // 15-minute interval at 10:07, d is 7 minutes, so the event first fires at 10:15, then
            // every 900000 ms with no count limit.
            int count = Number.ClosestInt(interval.TotalMilliseconds);
            DateTime now = Timer.Now;
            TimeSpan timeOfDay = now.TimeOfDay;
            double d = Number.Modulo(timeOfDay.TotalSeconds, interval.TotalSeconds);
            DateTime time = now - TimeSpan.FromSeconds(d);
            DateTime time2 = time + interval;
            this.AddEvent(new Event(handler, time2, -1, count));
        }

        public void FireASAP(EventHandler handler)
        {
            if (handler != null)
            {
                // Runs the handler at once when this is the timer registered for the calling
                // thread. Otherwise it is queued to run once on this timer's next Cycle.
                if (this.IsCurrent)
                {
                    handler(this, EventArgs.Empty);
                }
                else
                {
                    this.FireNextCycle(handler);
                }
            }
        }

        public bool IsCurrent
        {
            get
            {
                Timer current = Current;
                return ((current != null) && current.Equals(this));
            }
        }

        public void Remove(EventHandler handler)
        {
            this.RemoveEvent(handler);
        }

        public void SetToFireAfter(EventHandler handler, TimeSpan dt)
        {
            bool found = false;
            // Every event with this handler is rescheduled, and a finished one is re-armed for a
            // single firing. Only the owned list is searched, so an event still queued from
            // another thread is not found, and a new one-shot is added instead.
            foreach (Event event2 in this.events)
            {
                if (event2.Handler == handler)
                {
                    event2.FireAfter(dt);
                    found = true;
                }
            }
            if (!found)
            {
                this.AddWait((int)dt.TotalMilliseconds, handler);
            }
        }

        public void SetToFireAfter(EventHandler handler, int msWait)
        {
            this.SetToFireAfter(handler, TimeSpan.FromMilliseconds(msWait));
        }

        public void OnTick(object sender, EventArgs args)
        {
            this.Cycle();
        }

        public void Cycle()
        {
            // Queued cross-thread changes are merged first, so an event added from another thread
            // can fire in this same Cycle.
            this.TransferThreadedEvents();
            DateTime now = Now;
            List<Event> list = new List<Event>();
            // Due events are collected before any fires, so a handler that adds to events on this
            // thread does not change the list being enumerated. The new event is first checked on
            // the next Cycle.
            foreach (Event event2 in this.events)
            {
                if (event2.FireNow(now))
                {
                    list.Add(event2);
                }
            }
            foreach (Event event3 in list)
            {
                event3.Fire(this);
            }
            // Walks backwards so RemoveAt does not shift unvisited entries. Events whose count
            // reached zero, including terminated ones, leave the list here.
            for (int i = this.events.Count - 1; i >= 0; i--)
            {
                if (this.events[i].IsComplete)
                {
                    this.events.RemoveAt(i);
                }
            }
            for (int j = this.windows.Count - 1; j >= 0; j--)
            {
                if (this.windows[j].HasExpired)
                {
                    this.windows.RemoveAt(j);
                }
            }
        }

        /// <summary>
        /// Wraps the action and its arguments into a handler that runs once on the next Cycle.
        /// </summary>
        public void Call(ActionDelegate action)
        {
            this.FireNextCycle(Action.CreateHandler(action));
        }

        public void Call<T>(ActionDelegate1<T> action, T param)
        {
            this.FireNextCycle(Action.CreateHandler<T>(action, param));
        }

        public void Call<T, U>(ActionDelegate2<T, U> action, T param1, U param2)
        {
            this.FireNextCycle(Action.CreateHandler<T, U>(action, param1, param2));
        }

        private void TransferThreadedEvents()
        {
            Monitor.Enter(this);
            try
            {
                // Removals are applied before additions, and the pending additions are checked
                // first. So a handler added and then removed from another thread before this Cycle
                // never fires.
                int count = this.threadRemove.Count;
                if (count > 0)
                {
                    foreach (EventHandler handler in this.threadRemove)
                    {
                        if (!RemoveEventHandler(this.threadAdd, handler))
                        {
                            RemoveEventHandler(this.events, handler);
                        }
                    }
                    this.threadRemove.Clear();
                }
                if (this.threadAdd.Count > 0)
                {
                    this.events.AddRange(this.threadAdd);
                    this.threadAdd.Clear();
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        private void AddEvent(Event newEvent)
        {
            if (this.threadID != Thread.CurrentThread.ManagedThreadId)
            {
                Monitor.Enter(this);
                try
                {
                    this.threadAdd.Add(newEvent);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                this.events.Add(newEvent);
            }
        }

        /// <summary>
        /// Only the last matching event is removed per call. It is also terminated, so a copy
        /// already collected for firing in the current Cycle is skipped by Fire.
        /// </summary>
        private static bool RemoveEventHandler(List<Event> eventList, EventHandler handler)
        {
            for (int i = eventList.Count - 1; i >= 0; i--)
            {
                Event event2 = eventList[i];
                if (event2.Handler == handler)
                {
                    event2.Terminate();
                    eventList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        private void RemoveEvent(EventHandler handler)
        {
            if (this.threadID != Thread.CurrentThread.ManagedThreadId)
            {
                Monitor.Enter(this);
                try
                {
                    this.threadRemove.Add(handler);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                // The owning thread still locks while checking threadAdd, because other threads
                // may be adding to it at the same time.
                Monitor.Enter(this);
                try
                {
                    if (RemoveEventHandler(this.threadAdd, handler))
                    {
                        return;
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
                RemoveEventHandler(this.events, handler);
            }
        }

        public static double AgeMS
        {
            get
            {
                return TimeSource.AgeMS;
            }
        }

        public static DateTime Now
        {
            get
            {
                return TimeSource.Now;
            }
        }

        public static DateTime ConvertToDateTime(int ageMS)
        {
            return TimeSource.ConvertToDateTime(ageMS);
        }

        public static double ConvertToMS(DateTime time)
        {
            return TimeSource.ConvertToMS(time);
        }

        /// <summary>
        /// Replaces the time source for every timer in the process. Subscribers added through
        /// TimeSourceCalcUpdate stay attached to the source that was current when they subscribed.
        /// </summary>
        public static void SetTimeSource(ITimeSource source)
        {
            TimeSource = source;
        }

        public static void ResetTimeSource()
        {
            TimeSource = StandardSource;
        }

        public static event EventHandler TimeSourceCalcUpdate
        {
            add
            {
                TimeSource.CalcInfo += value;
            }
            remove
            {
                TimeSource.CalcInfo -= value;
            }
        }

        public static void InitUITimer(double cyclesPerSecond)
        {
            wfTimer = new System.Windows.Forms.Timer();
            // The tick interval is the rounded number of milliseconds per cycle, at least 1: 30
            // cycles per second gives 33 ms. This must run before StartUI or StopUI, which use
            // wfTimer.
            int msInterval = Number.ClosestInt(1000.0 / cyclesPerSecond);
            if (msInterval < 1)
            {
                msInterval = 1;
            }
            ui = new Timer();
            wfTimer.Interval = msInterval;
            wfTimer.Tick += new EventHandler(ui.OnTick);
            // Registers the UI timer for the calling thread, so Current and FireASAP treat this
            // thread as its owner.
            Register(Thread.CurrentThread, ui);
        }

        public static void StartUI()
        {
            wfTimer.Enabled = true;
        }

        public static void StopUI()
        {
            wfTimer.Enabled = false;
        }

        public static bool HasUI
        {
            get
            {
                return (ui != null);
            }
        }

        public static Timer UI
        {
            get
            {
                return ui;
            }
        }

        public static Timer Current
        {
            get
            {
                return Find(Thread.CurrentThread);
            }
        }

        public static Timer Find(Thread thread)
        {
            // Stays null for a thread with no registered timer.
            Timer timer = null;
            all.TryGetValue(thread, out timer);
            return timer;
        }

        public static void Register(Thread thread, Timer timer)
        {
            timer.threadID = thread.ManagedThreadId;
            if (all == null)
            {
                all = new Dictionary<Thread, Timer>();
            }
            if (!all.ContainsKey(thread))
            {
                all.Add(thread, timer);
            }
        }

        public static void Remove(Thread thread)
        {
            all.Remove(thread);
        }

        public static DateTime StartTime
        {
            get
            {
                return RefTime;
            }
        }

        public class Event
        {
            private EventHandler handler;
            private int msPeriod;
            /// <summary>
            /// Remaining firings: a negative value means unlimited, and zero means the event is
            /// complete.
            /// </summary>
            private int nCount;
            private DateTime fireTime;
            private TimerEventArgs args;

            public Event(EventHandler _handler, int msWait, int _msPeriod, int _nCount)
            {
                // A non-negative msWait sets the first firing; otherwise the first firing is one
                // period from now.
                int msFirst = (msWait >= 0) ? msWait : _msPeriod;
                DateTime when = Timer.Now + TimeSpan.FromMilliseconds(msFirst);
                this.Init(_handler, _msPeriod, _nCount, when);
            }

            /// <summary>
            /// Takes an absolute first firing time; in this overload the count comes before the
            /// period.
            /// </summary>
            public Event(EventHandler _handler, DateTime when, int _nCount, int _msPeriod)
            {
                this.Init(_handler, _msPeriod, _nCount, when);
            }

            private void Init(EventHandler _handler, int _msPeriod, int _nCount, DateTime when)
            {
                this.handler = _handler;
                this.msPeriod = _msPeriod;
                this.nCount = _nCount;
                this.fireTime = when;
                this.args = new TimerEventArgs(this);
            }

            public bool FireEveryCycle
            {
                get
                {
                    return (this.msPeriod < 0);
                }
            }

            public bool IsComplete
            {
                get
                {
                    return (this.nCount == 0);
                }
            }

            public bool FireNow(DateTime now)
            {
                if (this.FireEveryCycle)
                {
                    return true;
                }
                double msLate = (now - this.fireTime).TotalMilliseconds;
                // Drift guard: if now is more than ten periods after the scheduled time,
                // the event is rescheduled one period from now instead of firing a burst of
                // catch-up calls. With a 100 ms period, the threshold is 1000 ms.
                if (msLate > 10 * this.msPeriod)
                {
                    this.fireTime = Timer.Now + TimeSpan.FromMilliseconds(this.msPeriod);
                }
                return (now >= this.fireTime);
            }

            public void Fire(Timer timer)
            {
                // The count is reduced and the next firing time advanced before the handler runs,
                // so a handler can override both through its TimerEventArgs. The period is added
                // to the scheduled time, not to now, which keeps a fixed cadence. Handler
                // exceptions are caught and dropped, so the rest of the Cycle still runs.
                if (!this.IsComplete)
                {
                    if (this.nCount > 0)
                    {
                        this.nCount--;
                    }
                    if (this.msPeriod > 0)
                    {
                        this.fireTime += TimeSpan.FromMilliseconds(this.msPeriod);
                    }
                    try
                    {
                        if (this.handler != null)
                        {
                            this.handler(timer, this.args);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public void Terminate()
            {
                this.nCount = 0;
            }

            public int CountRemain
            {
                get
                {
                    return this.nCount;
                }
                set
                {
                    // Values of zero or below are ignored; Terminate is the way to end an event.
                    if (value > 0)
                    {
                        this.nCount = value;
                    }
                }
            }

            public int PeriodMS
            {
                get
                {
                    return this.msPeriod;
                }
                set
                {
                    // A period of zero or less switches the event to firing every Cycle. Going
                    // from every Cycle to a period schedules the next firing one period from now.
                    // Changing an existing period shifts the pending time by the difference, so
                    // raising 100 to 250 moves it 150 ms later.
                    if (value <= 0)
                    {
                        this.msPeriod = -1;
                    }
                    else
                    {
                        if (this.msPeriod < 0)
                        {
                            this.fireTime = Timer.Now + TimeSpan.FromMilliseconds(value);
                        }
                        else
                        {
                            this.fireTime += TimeSpan.FromMilliseconds(value - this.msPeriod);
                        }
                        this.msPeriod = value;
                    }
                }
            }

            public void FireAfter(TimeSpan dt)
            {
                // A finished event is re-armed for one firing; a count still running is kept.
                if (this.nCount == 0)
                {
                    this.nCount = 1;
                }
                this.fireTime = Timer.Now + dt;
            }

            public DateTime FireTime
            {
                get
                {
                    return this.fireTime;
                }
            }

            public EventHandler Handler
            {
                get
                {
                    return this.handler;
                }
            }
        }

        public class TimerEventArgs : EventArgs
        {
            /// <summary>
            /// One instance per Event, reused each time it fires; its setters change that event's
            /// own schedule.
            /// </summary>
            private Timer.Event theEvent;

            public TimerEventArgs(Timer.Event _theEvent)
            {
                this.theEvent = _theEvent;
            }

            public int CountRemain
            {
                get
                {
                    return this.theEvent.CountRemain;
                }
                set
                {
                    this.theEvent.CountRemain = value;
                }
            }

            public int PeriodMS
            {
                get
                {
                    return this.theEvent.PeriodMS;
                }
                set
                {
                    this.theEvent.PeriodMS = value;
                }
            }

            public DateTime FireTime
            {
                get
                {
                    return this.theEvent.FireTime;
                }
            }

            public void Terminate()
            {
                this.theEvent.Terminate();
            }
        }

        public class WindowManager
        {
            private Timer host;
            private Control ctrl;
            private Timer.Event theEvent;

            public WindowManager(Timer _host, Control _ctrl, Timer.Event _theEvent)
            {
                this.host = _host;
                this.ctrl = _ctrl;
                this.theEvent = _theEvent;
                // A control that is already visible starts the event at once; otherwise the event
                // starts when the handle is created. Either way, it is terminated when the handle
                // is destroyed.
                if (this.ctrl != null)
                {
                    if (this.ctrl.Visible)
                    {
                        this.AddEvent();
                    }
                    else
                    {
                        this.ctrl.HandleCreated += new EventHandler(this.HandleHandleCreated);
                    }
                    this.ctrl.HandleDestroyed += new EventHandler(this.HandleHandleDestroyed);
                }
            }

            public bool HasExpired
            {
                get
                {
                    return (this.ctrl == null);
                }
            }

            public void HandleHandleCreated(object sender, EventArgs args)
            {
                this.AddEvent();
            }

            public void HandleHandleDestroyed(object sender, EventArgs args)
            {
                if (this.theEvent != null)
                {
                    this.theEvent.Terminate();
                }
                // Unhooking both handlers and clearing ctrl lets the next Cycle drop this manager
                // through HasExpired.
                this.ctrl.HandleCreated -= new EventHandler(this.HandleHandleCreated);
                this.ctrl.HandleDestroyed -= new EventHandler(this.HandleHandleDestroyed);
                this.ctrl = null;
            }

            public void AddEvent()
            {
                if (this.theEvent != null)
                {
                    // Adds straight to the host's list, without the thread check that AddEvent
                    // performs.
                    this.host.events.Add(this.theEvent);
                }
            }
        }
    }
}
