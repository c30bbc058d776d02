using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for BestXYZInfo.
	/// </summary>
	public class BestXYZ: GPSPositionInfo, IWelterexInfo
	{
        //------------------------------------------------------------
        public static string Type = "BestXYZ";
		public static int Ident = 241;
        public const double TowScaleFactor = 1e-3;
        //------------------------------------------------------------
        public delegate void ResolvePositionService();
        /// <summary>
        /// Fields are filled in SetFrom in the exact byte order of the record body, so declaration
        /// order here is only descriptive.
        /// </summary>
        private SolStatus  solStat;   // SolStatus error word
        private PosType    posType;   // Position type used
        private TypeHolder<double> x;   // earth fixed x coordinate (m)
        private TypeHolder<double> y;   // earth fixed y coordinate (m)
        private TypeHolder<double> z;   // earth fixed z coordinate (m)
        private TypeHolder<float>  xStdDev;   // X coordinate standard deviation (m)
        private TypeHolder<float>  yStdDev;   // Y coordinate standard deviation (m)
        private TypeHolder<float>  zStdDev;   // Z coordinate standard deviation (m)
        private int     wnc;   // gps week number
        /// <summary>
        /// Taken from the message header, not the body. It is in milliseconds and is scaled by
        /// TowScaleFactor when a position is built.
        /// </summary>
        private TypeHolder<double> tow;    // ms
        private SolStatus  vSolStat;  // SolStatus error word
        private PosType    velType;   // Position type used
        private TypeHolder<double> vX;   // velocity in X direction (m/s)
        private TypeHolder<double> vY;   // velocity in Y direction (m/s)
        private TypeHolder<double> vZ;   // velocity in Z direction (m/s)
        private TypeHolder<float>  vXStdDev;   // X coordinate standard deviation (m)
        private TypeHolder<float>  vYStdDev;   // Y coordinate standard deviation (m)
        private TypeHolder<float>  vZStdDev;   // Z coordinate standard deviation (m)
        private uint    stnId;   // four character Base station ID
        private TypeHolder<float>  vLatency; // the latency in the velocity time tag (s)
        private TypeHolder<float>  diffAge;  // differential age in seconds (s)
        private TypeHolder<float>  solAge;   // solution age in seconds (s)
        private byte    trackedSVs;   // the number of satellites tracked
        private byte    satsUsed;    //the number of satellites used in the position calculation
        private byte    satsUsedGGL1;
        private byte    satsUsedMultiSVs;
        private byte    rsrvd;
        private byte    extSolStat;   // extended solution status - OEMV firmware v3.000 or later
        private byte    galBeidSigMask;   // multiple constellation use mask - OEMV firmware v3.000 or later bit 4 GAL L1, bit 5 GAL E5b, bit 6 BEI B1, bit 7 BEI B2
        private byte    gpsGloSigMask;   // GPS and GLONASS signals used by pos masks   bit 0 - uses L1 GPS, bit 1 – uses L2P GPS, bit 2 – uses L2C GPS, bit 4 – uses L1 GLONASS, and bit 5 – uses L2 GLONASS
        //------------------------------------------------------------
        public  double X             {get {return (double)x;}}
        public  double Y             {get {return (double)y;}}
        public  double Z             {get {return (double)z;}}
        public   int NmrSV               {get {return satsUsed;}}
        public    eGpsGloSigMask GpsGloSigMsk   {get {return (eGpsGloSigMask)gpsGloSigMask;}}
        //------------------------------------------------------------
        public BestXYZ(): base(Type)
        {
            // Leaves every field in a known state before the first decode.
            Zero();
        }
        public void Zero()
        {
            // member variable initialisation
            solStat      = SolStatus.unauthorized;
            posType      = PosType.none;

            x            = 0.0;
            y            = 0.0;
            z            = 0.0;
            xStdDev      = 0.0F;
            yStdDev      = 0.0F;
            zStdDev      = 0.0F;

            vX           = 0.0;
            vY           = 0.0;
            vZ           = 0.0;
            vXStdDev     = 0.0F;
            vYStdDev     = 0.0F;
            vZStdDev     = 0.0F;

            stnId        = 0;
            vLatency     = 0.0F;
            diffAge      = 0.0F;
            solAge       = 0.0F;
            trackedSVs   = 0;
            satsUsed     = 0;
            satsUsedGGL1 = 0;
            satsUsedMultiSVs = 0;
            rsrvd        = 0;
            extSolStat   = 0;
            galBeidSigMask = 0;
            gpsGloSigMask = 0;
        }
        /// <summary>
        /// Returns false and leaves the object zeroed for queries, other record types, an invalid
        /// fix, any coordinate equal to the invalid sentinel, or a short or bad body. Any failure
        /// wipes all fields, so a partial read is never kept.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // Clears the previous decode first, so an early return never carries old values
            // forward.
            Zero();
            if (message.IsQuery)
                return false;
            if (message.GetType() != Type)
                return false;

            bool ret = true;

            try 
            {
                Bytes dt = message.Data;
                BytesReader memory = new BytesReader(dt);
                OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);

                When = message.When;

                solStat    = (SolStatus) (int) reader.ReadULong();
                // Insufficient observations still counts as a successful decode. GetPosition later
                // turns it into a no-fix result.
                if(solStat == SolStatus.insufficientObs)
                  ret = true;
                else if(solStat == SolStatus.invalidFix)
                   ret = false;

                // The reads below must stay in this order. Each read moves the reader, so
                // reordering or skipping one shifts every field after it.
                posType    = (PosType) (int) reader.ReadULong();
                x          = reader.ReadDouble();
                // A coordinate equal to the float or double sentinel marks the whole record as
                // failed, but reading continues so the reader stays aligned.
                if(!x.IsValid)
                   ret = false;
                y          = reader.ReadDouble();
                if(!y.IsValid)
                   ret = false;
                z          = reader.ReadDouble();
                if(!z.IsValid)
                   ret = false;

                // Week and time of week come from the binary header the Decoder already parsed,
                // not from this body.
                this.wnc = message.wnc;
                this.tow = message.tow;

                xStdDev    = reader.ReadSingle();
                yStdDev    = reader.ReadSingle();
                zStdDev    = reader.ReadSingle();
                vSolStat   = (SolStatus) (int) reader.ReadULong();
                velType    = (PosType) (int) reader.ReadULong();

                vX         = reader.ReadDouble();
                vY         = reader.ReadDouble();
                vZ         = reader.ReadDouble();
                vXStdDev   = reader.ReadSingle();
                vYStdDev   = reader.ReadSingle();
                vZStdDev   = reader.ReadSingle();

                stnId      = reader.ReadULong();
                vLatency   = reader.ReadSingle();
                diffAge    = reader.ReadSingle();
                solAge     = reader.ReadSingle();

                trackedSVs = reader.ReadByte();
                satsUsed   = reader.ReadByte();
                satsUsedGGL1 = reader.ReadByte();
                satsUsedMultiSVs = reader.ReadByte();
                // The reserved byte must still be consumed to keep the following masks aligned.
                rsrvd  = reader.ReadByte(); // allways 0
                extSolStat = reader.ReadByte();
                galBeidSigMask = reader.ReadByte();
                gpsGloSigMask = reader.ReadByte();
            }
            catch(Exception)
            {
                ret = false;
            }

            if(!ret)
                Zero();

            return ret;
        }

        /// <summary>
        /// Builds a position only when the receiver had enough observations. Otherwise it returns
        /// an empty position whose mode is None.
        /// </summary>
        public Position GetPosition()
        {
            Position pos = new Position();
            FixInfo fixInfo = new FixInfo();
            Spheroid ellipsoid;

            // The ECEF to WGS84 conversion and UTC time are skipped for insufficientObs, so the
            // geographic position and time stay unset in that case.
            if(solStat != SolStatus.insufficientObs)
            {
                ellipsoid = Spheroid.WGS84; 
                Geog      geog    = new Geog();
                ECEF      ecef    = new ECEF(x, y, z);
      
                ellipsoid.ECEFToGeog(ecef, geog);
                pos.Geog = geog;
      
                GeoidSeparation geoidSep = new GeoidSeparation();
       
                // extra GPS position info
                GPSTime gpsTime = new GPSTime(wnc, TowScaleFactor * tow); //int64 towInMS - don't need sub ms.
                DateTime utc = gpsTime.UTC;

                pos.UTCTime = utc;
                fixInfo.NmrSV = satsUsed;       
                fixInfo.UTCTime = utc;
            }
            else
            {
                fixInfo.Mode    = PositionMode.None;
                fixInfo.Service = API.PositionService.InvalidSolServiceNone;
                // Forcing posType to none makes the switch below pick PositionMode.None as well.
                this.posType = PosType.none;
            }

            switch (this.posType)
            {
                case PosType.none:            fixInfo.Mode = PositionMode.None; break;
                case PosType.single:          fixInfo.Mode = PositionMode.SPP; break;
                case PosType.psrDiff:         fixInfo.Mode = PositionMode.DPPS; break;
                case PosType.waas:            fixInfo.Mode = PositionMode.WAAS; break;
                case PosType.pppConverging:
                // Converging and converged PPP both map to the same mode.
                case PosType.ppp:             fixInfo.Mode = PositionMode.AVL; break;
                case PosType.l1Int:
                case PosType.narrowInt:       fixInfo.Mode = PositionMode.LongBase_FIXED; break;
                case PosType.l1Float:
                case PosType.narrowFloat:     fixInfo.Mode = PositionMode.LongBase_FLOAT; break;
                case PosType.ionoFreeFloat:
                // ionoFreeFloat and any position type not listed here are reported as Unknown.
                default:                      fixInfo.Mode = PositionMode.Unknown; break;
            }

            pos.FixInfo = fixInfo;
            return pos;
        }
	}
}
