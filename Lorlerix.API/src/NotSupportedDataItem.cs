using System;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// A data item that represents unsupported data. This class can be used as a surrogate for generic data item classes
    /// when the actual underlying data type is not supported on this platform. Although some operations must be implemented,
    /// this class provides no-operation style implementations, so that calling classes can target this class if a feature
    /// is not supported (and the means to test that fact), instead of having the may side-stepping each time.
    /// </summary>
    /// <typeparam name="T">Based on the type parameter passed to the generic data item base class. Notice that the default
    /// value is used as the value of the data item.</typeparam>
    public class NotSupportedDataItem<T>
        : IDataItemConfig<T>
    {
        #region IDataItem<T> Members

        /// <summary>
        /// Indication that the underlying data type is not supported.
        /// </summary>
        public bool IsSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Always gets/sets the default T value. Setting this has no effect.
        /// </summary>
        public T Value
        {
            get { return default(T); }
            set { }
        }

        /// <summary>
        /// Clones the (default - null) value.
        /// </summary>
        public T CloneValue()
        {
            return default(T);
        }

        /// <summary>
        /// Value changed event, has no effect is registered.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Gets string.empty.
        /// </summary>
        public string Units
        {
            get { return string.Empty; }
        }

        #endregion
        #region IDataItemConfig Members

        /// <summary>
        /// Gets the number of bytes required to hold the base class in binary form.
        /// </summary>
        public int BytesRequired
        {
            // One byte: the single false written by WriteTo.
            get { return 1; }
        }

        #endregion

        #region Decode and Encode Members

        /// <summary>
        /// Reads the state of this data item from a sequence of bytes.
        /// </summary>
        /// <param name="bytes">The bytes holding the data which is significant to the data item.</param>
        /// <returns>Whether the data was read correctly or not.</returns>
        public bool Decode(Bytes bytes)
        {
            //Create an actual reader, with non-null body first.
            int bytesNeeded = this.BytesRequired;
            // BytesRequired is fixed at 1, so this check never throws here.
            if (bytesNeeded < 1)
            {
                throw new NotSupportedException("Writing has not been implemented for this class");
            }

            System.IO.Stream byteStream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(byteStream, IXMETRA.ByteOrder.PC);

            // Returns the byte that was read, so a nonzero first byte decodes as success even
            // though the value stays default(T).
            return this.ReadFrom(reader);
        }

        /// <summary>
        /// Encodes the state of this data item into a sequence of bytes.
        /// </summary>
        /// <returns>The encoded data representation of this data item.</returns>
        public Bytes Encode()
        {
            //Create an actual writer, with non-null body first.
            int bytesNeeded = this.BytesRequired;
            if (bytesNeeded < 1)
            {
                throw new NotSupportedException("Writing has not been implemented for this class");
            }

            Bytes result = new Bytes();
            result.Capacity = bytesNeeded;
            System.IO.Stream byteStream = new BytesWriter(result);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(byteStream, IXMETRA.ByteOrder.PC);

            this.WriteTo(writer);

            return result;
        }

        #endregion

        /// <summary>
        /// Reads the content off the binary reader (as if it were the start of a composite structure), for later use within a user application.
        /// </summary>
        /// <param name="reader">A reader that is constructed and ready to start reading the bytes of this data item.</param>
        /// <returns>Whether reading was successful.</returns>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            return reader.ReadBoolean();
        }

        /// <summary>
        /// Writes the content into binary writer, for reading by a user application, perhaps as
        /// part of a composite structure.
        /// </summary>
        /// <param name="writer">A writer that is constructed and ready to start writing the bytestream of this object.</param>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            // Writes false so that a round trip through Decode reports failure, in keeping with
            // IsSupported being false.
            writer.Write(false);
        }


    }
}
