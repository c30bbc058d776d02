/*
 * Carries a snapshot of receiver status as a remote message: error, good and warning flags, frame
 * sync and signal lock, a quality text and percentage, geo-gating mode and status, and a list of
 * alarm texts. It can be filled from any ILBandStatus or edited through its setters and AddAlarm.
 * The base class writes it to or reads it from a binary stream through the Subclass members. Read
 * and write must keep the same field order: five bools, the quality text, the quality double, two
 * Int16 geo values, an Int32 alarm count, then the alarm strings.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    //***************************************************************************

    internal class RemoteStatusInfo : RemoteLBandMessage, ILBandStatus
    {
        #region Constructors

        /// <summary>
        /// Starts with an empty alarm list and a blank quality text so the byte count and the
        /// writer have non-null values; the geo-gating fields keep their enum default of zero.
        /// </summary>
        public RemoteStatusInfo()
        {
            alarms = new List<string>();
            isError = false;
            isGood = false;
            isWarning = false;
            frameSynch = false;
            signalLock = false;
            qualityDescription = string.Empty;
            qualityPercent = 0.0;
        }

        public RemoteStatusInfo (ILBandStatus info) : base(info)
        {
            alarms = new List<string>();
            // Uses the source's NmrAlarms as the count, so indices 0 to NmrAlarms - 1 are copied
            // in order.
            for (int i = 0; i < info.NmrAlarms; ++i)
            {
                alarms.Add(info.GetAlarmDescription(i));
            }
            geoMode = info.GeoGatingMode;
            geoStatus = info.GeoGatingStatus;
            isError = info.IsError;
            isGood = info.IsGood;
            isWarning = info.IsWarning;
            frameSynch = info.FrameSynch;
            signalLock = info.SignalLock;
            qualityDescription = info.QualityDescription;
            qualityPercent = info.QualityPercent;
        }

        #endregion

        #region Alarm Methods

        public string GetAlarmDescription(int i)
        {
            // Valid indices run from 0 to NmrAlarms - 1; any other index throws
            // ArgumentOutOfRangeException from the list.
            return alarms[i];
        }

        #endregion

        #region Property Accessors

        public bool IsError
        {
            get { return isError; }
            set { isError = value; }
        }

        public bool IsGood
        {
            get { return isGood; }
            set { isGood = value; }
        }

        public bool IsWarning
        {
            get { return isWarning; }
            set { isWarning = value; }
        }

        public int NmrAlarms
        {
            get { return alarms.Count; }
        }

        public string QualityDescription
        {
            get { return qualityDescription; }
            set { qualityDescription = value; }
        }

        public double QualityPercent
        {
            get { return qualityPercent; }
            set { qualityPercent = value; }
        }

        public bool FrameSynch
        {
            // Frame sync and signal lock have no setters; they change only through the copying
            // constructor or SubclassReadFrom.
            get { return frameSynch; }
        }

        public bool SignalLock
        {
            get { return signalLock; }
        }

        public void AddAlarm(string description)
        {
            alarms.Add(description);
        }

        public GeoGatingMode GeoGatingMode
        {
            get { return geoMode; }
            set { geoMode = value; }
        }

        public GeoGatingStatus GeoGatingStatus
        {
            get { return geoStatus; }
            set { geoStatus = value; }
        }

        #endregion

        bool isError;
        bool isGood;
        bool isWarning;
        bool frameSynch;
        bool signalLock;
        string qualityDescription;
        double qualityPercent;
        GeoGatingMode geoMode;
        GeoGatingStatus geoStatus;
        List<string> alarms;

        protected override int SubclassBytesRequired
        {
            get
            {
                int bytes = 0;
                // One byte for each of the five flags written first.
                bytes += 5 * sizeof(bool);
                bytes += qualityDescription.BytesRequired();
                bytes += sizeof(double);
                bytes += sizeof(int);
                bytes += sizeof(int);

                foreach (string s in alarms)
                {
                    bytes += s.BytesRequired();
                }

                return bytes;
            }
        }

        protected override bool SubclassReadFrom(BinaryReader reader)
        {
            isError = reader.ReadBoolean();
            isGood = reader.ReadBoolean();
            isWarning = reader.ReadBoolean();
            frameSynch = reader.ReadBoolean();
            signalLock = reader.ReadBoolean();
            qualityDescription = reader.ReadString();
            qualityPercent = reader.ReadDouble();
            // Geo-gating values travel as Int16 and are cast back to their enums, matching the
            // short casts in SubclassWriteTo.
            geoMode = (GeoGatingMode)reader.ReadInt16();
            geoStatus = (GeoGatingStatus) reader.ReadInt16 ();
            int count = reader.ReadInt32();

            // Alarms read here are added after any already in the list; an instance from the
            // default constructor starts with none.
            for (int i = 0; i < count; ++i)
            {
                alarms.Add(reader.ReadString());
            }
            return true;
        }

        protected override void SubclassWriteTo(BinaryWriter writer)
        {
            writer.Write(isError);
            writer.Write(isGood);
            writer.Write(isWarning);
            writer.Write(frameSynch);
            writer.Write(signalLock);
            writer.Write(qualityDescription);
            writer.Write(qualityPercent);
            writer.Write((short)geoMode);
            writer.Write((short)geoStatus);
            // The count goes ahead of the strings so the reader knows how many to take; with no
            // alarms, only a zero count is written.
            writer.Write(alarms.Count);
            foreach (string s in alarms)
            {
                writer.Write(s);
            }
        }
    }
}
