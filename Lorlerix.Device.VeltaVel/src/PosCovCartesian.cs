/*
 * Decodes a position covariance message: time of week, week number, mode and error bytes, then ten
 * float entries of the symmetric covariance of ECEF X, Y, Z and receiver clock. SetFrom rejects
 * query messages and other types, then reads every field through message.Reader. The decode fails
 * if a sentinel value appears or a read throws, and failure zeroes all fields. Properties expose
 * the scaled time, mode and error conversions, and each covariance entry.
 */
using System;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	public class PosCovCartesian : GPSPositionInfo, IWelterexInfo
	{
		/// <summary>
		/// Multiplies the raw tow; for example, tow 345600500 gives ToW 345600.5.
		/// </summary>
		public const double TowScaleFactor = 0.001;
		
		public static String Type = "PosCovCartesian";
		static public int Ident = 5905;  

		private uint tow;
		private ushort wnc;
		private byte mode;
		private byte error;

		// ECEF, units are meters
		private TypeHolder<float> cov_xx; // Variance of Position along ECEF X axis
		private TypeHolder<float> cov_yy; // Variance of Position along ECEF Y axis
		private TypeHolder<float> cov_zz; // Variance of Position along ECEF Z axis
		private TypeHolder<float> cov_bb; // Variance of Receiver Clock in meters 
		private TypeHolder<float> cov_xy; // Covariance of Position in ECEF X and Y axis
		private TypeHolder<float> cov_xz; // Covariance of Position in ECEF X and Z axis
		private TypeHolder<float> cov_xb; // Covariance of X and Receiver Clock
		private TypeHolder<float> cov_yz; // Covariance of Position in ECEF Y and Z axis
		private TypeHolder<float> cov_yb; // Covariance of Y and Receiver Clock
		private TypeHolder<float> cov_zb; // Covariance of Z and Receiver Clock

		public  PosCovCartesian()
			: base(Type)
        {
            Zero(); 
        }

        public void Zero()
        {
			tow = 0;
			wnc = 0;
			mode = 0;
			error = 0;
			cov_xx = 0.0f;
			cov_yy = 0.0f;
			cov_zz = 0.0f;
			cov_bb = 0.0f;
			cov_xy = 0.0f;
			cov_xz = 0.0f;
			cov_xb = 0.0f;
			cov_yz = 0.0f;
			cov_yb = 0.0f;
			cov_zb = 0.0f;
		}

        public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
			{ 
				return false;
			}
			
			if (message.GetType() != Type)
			{
				return false;
			}

			bool success = true;
			// The reader is created outside the try; if Data is null it is null, and the first
			// read below throws, which the catch turns into failure.
			OrderedBinaryReader b = message.Reader;
			When = message.When;

			try {

			tow = b.ReadULong ();
			// A sentinel does not stop decoding: success is cleared, the remaining fields are
			// still read, and everything is zeroed afterwards.
			if (tow == 0xffffffff)
				success = false;
			wnc = b.ReadUShort ();
			if (wnc == 0xffff)
				success = false;
			mode = b.ReadByte ();
			error = b.ReadByte ();
			cov_xx =  b.ReadSingle ();
			// Each covariance entry equal to -2e+10 fails the decode the same way.
			if (cov_xx == -2e+10)
				success = false;
			cov_yy =  b.ReadSingle ();
			if (cov_yy == -2e+10)
				success = false;
			cov_zz =  b.ReadSingle ();
			if (cov_zz == -2e+10)
				success = false;

			cov_bb =  b.ReadSingle ();
			if (cov_bb == -2e+10)
				success = false;
			cov_xy =  b.ReadSingle ();
			if (cov_xy == -2e+10)
				success = false;
			cov_xz =  b.ReadSingle ();
			if (cov_xz == -2e+10)
				success = false;
			cov_xb =  b.ReadSingle ();
			if (cov_xb == -2e+10)
				success = false;
			cov_yz =  b.ReadSingle ();
			if (cov_yz == -2e+10)
				success = false;
			cov_yb =  b.ReadSingle ();
			if (cov_yb == -2e+10)
				success = false;
			cov_zb =  b.ReadSingle ();
			if (cov_zb == -2e+10)
				success = false;
		}
		catch(Exception e)
		{
			success = false;
		}

		if(!success)
		{
			Zero();
		}

			return success;
		}

        public double ToW
        {
            get { return TowScaleFactor * tow; }
        }

        public ushort WNc
        {
            get { return wnc; }
        }

        public PVTSolutionType SolutionType
        {
            // Masks mode with decimal 80, that is bits 4 and 6 (0x50); for example, mode 0x53
            // yields 0x50.
            get { return (PVTSolutionType)(mode & 80); }
        }

        public PVTError Error
        {
            // A plain cast, so a byte with no matching enum member still yields an unnamed enum
            // value.
            get { return (PVTError)error; }
        }
		
        public TypeHolder<float> XX
        {
            get { return cov_xx; }
        }
		
        public TypeHolder<float> YY
        {
            get { return cov_yy; }
        }
		
        public TypeHolder<float> ZZ
        {
            get { return cov_zz; }
        }

        public TypeHolder<float> BB
        {
            get { return cov_bb; }
        }
		
        public TypeHolder<float> XY
        {
            get { return cov_xy; }
        }
		
        public TypeHolder<float> XZ
        {
            get { return cov_xz; }
        }
		
        public TypeHolder<float> XB
        {
            get { return cov_xb; }
        }
		
        public TypeHolder<float> YZ
        {
            get { return cov_yz; }
        }
		
        public TypeHolder<float> YB
        {
            get { return cov_yb; }
        }
		
        public TypeHolder<float> ZB
        {
            get { return cov_zb; }
        }
	}
}
