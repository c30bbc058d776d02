namespace Lorlerix.API
{
	/// <summary>
	/// Position feature holding UKOOA statistics.
	/// </summary>
	public class UKOOAFeature: PositionFeature<IXMETRA.GNSS.UKOOAStatistics>
	{
		/// <summary>
		/// Position feature type ID of the UKOOA feature.
		/// </summary>
		public const int UKOOA_ID = 107;

		#region constructors
		/// <summary>
		/// Construct the UKOOA feature.
		/// </summary>
		public UKOOAFeature(): base(new IXMETRA.GNSS.UKOOAStatistics())
		{
		}
		/// <summary>
		/// Construct the UKOOA feature with an initial value.
		/// </summary>
		/// <param name="ukooa">The value to initialise the statistics</param>
		public UKOOAFeature(IXMETRA.GNSS.UKOOAStatistics ukooa): base(new IXMETRA.GNSS.UKOOAStatistics())
		{
			// The base is given a fresh statistics object first, then the given value is set over
			// it.
			this.SetValue(ukooa);
		}
		/// <summary>
		/// Construct the UKOOA block with the value from the
		/// supplied block
		/// </summary>
		/// <param name="ukooa">The Ukooa block to copy from</param>
		public UKOOAFeature(IPositionFeature ukooa): base(new IXMETRA.GNSS.UKOOAStatistics())
		{
			this.Copy(ukooa);
		}
		
		#endregion constructors

		#region overridable function
		/// <summary>
		/// Return the position feature type
		/// </summary>
		public override int TypeID
		{
			get { return UKOOA_ID; }
		}
		/// <summary>
		/// Return the feature description
		/// </summary>
		public override string Description
		{
			get { return "UKOOA Statistics"; }
		}
		/// <summary>
		/// Return an instance of the UKOOA feature
		/// </summary>
		public override IPositionFeature CreateDefault()
		{
			return new Lorlerix.API.UKOOAFeature();
		}
		/// <summary>
		/// Clone and return a copy of the UKOOA feature
		/// </summary>
		public override IPositionFeature Clone()
		{
			return new Lorlerix.API.UKOOAFeature(this);
		}
		/// <summary>
		/// Copy the supplied feature into this feature
		/// </summary>
		/// <param name="toCopy">The feature value block to copy from</param>
		public override void Copy(IPositionFeature toCopy)
		{
			try
			{
				// A feature of any other type throws on the cast and is ignored, leaving this
				// value unchanged.
				UKOOAFeature feature = (UKOOAFeature)toCopy;
				// The value is cloned so the two features do not share statistics.
				this.Value = (IXMETRA.GNSS.UKOOAStatistics)feature.Value.Clone();
			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// Set the block to its default value.
		/// </summary>
		public override void SetToDefault()
		{
			this.Value.SetToDefault();
			// Raised after the reset so listeners see the default value.
			this.OnValueChanged();
		}

		/// <summary>
		/// Return the number of bytes we need to flatten the contents of 
		/// the object into.
		/// </summary>
		public override int BytesRequired
		{
			get
			{ 
				return this.Value.BytesRequired; }
		}
		/// <summary>
		/// Read the parameter from the stream.
		/// </summary>
		/// <param name="reader">The stream to read from.</param>
		/// <returns><c>true</c> if successfully read from the input stream, otherwise <c>false</c> if a streaming exception occured.</returns>
		public override bool ReadFrom(System.IO.BinaryReader reader)
		{
			return this.Value.ReadFrom(reader);
		}

		/// <summary>
		/// Write the parameter out to the stream.
		/// </summary>
		/// <param name="writer">The stream to fill.</param>
		public override void WriteTo(System.IO.BinaryWriter writer)
		{
			this.Value.WriteTo(writer);
		}

		#endregion overridable functions
	}
}
