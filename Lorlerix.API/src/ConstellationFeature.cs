using System;
using System.IO;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// The constellation feature implementation - holds a constellation
    /// </summary>
    public class ConstellationFeature : PositionFeature<IConstellation>
    {
        #region Constructor - Destructor
        /// <summary>
        /// The ConstellationID
        /// </summary>
        public const int ConstellationID = 105;

        /// <summary>The ID of the feature</summary>
        public override int TypeID
        {
            get { return ConstellationFeature.ConstellationID; }
        }

        /// <summary>The description text</summary>
        public override string Description
        {
            get { return "Constellation"; }
        }

        /// <summary>
        /// Default constructor - initalises an empty constellation
        /// </summary>
        public ConstellationFeature()
            : base(new Constellation())
        { }

        /// <summary>
        /// Constructor - copies a constellation
        /// </summary>
        /// <param name="con">The Constellation to copy</param>
        public ConstellationFeature(IConstellation con)
            : base(new Constellation())
        {
            this.SetConstellation(con);
        }

        #endregion

        #region IConstellationFeature Members
        /// <summary>
        /// Sets the value of the Constellation
        /// </summary>
        /// <param name="constellation">The new Constellation value</param>
        public void SetConstellation(IConstellation constellation)
        {
            // Whether this copies the constellation or stores the given reference depends on the
            // base class SetValue.
            this.SetValue(constellation);
        }

        /// <summary>
        /// Gets the current Constellation value
        /// </summary>
        public IConstellation Constellation
        {
            get { return this.Value; }
            set { this.SetConstellation(value); }
        }
        #endregion

        #region IPositionFeature Members

        /// <summary>Creates a default instance of the feature</summary>
        /// <returns>The newly constructed feature instance</returns>
        public override IPositionFeature CreateDefault()
        {
            return new ConstellationFeature();
        }

        /// <summary>Creates a copy of the feature</summary>
        /// <returns>The newly constructed feature instance</returns>
        /// <remarks>
        /// This method clones an existing instance,
        /// and sets it to the given value. The new instance will have the same
        /// typeID and description as this instance.
        /// </remarks>
        public override IPositionFeature Clone()
        {
            // The clone is built through the copy constructor, so it holds whatever SetValue keeps
            // from this feature's constellation.
            return new ConstellationFeature(this.Constellation);
        }

        /// <summary>Copies the given feature into this instance</summary>
        /// <param name="toCopy">The feature to copy</param>
        /// <exception cref="PositionFeature.Exception">
        /// Thrown if the given feature is the incorrect class type
        /// </exception>
        public override void Copy(IPositionFeature toCopy)
        {
            try
            {
                ConstellationFeature obj;
                obj = (ConstellationFeature)toCopy;                
                this.SetConstellation(obj.Constellation);
            }
            catch (PositionFeature<IConstellation>.Exception) { }
        }

        /// <summary>
        /// Sets the value of this feature to its default
        /// </summary>
        public override void SetToDefault()
        {
            // Resetting installs a new empty Constellation instead of clearing the current one.
            this.SetConstellation(new Constellation());
        }

        /// <summary>Returns the number of bytes required to encode this feature</summary>
        public override int BytesRequired
        {
            // The size is not fixed; it comes from the constellation currently held.
            get { return this.Value.BytesRequired; }
        }

        /// <summary>Reads the value of the feature</summary>
        /// <param name="reader">The reader to decode the value from</param>
        /// <returns>False on read error</returns>
        public override bool ReadFrom(BinaryReader reader)
        {
            // Decoding goes straight into the held constellation, so bytes read before a failure
            // stay in it.
            return this.Value.ReadFrom(reader);
        }

        /// <summary>Writes the current value of the feature</summary>
        /// <param name="writer">The writer to decode the value from</param>
        public override void WriteTo(BinaryWriter writer)
        {
            this.Value.WriteTo(writer);
        }
        #endregion
  
    }
}
