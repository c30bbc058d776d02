/*
 * Decodes a pseudorange position message into solution status, position type, latitude, longitude,
 * height, their standard deviations and satellite counts, and exposes a subset through properties.
 * SetFrom clears every field, rejects query messages and messages whose type string is not Type,
 * then reads the payload field by field in PC byte order. Some fields are checked as they are
 * read: an invalidFix status, a none position type, or a latitude, longitude or height that
 * TypeHolder reports as invalid marks the decode as failed, but reading continues to the end. On
 * any failure, including an exception, all fields are cleared again and false is returned.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PSRPOS : GPSPositionInfo, IWelterexInfo
    {
        public static string Type = "PSRPOS";
        public static int Ident = 47;
        public const double TowScaleFactor = 0.001;

        public delegate void ResolvePositionService();
        /// <summary>
        /// Named constants per datum; Zero stores the World_Geodetic_System_1984 value, cast to
        /// float, as the default datumId.
        /// </summary>
        public static class eDatumID
        {
            public const double Airy_1830 = 6377563.396;
            public const double Modified_Airy = 6377340.189;
            public const double Australian_National = 6378160;
            public const double Bessel_1841 = 6377397.155;
            public const double Geodetic_Reference_System_1980 = 6378137;
            public const double World_Geodetic_System_1972 = 6378135;
            /// <summary>
            /// This holds the same value as Geodetic_Reference_System_1980, so comparing datumId
            /// against either constant cannot tell the two apart.
            /// </summary>
            public const double World_Geodetic_System_1984 = 6378137;
        }

        //message structure
        SolStatus solStat;
        PosType posType;
        TypeHolder<double> lat;
        TypeHolder<double> lon;
        TypeHolder<double> hgt;
        TypeHolder<float> undul;
        TypeHolder<float> datumId;				//Datum ID number
        TypeHolder<float> latStdDev;        	//Latitude standard deviation
        TypeHolder<float> lonStdDev;        	//Longitude standard deviation
        TypeHolder<float> hgtStdDev;
        uint stnId;				//Base station id
        TypeHolder<float> diffAge;			//Differential age in seconds
        TypeHolder<float> solAge;			//Solution age in seconds
        byte trackedSVs;				//Number of satellites tracked
        byte satsUsed;					//Number of satellites used in solution
        byte rsrvd;						//Reserved
        byte extSolStat;				//Extended solution status
        byte galBeidSigMask;			//Galileo/BeiDou signals used mask
        byte gpsGloSigMask;				//GPS/GLONASS signals used mask

        public PSRPOS()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            // The zeroed state is also what a caller sees after a false return: zeros, a none
            // position type and the unauthorized status.
            solStat = SolStatus.unauthorized;
            posType = PosType.none;
            lat = 0;
            lon = 0;
            hgt = 0;
            undul = 0;
            datumId = (float)eDatumID.World_Geodetic_System_1984;
            latStdDev = 0;
            lonStdDev = 0;
            hgtStdDev = 0;
            stnId = 0;
            diffAge = 0;
            solAge = 0;
            trackedSVs = 0;
            satsUsed = 0;
            extSolStat = 0;
            galBeidSigMask = 0;
            gpsGloSigMask = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            // Clearing first means a rejected query or wrong type leaves no values from an earlier
            // message.
            Zero();

            if (message.IsQuery)
            {
                return false;
            }

            if (message.GetType() != Type)
            {
                return false;
            }

            bool failure = true;

            try
            {
                var data = message.Data;
                var bytesReader = new IXMETRA.IO.BytesReader(data);
                var reader = new IXMETRA.IO.OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);

                When = message.When;

                // Setting failure does not stop reading; the remaining fields are still consumed
                // and then discarded by Zero below.
                solStat = (SolStatus)reader.ReadULong();
                if (solStat == SolStatus.invalidFix)
                {
                    failure = false;
                }
                posType = (PosType)reader.ReadULong();
                if (posType == PosType.none)
                {
                    failure = false;
                }
                lat = reader.ReadDouble();
                if (!lat.IsValid)
                {
                    failure = false;
                }
                lon = reader.ReadDouble();
                if (!lon.IsValid)
                {
                    failure = false;
                }
                hgt = reader.ReadDouble();
                if (!hgt.IsValid)
                {
                    failure = false;
                }
                undul = reader.ReadSingle();
                // The datum read from the payload replaces the default set by Zero.
                datumId = reader.ReadSingle(); //DatumId
                latStdDev = reader.ReadSingle();
                lonStdDev = reader.ReadSingle();
                hgtStdDev = reader.ReadSingle();
                stnId = reader.ReadULong(); //Station ID
                diffAge = reader.ReadSingle(); //Differential Age
                solAge = reader.ReadSingle(); //Solution Age
                trackedSVs = reader.ReadByte();
                satsUsed = reader.ReadByte();
                // Three reserved bytes are consumed into rsrvd so that extSolStat and the two
                // signal masks are read from the offsets that follow them.
                rsrvd = reader.ReadByte();
                rsrvd = reader.ReadByte();
                rsrvd = reader.ReadByte();
                extSolStat = reader.ReadByte(); //Extended solution status
                galBeidSigMask = reader.ReadByte(); //Galileo/BeiDou signals used mask
                gpsGloSigMask = reader.ReadByte();//GPS/GLONASS signals used mask
            }
            catch (Exception)
            {
                failure = false;
            }

            if (!failure)
            {
                Zero();
            }
            return failure;
        }

        public Position GetPosition()
        {
            return new Position();
        }

        /// <summary>
        /// The raw position type is cast directly, so PosType and PVTSolutionType must share
        /// numeric values for the result to keep its meaning.
        /// </summary>
        public PVTSolutionType SolutionType
        {
            get
            {
                return (PVTSolutionType)posType;
            }
        }

        public double Lat
        {
            get
            {
                return lat;
            }
        }

        public double Lon
        {
            get
            {
                return lon;
            }
        }

        public double Hgt
        {
            get
            {
                return hgt;
            }
        }

        /// <summary>
        /// Reports the satellites used in the solution, not the tracked count held in trackedSVs.
        /// </summary>
        public int NmrSV
        {
            get
            {
                return satsUsed;
            }
        }

        /// <summary>
        /// The byte is cast without checking, so bits with no matching enum member are kept in the
        /// result.
        /// </summary>
        public eGpsGloSigMask GpsGloSigMsk
        {
            get
            {
                return (eGpsGloSigMask)gpsGloSigMask;
            }
        }

    }
}
