using System;
using System.Resources;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Reflection;

namespace IXMETRA
{
	/// <summary>
	/// ResxReader sets up ressource reading using streams, in a form
	/// that allows the reading of embedded and non-standard entities
	/// as well as standard bitmaps and icons.
	/// </summary>
	public class ResxReader
	{
		#region Static methods

		/// <summary>
		/// Attempt to load an icon from a resource embedded within THIS
		/// assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the icon file in the resource.</param>
		/// <param name="icon">A return value, icon will be the return
		/// value, if the routine was successful.</param>
		/// <returns>Returns true if successful, else icon will be null.</returns>
		static public bool ReadLocalIcon(string streamName, string fileName, out Icon icon)
		{
			// GetCallingAssembly is taken inside these public wrappers so that resources come from
			// the caller's assembly. Routing the call through another helper in this assembly
			// would change which assembly is searched.
			icon = ReadIcon(streamName, fileName, Assembly.GetCallingAssembly());
			return icon != null;
		}

		/// <summary>
		/// Attempt to load an icon from a resource embedded within THIS
		/// assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the icon file in the resource.</param>
		/// <returns>Returns icon; or null if unsuccessful.</returns>
		static public Icon ReadLocalIcon(string streamName, string fileName)
		{
			return ResxReader.ReadIcon(streamName, fileName, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Attempt to load a bitmap from a resource embedded within THIS
		/// assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the bitmap file in the resource.</param>
		/// <param name="bitmap">A return value, bitmap will be the return
		/// value, if the routine was successful.</param>
		/// <returns>Returns true if successful, else bitmap will be null.</returns>
		static public bool ReadLocalBitmap(string streamName, string fileName, out Bitmap bitmap)
		{
			bitmap = ReadBitmap(streamName, fileName, Assembly.GetCallingAssembly());
			return bitmap != null;
		}

		/// <summary>
		/// Attempt to load a bitmap from a resource embedded within THIS
		/// assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the bitmap file in the resource.</param>
		/// <returns>Returns the bitmap; or null if unsuccessful.</returns>
		static public Bitmap ReadLocalBitmap(string streamName, string fileName)
		{
			return ReadBitmap(streamName, fileName, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Attempt to load a file's bytes from a resource embedded within
		/// THIS assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the file in the resource.</param>
		/// <param name="stream">A return value, stream will be the bytes of the file,
		/// if the routine was successful.</param>
		/// <returns>Returns true if successful, else false.</returns>
		static public bool ReadLocalFile(string streamName, string fileName, out Stream stream)
		{
            return ResxReader.ReadFile(streamName, fileName, out stream,
                Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Attempt to load a file's bytes from a resource embedded within
		/// THIS assembly.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the file in the resource.</param>
		/// <returns>Returns the file's bytes in a stream; or null if unsuccessful.</returns>
		static public Stream ReadLocalFile(string streamName, string fileName)
		{
			// ReadFile sets stream to null first, so a failure returns null here.
			Stream stream;
		    ReadFile(streamName, fileName, out stream, Assembly.GetCallingAssembly());
			return stream;
		}

		/// <summary>
		/// Attempt to load an embedded resource from an assembly.
		/// The resource set is looked up under the name:
		/// 		AssemblyModuleName+"."+streamName+".resources"
		/// The fileName is the name part of the embedded resource,
		/// compared without regard to case.
		/// </summary>
		/// <param name="streamName">The 'stream' name, typically the namespace up to
		/// but not including 'Form'.
		/// </param>
		/// <param name="fileName">The file name of the file in the resource.</param>
		/// <param name="assem">The resource-bearing assembly.</param>
		/// <returns>The resource; or null if unsuccessful.</returns>
		static public object ReadObject(string streamName, string fileName, Assembly assem)
		{
			if (assem == null)
				return null;
			Stream stream = null;
			ResourceReader reader = null;
			try
			{
				// ManifestModule.Name is a file name, so its extension is dropped. "App.exe" with
				// streamName "Forms.Main" looks up "App.Forms.Main.resources". A name without a
				// dot is used whole.
				string moduleName = assem.ManifestModule.Name;
				int ix = moduleName.LastIndexOf('.');
				if (ix > 0)
					moduleName = moduleName.Substring(0, ix);
				string resourceName = moduleName + "." + streamName + ".resources";
				stream = assem.GetManifestResourceStream(resourceName);
				// When the lookup fails, the available names go to debug output. Constructing
				// ResourceReader with the null stream then throws, the catch absorbs it, and the
				// method returns null.
				if (stream == null)
				{
					string[] names = assem.GetManifestResourceNames();
					foreach (string name in names)
						System.Diagnostics.Debug.WriteLine(name);
				}
				reader = new ResourceReader(stream);
				IDictionaryEnumerator en = reader.GetEnumerator();
				while (en.MoveNext())
				{
					string FN = ((string)en.Key);
					// The match ignores case, and the first matching entry wins.
					if (String.Compare(FN, fileName, true) == 0)
					{
						return en.Value;
					}
				}
			}
			catch (Exception)
			{
				// Let it pass
			}
			finally
			{
				// Runs after the return inside the try as well. Closing the reader also closes the
				// resource stream it wraps.
				if (reader != null)
					reader.Close();
			}
			return null;
		}

		/// <summary>
		/// Read icon; uses ReadObject under the hood
		/// </summary>
		static public Icon ReadIcon(string streamName, string fileName, Assembly assem)
		{
			object obj = ReadObject(streamName, fileName, assem);
			if (obj == null)
				return null;
			// as gives null when the matched entry has another type, so a wrong type also reads as
			// failure.
			return obj as Icon;
		}

		/// <summary>
		/// Read bitmap; uses ReadObject under the hood
		/// </summary>
		static public Bitmap ReadBitmap(string streamName, string fileName, Assembly assem)
		{
			object obj = ReadObject(streamName, fileName, assem);
			if (obj == null)
				return null;
			return obj as Bitmap;
		}

		/// <summary>
		/// Read bytes of file off resource; uses ReadObject under the hood
		/// </summary>
		static public bool ReadFile(string streamName, string fileName, out Stream stream, Assembly assem)
		{
			stream = null;
			object obj = ReadObject(streamName, fileName, assem);
			if (obj == null)
				return false;
			// Three resource shapes are accepted: a Stream, a string converted through Bytes, and
			// a byte array. Any other type fails with stream left null.
			Stream strm = obj as Stream;
			if (strm != null)
			{
				stream = strm;
				return true;
			}
			string lines = obj as string;
			if (lines != null)
			{
				IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
				bytes.Add(lines);
				// MemoryStream over an existing array is not resizable and starts at position 0.
				stream = new MemoryStream(bytes.Data);
				return true;
			}
			byte[] data = obj as byte[];
			if (data == null)
				return false;
			stream = new MemoryStream(data);
			return true;
		}
		#endregion
	}
}
