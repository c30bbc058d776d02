using System;
using System.Reflection;
using System.Windows.Forms;

namespace IXMETRA
{
	/// <summary>
	/// Stores information about a given property or field in a class.  Generally create a
	/// PointerToMember, and then use methods Get and Set to obtain or modify the values.
	/// PointerToMember holds a pointer to the property/field and the class.  Of course both
	/// the class and the property must be public.
	///
	/// Each call to Get or Set goes through the Reflection system, and so is slow.  If you
	/// have a lot of calls to Get or Set, make local copies of the PropertyInfo or FieldInfo
	/// and the host, and call GetValue and SetValue on them directly.
	/// </summary>
	public class PointerToMember<HostT, MemberT>
	{
		/// <summary>
		/// The type of the host class
		/// </summary>
		public static Type HostType = typeof (HostT);

		/// <summary>
		/// The member type
		/// </summary>
		public static Type MemberType = typeof (MemberT);

		/// <summary>
		/// Picks which of propertyInfo and fieldInfo is set; the other stays null.
		/// </summary>
		bool isProperty;
		/// <summary>
		/// Set when the member is a property of type MemberT.
		/// </summary>
		PropertyInfo propertyInfo = null;
		/// <summary>
		/// Set when the member is a public field of type MemberT.
		/// </summary>
		FieldInfo fieldInfo = null;

		/// <summary>
		/// Creates a pointer to the given property.  If the property or field does not exist
		/// or does not apply to the given host and member type then an exception is thrown.
		/// </summary>
		/// <param name="name">the name of the property to find</param>
		public PointerToMember (string name)
		{
			// A property is searched first, and only with a return type of MemberT; a field is the
			// fallback.
			propertyInfo = HostType.GetProperty (name, MemberType);
			// No matching property, so a field is tried instead.
			if (propertyInfo == null)
			{
				// The field is looked up by name only, so its type is checked separately.
				fieldInfo = HostType.GetField (name);
				// A missing field, or one of another type, fails at construction so Get and Set
				// can assume a valid member.
				if (fieldInfo == null || fieldInfo.FieldType != MemberType)
				{ throw new InvalidOperationException (); }

				// Marks that the member is a field.
				isProperty = false;
			}
			else
			{ isProperty = true; }
		}

		/// <summary>
		/// Gets the value of the member from the given host.  If this calls the host
		/// property getter, and if that getter throws then this function will throw
		/// as well.
		/// </summary>
		/// <param name="host">the host class</param>
		/// <returns>the member value</returns>
		public MemberT Get (HostT host)
		{
			// Reads through the property or the field found at construction.
			if (isProperty)
			{
				// Write-only properties are rejected at access time, not in the constructor.
				if (!propertyInfo.CanRead)
				{ throw new InvalidOperationException (); }
				// The null argument means the property takes no index.
				return (MemberT) propertyInfo.GetValue (host, null);
			}
			// else ...
			return (MemberT) fieldInfo.GetValue (host);
		}

		/// <summary>
		/// Sets the property or member of the given host to the given member.  If this
		/// is a property and the setter throws an exception then it will also be thrown.
		/// </summary>
		/// <param name="host">the host class</param>
		/// <param name="member">the value to set</param>
		public void Set (HostT host, MemberT member)
		{
			// Writes through the property or the field found at construction.
			if (isProperty)
			{
				// Read-only properties are rejected at access time, not in the constructor.
				if (!propertyInfo.CanWrite)
				{ throw new InvalidOperationException (); }
				// The null argument means the property takes no index.
				propertyInfo.SetValue (host, member, null);
				// Done, so the field path below is skipped.
				return;
			}
			// else ...
			fieldInfo.SetValue (host, member);
		}
	}
}
