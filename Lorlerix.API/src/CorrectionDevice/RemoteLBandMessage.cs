using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
  /// <summary>
  /// This general message object support remoting of ILBand messages.
  /// </summary>
  class RemoteLBandMessage : ILBandMessage
  {
    // this is an already remote message
    protected Device.StdMessage message; 

    /// <summary>
    /// Default construction.
    /// </summary>
    protected RemoteLBandMessage()
    {
      // The wrapped message is always a new StdMessage, so the base part is encoded the same way
      // whatever message was passed in.
      message = new Device.StdMessage("Remoted message");
    }

    /// <summary>
    /// Accepts a message to forward to a remote destination.
    /// </summary>
    protected RemoteLBandMessage(Device.IMessage message)
    {
      this.message = new Device.StdMessage(message);
    }
    
    /// <summary>
    /// Subclass BytesRequired property - derived classes should override this property
    /// </summary>
    protected virtual int SubclassBytesRequired { get { return 0; } }

    /// <summary>
    /// Subclass read handler - derived classes should override this function
    /// </summary>
    protected virtual bool SubclassReadFrom(BinaryReader reader) { return true; }

    /// <summary>
    /// Subclass write handler - derived classes should override this function
    /// </summary>
    protected virtual void SubclassWriteTo(BinaryWriter writer) { }

    #region IFlattenable Members

    /// <summary>
    /// The size in bytes required by this instance. There is no specific requirement to store any sort of
    /// ID to indicate that this is a serialised instance, though that might be the sensible implementation.
    /// </summary>
    public int BytesRequired
    {
      get
      {
        // The base message's bytes come first, then the subclass fields, matching the order of
        // WriteTo and ReadFrom.
        return message.BytesRequired + SubclassBytesRequired;
      }
    }
    
    /// <summary>
    /// Returns a bool value if the global configuration data cannot be decoded successfully from the passed in byte array. If the decode
    /// was successfull, the method returns true, else it returns false
    /// </summary>
    /// <param name="bytes">
    /// </param>
    public bool Decode(Bytes bytes)
    {
      Stream memory = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);
      return this.ReadFrom(reader);
    }
    
    /// <summary>
    /// Returns a Lorlerix.API.Bytes holding the encoded global configuration data. 
    /// </summary>
    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      bytes.Capacity = this.BytesRequired;
      Stream memory = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(memory, ByteOrder.PC);

      WriteTo(writer);

      return bytes;
    }

    /// <summary>
    /// Reads the message from the reader argument, returning a bool value indicating its success or failure.
    /// </summary>
    public bool ReadFrom(BinaryReader reader)
    {
      // Subclass fields are only read once the base message has decoded.
      bool success = message.ReadFrom(reader);
      
      if (success)
      {
        try
        {
          // If the subclass read throws, a truncated subclass section is reported as a failed
          // decode.
          success = SubclassReadFrom(reader);
        }
        catch (Exception) { success = false; } // report failure to the caller
      }

      return success;
    }
    
    /// <summary>
    /// Flattens the message into the writer argument.
    /// </summary>
    public void WriteTo(BinaryWriter writer)
    {
      // A failed write throws, so the caller sends no partial message.
      message.WriteTo(writer);
      SubclassWriteTo(writer);
    }
    #endregion

    #region IMessage members

    /// <summary>
    /// A friendly description of the message
    /// </summary>
    public string Description { get { return message.Description; } }

    /// <summary>
    /// A timestamp noting when the message arrived
    /// </summary>
    public DateTime TimeStamp { get { return message.TimeStamp; } }

    /// <summary>
    /// An in memory store of the content
    /// </summary>
    public Bytes Content { get { return message.Content; } }

    #endregion
  }

  /// <summary>
  /// This message supports remoting of ILBandDemodInfo messages.
  /// </summary>
  class RemoteDemodInfo : RemoteLBandMessage, ILBandDemodInfo
  {
    #region members
    string serialNumber = "";
    string decoderVersion = "";
    string bootloaderVersion = "";
    string firmwareVersion = "";
    #endregion

    /// <summary>
    /// Default constructor.
    /// </summary>
    public RemoteDemodInfo() : base() { }

    /// <summary>
    /// Takes demod info, for passing to GNSS.
    /// </summary>
    public RemoteDemodInfo(string _serialNumber, string _decoderVersion, string _firmwareVersion, string _bootloaderVersion) : this()
    {
      serialNumber = _serialNumber;
      decoderVersion = _decoderVersion;
      firmwareVersion = _firmwareVersion;
      bootloaderVersion = _bootloaderVersion;
    }
    
    /// <summary>
    /// Clone constructor.
    /// </summary>
    public RemoteDemodInfo(ILBandDemodInfo info) : base(info)
    {
      serialNumber = info.SerialNumber;
      decoderVersion = info.DecoderVersion;
      firmwareVersion = info.FirmwareVersion;
      bootloaderVersion = info.BootloaderVersion;
      // and base is cloned into base ...
    }

    #region Lorlerix.API.ILBandDemodInfo Members

    /// <summary>
    /// The SerialNumber of the LBand device this info is about
    /// </summary>
    public string SerialNumber { get { return serialNumber; } }
    /// <summary>
    /// TheDecoderVersion of the LBand device this info is about
    /// </summary>
    public string DecoderVersion { get { return decoderVersion; } }
    /// <summary>
    /// The FirmwareVersion of the LBand device this info is about
    /// </summary>
    public string FirmwareVersion { get { return firmwareVersion; } }

    /// <summary>
    /// The BootloaderVersion of the LBand device this info is about
    /// </summary>
    public string BootloaderVersion { get { return bootloaderVersion; } }

    #endregion

    #region serilisation 
    /// <summary>
    /// Base override
    /// </summary>
    protected override int SubclassBytesRequired
    {
      get
      {
        int size = 0;
        // The four version strings are counted in the same order as SubclassWriteTo writes them.
        size += Flattenable.BytesRequired<string>(serialNumber);
        size += Flattenable.BytesRequired<string>(decoderVersion);
        size += Flattenable.BytesRequired<string>(firmwareVersion);
        size += Flattenable.BytesRequired<string>(bootloaderVersion);

        return size;
      }
    }

    /// <summary>
    /// Base override
    /// </summary>
    protected override bool SubclassReadFrom(System.IO.BinaryReader reader)
    {
      // Firmware is read before bootloader, matching the write order, not the constructor's
      // parameter order.
      serialNumber = reader.ReadString();
      decoderVersion = reader.ReadString();
      firmwareVersion = reader.ReadString();
      bootloaderVersion = reader.ReadString();
      return true;
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override void SubclassWriteTo(System.IO.BinaryWriter writer)
    {
      writer.Write(serialNumber);
      writer.Write(decoderVersion);
      writer.Write(firmwareVersion);
      writer.Write(bootloaderVersion);
    }
    #endregion
  }


  /// <summary>
  /// This message supports serialisation of ILBandBeamInfo messages
  /// </summary>
  class RemoteBeamInfo : RemoteLBandMessage, ILBandBeamInfo
  {
    #region members
    /// <summary>
    /// index and name start as null; writing them with a BinaryWriter before they are set throws,
    /// and WriteTo passes that exception to its caller.
    /// </summary>
    String index;
    String name;
    byte regionID;
    int frequency;
    int dataRate;
    bool enabled;
    #endregion
    
    /// <summary>
    /// Default constructor.
    /// </summary>
    public RemoteBeamInfo() : base() { }

    /// <summary>
    /// Clone constructor.
    /// </summary>
    public RemoteBeamInfo(ILBandBeamInfo info) : base(info)
    {
      index = info.Index;
      name = info.Name;
      regionID = info.RegionID;
      frequency = info.Frequency;
      dataRate = info.DataRate;
      enabled = info.Enabled;
      // and base is cloned into base ...
    }
    
    #region ILBandBeamInfo Members

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public string Index { get { return index; } set { index = value; } }

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public string Name { get { return name; } set { name = value; } }

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public byte RegionID { get { return regionID; } set { regionID = value; } }

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public int Frequency { get { return frequency; } set { frequency = value; } }

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public int DataRate { get { return dataRate; } set { dataRate = value; } }

    /// <summary>
    /// Base override for ILBandBeamInfo
    /// </summary>
    public bool Enabled { get { return enabled; } set { enabled = value; } }

    #endregion

    #region serilisation 
    /// <summary>
    /// Base override
    /// </summary>
    protected override int SubclassBytesRequired
    {
      get
      {
        int size = 0;
        size += Flattenable.BytesRequired<string>(index);
        size += Flattenable.BytesRequired<string>(name);
        // The region ID takes one byte on the wire.
        size += Flattenable.BytesRequired<byte>((byte)0);
        size += Flattenable.BytesRequired<int>(frequency);
        size += Flattenable.BytesRequired<int>(dataRate);
        size += Flattenable.BytesRequired<bool>(enabled);

        return size;
      }
    }
    
    /// <summary>
    /// Base override
    /// </summary>
    protected override bool SubclassReadFrom(System.IO.BinaryReader reader)
    {
      index = reader.ReadString();
      name = reader.ReadString();
      regionID = reader.ReadByte();
      frequency = reader.ReadInt32();
      dataRate = reader.ReadInt32();
      enabled = reader.ReadBoolean();
      
      return true;
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override void SubclassWriteTo(System.IO.BinaryWriter writer)
    {
      writer.Write(index);
      writer.Write(name);
      writer.Write(regionID);
      writer.Write(frequency);
      writer.Write(dataRate);
      writer.Write(enabled);
    }
    #endregion
  }

  /// <summary>
  /// This message supports serialisation of ILBandBeamTable
  /// </summary>
  class RemoteBeamTable : RemoteLBandMessage, ILBandBeamTable
  {
    /// <summary>
    /// The beam table entries.
    /// </summary>
    System.Collections.Generic.List<BeamTableEntry> beamTable = new System.Collections.Generic.List<BeamTableEntry>();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public RemoteBeamTable() : base() { }

    /// <summary>
    /// Clone constructor.
    /// </summary>
    public RemoteBeamTable(ILBandBeamTable info) : base(info)
    {
      // The clone uses the same list as the source, so changes to either table show up in both.
      beamTable = info.BeamTable;
      // and base is cloned into base ...
    }

    #region ILBandBeamTable Members

    /// <summary>
    /// Base override for ILBandBeamTable
    /// </summary>
    public System.Collections.Generic.List<BeamTableEntry> BeamTable { get { return beamTable; } }

    /// <summary>
    /// Base override for ILBandBeamTable
    /// </summary>
    public bool BeamExists(string channlelId)
    {
      foreach (BeamTableEntry bte in beamTable)
      {
        if (bte.ChannelId == channlelId)
          return true;
      }
      return false;
    }


    #endregion

    #region serilisation 
    /// <summary>
    /// Base override
    /// </summary>
    protected override int SubclassBytesRequired
    {
      get
      {
        int size = 0;
        // The first term is the size of the int count that precedes the entries.
        size = Flattenable.BytesRequired<int>(size);
        for (int i = 0; i < beamTable.Count; i++)
        {
          size += Flattenable.BytesRequired<string>(beamTable[i].ChannelId);
          size += Flattenable.BytesRequired<string>(beamTable[i].Name);
          // The region ID takes one byte per entry.
          size += Flattenable.BytesRequired<byte>((byte)0);
          size += Flattenable.BytesRequired<int>(beamTable[i].Frequency);
          size += Flattenable.BytesRequired<int>(beamTable[i].DataRate);
          size += Flattenable.BytesRequired<bool>(beamTable[i].Enabled);
        }

        return size;
      }
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override bool SubclassReadFrom(System.IO.BinaryReader reader)
    {
      // Decoding replaces the table, so no entries from before are kept.
      beamTable.Clear();
      int length = reader.ReadInt32();
      for (int i = 0; i < length; i++)
      {
        BeamTableEntry entry = new BeamTableEntry();
        entry.ChannelId = reader.ReadString();
        entry.Name = reader.ReadString();
        entry.RegionId = reader.ReadByte();
        entry.Frequency = reader.ReadInt32();
        entry.DataRate = reader.ReadInt32();
        entry.Enabled = reader.ReadBoolean();
        beamTable.Add(entry);
      }

      return true;
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override void SubclassWriteTo(System.IO.BinaryWriter writer)
    {
      writer.Write(beamTable.Count);
      for (int i = 0; i < beamTable.Count; i++)
      {
        writer.Write(beamTable[i].ChannelId);
        writer.Write(beamTable[i].Name);
        writer.Write(beamTable[i].RegionId);
        writer.Write(beamTable[i].Frequency);
        writer.Write(beamTable[i].DataRate);
        writer.Write(beamTable[i].Enabled);
      }
    }
    #endregion
  }



  /// <summary>
  /// Holds one station ident and its selection flag as carried in station list and station access
  /// messages.
  /// </summary>
  class StationInfo
  {
    public StationInfo(int ident) : 
      this(ident, false) {}

    public StationInfo(int ident, bool selected)
    {
      Ident = ident;
      Selected = selected;
    }

    public int Ident { get; set; }
    public bool Selected { get; set; }
  }

  /// <summary>
  /// This message supports serialisation of ILBandStationList
  /// </summary>
  class RemoteStationList : RemoteLBandMessage, ILBandStationList
  {
    System.Collections.Generic.List<StationInfo> stations;

    /// <summary>
    /// Default construction, default is the empty station list.
    /// </summary>
    public RemoteStationList()
    {
      stations = new System.Collections.Generic.List<StationInfo>();
    }

    /// <summary>
    /// Clone construction.
    /// </summary>
    public RemoteStationList(System.Collections.Generic.ICollection<Lorlerix.API.CorrectionDevice.IStation> _stations)
    {
      stations = new System.Collections.Generic.List<StationInfo>();

      foreach (IStation station in _stations)
      {
        // Only the ID and the Selected flag of the first stream are kept for each station.
        stations.Add(new StationInfo(station.StationID, station.Selected));
      }
    }

    /// <summary>
    /// Materialising construction.
    /// </summary>
    public RemoteStationList(ILBandStationList info) : base(info)
    {
      stations = new System.Collections.Generic.List<StationInfo>();

      for (int i = 0; i < info.NmrStation; i++)
        stations.Add(new StationInfo(info.Ident(i)));
    }

    /// <summary>
    /// Allows this message to be filled during pre-flattening. 
    /// </summary>
    internal void AddStation(int ident, bool selected)
    {
     stations.Add(new StationInfo(ident, selected));
    }
  
     #region ILBandStationList Members

    /// <summary>Implement ILBanStationList</summary>
    public int NmrStation { get { return stations.Count; } }

    /// <summary>Implement ILBanStationList</summary>
    public int Ident(int i) { return stations[i].Ident; }

    /// <summary>Implement ILBanStationList</summary>
    public bool Selected(int i) { return stations[i].Selected; }

    #endregion

    #region serilisation 
    /// <summary>
    /// Base override
    /// </summary>
    protected override int SubclassBytesRequired
    {
      get
      {
        int size = 0;
        size += Flattenable.BytesRequired<int>(0);
        // Each station takes an int ident and a bool flag, so 3 stations add 3 × (4 + 1) = 15
        // bytes after the 4 byte count.
        size += stations.Count * (Flattenable.BytesRequired<int>(0) + Flattenable.BytesRequired<bool>(false));
        return size;
      }
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override bool SubclassReadFrom(System.IO.BinaryReader reader)
    {
      // Stations read here are appended to the list, so decoding into a list that already has
      // entries keeps the old ones.
      int length = reader.ReadInt32();
      for (int i = 0; i < length; i++)
      {
        int ident = reader.ReadInt32();
        bool selected = reader.ReadBoolean();
        stations.Add(new StationInfo(ident, selected));
      }
      return true;
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override void SubclassWriteTo(System.IO.BinaryWriter writer)
    {
      writer.Write(stations.Count);
      foreach (StationInfo station in stations)
      {
        writer.Write(station.Ident);
        writer.Write(station.Selected);
      }
    }
    #endregion

  }

  /// <summary>
  /// This message supports serialisation of ILBandStationAccess
  /// </summary>
  class RemoteStationAccess : RemoteLBandMessage, ILBandStationAccess
  {
    System.Collections.Generic.List<StationInfo> stations;
    bool allStationsSelected;
    bool noStationsSelected;
    string streamID;
    
    /// <summary>
    /// Default construction, default is the empty station list.
    /// </summary>
    public RemoteStationAccess()
    {
      stations = new System.Collections.Generic.List<StationInfo>();
      streamID = "unknown";
      // With no stations both flags come out true: all of zero stations are selected and none are.
      CountSelections();
    }

    /// <summary>
    /// Clone construction.
    /// </summary>
    public RemoteStationAccess(System.Collections.Generic.ICollection<Lorlerix.API.CorrectionDevice.IStation> _stations)
    {
      // Without a stream ID the message is marked "unknown", the same as the default constructor.
      streamID = "unknown";
      stations = new System.Collections.Generic.List<StationInfo>();

      foreach (IStation station in _stations)
      {
        stations.Add(new StationInfo(station.StationID, station.Selected));
      }
      CountSelections();
    }


    /// <summary>
    /// Clone construction.
    /// </summary>
    public RemoteStationAccess(System.Collections.Generic.ICollection<Lorlerix.API.CorrectionDevice.IStation> _stations, string _streamID)
    {
      streamID = _streamID;
      stations = new System.Collections.Generic.List<StationInfo>();
      foreach (IStation station in _stations)
      {
        stations.Add(new StationInfo(station.StationID, station.Selected));
      }
      CountSelections();
    }

    
    /// <summary>
    /// Materialising construction.
    /// </summary>
    public RemoteStationAccess(ILBandStationAccess info) : base(info)
    {
      stations = new System.Collections.Generic.List<StationInfo>();
      
      for (int i = 0; i < info.NmrStation; i++)
      {
        stations.Add(new StationInfo(info.Ident(i), info.Selected(i)));
      }
      // The two flags are copied from the source rather than counted again, so they reflect the
      // source's own values.
      allStationsSelected = info.AllStationsSelected;
      noStationsSelected = info.NoStationsSelected;
      streamID = info.StreamID;
    }


    /// <summary>
    /// Allows this message to be filled during pre-flattening. 
    /// </summary>
    internal void AddStation(int ident, bool selected)
    {
      stations.Add(new StationInfo(ident, selected));
    }

    #region ILBandStationAccess Members

    /// <summary>Implement ILBandStationAccess</summary>
    public string StreamID { get { return streamID; } }

    /// <summary>Returns the number of stations</summary>
    public int NmrStation { get { return stations.Count; } }

    /// <summary>Returns the ident of the station at index i </summary>
    public int Ident(int i) { return stations[i].Ident; }

    /// <summary>Returns the selection status of the station at index i </summary>
    public bool Selected(int i) { return stations[i].Selected; }

    /// <summary>Returns true if all stations are selected.</summary>
    public bool AllStationsSelected { get { return allStationsSelected; } }

    /// <summary>Returns true if no stations are selected</summary>
    public bool NoStationsSelected { get { return noStationsSelected; } }

    #endregion

    #region serilisation 
    /// <summary>
    /// Base override
    /// </summary>
    protected override int SubclassBytesRequired
    {
      get
      {
        int size = 0;
        size += Flattenable.BytesRequired<int>(0);
        size += Flattenable.BytesRequired<string>(streamID);
        size += stations.Count * (Flattenable.BytesRequired<int>(0) + Flattenable.BytesRequired<bool>(false));
        size += Flattenable.BytesRequired<bool>(false);
        size += Flattenable.BytesRequired<bool>(false);
        return size;
      }
    }

    /// <summary>
    /// Base override
    /// </summary>
    protected override bool SubclassReadFrom(System.IO.BinaryReader reader)
    {
      // The stream ID comes before the count on the wire, matching SubclassWriteTo.
      streamID = reader.ReadString();
      int length = reader.ReadInt32();
      for (int i = 0; i < length; i++)
      {
        int ident = reader.ReadInt32();
        bool selected = reader.ReadBoolean();
        // As in the station list, decoded stations are appended to any existing entries.
        stations.Add(new StationInfo(ident, selected));
      }
      // The flags are taken as decoded and not counted again from the stations read.
      allStationsSelected = reader.ReadBoolean();
      noStationsSelected = reader.ReadBoolean();
      return true;
    }
    /// <summary>
    /// Base override
    /// </summary>
    protected override void SubclassWriteTo(System.IO.BinaryWriter writer)
    {
      writer.Write(streamID);
      writer.Write(stations.Count);
      foreach (StationInfo station in stations)
      {
        writer.Write(station.Ident);
        writer.Write(station.Selected);
      }
      writer.Write(allStationsSelected);
      writer.Write(noStationsSelected);
    }
    #endregion

    /// <summary>
    /// Sets both flags from the current stations; for example 2 of 3 selected gives false and
    /// false, 3 of 3 gives all selected, 0 of 3 gives none selected.
    /// </summary>
    private void CountSelections()
    {
      int selectionCount = 0;
      for (int i = 0; i < NmrStation; i++)
      {
        if (stations[i].Selected) ++selectionCount;
      }
      allStationsSelected = selectionCount == stations.Count;
      noStationsSelected = selectionCount == 0;
    }
  }


}
