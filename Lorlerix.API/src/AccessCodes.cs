using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using Lorlerix.API.Logging;
using IXMETRA.IO;

namespace Lorlerix.API
{
	/// <summary>
	/// Class that relates access codes to the set of Position Services
	/// that they enable the user to obtain.  A user can purchase an 
	/// access code.  The purchased code may enable more than one 
	/// positioning service (typically - HP (QSAPP & QuasiGlobal), SBAS, 
	/// and MSAS).
	/// 
	/// The set of mappings between access codes and PositionServices 
	/// is customisable: it can be read from an XML file in the same
	/// directory as the Lorlerix API.  If the file is not found when the
	/// API first attempts to read it, an internal default is created and
	/// saved to the location where the file was expected.  This file can
	/// then be edited in a manner that is appropriate for the stations.
	/// 
	/// It is also possible to supply a filter list of PositionServices 
	/// through the ServiceFilter property.  Any service in this list 
	/// will not be returned by the LookupServices method.  This is 
	/// intended to allow blocking of services that are "included" as
	/// standard, such as SBAS L1/L2, and MSS.
	/// 
	/// There are two useful querying methods.  LookupServices takes an 
	/// access code and returns a collection of all the Position Services
	/// that are granted by the access code (modified by the ServiceFilter).
	/// 
	/// GetServicesDescription is similar, returning a comma-seperated list
	/// of service descriptions, suitable for displaying in a user interface.
	/// </summary>
	public static class AccessCodes
	{
		/// <summary>
		/// Stays null until the first lookup, which runs RunOnce; a non-null list means the
		/// mappings are already loaded or defaulted.
		/// </summary>
		private static List<AccessCodeMapping> codeMappings = null;
		/// <summary>
		/// A shared empty result, returned for an empty code, an unknown code, or as the starting
		/// value before a match is found.
		/// </summary>
		private static PositionService[] noServices = new PositionService[0];
		private static string filePath = null;

		static AccessCodes()
		{
			// The directory is taken from the calling assembly's name, not from its location, so
			// this path is only as full as that name is.
			string dir = Path.GetDirectoryName(Assembly.GetCallingAssembly().GetName().Name);
			// Setting the property, not the field, so that BuildFilter runs and ServiceFilter is
			// never null before the first lookup.
			FilePath = Path.Combine(dir, "AccessCodeMappings.xml");
		}

		/// <summary>
		/// The fully-qualified path (filename only) of the XML file that will be used to configure access codes.
		/// By default, this is "AccessCodeMappings.xml" combined with the directory part of the calling assembly's name.
		/// </summary>
		public static string FilePath
		{
			get { return filePath; }
			set
			{
				filePath = value;
				// The filter depends on the directory of the mappings file, so it is rebuilt
				// whenever the path changes.
				BuildFilter();
			}
		}
		/// <summary>
		/// A list of positioning services that should not be returned.  Typically this is used
		/// to hide service that are "free" such as MSS, SBAS....
		/// </summary>
		public static List<PositionService> ServiceFilter
		{
			get; set;
		}
		/// <summary>
		/// Obtain a list of position services that are activated by the given access code.
		/// </summary>
		/// <param name="code">The user-entered single-character access code (case-sensitive).</param>
		/// <returns>A collection of Position services activated by the user's access code.</returns>
		public static ICollection<PositionService> LookupServices(char code)
		{
			return LookupServices(new string(code, 1));
		}
		/// <summary>
		/// Obtain a list of position services that are activated by the given access code.
		/// **Only the first letter of the string is considered**
		/// </summary>
		/// <param name="code">The user-entered single-character access code (case-sensitive).</param>
		/// <returns>A collection of Position services activated by the user's access code.</returns>
		public static ICollection<PositionService> LookupServices(string code)
		{
			// Null or empty input returns the shared empty collection without loading the
			// mappings.
			if (code == null || code.Length == 0)
				return noServices;

			// Lazy load. A failed read still leaves an empty, non-null list, so the file is not
			// read again afterwards.
			if (codeMappings == null)
				RunOnce();
			ICollection<PositionService> services = noServices;
			foreach (AccessCodeMapping acm in codeMappings)
			{
				//use only the first char of code.
				if (acm.Code[0] == code[0])
				{
					// A copy is taken so that removing filtered services never changes the stored
					// mapping.
					services = new List<PositionService>(acm.Services);
					foreach (PositionService svc in ServiceFilter)
						services.Remove(svc);
					// The first mapping with a matching first character wins; later duplicates in
					// the file are ignored.
					break;
				}
			}
			return services;
		}
		/// <summary>
		/// Obtains a comma-seperated list of services that are activated by the code.
		/// </summary>
		/// <param name="code">The access code.</param>
		/// <returns>The services description string.</returns>
		public static string GetServicesDescription(string code)
		{
			ICollection<PositionService> services = LookupServices(code);
			if (services.Count == 0)
				return "";
			List<string> strs = new List<string>();
			foreach (PositionService svc in services)
			{
				// Services with no description are left out, so the string may list fewer names
				// than the collection.
				IServiceDesc sd = ServiceDirectory.GetDesc(svc, 0);
				if (sd != null)
					strs.Add(sd.Name);
			}
			return String.Join(", ", strs.ToArray());
		}
		private static void RunOnce()
		{
			// Assigned first so that a deserialise failure still leaves an empty list, and every
			// lookup then returns no services.
			codeMappings = new List<AccessCodeMapping>();
			if (File.Exists(FilePath))
			{
				XmlSerializer xs = new XmlSerializer(typeof(List<AccessCodeMapping>));
				FileStream s = null;
				try
				{
					s = File.OpenRead(FilePath);
					XmlReaderSettings settings = new XmlReaderSettings();
					// DTDs are refused and no resolver is set, so the file cannot pull in external
					// entities.
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					codeMappings = (List<AccessCodeMapping>)xs.Deserialize(XmlReader.Create(s, settings));
				}
				catch (Exception e)
				{
					EventLogger.TheEventLog.Add(new EventReport("Access File Mappings", EventType.Error, "System", "Error reading access code mappings from " + FilePath + ": " + e.Message));
					System.Diagnostics.Trace.Write("Error reading access code mappings from " + FilePath + ": " + e.Message + "\n" + e.StackTrace);
				}
				finally
				{
					if (s != null) s.Close();
				}
			}
			else
			{
				codeMappings.Add(new AccessCodeMapping("a", new PositionService[] { PositionService.MSS, PositionService.Island_L }));
				codeMappings.Add(new AccessCodeMapping("i", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.DLP }));
				codeMappings.Add(new AccessCodeMapping("l", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP }));
				codeMappings.Add(new AccessCodeMapping("m", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP }));
				codeMappings.Add(new AccessCodeMapping("n", new PositionService[] { PositionService.DLP, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old }));
				codeMappings.Add(new AccessCodeMapping("o", new PositionService[] { PositionService.MSS, PositionService.DLP, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old }));
				codeMappings.Add(new AccessCodeMapping("q", new PositionService[] { PositionService.MSS, PositionService.StaticRTK }));

				codeMappings.Add(new AccessCodeMapping("A", new PositionService[] { PositionService.StaticRTK }));
				codeMappings.Add(new AccessCodeMapping("B", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.HP_Q, PositionService.RTIFF }));
				codeMappings.Add(new AccessCodeMapping("D", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.HP_Q, PositionService.RTIFF }));
				codeMappings.Add(new AccessCodeMapping("E", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP }));
				codeMappings.Add(new AccessCodeMapping("F", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP }));

				codeMappings.Add(new AccessCodeMapping("G", new PositionService[] { PositionService.DLP, PositionService.StaticRTK }));
				codeMappings.Add(new AccessCodeMapping("H", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("I", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("J", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP }));

				codeMappings.Add(new AccessCodeMapping("K", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("L", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("M", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP }));
				codeMappings.Add(new AccessCodeMapping("N", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q, PositionService.Island, PositionService.RTIFF, PositionService.HP_L }));

				codeMappings.Add(new AccessCodeMapping("O", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q, PositionService.Island, PositionService.RTIFF, PositionService.HP_L }));
				codeMappings.Add(new AccessCodeMapping("P", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old }));
				codeMappings.Add(new AccessCodeMapping("Q", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q, PositionService.Island }));

				codeMappings.Add(new AccessCodeMapping("R", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.HP_Q, PositionService.Island }));
				codeMappings.Add(new AccessCodeMapping("S", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old }));

				codeMappings.Add(new AccessCodeMapping("T", new PositionService[] { PositionService.Island_L }));

				codeMappings.Add(new AccessCodeMapping("2", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("3", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.Island_old, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("4", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP_Q }));
				codeMappings.Add(new AccessCodeMapping("5", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP_Q }));

				codeMappings.Add(new AccessCodeMapping("6", new PositionService[] { PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP, PositionService.HP_Q, PositionService.Island }));
				codeMappings.Add(new AccessCodeMapping("7", new PositionService[] { PositionService.MSS, PositionService.StaticRTK, PositionService.OceanPPP, PositionService.DLP, PositionService.Island_old, PositionService.HP, PositionService.HP_Q, PositionService.Island }));

				XmlSerializer xs = new XmlSerializer(typeof(List<AccessCodeMapping>));
				FileStream s = null;
				try
				{
					// OpenOrCreate does not truncate. This branch only runs when the file did not
					// exist, so nothing old is left behind.
					s = new FileStream(FilePath, FileMode.OpenOrCreate);
					xs.Serialize(s, codeMappings);
				}
				catch (Exception e)
				{
					EventLogger.TheEventLog.Add(new EventReport("Access File Mappings", EventType.Error, "System", "Error writing access code mappings to " + FilePath + ": " + e.Message));
					// This is the write path, although the trace text says "reading".
					System.Diagnostics.Trace.Write("Error reading access code mappings from " + FilePath + ": " + e.Message + "\n" + e.StackTrace);
				}
				finally
				{
					if (s != null) s.Close();
				}
			}
		}
		/// <summary>
		/// OceanPPP is hidden unless a file named Lorlerix.PPP sits beside the mappings file. The
		/// filter is replaced, not added to, on each call.
		/// </summary>
		private static void BuildFilter()
		{
			string path = Path.GetDirectoryName(FilePath);
			ServiceFilter = new List<PositionService>();
			if (!File.Exists(Path.Combine(path, "Lorlerix.PPP")))
			{
				ServiceFilter.Add(PositionService.OceanPPP);
			}
		}
	}
}
