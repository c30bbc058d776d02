/*
 * Holds the settings of one channel: ID, band, transmission rate, frequency, primary flag,
 * signal-to-noise ratio and signal strength with their units, a station list with a reference
 * station, and string key/value extras. It turns them into a binary form and back. Clone and the
 * IChannel constructor copy another channel's values. Encode and Decode wrap WriteTo and ReadFrom
 * in PC-byte-order streams over a Bytes buffer, and BytesRequired sizes that buffer beforehand.
 * ReadFrom must consume fields in exactly the order WriteTo emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice {
    public class StdChannel : IChannelConfig {

        /// <summary>
        /// Leaves the field defaults in place: ID "not defined", an empty station list, a new
        /// reference station and an empty extras set.
        /// </summary>
        public StdChannel() {        
        }
        public StdChannel(string id) {
            this.channelID = id;
        }
        /// <summary>
        /// Takes the given extras in place of the empty default set.
        /// </summary>
        public StdChannel(StdKeyedDataItems extras) {
            this.extras = extras;
        }
        public StdChannel(string id, StdKeyedDataItems extras) {
            this.channelID = id;
            this.extras = extras;
        }

        /// <summary>
        /// Starts from the field defaults, so extras begin empty and end up holding exactly the
        /// source's keys.
        /// </summary>
        public StdChannel(IChannel channel) {
            this.Clone(channel);
        }

        /// <summary>
        /// The reference station is assigned to its field directly rather than through the
        /// ReferenceStation setter. It therefore ends up in the station list only if the source
        /// also lists it in AllStations. Stations are re-added through AddStation, which drops
        /// duplicates. Extras are merged key by key: a source key overwrites the same key here, and
        /// keys only this channel has are kept.
        /// </summary>
        public void Clone(IChannel channel) {
            this.channelID = channel.ChannelID;
            this.band = channel.Band;
            this.referenceStation = channel.ReferenceStation;
            this.stations.Clear();
            foreach(IStation station in channel.AllStations) {
                this.AddStation(station);
            }
            this.frequency = channel.Frequency;
            this.transmissionRate = channel.TransmissionRate;
            this.isPrimary = channel.IsPrimaryChannel;
            this.snRatio = channel.SNRatio;
            this.signalStrength = channel.SignalStrength;
            this.snRatioUnits = channel.SNRatioUnits;
            this.signalStrengthUnits = channel.SignalStrengthUnits;

            foreach(string key in channel.ChannelExtras.Keys) {
                this.extras[key] = channel.ChannelExtras[key];
            }
        }

        public string ChannelID {
            get { return channelID; }
            set { this.channelID = value; }
        }

        /// <summary>
        /// Same effect as the ChannelID setter.
        /// </summary>
        public void DeviceChannelID(string id) {
            this.channelID = id;
        }

        /// <summary>
        /// Setting the reference also adds it to the station list unless it is already there, so
        /// AllStations then includes it.
        /// </summary>
        public IStation ReferenceStation {
            get { return referenceStation; }
            set { 
                referenceStation = value;
                AddStation(referenceStation);
            }
        }

        /// <summary>
        /// Returns the list object itself, so changes made through it skip AddStation's duplicate
        /// check.
        /// </summary>
        public virtual ICollection<IStation> AllStations {
            get { return stations; }
        }

        /// <summary>
        /// IndexOf compares with the stations' Equals; a station already present is left where it
        /// is and not added a second time.
        /// </summary>
        public void AddStation(IStation station) {
            if(stations.IndexOf(station) < 0) {
                stations.Add(station);
            }
        }

        public void RemoveStation(IStation station) {
            stations.Remove(station);
        }

        public void ClearStations() {
            stations.Clear();
        }

        /// <summary>
        /// Linear scan returning the first station whose StationID matches, or null when none does
        /// or the list is empty.
        /// </summary>
        public IStation FindStation (int stationID) {
            foreach (IStation station in stations) {                
                if(station.StationID == stationID) {
                    return station;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as the integer overload but matching UID by string equality; null when nothing
        /// matches.
        /// </summary>
        public IStation FindStation(string uid) {
            foreach (IStation station in stations) {
                if (station.UID == uid) {
                    return station;
                }
            }
            return null;
        }

        public ChannelBandType Band {
            get { return band; }
            set { band = value; }
        }

        /// <summary>
        /// Same effect as the Band setter.
        /// </summary>
        public void DeviceBand(ChannelBandType band) {
            this.band = band;
        }

        public int TransmissionRate {
            get { return transmissionRate; }
            set { transmissionRate = value; }
        }

        /// <summary>
        /// ChannelExtras and ChannelExtrasConfig hand out the same extras object through two
        /// interfaces; StdChannelExtras replaces that object outright.
        /// </summary>
        public IKeyedDataItems<string, string> ChannelExtras {
            get { return extras; }
        }

        public IKeyedDataItemsConfig<string, string> ChannelExtrasConfig {
            get { return extras; }
        }

        public StdKeyedDataItems StdChannelExtras {
            set { extras = value; }
        }

        /// <summary>
        /// Kept in extras under the key "channelname", so it is encoded and cloned along with the
        /// extras; reading returns an empty string when the key is absent.
        /// </summary>
        public string Name {
            get {
                if(extras.Keys.Contains("channelname")) {
                    return extras["channelname"];
                }
                return ""; 
            }
            set { extras["channelname"] = value; }
        }

        public double Frequency {
            get { return frequency; }
            set { frequency = value; }
        }

        public bool IsPrimaryChannel {
            get { return isPrimary; }
            set { isPrimary = value; }
        }

        public double SNRatio {
            get { return snRatio; }
            set { snRatio = value; }
        }

        public string SNRatioUnits {
            get { return snRatioUnits; }
            set { snRatioUnits = value; }
        }

        public double SignalStrength {
            get { return signalStrength; }
            set { signalStrength = value; }
        }

        public string SignalStrengthUnits {
            get { return signalStrengthUnits; }
            set { signalStrengthUnits = value; }
        }

        /// <summary>
        /// Recomputed on each read; Encode uses it as the starting capacity of its output buffer.
        /// </summary>
        public int BytesRequired {
            get { return CalcBytesRequired(); }
        }

        /// <summary>
        /// Adds the encoded size of each string, fixed sizes for the numeric fields and the bool,
        /// every station in AllStations, the reference station and the extras. A reference station
        /// that is also in the list is written twice by WriteTo, once in the list and once on its
        /// own, and is counted here in both places too.
        /// </summary>
        protected virtual int CalcBytesRequired() {
            int required = 0;
            required += channelID.BytesRequired();
            required += snRatioUnits.BytesRequired();
            required += signalStrengthUnits.BytesRequired();
            required += 2; // Band
            required += 24;
            required += 8;
            required += 1; // 1 bool for isPrimary
            foreach (IStation station in AllStations) {
                required += station.BytesRequired;
            }
            required += referenceStation.BytesRequired;
            required += extras.BytesRequired;

            return required;
        }

        /// <summary>
        /// Reads from the start of the buffer in PC byte order and returns ReadFrom's result, so
        /// false means some field could not be read.
        /// </summary>
        public bool Decode(Bytes bytes) {
            Stream sourceBytes = new BytesReader(bytes);
            OrderedBinaryReader decoder = new OrderedBinaryReader(sourceBytes, ByteOrder.PC);
            return ReadFrom(decoder);    
        }

        /// <summary>
        /// Writes in the same PC byte order Decode reads, so the returned bytes decode back into an
        /// equal set of fields.
        /// </summary>
        public Bytes Encode() {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream targetBytes = new BytesWriter(bytes);
            OrderedBinaryWriter encoder = new OrderedBinaryWriter(targetBytes, ByteOrder.PC);
            WriteTo(encoder);
            return bytes;
        }

        /// <summary>
        /// Field order, matching WriteTo: ID, band as a 16-bit value, rate, frequency, primary
        /// flag, ratio and its units, strength and its units, station count, that many stations,
        /// reference station, extras. Each value is stored as soon as it is read, so a false result
        /// can leave the earlier fields already overwritten.
        /// </summary>
        public virtual bool ReadFrom(BinaryReader reader) {            
            // The try covers the fixed fields and the station list: an exception there, such as
            // the data ending early, becomes a false result.
            try {
                channelID = reader.ReadString();
                band = (ChannelBandType)reader.ReadInt16();
                transmissionRate = reader.ReadInt32();
                frequency = reader.ReadDouble();
                isPrimary = reader.ReadBoolean();
                snRatio = reader.ReadDouble();
                snRatioUnits = reader.ReadString();
                signalStrength = reader.ReadDouble();
                signalStrengthUnits = reader.ReadString();

                // The count comes from the data. Stations go in with List.Add, not AddStation, so
                // duplicates in the data are kept; a count of zero or less leaves the list empty.
                int numStations = reader.ReadInt32();
                stations.Clear();
                for (int i = 0; i < numStations; i++) {
                    StdStation station = new StdStation();
                    if (!station.ReadFrom(reader)) {
                        return false;
                    }
                    this.stations.Add(station);
                }
            }
            catch(Exception) {
                return false;
            }

            // The reference station is read into a new StdStation and not added to the list here;
            // the list holds it only if the data included it among the stations.
            StdStation referenceStation = new StdStation();
            if (!referenceStation.ReadFrom(reader)) {
                return false;
            }
            this.referenceStation = referenceStation;
            // Extras are read into the existing extras object, and the method is true only when
            // this last part succeeds.
            if (!extras.ReadFrom(reader)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each Write pairs with the read at the same position in ReadFrom; band is narrowed to
        /// short to match ReadInt16, and the count is written ahead of the stations so the reader
        /// knows how many follow.
        /// </summary>
        public virtual void WriteTo(BinaryWriter writer) {            
            writer.Write(channelID);
            writer.Write((short)band);
            writer.Write(transmissionRate);
            writer.Write(frequency);
            writer.Write(isPrimary);
            writer.Write(snRatio);
            writer.Write(snRatioUnits);
            writer.Write(signalStrength);
            writer.Write(signalStrengthUnits);

            writer.Write(stations.Count);
            ICollection<IStation> stationCollection = AllStations;
            foreach (IStation station in stationCollection) {
                station.WriteTo(writer);
            }


            referenceStation.WriteTo(writer);
            extras.WriteTo(writer);
            
        }

        private string channelID = "not defined";
        private ChannelBandType band;
        private int transmissionRate;
        private IStation referenceStation = new StdStation();
        StdKeyedDataItems extras = new StdKeyedDataItems();
        private double frequency;
        private bool isPrimary;
        private List<IStation> stations = new List<IStation>();

        /// <summary>
        /// The -1 values and the unit strings stay in place until a setter, Clone or ReadFrom
        /// replaces them.
        /// </summary>
        private double snRatio = -1;
        private string snRatioUnits = "dB/Hz";
        private double signalStrength = -1;
        private string signalStrengthUnits = "dB μV/m";
    }
}
