using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA
{
    /// <summary>
    /// A regular wrapper around a list of regular objects
    /// </summary>
    /// <typeparam name="T">An implementation of the regular object interface</typeparam>
    public class RegularList<T> : List<T>, IRegularClass<RegularList<T>>, ICloneable, IFlattenable
        where T : IRegularClass<T>, IFlattenable
    {
        IFactory<T> factory;

        #region Canonical List Methods

        /// <summary>
        /// Create a new regular list, defaulting its factory to that implied by the contained type
        /// </summary>
        public RegularList()
        {
            // Use factory associated with type.
            this.factory = Factory.FindDefault<T>();
        }
        /// <summary>
        /// Create a new regular list, using an explicitly provided factory
        /// </summary>
        /// <param name="_factory">The factory to use to create the contained type</param>
        public RegularList(IFactory<T> _factory)
        {
            // Use provided factory
            factory = _factory;
        }
        /// <summary>
        /// Create a new regular list, using an explicitly specified creator method
        /// </summary>
        /// <param name="creator">The creator method to use to create the contained type</param>
        public RegularList(Creator<T> creator)
        {
            // Use provided creator method to create a factory
            factory = new CreatorFactory<T>(creator);
        }

        /// <summary>
        /// Implement the cloneable interface and return a default initialized object
        /// </summary>
        /// <returns>A default initialized object</returns>
        /// <remarks>Because this is a template class, there is no indication from where to obtain the default, 
        /// so the method is required in the base class</remarks>
        public RegularList<T> CreateDefault()
        {
            return new RegularList<T>();
        }
        /// <summary>
        /// Create a replica instance
        /// </summary>
        /// <param name="toCopy">Object from which to duplicate data</param>
        public RegularList(RegularList<T> toCopy)
        {
            // Inherit factory
            factory = toCopy.factory;
            // Elements are cloned, so the copy shares no element instances with the source.
            Copy(toCopy);
        }

        /// <summary>
        /// Fulfill the clonable interface by implementing typed cloning
        /// </summary>
        /// <returns>A typed replica</returns>
        public RegularList<T> Clone()
        {
            return new RegularList<T>(this);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Set this instance to the default state
        /// </summary>
        public void SetToDefault()
        {
            // Default is empty list
            Clear();
        }

        /// <summary>
        /// Reset this object from another object
        /// </summary>
        /// <param name="toCopy">Source object from which to obtain data</param>
        public void Copy(RegularList<T> toCopy)
        {
            // Clear and recreate
            Clear();

            // Define collection
            foreach (T value in toCopy)
                Add(value.Clone());
        }
        /// <summary>
        /// Reset this instance from another object but maintain a reference to a persistent object
        /// </summary>
        /// <param name="list">Source object from which to obtain data</param>
        public void Copy(IEnumerable<T> list)
        {
            // Clear and recreate
            Clear();

            // Define collection
            foreach (T value in list)
                Add(value.Clone());
        }

        #endregion

        #region IRegularClass<RegularList<T>> Members

        /// <summary>
        /// Determine the number of bytes required to encode this instance
        /// </summary>
        public int BytesRequired
        {
            // List encoding:
            // Int16 counter of objects in list
            // encoding bytes of all the member objects (in sequence)
            get
            {
                // The 2 is the Int16 count prefix; with three 8-byte elements the total is 2 + 24
                // = 26.
                int total = 2;
                foreach (T data in this)
                    total += data.BytesRequired;
                return total;
            }
        }
        /// <summary>
        /// Overwrite the object's contents from a byte packet
        /// </summary>
        /// <param name="bytes">Incoming raw bytes</param>
        /// <returns>whether the object was updated</returns>
        public bool Decode(Bytes bytes)
        {
            BytesReader stream = new BytesReader(bytes);
            // Decode and Encode both use PC byte order, so they stay symmetric only if changed
            // together.
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return this.ReadFrom(reader);
        }

        /// <summary>
        /// Create a new byte packet matching this object's contents
        /// </summary>
        /// <returns>Bytes packet</returns>
        public Bytes Encode()
        {
            Bytes value = new Bytes();
            // Capacity is preset from BytesRequired to avoid growth while writing.
            value.Capacity = this.BytesRequired;
            BytesWriter stream = new BytesWriter(value);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            this.WriteTo(writer);
            return value;
        }

        #endregion
        #region IFlattenable Members

        /// <summary>
        /// Fill this object by loading data serially from an input
        /// </summary>
        /// <param name="reader">The input from which to process data</param>
        /// <returns>Whether the operation succeeded</returns>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Read count from the input

                // Read int16
                Int16 nmrStep = reader.ReadInt16();

                // Clear self and fill up with new objects
                Clear();
                // A negative count from the input reads as zero elements.
                for (int i = 0; i < nmrStep; ++i)
                {
                    T obj = factory.Create();
                    if (!obj.ReadFrom(reader))
                        return false;
                    Add(obj);
                }
                return true;
            }
            catch (Exception)
            {
                // Don't crash, just fail quietly
                return false;
            }
        }
        /// <summary>
        /// Create a serialization of the object onto an output
        /// </summary>
        /// <param name="writer">The output to which to write serial data</param>
        public void WriteTo(BinaryWriter writer)
        {
            // Get element count
            int nmr = Count;

            // Write count
            writer.Write((Int16)nmr);
            // Write elements
            foreach (T data in this)
                data.WriteTo(writer);
        }
        #endregion
    }
}
