/*
 * Dispatches binary reading, writing and sizing of any value. Objects implementing IFlattenable
 * handle themselves, and other types are looked up in a static table of per-type flatteners filled
 * by the static constructor and by Add. An enum gets a flattener created and cached the first time
 * it is looked up. Encode and Decode wrap the IFlattenable path around a Bytes buffer through
 * ordered readers and writers.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
    public class Flattenable
    {
        /// <summary>
        /// Keyed by the exact type from typeof(T), so a flattener registered for a base type is not
        /// found for a derived T.
        /// </summary>
        private static Dictionary<Type, IFlattenerBase> Flatteners;
        
        public static int BytesRequired<T>(T t)
        {
            IFlattenable flattenable = t as IFlattenable;
            if (flattenable != null)
            {
                return flattenable.BytesRequired;
            }
            IFlattener<T> flattener = FindFlattener<T>();
            if (flattener != null)
            {
                return flattener.ItemSize(t);
            }
            // Zero means the type has no known way to flatten itself, not that it takes no space.
            return 0;
        }

        public static bool ReadFrom<T>(BinaryReader reader, ref T t)
        {
            IFlattenable flattenable = t as IFlattenable;
            if (flattenable != null)
            {
                bool passed = flattenable.ReadFrom(reader);
                if (passed)
                {
                    // For a struct, the as-cast above boxed a copy and ReadFrom filled that copy,
                    // so it must be unboxed back into t; a reference type was already changed in
                    // place.
                    Type type = typeof(T);
                    if (type.IsValueType)
                        t = (T)flattenable;
                }
                return passed;
            }
            return ReadFromList<T>(reader, ref t);
        }

        private static bool ReadFromList<T>(BinaryReader reader, ref T t)
        {
            IFlattener<T> flattener = FindFlattener<T>();
            // False when no flattener is registered for T, so callers cannot tell an unsupported
            // type from a failed read.
            return flattener != null && flattener.ReadItem(reader, ref t);
        }

        public static bool TryWriteTo<T>(BinaryWriter writer, T t)
        {
            IFlattenable flattenable = t as IFlattenable;
            if (flattenable != null)
            {
                flattenable.WriteTo(writer);
                return true;
            }
            IFlattener<T> flattener = FindFlattener<T>();
            if (flattener != null)
            {
                flattener.WriteItem(writer, t);
                return true;
            }
            return false;
        }

        public static void WriteTo<T>(BinaryWriter writer, T t)
        {
            // Same as TryWriteTo, but an unsupported type becomes a NotSupportedException naming
            // the type.
            if (!TryWriteTo<T>(writer, t))
                throw new NotSupportedException(String.Format("Flattener Cannot Write Class {0}", typeof(T).Name));
        }
        
        public static IFlattener<T> FindFlattener<T>()
        {
            IFlattenerBase baseA;
            if (!Flatteners.TryGetValue(typeof(T), out baseA))
            {
                if (typeof(T).IsEnum)
                {
                    // Enums are registered lazily, so the next lookup of the same enum type finds
                    // the cached EnumFlattener.
                    Flatteners.Add(typeof(T), new EnumFlattener<T>());

                    return (IFlattener<T>)Flatteners[typeof(T)];
                }
                return null;
            }
            return baseA as IFlattener<T>;
        }

        public static void Add<T>(IFlattener<T> flattener)
        {
            // Dictionary.Add throws if T is already registered, so a built-in flattener cannot be
            // replaced this way.
            Flatteners.Add(typeof(T), flattener);
        }

        static Flattenable()
        {
            Flatteners = new Dictionary<Type, IFlattenerBase>();

            Flatteners = new Dictionary<Type, IFlattenerBase>();

            Flattenable.Add<Double>(new DoubleFlattener());
            Flattenable.Add<Single>(new FloatFlattener());
            Flattenable.Add<Int32>(new Int32Flattener());
            Flattenable.Add<Int16>(new Int16Flattener());
            Flattenable.Add<UInt16>(new UInt16Flattener());
            Flattenable.Add<UInt32>(new UInt32Flattener());
            Flattenable.Add<Int64>(new Int64Flattener());
            Flattenable.Add<UInt64>(new UInt64Flattener());
            Flattenable.Add<string>(new StringFlattener());
            Flattenable.Add<DateTime>(new DateTimeFlattener());
            Flattenable.Add<Guid>(new GuidFlattener());
        }

        public static bool Decode(IFlattenable flattenable, Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

            return flattenable.ReadFrom(reader);
        }
        public static Bytes Encode(IFlattenable flattenable)
        {
            Bytes bytes = new Bytes();
            // The buffer is sized up front from BytesRequired before the object writes itself into
            // it.
            bytes.Capacity = flattenable.BytesRequired;

            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

            flattenable.WriteTo(writer);

            return bytes;
        }
    }
}
