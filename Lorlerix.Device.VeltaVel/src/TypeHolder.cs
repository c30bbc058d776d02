/*
 * Wraps a value type so that it converts implicitly to and from the plain value, letting fields be
 * assigned and read like the raw type. IsValid reports whether the value differs from Invalid,
 * which is one static per closed type and is shared by every holder of that T.
 */
using System;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Holds a value that may be marked invalid by the receiver.
	/// </summary>
	public struct TypeHolder<T> where T : struct
	{
        //------------------------------------------------------------
        public static T Invalid;
        //------------------------------------------------------------
        private T type;
        //------------------------------------------------------------
        public TypeHolder(T t)
        {
            type = t;
        }
        public static implicit operator TypeHolder<T>(T t)
        {
            return new TypeHolder<T>(t);
        }
        public static implicit operator T(TypeHolder<T> holder)
        {
            return holder.type;
        }
        //------------------------------------------------------------
        public bool IsValid     {get {return !type.Equals(Invalid);}}
        public T Value
        {
            get {return type;}
            set {Set(value);}
        }
        //------------------------------------------------------------
        public void Reset()
        {
            // Stores default(T), which is zero for numeric types and not the sentinel, so a reset
            // holder still reports valid while Invalid is set to a non-zero value.
            type = default(T);
        }
        public void Set(T t)
        {
            type = t;
        }
        public override string ToString()
        {
            // For example, with the float sentinel at -2e10f, a holder of -2e10f prints 'Invalid'.
            if(IsValid)
                return type.ToString();

            return "Invalid";
        }
	}
}
