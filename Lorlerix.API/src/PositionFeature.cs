/*
 * Builds typed position features. PositionFeature holds one value of type T, raises ValueChanged
 * with a ValueArgs on SetValue, and serializes through Encode and Decode. Both of these wrap a
 * Bytes buffer in a PC byte-order reader or writer and defer to the abstract ReadFrom and WriteTo.
 * RegularPositionFeature passes defaulting, copying, sizing and serialization on to T itself and
 * keeps a single T instance that it updates in place. FixInfoFeature fixes the identifier and
 * description for a FixInfo value.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    public abstract class PositionFeature<T> : IPositionFeature
    {
        /// <summary>
        /// Within this class and its subclasses, the name Exception refers to this nested type
        /// rather than System.Exception.
        /// </summary>
        public class Exception : System.SystemException
        {
            private int ident;

            private int FeatureIdent { get { return ident; } } 

            public Exception(int _ident, string _desc) : base(_desc)
            {
                ident = _ident;
            }
        }

        public PositionFeature()
        {
            t = default(T);
        }

        public PositionFeature(T _t)
        {
            t = _t;
        }

        public bool IsSupported
        {
            get { return true; }
        }

        public abstract int TypeID
        {
            get;
        }

        public abstract string Description
        {
            get;
        }

        public T Value
        {
            get { return t; }
            set { SetValue(value); }
        }

        /// <summary>
        /// The base version replaces the stored reference and then raises ValueChanged;
        /// RegularPositionFeature overrides it to copy into the existing instance instead.
        /// </summary>
        public virtual void SetValue(T value)
        {
            t = value;
            OnValueChanged();
        }

        /// <summary>
        /// Stores the value without raising ValueChanged, so constructors can set the initial
        /// instance silently.
        /// </summary>
        protected void AssignValue(T value)
        {
            t = value;
        }

        protected void OnValueChanged()
        {
            EventHandler handler = this.handler;
            if (handler != null)
            {
                handler(this, new ValueArgs<T>(t));
            }
        }

        public event EventHandler ValueChanged
        {
            add { handler += value; }
	        remove { handler -= value; }
        }


        public abstract IPositionFeature CreateDefault();

        public abstract IPositionFeature Clone();

        public abstract void Copy(IPositionFeature toCopy);

        public abstract void SetToDefault();

        object ICloneable.Clone()
        {
            return Clone();
        }

        public abstract int BytesRequired { get; }

        /// <summary>
        /// Reads from the start of the given bytes; the success flag is whatever the subclass's
        /// ReadFrom returns.
        /// </summary>
        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }


        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Presetting the capacity to BytesRequired avoids regrowth while WriteTo appends. The
            // final length is set by what WriteTo actually writes.
            bytes.Capacity = this.BytesRequired;

            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

            WriteTo(writer);

            return bytes;
        }

        public abstract bool ReadFrom(BinaryReader reader);
        public abstract void WriteTo(BinaryWriter writer);

        private T t;
        private EventHandler handler;
    }

    public class RegularPositionFeature<T>
        : PositionFeature<T>
        where T : IRegularClass<T>, IFlattenable, new()
    {
        public RegularPositionFeature(int _typeID, string _desc)
        {
            typeID = _typeID;
            desc = _desc;
            // A fresh T is installed first so that Value, and the SetToDefault call on it, act on
            // this feature's own instance.
            AssignValue(new T());
            Value.SetToDefault();
        }

        public RegularPositionFeature(int _typeID, string _desc, IPositionFeature toCopy)
        {
            typeID = _typeID;
            desc = _desc;
            // Copy casts its argument to PositionFeature<T>, so passing a feature built on a
            // different T throws InvalidCastException.
            AssignValue(new T());
            Copy(toCopy);
        }

        public override int TypeID
        {
            get { return typeID; }
        }

        public override string Description
        {
            get { return desc; }
        }

        public override IPositionFeature CreateDefault()
        {
            return new RegularPositionFeature<T>(typeID, desc);
        }

        public override IPositionFeature Clone()
        {
            return new RegularPositionFeature<T>(typeID, desc, this);
        }

        /// <summary>
        /// The new contents are copied into the existing Value instead of replacing the reference,
        /// so anything already holding Value sees the change. ValueChanged is raised afterwards.
        /// </summary>
        public override void SetValue(T value)
        {
            Value.Copy(value);
            OnValueChanged();
        }

        public override void Copy(IPositionFeature toCopy)
        {
            PositionFeature<T> pft = (PositionFeature<T>)toCopy;
            Value.Copy(pft.Value);
        }

        public override void SetToDefault()
        {
            Value.SetToDefault();
        }

		/// <summary>
		/// The size is whatever the current value reports, so it can change as the value changes.
		/// </summary>
		public override int BytesRequired { get { return Value.BytesRequired; } }

        public override bool ReadFrom(BinaryReader reader)
        {
            return Value.ReadFrom(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            Value.WriteTo(writer);
        }

        private int typeID;
        private string desc;
    }

    public class FixInfoFeature : RegularPositionFeature<FixInfo>
    {
        public const int FIXINFO_ID = 104;
        public const string FIXINFO_DESC = "Fix Information";
     
        public FixInfoFeature() 
            : base(FIXINFO_ID, FIXINFO_DESC) { }

        public FixInfoFeature(FixInfo fi)
            : base(FIXINFO_ID, FIXINFO_DESC)
        {
            // ValueChanged is raised here too, but no handler can be attached yet inside the
            // constructor.
            SetValue(fi);
        }
        
        public FixInfoFeature(FixInfoFeature fix)
            : base(FIXINFO_ID, FIXINFO_DESC, fix) { }

        public override IPositionFeature CreateDefault()
        {
            return new FixInfoFeature();
        }

        /// <summary>
        /// The copy constructor gives the clone its own FixInfo instance with the copied contents,
        /// not a shared one.
        /// </summary>
        public override IPositionFeature Clone()
        {
            return new FixInfoFeature(this);
        }
    }

}
