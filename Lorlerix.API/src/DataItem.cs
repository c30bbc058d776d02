/*
 * Holds one value of type T with a supported flag and a units string, raises change events, and
 * flattens all three into bytes. The Value setter goes through OnSetValue, which skips values that
 * compare equal and otherwise raises ChangedFromOutside and then ValueChanged. InternalSetValue
 * stores without comparing and raises only ValueChanged, so a caller can feed in values without
 * triggering ChangedFromOutside handlers. Encode and Decode wrap Bytes in PC-ordered binary
 * streams and call WriteTo and ReadFrom. Their layout is a boolean flag, then, only when
 * supported, the item through WriteItem/ReadItem and the units string.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API
{
    /// <summary>
    /// Provides the base class for synchronized data items and their configuration. 
    /// </summary>
    /// <typeparam name="T">The type of data to be provided. Must be serializeable.</typeparam>
    public class DataItem<T> : IDataItemConfig<T>, IFlattenable
    {
        public DataItem()
        {
            isSupported = true; 
            units       = String.Empty;
        }

        public DataItem(T value)
        {
            isSupported = true; 
            t           = value;
            units       = String.Empty;
        }

        public DataItem(T value, String _units)
        {
            isSupported = true; 
            t           = value;
            units       = _units;
        }

        public bool IsSupported
        {
            get { return isSupported; }
            set { isSupported = value; }
        }

        public T Value
        {
            get { return t; }
            set { OnSetValue(value); }
        }

        /// <summary>
        /// Returns the stored value itself, so for a reference type the caller gets the same
        /// object; subclasses may override this to hand out a copy.
        /// </summary>
        public virtual T CloneValue()
        {
            return t;
        }

        protected virtual void OnSetValue(T update)
        {
            // An update that compares equal to the current value, by IComparable<T> or failing
            // that by IComparable, returns here without storing or raising events. Types
            // implementing neither interface are always stored, and so are null updates of
            // reference types.
            if (update is IComparable<T>)
            {
                IComparable<T> comp = update as IComparable<T>;
                if (comp.CompareTo(t) == 0)
                    return;
            }
            else if (update is IComparable)
            {
                IComparable comp = update as IComparable;
                if (comp.CompareTo(t) == 0)
                    return;
            }

            t = update;

            // ChangedFromOutside handlers run before ValueChanged handlers, and both see the value
            // already stored.
            if (intern != null)
                intern(this, new ValueArgs<T>(t));

            if (external != null)
                external(this, new ValueArgs<T>(t));
        }

        public virtual void InternalSetValue(T update)
        {
            t = update;

            if (external != null)
                external(this, new ValueArgs<T>(t));
        }

        public event EventHandler ValueChanged
        {
            add { external += value; }
            remove { external -= value; }
        }

        public event EventHandler ChangedFromOutside
        {
            add { intern += value; }
            remove { intern -= value; }
        }

        public String Units 
        { 
            get { return units; } 
            set  { units = value; }
        }

        public int BytesRequired
        {
            get 
            {
                // An unsupported item encodes as the single flag byte, matching WriteTo, which
                // stops after the flag.
                if (!isSupported)
                    return 1;

                return 1 + ItemSize + BytesStream.StringBytesRequired(units); 
            }
        }

        public bool Decode(Bytes bytes)
        {
            Stream helper = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(helper, ByteOrder.PC);

            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Capacity is preset from BytesRequired, which mirrors the layout WriteTo emits.
            bytes.Capacity = BytesRequired;

            Stream helper = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(helper, ByteOrder.PC);
            WriteTo(writer);

            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                isSupported = reader.ReadBoolean();

                // When the flag reads false, the previous value and units are left as they were.
                if (!isSupported)
                    return true;

                // Passing the field t as the out argument lets ReadItem write it directly.
                // ReadItem resets it to default(T) first, so a failed read leaves the default or a
                // partly read value, and isSupported keeps what was already read.
                if (!ReadItem(reader, out t))
                    return false;

                units = reader.ReadString();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(isSupported);

            if (!isSupported)
                return;

            WriteItem(writer, t);
            writer.Write(units);
        }

        public virtual int ItemSize
        {
            get { return Flattenable.BytesRequired(t); }
        }

        public virtual bool ReadItem(BinaryReader reader, out T t)
        {
            t = default(T);

            if (!Flattenable.ReadFrom(reader, ref t))
                return false;

            return true;
        }

        public virtual void WriteItem(BinaryWriter writer, T t)
        {
            try
            {
                Flattenable.WriteTo(writer, t);
            }
            catch (Exception)
            {
            }
        }

        private bool isSupported;
        private T t;
        private String units;
        private EventHandler external;
        private EventHandler intern;
    }
}
