/*
 * Decodes satellite visibility blocks. SatInfoBase handles the header and calls SV.SetFrom per
 * block, and each SV yields the satellite ID, frequency number, azimuth, elevation, direction and
 * information source.
 */
using System;
using System.Diagnostics;

using IXMETRA.GNSS;
using IXMETRA.IO;


namespace Lorlerix.Device.VeltaVel
{
	public class SatVisibility : SatInfoBase<SatVisibility.SV>
	{
		#region Nested type: SV

		public class SV : ISatInfoBaseSV
		{
			#region Fields

			public int svID = 0;
			public SVConstellation constellation;
			public byte freqNr = 0;
			public double azimuth = 0.0;
			public double elevation = 0.0;
			public SVDirection direction;
			public InfoSource source;

			#endregion

			#region Public Methods

			/// <summary>
			/// Reads 8 fixed bytes, then skips to length so the next block starts in place; it
			/// returns false for a zero constellation or svID.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader, int length)
			{
				try
				{
					int bytesRead = 0;

					int satPRN = (int)reader.ReadByte();
					bytesRead++;

					IDOffset.GetConstellation(satPRN, out svID, out constellation);

					freqNr = reader.ReadByte();
					bytesRead++;
					if (constellation == SVConstellation.Glonass)
					{
						// GLONASS frequency numbers are sent offset by 8: raw 15 becomes 7.
						freqNr = (byte)(freqNr - 8);
					}

					ushort azi = reader.ReadUInt16();
					bytesRead += 2;
					// Angles come in hundredths of a degree: azimuth 18000 gives 180.00, and the
					// signed elevation -150 gives -1.50.
					azimuth = azi * 0.01;

					short elev = reader.ReadInt16();
					bytesRead += 2;
					elevation = elev * 0.01;

					byte dir = reader.ReadByte();
					bytesRead++;
					direction = (SVDirection)dir;

					byte src = reader.ReadByte();
					bytesRead++;
					source = (InfoSource)src;

					for (; bytesRead < length; bytesRead++)
					{
						// just read it
						reader.ReadByte();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Exception processing SatVisibility SV Block: " + ex.Message);
					return false;
				}

				return ((constellation != 0) && (svID != 0));
			}

			private void Zero()
			{
				svID = 0;
				constellation = SVConstellation.Unknown;
				freqNr = 0;
				azimuth = 0.0;
				elevation = 0.0;
				direction = (SVDirection)0xFF;
				source = (InfoSource)0xFF;
			}

			#endregion
		}

		#endregion

		#region Constructors

		public SatVisibility() : base(Ident, Type)
		{
		}

		#endregion

		#region Constants

		public const string Type = "SatVisibility";
		public new const int Ident = 4012;

		#endregion
	}
}
