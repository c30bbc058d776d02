/*
 * Defines an abstract parameter whose concrete kinds each pair with a TypeDef that acts as a
 * factory and identity. Clone asks the TypeDef to Create a blank instance of the same kind and
 * then has it Copy from this one, so each subclass must keep Create and Copy consistent.
 */
using System;

namespace IXMETRA.IO
{
	public abstract class Param
	{
		public abstract TypeDef GetTypeDef();
		public abstract void Copy( Param param );
		public abstract string Print();

		public Param()
		{
		}

		public override string ToString()
		{
			return GetTypeDef().Name + ": " + Print();
		}

		/// <summary>
		/// Relies on Create returning an instance whose Copy accepts this object's kind; the
		/// clone's data comes entirely from Copy.
		/// </summary>
		public Param Clone()
		{
			Param param	= GetTypeDef().Create();
			param.Copy( this );
			return param;
		}

		public abstract class TypeDef
		{
			private string	name;
			private int		ident;

			protected TypeDef( string _name, int _ident )
			{
				name	= _name;
				ident	= _ident;
			}

			public abstract Param Create();

			public string Name
			{
				get
				{
					return name;
				}
			}

			public int Ident
			{
				get
				{
					return ident;
				}
			}

			#region Equality
			public static bool operator ==( TypeDef one, TypeDef two )
			{
				return IsTheSame( one, two );
			}

			public static bool operator !=( TypeDef one, TypeDef two )
			{
				return !IsTheSame( one, two );
			}

			/// <summary>
			/// Equality goes by ident alone: "Width (3)" and "Height (3)" compare equal, and two
			/// nulls are equal. GetHashCode returns the same ident, so hashing agrees with this.
			/// </summary>
			public static bool IsTheSame( TypeDef one, TypeDef two )
			{
				if( ReferenceEquals( one, two ) )
					return true;

				if( ReferenceEquals( one, null ) )
					return false;

				if( ReferenceEquals( two, null ) )
					return false;

				return one.ident == two.ident;
			}

			public override bool Equals( object obj )
			{
				TypeDef typeDef	= obj as TypeDef;

				if( typeDef == null )
					return false;

				return TypeDef.IsTheSame( this, typeDef );
			}

			public override int GetHashCode()
			{
				return ident;
			}
			#endregion

			public override string ToString()
			{
				return String.Format( "{0} ({1})", name, ident );
			}
		}
	}
}
