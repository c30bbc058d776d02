/*
 * Implements the generic L-band driver interface for the LBR1 by building receiver commands and
 * handing them to the LBR1Component, which encodes and sends them. Query requests send the
 * prebuilt query messages of the information classes, while setting commands are built here
 * parameter by parameter. Replies arrive asynchronously through the component, not as return
 * values of these methods.
 */
using System.Collections.Generic;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
	public class LBR1Driver : ILBandDriver
	{
		internal const string DefaultStreamID = "RTCMa";

		internal static readonly IList<string> AllStreamIDs;
		internal static readonly IList<string> UserBeams;

		static LBR1Driver()
		{
			// The two correction stream IDs and the three user beams, "User1" to "User3", are
			// fixed when the type loads and shared by every driver.
			AllStreamIDs = new List<string>(new string[]{ DefaultStreamID, "RTCMb" });
			UserBeams = new List<string>();
			for (int i = 1; i <= 3; i++)
			{
				UserBeams.Add("User" + i);
			}
		}


		private LBR1Component septentrio;

		public LBR1Driver(LBR1Component _septentrio)
		{
			septentrio = _septentrio;
		}

		#region ILBandDriver Members

		public string Description
		{
			get { return "LBR1"; }
		}

		public bool IsActive
		{
			get { return false; /* not applicable */ }
		}

		public ICollection<string> StreamIDs
		{
			get { return AllStreamIDs; }
		}

		public ICollection<string> UserConfigurableBeams
		{
			get { return UserBeams; }
		}

		public void CycleComponent()
		{
			((IXMETRA.AppDefn.Component)septentrio).Cycle();
		}

		public void RequestBeams()
		{
			septentrio.SendMessage(BeamTable.Query);
		}

		/// <summary>
		/// Switches the receiver to manual selection of the given beam, then starts the repeated
		/// all-stations request so the station information is refreshed for the new beam.
		/// </summary>
		public void RequestBeamChange(string beamID)
		{
			Message message = new Message("setLBANDSELECTMODE", false);
			message.AddParam("manual");
			message.AddParam("Lorlerix");
			message.AddParam(beamID);
			septentrio.SendMessage(message);
			septentrio.RequestAllStations();
		}

		public void RequestStationChange(string streamID, int stationID, bool selected)
		{
			Message message = new Message("setLORLERIXREFERENCESTATIONS", false);
			message.AddParam(streamID);
			// The sign selects or deselects the station, and the ID is zero-padded to four digits.
			// For example, selecting station 42 gives "+0042".
			message.AddParam((selected? "+" : "-") + stationID.ToString("0000"));
			septentrio.SendMessage(message);
		}

		public void RequestStationList()
		{
			septentrio.SendMessage(StationList.Query);
		}

		public void RequestStationAccess()
		{
			septentrio.SendMessage(StationAccess.Query);
		}

		public void RequestDemodInfo()
		{
			septentrio.SendMessage(Information.Query);
		}

		public void RequestStatusInfo()
		{
			septentrio.SendMessage(Status.Query);
		}

		public void RequestAccessInfo()
		{
			septentrio.SendMessage(LorlerixAccess.SubscriptionQuery);
		}

		public void RequestCurrentChannel()
		{
			septentrio.SendMessage(CurrentBeam.Query);
		}

		public void ResetTCXO()
		{
			septentrio.SendMessage("advResetTCXOOffset\r\n");
		}

		public bool IsInitialized
		{
			// Only reports whether a component was passed to the constructor.
			get { return septentrio != null; }
		}

		public void UpdateBeam(string beamID, string name, string region, double freq, int dataRate)
		{
			Message message = new Message("setLBANDBEAMS", false);
			message.AddParam(beamID);
			// A frequency or data rate that is zero or negative gives an empty parameter. The
			// frequency is truncated, so 1545.7 with a rate of 2400 becomes "1545" and "baud2400".
			message.AddParam(freq > 0 ? ((int)freq).ToString() : "");
			message.AddParam(dataRate > 0 ? "baud" + dataRate.ToString() : "");
			message.AddParam(beamID); // BeamSatellite (Not relevant for LBR1, but has to be set)
			message.AddParam("U");
			message.AddParam("Enabled");
			septentrio.SendMessage(message);
		}

		public void DeleteBeam(string beamID)
		{
			// The whole parameter list goes in as one string with commas already in it. Encode
			// joins parameters with commas, so the line matches the multi-parameter form, with the
			// beam marked Disabled and a fixed frequency and rate.
			string deleteMessage = string.Format("{0}, 1525000000, baud1200,{0},U,Disabled", beamID);
			Message message = new Message("setLBANDBEAMS", false);
			message.AddParam(deleteMessage);
			septentrio.SendMessage(message);
		}

		#endregion
	}
}
