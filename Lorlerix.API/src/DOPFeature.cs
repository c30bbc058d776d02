using System;
using IXMETRA.GNSS;
using IXMETRA.IO;
using System.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// The DOP Feature implementation - holds a DOP value
    /// </summary> 
    public class DOPFeature : PositionFeature<DOP>
    {   
        /// <summary>
        /// This id is the TypeID of every DOPFeature.
        /// </summary>
        public const int DOP_ID = 106;

        #region Constructors - Destructor

        /// <summary>
        /// Default constructor - initialises an empty DOP value
        /// </summary>
        public DOPFeature()
            : base(new DOP())
        { }

        /// <summary>
        /// DOP constructor - copies the given value
        /// </summary>
        /// <param name="dop">The Value to copy</param>
        /// <exception cref="DOPFeature.Exception">
        /// Thrown if the value is incorrect. Currently cannot be thrown.
        /// </exception>
        public DOPFeature(DOP dop)
            : base(new DOP())
        {
            this.SetValue(dop);
        }

        /// <summary>
        /// DOP constructor - copies the given value
        /// </summary>
        /// <param name="dop">The Value to copy</param>
        /// <exception cref="DOPFeature.Exception">
        /// Thrown if the value is incorrect. Currently cannot be thrown.
        /// </exception>
        public DOPFeature(IPositionFeature dop)
            : base(new DOP())
        {
            this.Copy(dop);
        }

        #endregion


        /// <summary>The ID of the feature</summary>
        public override int TypeID    
        {
            get { return DOP_ID; }            
        }

        /// <summary>The description text</summary>
        public override string Description
        {
            get { return "DOP"; }
        }
         
        /// <summary>Creates a default instance of the feature</summary>
        /// <returns>The newly constructed feature instance</returns>
        public override IPositionFeature CreateDefault()
        {
            return new DOPFeature();
        }

        /// <summary>Creates a copy of the feature</summary>
        /// <returns>The newly constructed feature instance</returns>
        /// <remarks>
        /// This method clones an existing instance,
        /// and sets it to the given DOP value. The new instance will have the same
        /// typeID and description as this instance.
        /// </remarks>
        public override IPositionFeature Clone()
        {
            // Clone goes through the constructor that takes an IPositionFeature, so the clone's
            // DOP is filled by Copy.
            return new DOPFeature(this);
        }

        /// <summary>
        /// Gets or sets the value of the DOP Feature
        /// </summary>
        public DOP DOP
        {
            get { return this.Value; }
            // The setter goes through SetValue, while Copy writes into the existing DOP object
            // instead.
            set { this.SetValue(value); }
        }

        /// <summary>Copies the given feature into this instance</summary>
        /// <param name="toCopy">The feature to copy</param>
        /// <exception cref="DOPFeature.Exception">
        /// Thrown if the given feature is the incorrect class type
        /// </exception>
        public override void Copy(IPositionFeature toCopy)
        {
            try 
            { 
                DOPFeature obj; 
                obj = (DOPFeature)toCopy;
                // The values are copied into the DOP this feature already holds, so the source and
                // the copy do not share a DOP instance.
                this.Value.Copy(obj.Value);
            }
            catch (PositionFeature<DOP>.Exception) { }
        }
 
        /// <summary>
        /// Sets the value of this feature to its default
        /// </summary>
        public override void SetToDefault()
        {
            // Resets the held DOP in place rather than replacing it, so any reference to the old
            // value sees the reset.
            this.Value.SetToDefault();
        }

        /// <summary>Returns the number of bytes required to encode this feature</summary>
        public override int BytesRequired
        {
            // The size depends on the DOP value's own encoding.
            get { return Value.BytesRequired; }
        }
 
        /// <summary>Reads the value of the feature</summary>
        /// <param name="reader">The reader to decode the value from</param>
        /// <returns>False on read error</returns>
       public override bool ReadFrom(BinaryReader reader)
        {
            // Decoding fills the held DOP in place and returns its success flag.
            return Value.ReadFrom(reader);
        }

        /// <summary>Writes the current value of the feature</summary>
        /// <param name="writer">The writer to decode the value from</param>
        public override void WriteTo(BinaryWriter writer)
        {
            Value.WriteTo(writer);
        }
    }
}
