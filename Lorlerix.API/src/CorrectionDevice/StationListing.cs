using System;
using System.IO;
using System.Text;
using System.Collections;
using IXMETRA.IO;
using System.Collections.Generic;
using System.Globalization;
using Lorlerix.API.Tools;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Defines methods for loading up lists of std stations.
	/// <para>
	/// LoadFromFile takes a path and loads up each line of text as a StdStation.  Lines that 
	/// begin with a '#', blank lines and lines that do not match the StdStation format
	/// are ignored.
	/// </para>
	/// <para>
	/// Valid lines in the file can be the output of StdStation.Save(TextWriter writer)
	/// or one of the following sample strings - see StdStation.Save() for a description of the
	/// elements of the string.
	/// <code>
	/// FluginaTishnik,UHF,135092,101,467.337500,0.000000,19200,-24.140000,-308.490000,N
	/// FruitBinFire,MF,2103,10420,2127.500000,2127.500000,1200,-26.030900,-308.117000,N
	/// Neighbourhood Watch,RTCM,CDMA LORLERIX SN-NET,1,0.000,0,115200,-26.09,-308.11,N
	/// 
	/// </code>
	/// </para>
	/// </summary>
	public class StationListing
	{
		private List<StdStation> hfStations = new List<StdStation>();
		private List<StdStation> mfStations = new List<StdStation>();
		private List<StdStation> rtcmStations = new List<StdStation>();
		private List<StdStation> uhfStations = new List<StdStation>();

		/// <summary>
		/// HF std stations
		/// </summary>
		public ICollection<StdStation> HFStations
		{
			get { return hfStations; }
		}

		/// <summary>
		/// MF std stations
		/// </summary>
		public ICollection<StdStation> MFStations
		{
			get { return mfStations; }
		}

		/// <summary>
		/// RTCM std stations
		/// </summary>
		public ICollection<StdStation> RTCMStations
		{
			get { return rtcmStations; }
		}

		/// <summary>
		/// UHF std stations
		/// </summary>
		public ICollection<StdStation> UHFStations
		{
			get { return uhfStations; }
		}

		/// <summary>
		/// Clears the existing lists and loads the station lists
		/// from a given file, using the default encoding.
		/// </summary>
		/// <param name="path"></param>
		public void LoadFromFile(string path)
		{
			LoadFromFile(path, null);
		}

		/// <summary>
		/// Clears the existing lists and loads the station lists
		/// from a given file, assuming specified encoding.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="encoding">The encoding scheme for the file.</param>
		public void LoadFromFile(string path, Encoding encoding)
		{
			// Each load replaces the earlier contents. If the file fails partway, the lists keep
			// only the stations read before the failure.
			hfStations.Clear();
			mfStations.Clear();
			rtcmStations.Clear();
			uhfStations.Clear();
			// A null encoding falls back to the StreamReader default encoding.
			bool hasEncoding = true;
			if (encoding == null)
			{
				hasEncoding = false;
			}
			using (StreamReader reader = hasEncoding ? new StreamReader(path, encoding) : new StreamReader(path))
			{
				// Counts from 0 and includes skipped lines, so the reported number is the
				// zero-based line index.
				int i = 0;
				try
				{
					for (string line = reader.ReadLine(); line != null; line = reader.ReadLine(), i++)
					{
						line = line.Trim();
						if (line.Length == 0 || line[0] == '#')
							continue;
						// A plain split with no quoting, so a name holding a comma makes the field
						// count wrong and the line is skipped.
						string[] fields = line.Split(',');
						// Only exactly 10 fields are accepted. Anything else is dropped without
						// notice.
						if (fields.Length != 10)
						{
							continue;
						}
						StdStation station = new StdStation();
						station.UID = fields[0];
						int u = -1;
						// The field is read with StringTo helpers. When a field does not parse,
						// the preset value is kept: -1 for the ID, 0 for the others.
						StringTo.Int(fields[3], ref u);
						station.StationID = u;
						// The name is the third field. The first field becomes the UID.
						station.Name = fields[2];
						double f1 = 0;
						StringTo.Double(fields[4], ref f1);
						station.Frequency1 = f1;
						double f2 = 0;
						StringTo.Double(fields[5], ref f2);
						station.Frequency2 = f2;
						int rate = 0;
						StringTo.Int(fields[6], ref rate);
						station.Bitrate = rate;
						double lat = 0;
						StringTo.Double(fields[7], ref lat);
						station.Latitude = lat;
						double lon = 0;
						StringTo.Double(fields[8], ref lon);
						station.Longitude = lon;
						// Only "y" or "Y" counts as encrypted. Any other text means not encrypted.
						station.Encrypted = fields[9].ToLower(CultureInfo.InvariantCulture) == "y";
						// Lines with an unknown band are parsed but not stored in any list.
						switch (fields[1].ToLower(CultureInfo.InvariantCulture))
						{
							case "hf":
								hfStations.Add(station);
								continue;
							case "mf":
								mfStations.Add(station);
								continue;
							case "rtcm":
								rtcmStations.Add(station);
								continue;
							case "uhf":
								uhfStations.Add(station);
								continue;
						}
					}
				}
				catch (Exception e)
				{
					string message = string.Format("Read exception at line {0}", i);
					// Any exception, including one from the StationListing parse, is wrapped with
					// the line index. The lists then hold a partial load.
					throw new InvalidDataException(message, e);
				}
			}
		}

	}
}
