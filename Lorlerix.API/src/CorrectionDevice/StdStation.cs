using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
  /// <summary>
  /// A standard implementation of a satellite station config. Implements
  /// Lorlerix.API.CorrectionDevice.IStationConfig. 
  /// <p>
  /// The class has two phases - one used within applications that has access
  /// to all the configurable parameters and can modify them. Another is
  /// the one used by the pumas software, and that is read/write only, with
  /// parameters arriving from the software stack.
  /// </p>
  /// </summary>
  public class StdStation : IStationConfig
  {
    /// <summary>
    /// Constructor, a default station ID of -1, with all 
    /// parameters set to their default values.
    /// </summary>
    public StdStation()
    {
      // -1 marks a station whose ID has not been assigned; the field initialiser uses the same
      // value.
      StationID = -1;

      CurrentDistance = 0.0;
      Name = unknownID;
      Frequency1 = 0.0;
      Bitrate = 0;
      Frequency2 = 0.0;

      // Every station starts with one stream so that Selected, which indexes streamIDs[0], always
      // has an entry to read and write.
      streamIDs.Add("Primary");
      selections["Primary"] = false;
    }

    /// <summary>
    /// Constructor, loads station with ID specified as parameter, and sets all other 
    /// parameters to their default values.
    /// </summary>
    public StdStation(int stationID, bool selected)
    {
      // The selected argument is not stored; the Primary stream always starts unselected.
      StationID = stationID;

      CurrentDistance = 0.0;
      Name = unknownID;
      Frequency1 = 0.0;
      Bitrate = 0;
      Frequency2 = 0.0;

      streamIDs.Add("Primary");
      selections["Primary"] = false;
    }

    /// <summary>
    /// Constructor, loads a station that copies all it's initial values from the
    /// station that is passed a a parameter. 
    /// </summary>
    public StdStation(IStation station)
    {
      CloneFrom(station);
    }

    /// <summary>
    /// Takes all the values from the argument station objects, and clones them
    /// </summary>
    public void CloneFrom(IStation station)
    {
      // Cloning from itself would rebuild the lists while reading from them, so a self-copy
      // returns early.
      if (object.ReferenceEquals(this, station)) return;

      UID = station.UID;
      StationID = station.StationID;
      Name = station.Name;

      // The stream list and selections are rebuilt as new collections, so later changes to the
      // source station's streams do not show up here.
      streamIDs = new List<string>(station.StreamIDs);
      selections = new Dictionary<string, bool>();
      foreach (string streamID in streamIDs)
        selections[streamID] = station.SelectionForStream(streamID);

      // Data items are merged into the existing collection rather than replacing it, so keys
      // already set here and absent from the source are kept.
      foreach (string key in station.DataItems.Keys)
        data[key] = station.DataItems[key];

      // Frequencies, bitrate, encryption, location and distance are only reachable on StdStation;
      // from any other IStation they keep their current values.
      StdStation ss = station as StdStation;
      if (ss != null)
      {
        Frequency1 = ss.Frequency1;
        Frequency2 = ss.frequency2;
        Bitrate = ss.Bitrate;
        Encrypted = ss.Encrypted;
        Location = ss.location;
        CurrentDistance = ss.CurrentDistance;
      }
    }

    #region satellite details
    const string unknownID = "unknown";
    string uid = unknownID;

    int stationID = -1;

    double frequency1;
    double frequency2;
    int bitrate;
    double distance;
    bool encrypted;
    string name = unknownID;

    IXMETRA.Coord.Geog location = new IXMETRA.Coord.Geog();

    protected StdKeyedDataItems data = new StdKeyedDataItems();

    List<string> streamIDs = new List<string>();
    /// <summary>Records which streams are selected</summary>
    Dictionary<string, bool> selections = new Dictionary<string, bool>();
    #endregion

    #region IStationConfig members
    /// <summary>
    /// The UID of a station
    /// </summary>
    public string UID { get { return uid; } set { uid = value; } }

    /// <summary>
    /// The station ID of a station
    /// </summary>
    public int StationID { get { return stationID; } set { stationID = value; } }

    /// <summary>
    /// A friendly name of a station.
    /// </summary>
    public string Name { get { return name; } set { name = value; } }

    /// <summary>
    /// A station that is configured to accept more than one stream of SIS data may
    /// present its IDs through this collection.
    /// </summary>
    public ICollection<string> StreamIDs { get { return streamIDs; } }

    /// <summary>
    /// Allows clients to change the stream IDs of a station.
    /// </summary>
    public void ResetStreams(ICollection<string> newStreams)
    {
      // Streams that survive the reset keep their selection, new streams start unselected and
      // dropped streams lose theirs.
      streamIDs = new List<string>(newStreams);
      Dictionary<string, bool> newSelections = new Dictionary<string, bool>();
      foreach (string streamID in newStreams)
        newSelections[streamID] = (selections.ContainsKey(streamID)) ? selections[streamID] : false;
      selections = newSelections;
    }

    /// <summary>
    /// The selected state of a station, true if the user wants to receive data from it.
    /// </summary>
    public bool Selected
    {
      // Selected always refers to the first stream; with an empty stream list this indexing
      // throws.
      get { return selections[streamIDs[0]]; }
      set { selections[streamIDs[0]] = value; }
    }

    /// <summary>
    /// The selected state of this station on the given stream.
    /// </summary>
    public bool SelectionForStream(string streamID)
    {
      // Asking about an unknown stream throws, while a known stream with no recorded selection is
      // added as unselected.
      if (!streamIDs.Contains(streamID)) throw new ArgumentOutOfRangeException("streamID");
      if (selections.ContainsKey(streamID)) return selections[streamID];
      selections[streamID] = false;
      return false;
    }

    /// <summary>
    /// Possibly called by this station to record its selection status in a particuar stream.
    /// </summary>
    public void SetSelectionForStream(string streamID, bool selection)
    {
      // An unknown stream gets a selection entry but is not added to streamIDs, so it is not
      // written by WriteTo.
      selections[streamID] = selection;
    }

    /// <summary>
    /// The frequency of an LBand station that this SISStation represents, might not be meaningful for
    /// non LBand stations.
    /// </summary>
    public double Frequency1
    {
      get { return frequency1; } 
      set 
      { 
        frequency1 = value; 
        // The setter mirrors the value into the data items so that it is also carried through
        // DataItems.
        data["frequency"] = frequency1.ToString();
      }
    }

    /// <summary>
    /// The frequency of a second LBand station that this SISStation represents, might not be meaningful for
    /// non LBand stations.
    /// </summary>
    public double Frequency2
    {
      get { return frequency2; }
      set
      {
        frequency2 = value;
        data["frequency2"] = frequency2.ToString();
      }
    }


    /// <summary>
    /// The bitrate, in bits per second, of a station that this SISStation represents. Bitrate could have
    /// several interpretations.
    /// </summary>
    public int Bitrate
    {
      get { return bitrate; } 
      set { bitrate = value;}
    }

    /// <summary>
    /// The latitude of a station that this SISStation represents.
    /// </summary>
    public double Latitude
    {
      get { return location.Latitude.AsDegree.Value; } 
      set
      {
        // The value is taken as degrees and kept in the data items rounded to three decimals, so
        // 51.12345 is stored as "51.123".
        location.Latitude = new IXMETRA.Coord.Latitude(new IXMETRA.Angle(new Degree(value)));
        data["latitude"] = value.ToString("0.000");
      }
    }

    /// <summary>
    /// The longitude of a station that this SISStation represents.
    /// </summary>
    public double Longitude
    {
      get { return location.Longitude.AsDegree.Value; } 
      set
      {
        location.Longitude = new IXMETRA.Coord.Longitude(new IXMETRA.Angle(new Degree(value)));
        data["longitude"] = value.ToString("0.000");
      }
    }

    /// <summary>
    /// The current distance of this station from the <em>OnSiteApplication Application</em>
    /// </summary>
    public double CurrentDistance
    {
      get { return distance; } 
      set
      {
        distance = value;
        // The data item keeps two decimals, so 12.345 is stored as "12.35".
        data["distance"] = value.ToString("0.00");
      }  
    }

    /// <summary>
    /// The location of a station that this SISStation represents.
    /// </summary>
    public IXMETRA.Coord.Geog Location
    {
      get { return location; }  
      // Latitude and longitude are copied into the existing location object, so callers holding
      // Location see the change; the data items are not updated.
      set { location.Longitude = new IXMETRA.Coord.Longitude(value.Longitude); location.Latitude = new IXMETRA.Coord.Latitude(value.Latitude); }
    }

    /// <summary>
    /// Flag that indicates if this SISStation's data will be encrypted.
    /// </summary>
    public bool Encrypted
    {
      get { return encrypted; } 
      set
      {
        encrypted = value;
      }  
    }
    #endregion

    #region IAttributableConfig members
    /// <summary>Returns a collection of additional key/value pairs</summary>
    public IKeyedDataItems<string, string> DataItems { get { return data; } }

    /// <summary>Returns a collection of additional key/value pairs</summary>
    public IKeyedDataItemsConfig<string, string> DataItemsConfig { get { return data; } }
    #endregion

    #region IFlattenable members Lorlerix.API.Station does not support flattening, StdStation does
    /// <summary>
    /// The size in bytes required by this instance. Stations only suppoprt flattening and unflattening.
    /// </summary>
    public int BytesRequired
    {
      get
      {
        // The size is the sum of the encoded fields and sets the buffer capacity in Encode; it
        // needs to change whenever WriteTo changes.
        int size = 0;
        size += Flattenable.BytesRequired<string>(uid);
        size += Flattenable.BytesRequired<string>(name);
        size += Flattenable.BytesRequired<short>(0);
        size += Flattenable.BytesRequired<float>(0);

        // One byte is counted per stream for its selection flag, plus one byte for the encrypted
        // flag.
        size += streamIDs.Count + 1;
        size += Flattenable.BytesRequired<float>(0);
        size += Flattenable.BytesRequired<float>(0);
        size += Flattenable.BytesRequired<int>(0);

        size += location.BytesRequired;
        size += data.BytesRequired;
        size += Flattenable.BytesRequired<int>(0);

        foreach (string streamID in streamIDs)
          size += Flattenable.BytesRequired<string>(streamID);

        return size;
      }
    }

    /// <summary>
    /// Returns a bool value if the global configuration data cannot be decoded successfully from the passed in byte array. 
    /// If the decode was successfull, the method returns <code>true</code>, else it returns <code>false</code>.
    /// </summary>
    public bool Decode(Bytes bytes)
    {
      Stream memory = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);
      return ReadFrom(reader);
    }
    
    /// <summary>
    /// Returns a Lorlerix.API.Bytes holding the encoded data. 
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
    /// This method should (attempt to) read all of the serialisable data from the reader argument into the receiving
    /// object, returning a bool value indicating success or failure of the unflattening. 
    /// </summary>
    public bool ReadFrom(BinaryReader reader)
    {
      try
      {
        // The read order has to match WriteTo field for field, or every later value is read from
        // the wrong offset.
        uid = reader.ReadString();
        // The station ID is written as a 16 bit value, so IDs outside the short range do not come
        // back unchanged.
        stationID = reader.ReadInt16();
        name = reader.ReadString();
        // Frequencies and distance are stored as float, so decoded values carry only single
        // precision.
        frequency1 = reader.ReadSingle();
        frequency2 = reader.ReadSingle();
        bitrate = reader.ReadInt32();
        distance = reader.ReadSingle();
        encrypted = reader.ReadBoolean();

        int nmrStreams = reader.ReadInt32();
        // Streams and selections are replaced wholesale by what was read, so no earlier streams
        // survive a decode.
        streamIDs = new List<string>();
        selections = new Dictionary<string, bool>();
        for (int i = 0; i < nmrStreams; i++)
        {
          string streamID = reader.ReadString();
          streamIDs.Add(streamID);
          selections[streamID] = reader.ReadBoolean();
        }
      }
      catch (Exception)
      {
        // A truncated or malformed stream fails here, but fields read before the failure have
        // already been overwritten.
        return false;
      }
      // Location and data items follow the stream list and report failure themselves rather than
      // by throwing.
      if (!location.ReadFrom(reader)) return false;
      if (!data.ReadFrom(reader)) return false;
      return true;
    }
    
    /// <summary>
    /// This method should (attempt to) write all of the serialisable data from the receiving
    /// object to the writer argument.
    /// </summary>
    public void WriteTo(BinaryWriter writer)
    {
      writer.Write(uid);
      writer.Write((short)stationID);
      writer.Write(name);
      writer.Write((float)frequency1);
      writer.Write((float)frequency2);
      writer.Write(bitrate);
      writer.Write((float)distance);
      writer.Write(encrypted);
      writer.Write(streamIDs.Count);
      foreach (string streamID in streamIDs)
      {
        writer.Write(streamID);
        // Each stream ID is followed directly by its selection flag, the layout ReadFrom expects.
        writer.Write(selections[streamID]);
      }

      location.WriteTo(writer);
      data.WriteTo(writer);
    }
    #endregion
}
}
