using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Class implementation of a configuration.
	/// </summary>
	public class StdKeyedDataItems : Lorlerix.API.IKeyedDataItemsConfig<string, string>, IXMETRA.IFlattenable
	{
		/// <summary>
		/// This initialiser is replaced by every constructor before use.
		/// </summary>
		private Dictionary<string, string> dataStore = new Dictionary<string, string>();
		
		/// <summary>
		/// Create a basic configuration.
		/// </summary>		
		public StdKeyedDataItems()
		{
			dataStore = new Dictionary<string, string>();
		}
		/// <summary>
		/// Constructor to copy the contents of the dictionary.
		/// </summary>
		/// <param name="data">Dictionary of values to configure the object with.</param>
		public StdKeyedDataItems (IDictionary<string, string> data)
		{
			dataStore = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> kvPair in data)
			{
				// Add throws on a duplicate key; an IDictionary cannot hold one, so a copy keeps
				// every entry.
				dataStore.Add(kvPair.Key, kvPair.Value);
			}
		}
		
		/// <summary>
		/// Copy constructor.
		/// </summary>
		public StdKeyedDataItems(IKeyedDataItemsConfig<string, string> data)
		{
			dataStore = new Dictionary<string, string>();
			foreach(string key in data.Keys)
			{
				dataStore.Add(key, data[key]);
			}
		}

		/// <summary>
		/// Copy data to anotehr keyed data item set.
		/// </summary>
		/// <param name="copyTo">object to copy to.</param>
		public void CopyTo(IKeyedDataItemsConfig<string, string> copyTo)
		{
			foreach(string key in dataStore.Keys)
			{
				// The indexer overwrites existing keys in the target instead of throwing.
				copyTo[key] = dataStore[key];
			}
		}

		/// <summary>
		/// Add a new key-data to the dictionary.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		public void Add(string key, string data)
		{
			// Throws if the key already exists; use the indexer to replace a value.
			dataStore.Add(key, data);
		}
		#region IKeyedDataItems Members

		/// <summary>
		/// Return the collection of data item keys.
		/// </summary>
		public System.Collections.Generic.ICollection<string> Keys
		{
			get { return dataStore.Keys; }
		}
		/// <summary>
		/// Indexer for the data items.
		/// </summary>
		public string this[string key]
		{
			// An absent key throws rather than returning null.
			get { return dataStore[key]; }
			set { dataStore[key] = value; }
		}

		#endregion


		#region Flattenable members
		//Differering number of bytes it takes to encode the string as UTF8 characters
		//then requires that the flatten byte size is dynamic.
		/// <summary>
		/// Return the number of bytes required to flatten.
		/// </summary>
		public int BytesRequired
		{
			get 
			{
				// 4 bytes hold the Int32 entry count written first by WriteTo.
				int length = 4;

				foreach (string key in dataStore.Keys)
				{
					length += Flattenable.BytesRequired<string>(key);
					length += Flattenable.BytesRequired<string>(dataStore[key]);
				}
				return length;
			}

		}

		/// <summary>
		/// Decodes the complete Keyed Data contents from a set of Bytes.
		/// </summary>
		/// <param name="bytes">The Bytes to be decoded from.</param>
		/// <returns><c>true</c> if decoding succeded, <c>false</c> otherwise.</returns>
		public bool Decode(Bytes bytes)
		{
			BytesReader bytesreader = new BytesReader(bytes);
			// PC byte order must match the order used by Encode, or the count decodes wrongly.
			OrderedBinaryReader binReader = new OrderedBinaryReader(bytesreader, ByteOrder.PC);

			return ReadFrom(binReader);
		}

		/// <summary>
		/// Encodes the complete Keyed Data contents into a new Bytes.
		/// </summary>
		/// <returns>The string as encoded.</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// Capacity is set up front from BytesRequired, which must match what WriteTo writes.
			bytes.Capacity = this.BytesRequired;

			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter binWriter = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(binWriter);

			return bytes;
		}

		/// <summary>
		/// Raw binary read function assumes that the reader is
		/// reading from a telegram body.
		/// </summary>
		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// The store is cleared first, so a failed read leaves only the pairs read before
				// the error and returns false.
				dataStore.Clear();
				int dataCount = reader.ReadInt32();
				for (int i = 0; i < dataCount; i++)
				{
					string key = reader.ReadString();
					string data = reader.ReadString();
				
					// A duplicate key in the input throws here and the read returns false.
					dataStore.Add(key, data);
				}
				return true;
			}
			catch (Exception) { return false; }
			
		}

		/// <summary>
		//Writes a series of length prepended UTF8 strings that are then read back as a parameter key pair
		/// Writes the contents of the dictionary out to a binary stream writer.
		/// </summary>
		/// <param name="writer">The binary writer to write out to.</param>
		public void WriteTo(System.IO.BinaryWriter writer)
		{
			//Write the length of the dictionary
			writer.Write(dataStore.Count);
			foreach(string key in dataStore.Keys)
			{
				//Encode as parameter key, data pair
				writer.Write(key);
				// A null value throws here, since ToString is called on it.
				writer.Write(dataStore[key].ToString());
			}
		}

		#endregion


	}
}
