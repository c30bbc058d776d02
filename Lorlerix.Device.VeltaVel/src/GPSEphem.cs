/*
 * Decodes a binary GPS ephemeris message from the receiver into private fields and converts them
 * into a GPSEphemeride. SetFrom first zeroes every field and rejects query messages and messages
 * whose type string is not "GPSEphem". It then reads each field in a fixed order from
 * Message.Data. Any exception zeroes the fields again and returns false. GetEphemeride is meant to
 * follow a successful SetFrom: it checks that the two IODE copies agree, then fills the
 * ephemeride, wrapping angular terms in SemiCircle and harmonic angle corrections in Radian.
 */
using System;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
	
	public class GPSEphem : GPSInfo, IWelterexInfo
	{
		public static String Type = "GPSEphem";
		static public int Ident = 7;  
		/// <summary>
		/// A query message of this type, for requesting it from the receiver rather than decoding
		/// it, since SetFrom rejects query messages; Message.Encode turns it into a command such as
		/// "exeSBFOnce,&lt;port&gt;,GPSEphem\r\n".
		/// </summary>
		public static Message Query = new Message(Type, true);
		public GPSEphem()
			: base(Ident, Type, Type)
        {
            Zero();
        }

		private uint tow;
		private UInt16 wnc;
		private Byte prn;
		private Byte reserved;
		private TypeHolder<Int16>	wn   = new TypeHolder<Int16> ();
		private Byte caOrPonL2;
		private Byte ura;
		private Byte health;
		private Byte l2DataFlag;
		private UInt16 iodc;
		private Byte iode2;
		private Byte iode3;
		private Byte curveFit;
		private Byte notUsed;
		private TypeHolder<float>	tgd  = new TypeHolder<float> ();
		private uint	toc;
		private TypeHolder<float>	af2  = new TypeHolder<float> ();
		private TypeHolder<float>	af1  = new TypeHolder<float> ();
		private TypeHolder<float>	af0  = new TypeHolder<float> ();
		private TypeHolder<float>	crs  = new TypeHolder<float> ();
		private TypeHolder<float>	deltaN = new TypeHolder<float> ();
		private TypeHolder<double>	m0   = new TypeHolder<double> ();
		private TypeHolder<float>	cuc  = new TypeHolder<float> ();
		private TypeHolder<double>	e    = new TypeHolder<double> ();
		private TypeHolder<float>	cus  = new TypeHolder<float> ();
		private TypeHolder<double>	sqrtA = new TypeHolder<double> ();
		private uint				toe;
		private TypeHolder<float>	cic  = new TypeHolder<float> ();
		private TypeHolder<double>	omega0 = new TypeHolder<double> ();
		private TypeHolder<float>	cis  = new TypeHolder<float> ();
		private TypeHolder<double>	i0   = new TypeHolder<double> ();
		private TypeHolder<float>	crc  = new TypeHolder<float> ();
		private TypeHolder<double>	omega = new TypeHolder<double> ();
		private TypeHolder<float>	omegaDot = new TypeHolder<float> ();
		private TypeHolder<float>	iDot = new TypeHolder<float> ();
		private UInt16 wnt_oc;
		private UInt16 wnt_oe;

        /// <summary>
        /// Restores every decoded field to zero or a reset holder, so a rejected or failed decode
        /// never leaves values from an earlier message behind.
        /// </summary>
        public void Zero()
        {
            tow = 0;
            wnc = 0;
            prn = 0;
            reserved = 0;
            wn.Reset();
			caOrPonL2 = 0;
			ura = 0;
			health = 0;
			l2DataFlag = 0;
			iodc = 0;
			iode2 = 0;
			iode3 = 0;
			curveFit = 0;
			notUsed = 0;
			tgd.Reset();	
			toc = 0;
			af2.Reset();	    
			af1.Reset();	    
			af0.Reset();	    
			crs.Reset();	    
			deltaN.Reset();
			m0.Reset();		    
			cuc.Reset();	    
			e.Reset();		    
			cus.Reset();	    
			sqrtA.Reset();	   
			toe = 0;
			cic.Reset();	    
			omega0.Reset();    
			cis.Reset();	    
			i0.Reset();		    
			crc.Reset();	    
			omega.Reset();	   
			omegaDot.Reset(); 
			iDot.Reset();	   
			wnt_oc = 0;
			wnt_oe = 0;
		}

		public virtual bool SetFrom(Message message)
		{
			// Zeroing before the checks means even a rejected message clears the previous decode.
			Zero();
			
			if (message.IsQuery)
			{ 
				return false;
			}
			
			// GetType here is Message's own method returning the type string, not the runtime
			// type, so this compares against "GPSEphem".
			if (message.GetType() != Type)
			{
				return false;
			}

			try
			{
				// data here!
				Bytes bytes = message.Data;
				BytesReader reader = new BytesReader(bytes);
				OrderedBinaryReader b = new OrderedBinaryReader(reader, 
				                                                ByteOrder.PC);
				When = message.When;
				
				// Fields must be read in exactly this order and with these widths; the reader
				// advances through Data, so swapping or skipping one read shifts every later
				// field.
				tow		 = b.ReadULong ();
				wnc		 = b.ReadUShort ();
				prn		 = b.ReadByte ();
				reserved = b.ReadByte ();
				wn   = b.ReadShort ();
				caOrPonL2= b.ReadByte ();
				ura		 = b.ReadByte ();
				health	 = b.ReadByte ();
				l2DataFlag= b.ReadByte ();
				iodc     = b.ReadUShort ();
				iode2	 = b.ReadByte ();
				iode3	 = b.ReadByte ();
				curveFit = b.ReadByte ();
				notUsed	 = b.ReadByte ();
				tgd  = b.ReadSingle ();
				toc  = b.ReadULong ();
				af2  = b.ReadSingle ();
				af1  = b.ReadSingle ();
				af0  = b.ReadSingle ();
				crs  = b.ReadSingle ();
				deltaN = b.ReadSingle ();
				m0   = b.ReadDouble ();
				cuc  = b.ReadSingle ();
				e    = b.ReadDouble ();
				cus  = b.ReadSingle ();
				sqrtA= b.ReadDouble ();
				toe  = b.ReadULong ();
				cic  = b.ReadSingle ();
				omega0=b.ReadDouble ();
				cis  = b.ReadSingle ();
				i0   = b.ReadDouble ();
				crc  = b.ReadSingle ();
				omega= b.ReadDouble ();
				omegaDot=b.ReadSingle ();
				iDot = b.ReadSingle ();				
				wnt_oc = b.ReadUShort ();
				wnt_oe = b.ReadUShort ();
			}
			catch(Exception)
			{
				// Any read failure, such as running out of data, lands here; the partly filled
				// fields are wiped, so callers see either a full decode or all zeros.
				Zero();
				return false;
			}
			
			return true;
		}

        /// <summary>
        /// Sets the passed GPSEphemeride class with the decoded data
        /// </summary>
        /// <returns>true if IODEs are consistent (if inconsistent, results are invalid)</returns>
        public bool GetEphemeride(GPSEphemeride ephem)
        {
            // On a mismatch ephem is left untouched and its contents must not be used.
            if (this.iode2 != this.iode3) // check IODE for each subframe is the same
                return false;
           
            // tow is scaled by 0.001 before forming the time of applicability; for example, tow
            // 86400000 gives 86400.0 within week wnc.
            ephem.ToA = new GPSTime(this.wnc, 0.001 * this.tow);			
            ephem.PRN = new PRN(this.prn);			
            ephem.IODE = this.iode2; 			            
			// toe, and toc further down, become full times through ToA.GetClosest, so both depend
			// on ToA having been set first.
			ephem.ToE = ephem.ToA.GetClosest((double)(toe));			
            ephem.RootA = this.sqrtA;
            ephem.E = this.e;
            ephem.M0 = new SemiCircle(this.m0);
            ephem.Omega0 = new SemiCircle(this.omega0);
            ephem.I0 = new SemiCircle(this.i0);
            ephem.Omega = new SemiCircle(this.omega);
            ephem.DeltaN = new SemiCircle(this.deltaN);           
            ephem.OmegaDot = new SemiCircle(this.omegaDot);
            ephem.IDot = new SemiCircle(this.iDot);
            ephem.Crc = this.crc;
            ephem.Crs = this.crs;
            ephem.Cuc = new Radian(this.cuc);
            ephem.Cus = new Radian(this.cus);
            ephem.Cic = new Radian(this.cic);
            ephem.Cis = new Radian(this.cis);
            ephem.IODC = this.iodc;
            ephem.ToC = ephem.ToA.GetClosest((double)(toc));
            ephem.Tgd = this.tgd;
            ephem.Af2 = this.af2;
            ephem.Af1 = this.af1;
            ephem.Af0 = this.af0;
            ephem.URA = this.ura;
            ephem.Health = this.health;
            ephem.FitInterval = this.curveFit;
            ephem.L2Codes = this.caOrPonL2;
            // Only a flag of exactly 1 counts as true; any other byte gives false.
            ephem.HasL2PData = (this.l2DataFlag == 1);
           				
			return true;
        }

        /// <summary>
        /// Allocates a new ephemeride and returns null instead of false when the IODE check fails.
        /// </summary>
        public IGPSEphemeride GetEphemeride()
        {
            GPSEphemeride ephem = new GPSEphemeride();
            return GetEphemeride(ephem) ? ephem : null;
        }

    }
}
