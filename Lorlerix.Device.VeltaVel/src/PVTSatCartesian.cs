/*
 * Decodes the per-satellite blocks of a Cartesian satellite-position message. SatInfoBase reads
 * the header and calls SV.SetFrom once per block, and each SV reads a satellite's ID, frequency
 * number, IODE, position and velocity, then skips any extra bytes in the block.
 */
using System;
using System.Diagnostics;

using IXMETRA.GNSS;
using IXMETRA.IO;


namespace Lorlerix.Device.VeltaVel
{
	public class PVTSatCartesian : SatInfoBase<PVTSatCartesian.SV>
	{
		#region Nested type: SV

		public class SV : ISatInfoBaseSV
		{
			#region Fields

			public int svID = 0;
			public SVConstellation constellation;
			public byte freqNr = 0;
			public int IODE = 0;
			public double x = 0.0;
			public double y = 0.0;
			public double z = 0.0;
			public float vx = 0.0f;
			public float vy = 0.0f;
			public float vz = 0.0f;

			#endregion

			#region Public Methods

			/// <summary>
			/// bytesRead counts the 40 fixed bytes so the loop at the end can skip ahead to length,
			/// which keeps the next block aligned; a length under 40 skips nothing. An svID of 62
			/// clears internalUseOnly, so that entry returns false, as does a zero constellation or
			/// svID.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader, int length)
			{
				bool internalUseOnly = true;

				try
				{
					int bytesRead = 0;
					int satPRN = (int)reader.ReadByte();
					bytesRead++; // 1

					IDOffset.GetConstellation(satPRN, out svID, out constellation);

					// just ignoring internal-use only entries here
					if (svID == 62)
					{
						internalUseOnly = false;
					}

					freqNr = reader.ReadByte();
					bytesRead++; // 2
					if (constellation == SVConstellation.Glonass)
					{
						// GLONASS frequency numbers arrive offset by 8: raw 10 becomes 2.
						freqNr = (byte)(freqNr - 8);
					}

					IODE = reader.ReadUShort();
					bytesRead += 2; // 4

					x = reader.ReadDouble();
					bytesRead += 8; // 12
					y = reader.ReadDouble();
					bytesRead += 8; // 20
					z = reader.ReadDouble();
					bytesRead += 8; // 28

					vx = reader.ReadSingle();
					bytesRead += 4; // 32
					vy = reader.ReadSingle();
					bytesRead += 4; // 36
					vz = reader.ReadSingle();
					bytesRead += 4; // 40

					for (; bytesRead < length; bytesRead++)
					{
						// just read it
						reader.ReadByte();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Exception processing PVTSatCartesian SV block: " + ex.Message);
					return false;
				}

				return (internalUseOnly && (constellation != 0) && (svID != 0));
			}

			private void Zero()
			{
				svID = 0;
				constellation = SVConstellation.Unknown;
				freqNr = 0;
				IODE = 0;
				x = y = z = 0.0f;
				vx = vy = vz = 0.0f;
			}

			#endregion
		}

		#endregion

		#region Constructors

		public PVTSatCartesian() : base(Ident, Type)
		{
		}

		#endregion

		#region Constants

		public const string Type = "PVTSatCartesian";
		public new const int Ident = 4008;

		#endregion
	}
}
