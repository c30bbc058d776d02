using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Base class for managing controllers that use the positions control/data collection framework.
	/// </summary>
	public abstract class StationsCorrectionDeviceController : StdCorrectionDeviceController
	{
		/// <summary>
		/// Gets set when this controller is to work within the data collection framework,
		/// listening to a the GGA data stream.
		/// </summary>
		public DataUpdateHandler GGAInputStarted;

		protected PositionFeed ggaInput;

		protected StdStationDatabase stationsDB = new StdStationDatabase();

		private IXMETRA.Coord.Geog currentLocation = new IXMETRA.Coord.Geog();

		/// <summary>
		/// Hook into the feed + Start listening to it.
		/// </summary>
		public void StartGGAInput(string host, int port)
		{
			System.Diagnostics.Trace.WriteLine(String.Format("{0}: hooking into GNSS feed at {1} - {2}", DisplayName, host, port));
			
			// Create a control on receipt
			ggaInput = new PositionFeed(ThreadID);
			ggaInput.StartFeed( host, port );

			// Now continue
			StartGGAInput( ggaInput );
		}
		
		
		public void StartGGAInput(IXMETRA.AppDefn.IO.IOComponent ggaIO)
		{
			// Create a control on receipt
			ggaInput = new PositionFeed(ThreadID);
			ggaInput.StartFeed( ggaIO );
			
			// Now continue
			StartGGAInput( ggaInput );
		}
		
		public void StartGGAInput(PositionFeed ggaInput)
		{
			this.ggaInput = ggaInput;
			// Calling this more than once subscribes again, so each position change would be
			// handled several times.
			ggaInput.PositionChanged += ggaInput_PositionChanged;
			
			if (GGAInputStarted != null)
				GGAInputStarted();

			Log("Listening to GGA input", EventType.Success );
		}

		#region StationsController display and configuration interface
		
		/// <summary>
		/// Access to known and found stations
		/// </summary>
		public IStationDatabase StationsDB
		{
			get { return stationsDB; } 
			// An IStationDatabase that is not a StdStationDatabase is rejected with an InvalidCastException.
			set { stationsDB = (StdStationDatabase)value; }
		}

		/// <summary>
		/// Cycles the controller and the position feed
		/// </summary>
		public override void Cycle()
		{
			base.Cycle();

			// The feed is cycled after the controller, on the same thread.
			if (ggaInput != null)
				ggaInput.Cycle();
		}
		
		public void UpdatePosition(IPosition newPosition) {
			// Movements of 0.1 km or less are ignored to avoid refreshing the station sets on GPS
			// jitter; e.g. a 50 m drift changes nothing.
			if (currentLocation.ApproxKM(newPosition.Geog) > 0.1) {
				currentLocation = newPosition.Geog;
				Log("Updating stations db to new tracked position", currentLocation.Latitude.ToString() + ", " + currentLocation.Longitude.ToString(), EventType.Success );
				
				// Store with current scoped db tables
				// Search all tables for new subsets
				foreach (string type in SupportedStationTypes) {
					// Every supported type must have a collection in stationsDB.
					StdStationInfo localSet = stationsDB.GetCollection(type);
					localSet.UpdatePosition(currentLocation);
				}
				
				// Controller can do custom operation if derived to get a hook
				OnPositionUpdated(currentLocation);
			}
		}
		#endregion

		protected StationsCorrectionDeviceController(int threadID)
			: base(threadID)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ggaInput != null) {
					ggaInput.PositionChanged -= ggaInput_PositionChanged;
					ggaInput = null;
				}
			}
			
			base.Dispose(disposing);
		}


		#region Monitor the GPS data stream to sense where we are
		
		protected virtual void OnPositionUpdated(IXMETRA.Coord.Geog newPosition)
		{}

		protected abstract ICollection<string> SupportedStationTypes {
			get;
		}
		#endregion


	  #region IStationLookup Members

    public override IStation GetStation(string uid)
    {
      StdStationInfo info;
      StdStation s;
      foreach (string t in stationsDB.StationTypes)
      {
        info = stationsDB.GetCollection(t);
        s = info.GetStationData(uid);
        // The first type holding the uid wins; the types are searched in StationTypes order.
        if (s != info.Unknown) return s;
      }
      // Callers get the database's Unknown sentinel, never null, when no type knows the uid.
      return stationsDB.Unknown;
    }
    
    public override void UpdateStation(IStation station)
    {
    }

    public override void UpdateStationForStream(string streamID, IStation station)
    {
    }
    
    #endregion
    
    #region ggaInput_PositionChanged
    void ggaInput_PositionChanged(PositionFeed feed)
    {
    	// Track from Feed
    	Position position = new Position();
    	position.Geog = feed.LastPosition;
    	UpdatePosition(position);
    }
    #endregion
	}
}
