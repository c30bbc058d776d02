/*
 * Builds a list of application paths keyed by name from an XML file, keeps only entries whose path
 * exists on disk, and sorts them by key. The indexer returns the path at a given position, or an
 * empty string past the end.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace brinetro.Modules.ApplicationList
{	
	internal class KeyValueList
	{

		#region Constructors
		
		public KeyValueList()
		{
			this.keyvalueList = new List<KeyValuePair>();
		}

		public KeyValueList(string xmlfile)
		{
			this.keyvalueList = new List<KeyValuePair>();

			this.ReadApplicationsFromXmlFile(xmlfile);
		}

		#endregion
		#region property

		public string this[int index]
		{
			get
			{
				if (index < this.keyvalueList.Count)
					return this.keyvalueList[index].value;
				return string.Empty;
			}
		}
		#endregion

		#region property

		public int Count
		{
			get
			{
				return this.keyvalueList.Count;
			}
		}
		#endregion

		#region Private-and-Public-Methods

		public bool ReadApplicationsFromXmlFile(string filepath)
		{
			if (filepath == null || (File.Exists(filepath) == false))
				return false;
			using(XmlReader reader = XmlReader.Create(filepath))
			{
				try
				{
					while (reader.Read())
					{
						if (reader.IsStartElement())
						{   
							switch(reader.Name)
							{   
								case "application":
									// The key comes from the element's key attribute. Read then
									// moves to the next node, normally the element's text, which
									// is trimmed and taken as the path.
									string key = reader["key"];
									if (key != null && reader.Read())
									{   
										string value = reader.Value.Trim();
										if( value != null && File.Exists(value))
										{
											KeyValuePair item = new KeyValuePair();
											item.key = key;
											item.value = value;
											this.keyvalueList.Add(item);
										}
									}

									break;
								default:
									break;
							}
						}
					}
				}
				catch
				{
					// seems to be an incorrectly formatted file
					this.keyvalueList.Clear();
					return false;
				}
			}

			// sort the list
			this.keyvalueList.Sort(delegate(KeyValuePair pair1, KeyValuePair pair2)
			{   
				return pair1.key.CompareTo(pair2.key);
			});

			return true;
		}

		#endregion // Private-and-Public-Methods

		#region Private-Members

		struct KeyValuePair
		{
			public string key;
			public string value;
		}

		List<KeyValuePair> keyvalueList;

		#endregion
	}
}
