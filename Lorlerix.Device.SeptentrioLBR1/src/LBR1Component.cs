/*
 * Turns the receiver's raw byte stream into messages and information objects, and turns outgoing
 * messages back into bytes. Incoming bytes go one at a time through the Decoder. A MessageStart
 * status records the response text that later messages are tagged with. A NewMessage status
 * timestamps the message and passes it to OnDecodeMessage, and a Searching status flushes any
 * gathered station list parts as one combined list. Setting commands sent through SendMessage arm
 * flags, so that the matching reply starts a repeated save of the configuration until the receiver
 * confirms the copy.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.AppDefn;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
	public class LBR1Component : LBandComponent
	{
		private Decoder decoder;
		private Node<Message> messageIO;
		private EventHandler requestAllStations;
		private string currentMessageResponse;

		/// <summary>
		/// Both objects are static, so every LBR1Component instance shares them, and each matching
		/// message reuses them instead of creating a new object.
		/// </summary>
		private static Status TheStatus;
		private static LorlerixAccess TheAccess;

		/// <summary>
		/// SendMessage sets each flag when a non-query command with the matching ident goes out.
		/// The flag is cleared when the reply with that ident arrives and the save has been
		/// scheduled.
		/// </summary>
		private bool saveOnBeamChangeReceipt, saveOnUserBeamUpdateReceipt, saveOnStationChangeReceipt;

		static LBR1Component()
		{
			TheStatus = new Status();
			TheAccess = new LorlerixAccess();
		}
		


		/// <summary>
		/// Station list replies collect here until the decoder reports Searching. They are then
		/// combined into one list and sent.
		/// </summary>
		List<StationList> pendingStationLists = new List<StationList>();

		/// <summary>
		/// Initializes a new instance of the LBR1 component.
		/// </summary>
		public LBR1Component(int threadID) : base(threadID)
		{
			decoder = new Decoder();
			BytesIO.SetReceiveAction(OnNodeBytesIn);
			messageIO = AddIONode<Message>();
			messageIO.SetReceiveAction(OnNodeMessageIn);
		}

		void OnNodeBytesIn(Bytes bytes)
		{
			if (bytes.Length >= 1)
			{
				int n = bytes.Length;
				for (int i = 0; i < n; i++)
				{
					// Each byte is fed in order. Reading and Corrupt need no action here, so a
					// corrupt line is silently dropped.
					switch (decoder.AddByte(bytes[i]))
					{
						case Decoder.Status.Searching:
							// Searching comes back when a terminator sequence completes outside a
							// beam table or XML capture, which marks the end of a response block,
							// so the partial station lists are complete at this point.
							if (pendingStationLists.Count > 0)
							{
								StationList completeStationList = StationList.CombinePartials(pendingStationLists);
								pendingStationLists.Clear();
								InfoOut.Send(completeStationList);
							}
							break;
						case Decoder.Status.MessageStart:
							Message message = decoder.GetMessage();
							// The response text of the message-start line is kept and copied onto
							// every following decoded message until the next message start
							// replaces it.
							currentMessageResponse = message.ResponseInfo;

							break;
						case Decoder.Status.NewMessage:
							Message newMessage = decoder.GetMessage();
							newMessage.ResponseInfo = currentMessageResponse; // assign the response info from the node message

							newMessage.TimeStamp = DateTime.Now;

							OnDecodeMessage(newMessage);
							break;
					}
				}
			}
		}

		/// <summary>
		/// The raw message always goes to messageIO first, and invalid messages and queries stop
		/// there. For known idents a typed object is built and sent. The sent flag stops the raw
		/// message from also going to InfoOut at the end, and a station list counts as sent even
		/// though it is only queued.
		/// </summary>
		void OnDecodeMessage(Message message)
		{
			messageIO.Send(message);

			if (!message.IsValid || message.IsQuery) return;

			bool sent = false;
			switch (message.Ident)
			{
				case LorlerixAccess.SubscriptionID:
					TheAccess.Zero();
					if (TheAccess.SetFrom(message))
					{
						InfoOut.Send(TheAccess);
						sent = true;
					}
					break;
			
				case CurrentBeam.ID:
					if (saveOnBeamChangeReceipt)
					{
						// This overload does not send anything itself; it schedules the
						// copy-config command to go out after 5 seconds.
						SaveToNonVolatileMemory();
						saveOnBeamChangeReceipt = false;
					}

					CurrentBeam cb = new CurrentBeam();
					if (cb.SetFrom(message))
					{
						InfoOut.Send(cb);
						sent = true;
					}
					break;

				case BeamTable.ID:
					if (saveOnUserBeamUpdateReceipt)
					{
						SaveToNonVolatileMemory();
						saveOnUserBeamUpdateReceipt = false;
					}

					BeamTable bt = new BeamTable();
					if (bt.SetFrom(message))
					{
						InfoOut.Send(bt);
						sent = true;
					}
					break;
			
				case StationList.ID:
					StationList sl = new StationList();
					if (sl.SetFrom(message))
					{
						pendingStationLists.Add(sl);
						sent = true;
					}
					break;
			
				case StationAccess.ID:
					if (saveOnStationChangeReceipt)
					{
						SaveToNonVolatileMemory();
						saveOnStationChangeReceipt = false;
					}

					StationAccess sa = new StationAccess();
					if (sa.SetFrom(message))
					{
						InfoOut.Send(sa);
						sent = true;
					}
					// A station access reply ends the repeated all-stations request started by
					// RequestAllStations.
					if (requestAllStations != null)
						Timer.Current.Remove(requestAllStations);
					requestAllStations = null;	// will have received all responses
					break;

				case CopyConfig.ID:
					// A COPYCONFIGFILE reply cancels the self-rescheduling save timer, which ends
					// the retry loop.
					Timer.Current.Remove(SaveToNonVolatileMemory);
					sent = false;
					break;
			}
			
			// XML messages are tried as Information and SBF messages as Status. If the conversion
			// succeeds, nothing else is sent for that message.
			if (message.IsXML)
			{
				Information info = new Information();
				if (info.SetFrom(message))
				{
					InfoOut.Send(info);
					return;
				}
			}

			if (message.IsSBF && TheStatus.SetFrom(message))
			{
				InfoOut.Send(TheStatus);
				return;
			}

			if (!sent)
			{
				InfoOut.Send(message);
			}
		}

		internal void SendMessage(Message message)
		{
			// The flags are OR-ed, so a save request stays armed until its reply arrives, even if
			// other messages are sent in between.
			saveOnBeamChangeReceipt |= message.Ident == CurrentBeam.ID && !message.IsQuery;
			saveOnUserBeamUpdateReceipt |= message.Ident == BeamTable.ID && !message.IsQuery;
			saveOnStationChangeReceipt |= message.Ident == StationAccess.ID && !message.IsQuery;

			string encoded = message.Encode();
			Bytes bytes = new Bytes();
			bytes.Add(encoded);
			BytesIO.Send(bytes);
		}

		internal void SendMessage(string message)
		{
			Bytes bytes = new Bytes(message);
			BytesIO.Send(bytes);
		}

		/// <summary>
		/// Start requesting all stations repeatedly until the response is complete.
		/// </summary>
		public void RequestAllStations()
		{
			// The 1500 ms repeat timer is registered only once. Later calls, including those the
			// timer makes through the event-handler overload, only resend the request.
			if (requestAllStations == null)
			{
				requestAllStations = RequestAllStations;
				Timer.Current.AddRepeat(1500, requestAllStations);
			}
			Message message = new Message("setLORLERIXREFERENCESTATIONS", false);
			message.AddParam("all");
			message.AddParam("all");
			SendMessage(message);
		}

		void RequestAllStations(object sender, EventArgs args)
		{
			RequestAllStations();
		}

		void OnNodeMessageIn(Message message)
		{
			SendMessage(message);
		}

		/// <summary>
		/// Sends the command that copies the current configuration to boot, then reschedules itself
		/// after 5 seconds. The command therefore repeats until a COPYCONFIGFILE reply removes the
		/// timer.
		/// </summary>
		private void SaveToNonVolatileMemory(object sender, EventArgs args)
		{
			Message exeCopyConfigFile = new Message("exeCopyConfigFile", false);
			exeCopyConfigFile.AddParam("Current");
			exeCopyConfigFile.AddParam("Boot");
			SendMessage(exeCopyConfigFile);
			Timer.Current.SetToFireAfter(SaveToNonVolatileMemory, TimeSpan.FromSeconds(5));
		}

		private void SaveToNonVolatileMemory()
		{
			Timer.Current.SetToFireAfter(SaveToNonVolatileMemory, TimeSpan.FromSeconds(5));
		}
	}
}
