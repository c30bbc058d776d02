/*
 * Keeps a bounded, newest-first list of event reports and flattens it to and from bytes. Add puts
 * each report at the front and trims the tail to HistoryLimit. The binary form is an Int32 count
 * followed by each report's own encoding. Encode writes it in ByteOrder.PC, and Decode reads it
 * back in the same order.
 */
using System;
using System.Collections.Generic;

using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	public class EventHistory : IEventHistory
	{
		private List<IEventReport> reports;

		public EventHistory()
		{
			reports = new List<IEventReport>();
			HistoryLimit = 100;
		}

		public int HistoryLimit { get; set; }

		public IEnumerator<IEventReport> GetEnumerator() { return reports.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return reports.GetEnumerator(); }

		public int Count { get { return reports.Count; } }

		public IEventReport this[int i] { get { return reports[i]; } }

		public void Reset()
		{
			reports.Clear();
		}

		public void Add(IEventReport report)
		{
			reports.Insert(0, report);
			if (reports.Count > HistoryLimit)
			{
				// With HistoryLimit 100 and 101 reports, RemoveRange(100, 1) drops the oldest
				// entry at the end.
				reports.RemoveRange(HistoryLimit, reports.Count - HistoryLimit);
			}
		}


		#region IFlattenable

		public int BytesRequired 
		{
			get 
			{
				int c = 0;

				// Four bytes for the Int32 count that WriteTo writes first.
				c += 4;
				foreach (IEventReport report in reports)
				{
					c += report.BytesRequired;
				}
				return c;
			}
		}
		
		public bool Decode(Bytes bytes)
		{
			Stream reader = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(reader, ByteOrder.PC);
			return ReadFrom(r);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				Reset();

				int nmr = reader.ReadInt32();
				for (int i = 0; i < nmr; i++)
				{
					EventReport report = new EventReport();
					// A report whose ReadFrom fails is skipped and the loop continues. An
					// exception instead returns false and keeps the reports read so far.
					if (report.ReadFrom(reader))
					{
						// Appending keeps the stored newest-first order.
						reports.Add(report);
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(reports.Count);
			foreach (IEventReport report in reports)
			{
				report.WriteTo(writer);
			}
		}

		#endregion
	}
}
