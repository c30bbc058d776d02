/*
 * Decodes a binary base-vector message into a GPS time and a list of per-station Cartesian offsets
 * and velocities. SetFrom(Message) clears earlier contents and reads a little-endian header:
 * milliseconds of week, week number, station count and per-station block length. It then passes
 * the same reader to Station.SetFrom once per station and keeps only stations that read as valid.
 * Sentinel values in the header invalidate the whole message, and success requires a valid header
 * plus at least one kept station.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Degree = IXMETRA.Degree;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Cartesian base vector info.
    /// </summary>
    public class BaseVectorCart : GPSInfo, IWelterexInfo
    {
        public const string Type = "BaseVectorCart";
        public const int Ident = 4043;

        /// <summary>
        /// Basic Station info.
        /// </summary>
        public class Station
        {
            public byte nrSV;
            public PVTError error;
            public byte misc;
            public double dx;
            public double dy;
            public double dz;
            public float dvx;
            public float dvy;
            public float dvz;
            public double azimuth;
            public double elevation;
            public ushort referenceID;
            public double corrAge;
            public uint signalInfo;

            /// <summary>
            /// Set info from reader.
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            public bool SetFrom(OrderedBinaryReader reader, int length)
            {
                // Every field is read even after a check fails, so the reader stays aligned on the
                // next station's block; result only records whether this station is usable.
                bool result = true;

                try
                {
                    int readLength = 0;

                    nrSV = reader.ReadByte();
                    ++readLength;
                    // A satellite count of 255 marks the station invalid.
                    if (nrSV == 255)
                        result = false;

                    error = (PVTError)reader.ReadByte();
                    ++readLength;
                    // Any error code other than NoError rejects the station.
                    if (error != PVTError.NoError)
                        result = false;

                    // One byte is read and discarded before misc.
                    reader.ReadByte();
                    ++readLength;
                    misc = reader.ReadByte();
                    ++readLength;

                    dx = reader.ReadDouble();
                    readLength += 8;
                    // A component exactly equal to -2e-10 rejects the station; dy and dz are
                    // checked the same way below.
                    if (dx == -2e-10)
                        result = false;

                    dy = reader.ReadDouble();
                    readLength += 8;
                    if (dy == -2e-10)
                        result = false;

                    dz = reader.ReadDouble();
                    readLength += 8;
                    if (dz == -2e-10)
                        result = false;

                    dvx = reader.ReadSingle();
                    readLength += 4;
                    if (dvx == -2e-10)
                        result = false;

                    dvy = reader.ReadSingle();
                    readLength += 4;
                    if (dvy == -2e-10)
                        result = false;

                    dvz = reader.ReadSingle();
                    readLength += 4;
                    if (dvz == -2e-10)
                        result = false;

                    // Angles and correction age arrive as integers in hundredths: a raw azimuth of
                    // 18000 gives 180.0, and elevation is signed, so a raw -500 gives -5.0.
                    azimuth = 0.01 * reader.ReadUInt16();
                    readLength += 2;
                    elevation = 0.01 * reader.ReadInt16();
                    readLength += 2;
                    referenceID = reader.ReadUInt16();
                    readLength += 2;
                    corrAge = 0.01 * reader.ReadUInt16();
                    readLength += 2;
                    signalInfo = reader.ReadUInt32();
                    readLength += 4;

                    // The fixed fields take 52 bytes, and any remaining bytes up to the declared
                    // length are skipped so the next station starts at the right place; a length
                    // of 56 skips 4 bytes.
                    while (readLength < length)
                    {
                        reader.ReadByte();
                        ++readLength;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception processing BaseVectorCart station block: " + ex.Message);
                    // A read failure drops only this station; the exception is traced, not
                    // rethrown.
                    return false;
                }

                if (result)
                {
                    // A station that passed every other check is still rejected when its reference
                    // ID is zero.
                    result = referenceID != 0;
                }

                return result;
            }
        }

        /// <summary>
        /// Both are reset by Zero at the start of every SetFrom, so they never mix data from two
        /// messages.
        /// </summary>
        private GPSTime gpsTime = new GPSTime();
        private List<Station> stations = new List<Station>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public BaseVectorCart()
            : base(Ident, Type, Type)
        {
        }

        /// <summary>
        /// GPS time.
        /// </summary>
        public GPSTime GPS
        {
            get
            {
                return gpsTime;
            }
        }

        /// <summary>
        /// Stations.
        /// </summary>
        public List<Station> Stations
        {
            get
            {
                return stations;
            }
        }

        /// <summary>
        /// Reset to an uninitialized state.
        /// </summary>
        public virtual void Zero()
        {
            // gpsTime gets a new instance, so a GPSTime obtained earlier from GPS keeps its value,
            // but stations is cleared in place, so a list obtained from Stations empties too.
            gpsTime = new GPSTime();
            stations.Clear();
        }

        /// <summary>
        /// Set info from message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            // Reset info to an initialized state.
            Zero();

            // Ignore query messages.
            if (message.IsQuery)
                return false;

            // We have a message, but we're not interested in any other type...
            if (message.GetType() != InfoType)
                return true;

            // Tracks header validity only; failed stations are simply left out.
            bool result = true;

            try
            {
                Bytes bytes = message.Data;
                BytesReader stream = new BytesReader(bytes);
                OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

                When = message.When;

                // All ones in either header field marks the message invalid, but parsing continues
                // and Zero discards the contents afterwards.
                uint msOfWeek = reader.ReadULong();
                if (msOfWeek == uint.MaxValue)
                    result = false;

                ushort weekNumber = reader.ReadUShort();
                if (weekNumber == ushort.MaxValue)
                    result = false;

                // Milliseconds become seconds: 3,600,000 ms of week gives 3600.0 s into the given
                // week.
                gpsTime = new GPSTime(weekNumber, msOfWeek * 0.001);

                int vectors = reader.ReadByte();
                // One length byte applies to every station block in the message.
                int length = reader.ReadByte();

                for (int i = 0; i < vectors; ++i)
                {
                    Station station = new Station();
                    if (station.SetFrom(reader, length))
                    {
                        stations.Add(station);
                    }
                }
            }
            catch (Exception ex)
            {
                // Station.SetFrom catches its own exceptions, so a failure reaching here happens
                // before any station is added, and the method then returns false.
                System.Diagnostics.Trace.WriteLine("Exception processing BaseVectorCart message: " + ex.Message);
            }

            if (!result)
                Zero();

            // The object is valid if result is set to true and there is info for at least one station.
            return result && stations.Count > 0;
        }
    }
}
