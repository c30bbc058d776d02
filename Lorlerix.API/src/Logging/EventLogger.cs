/*
 * Collects event reports from the ReportEvent overloads and Add, writes each one as a
 * tab-separated trace line, and raises NewEvent with it. The trace line reaches the registered
 * TraceListeners, such as the file and socket publishers, with the class name as its category.
 * TheEventLog gives callers one shared instance. Count, NmrRecord and the indexer read from the
 * EventHistory held in history.
 */
using System;

using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lorlerix.API.Logging
{
	public class EventLogger : IEventLog
	{
		public static EventLogger TheEventLog = new EventLogger();

		#region logging functions

		private event EventHandler counterChanged;
		public event EventHandler CounterChanged
		{
			// Synchronized locks on this instance, so concurrent subscribers cannot lose each
			// other's handler while the delegate is being combined.
			[MethodImpl(MethodImplOptions.Synchronized)] add { counterChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { counterChanged -= value; }
		}

		private event EventReportHandler newEvent;
		public event EventReportHandler NewEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { newEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { newEvent -= value; }
		}

		#endregion


		private EventHistory history;
		public EventLogger()
		{
			history = new EventHistory();
		}

		public void Reset()
		{ }

		public void RequestHistory()
		{	}
		
		public void Add(IEventReport report)
		{
			AddReport(report);
		}

		public void ReportEvent(string desc, EventType type)
		{
			AddReport(new EventReport(desc, type));
		}

		public void ReportEvent(string desc, string param, EventType type)
		{
			AddReport(new EventReport(desc, type, param));
		}

		public void ReportEvent(string source, string desc, string param, EventType type)
		{
			AddReport(new EventReport(desc, type, source, param));
		}

		private void AddReport(IEventReport report)
		{
			Trace.WriteLine(report.Source + "\t" + report.Type.ToString() + "\t" + report.Desc + "\t" + report.Param, GetType().Name);
			OnNewEvent(report);
		}

		#region IEventLog Members
		public int NmrRecord
		{
			get { return History.Count; }
		}

		public int Count
		{
			get { return History.Count; }
		}

		public IEventReport this[int i]
		{
			get { return History[i]; }
		}

		#endregion


		#region IEventRecorder Members

		public int Counter
		{
			get { return 0; }
		}

		public IEventHistory History
		{
			get { return history; }
		}

		public DateTime When
		{
			get { return IXMETRA.Timer.Now; }
		}

		public string EventPath
		{
			get { return ""; }
			set { }
		}

		protected void OnNewEvent(IEventReport report)
		{
			// The delegate is copied first, so a handler removed on another thread between the
			// null check and the call cannot cause a null invocation.
			EventReportHandler handler = newEvent;
			if (handler != null)
				handler(report);
		}

		#endregion
	}
}
