using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA;
using IXMETRA.IO;


namespace Lorlerix.API
{
	#region PositionFeatures
	/// <summary>
	/// A set of position features.
	/// </summary>
	class PositionFeatures : IPositionFeatures 
	{
		/// <summary>
		/// One encoded feature block read from a stream, held until it is matched by type ID.
		/// </summary>
		private class FeatureBytes
		{
			private int ident;
			private Bytes bytes;

			public FeatureBytes(int _ident, Bytes _bytes)
			{
				ident = _ident;
				bytes = _bytes;
			}

			public int Ident { get { return ident; } }

			public Bytes Bytes { get { return bytes; } }
		}

		#region Data Fields
		private List<IPositionFeature> features;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public PositionFeatures()
		{
			features = new List<IPositionFeature>();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="position"></param>
		public PositionFeatures( IPositionFeatures position) 
		{
			features = new List<IPositionFeature>();
			Copy(position);
		}
		#endregion

		#region IRegularClass<IPositionFeatures> Members
		/// <summary>
		/// The default is an empty position with no features..
		/// </summary>
		/// <returns></returns>
		public IPositionFeatures CreateDefault()
		{
			return new PositionFeatures();
		}

		public IPositionFeatures Clone()
		{
			return new PositionFeatures(this);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public void SetToDefault()
		{
			foreach(IPositionFeature feature in features) feature.SetToDefault();
		}



		/// <summary>
		/// Copy other items into this object.
		/// </summary>
		/// <param name="position"></param>
		public void Copy(IPositionFeatures position)
		{
			//Add missing features	
			IPositionFeature existingFeature;
			foreach(IPositionFeature posFeature in position )
			{
				existingFeature = Find(posFeature.TypeID);
				// Clones are added so this set never shares feature objects with the source.
				if(existingFeature == null) features.Add(posFeature.Clone());
			}

			IPositionFeature updateFeature;
			foreach(IPositionFeature nav in features)
			{
				updateFeature = position.Find(nav.TypeID);
				if(updateFeature == null)
				{
					nav.SetToDefault();
					continue;
				}

				nav.Copy(updateFeature);
			}
		}

		/// <summary>
		/// Add a whole new position feature type.
		/// </summary>
		/// <param name="feature"></param>
		public void Add(IPositionFeature feature)
		{
			features.Add(feature);
		}

		/// <summary>
		/// Removes only the first feature with this type ID. Returning at once avoids further
		/// iteration over the modified list.
		/// </summary>
		public void Remove(int ident)
		{
			foreach(IPositionFeature nav in features)
			{
				if(nav.TypeID == ident) 
				{
					features.Remove(nav);
					return;
				}
			}
		}

		/// <summary>
		/// Copy a position into our current list.
		/// </summary>
		/// <param name="update"></param>
		public void Update(IPositionFeature update)
		{
			// Updates for feature types not already in the set are ignored. Errors during copy are
			// swallowed, leaving the feature as it was.
			IPositionFeature thisFeature = Find(update.TypeID);
			if(thisFeature == null) 
			{
				return;
			}
			try 
			{
				thisFeature.Copy(update);
			}
			catch(Exception) 
			{
			}
		}
		#endregion

		#region IList Members
		/// <summary>
		/// The amount of IPosition items.
		/// </summary>
		public int Length { get { return features.Count; } }

		/// <summary>
		/// Return a feature according to its index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public IPositionFeature this[int index]
		{
			get
			{
				return features[index];
			}
		}
		#endregion

		#region Default finder methods
		/// <summary>
		/// Search through the current list of features and return
		/// the one with a matching type id.
		/// </summary>
		/// <param name="ident"></param>
		/// <returns></returns>
		public IPositionFeature Find(int ident)
		{
			foreach(IPositionFeature nav in features)
			{
				if(nav.TypeID == ident) 
					return nav;
			}

			return null;
		}

		#endregion

		#region IEnumerable<IPositionFeature> Members
		public IEnumerator<IPositionFeature> GetEnumerator()
		{
			return features.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return features.GetEnumerator();
		}

		#endregion

		#region IFlattenable Members

		public int BytesRequired
		{
			get { return GetBytesRequired(); }
		}

		/// <summary>
		/// Layout is a 2-byte count, then per feature a 2-byte ID, 2 more bytes and the feature
		/// body. For example, bodies of 10 and 4 bytes give 2+(4+10)+(4+4) = 24.
		/// </summary>
		private int GetBytesRequired()
		{
			int totalBytesRequired = 2; // Count
			foreach(IPositionFeature feature in features)
			{
				totalBytesRequired += 2; //Identity number
				totalBytesRequired += 2; //Type Count
				totalBytesRequired += feature.BytesRequired;
			}
			return totalBytesRequired;
		}

		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);

			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// Capacity is preset from the computed size so the buffer does not grow while writing.
			bytes.Capacity = BytesRequired; 
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

			WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			// All blocks are read before any is applied. Blocks for unknown type IDs are then
			// ignored.
			List<FeatureBytes> blocks = new List<FeatureBytes>();

			int count = 0;
			try
			{
				count = reader.ReadInt16();

				for (int i = 0; i < count; i++)
				{
					int ident = reader.ReadInt16();
					Bytes bytes = new Bytes();
					bytes.ReadFrom(reader);
					blocks.Add(new FeatureBytes(ident, bytes));
				}

				//Apply to allocated features
				FeatureBytes block;
				foreach (IPositionFeature feature in features)
				{
					block = Find(blocks, feature.TypeID);
					if (block == null)
					{
						// A feature with no block in the input is reset to default.
						feature.SetToDefault();
					}
					else
					{
						feature.Decode(block.Bytes);
					}
				}
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		public void WriteTo(BinaryWriter writer)
		{
			// Count and type IDs are written as Int16, so both must fit in 16 bits.
			writer.Write((Int16)features.Count);
			Bytes bytes;
			foreach(IPositionFeature feature in features)
			{
				writer.Write((Int16)feature.TypeID);
				bytes = feature.Encode();
				bytes.WriteTo(writer);
			}
		}

		private FeatureBytes Find(List<FeatureBytes> readBytes, int ident)
		{
			foreach(FeatureBytes readBlock in readBytes)
			{
				if(readBlock.Ident == ident) return readBlock;
			}
			return null;
		}

		#endregion
	}
	#endregion
}
