using System;
using System.Reflection;

namespace IXMETRA
{
	/// <summary>
	/// Stores the reflected property of a control, including support for join and double joins.
	/// </summary>
	public class BindingTarget
	{
		/// <summary>
		/// Called on ValueChanged in property.
		/// </summary>
		public EventHandler TargetChanged = null;

		/// <summary>
		/// The object whose member is read and written.
		/// </summary>
		object host;              // the host object where the property is defined
		/// <summary>
		/// The member name resolved against the host's type.
		/// </summary>
		string name;              // the name of the property
		/// <summary>
		/// The host's run-time type, taken from host.GetType().
		/// </summary>
		Type type;                // the type of the oject containing the property
		/// <summary>
		/// Cleared before each resolve in Apply and set only when the member is found.
		/// </summary>
		bool isValid;             // true if the BindingTarget is valid
		/// <summary>
		/// Picks which of propertyInfo and fieldInfo is used.
		/// </summary>
		bool isProperty;          // true if this is a property, false if just a member variable
		/// <summary>
		/// The resolved property, used when isProperty is true.
		/// </summary>
		PropertyInfo propertyInfo; // set if this is a property (isProperty is true)
		/// <summary>
		/// The resolved field, used when isProperty is false.
		/// </summary>
		FieldInfo fieldInfo;      // set if this isn't a property (isProperty is false)

		/// <summary>
		/// Created once and reused, so RemoveEvent can take out the same delegate Apply added.
		/// </summary>
		EventHandler handler = null;            // if hasEvent this is the internal (IXMETRA) handler
		/// <summary>
		/// Set once a change event has been hooked on the host.
		/// </summary>
		bool hasEvent;                          // true if the BindingTarget has a ValueChanged callback
		/// <summary>
		/// The EventHandler-typed property named name + "Changed", used for IXMETRA hosts.
		/// </summary>
		PropertyInfo eventInfo;                 // if hasEvent then this is the event property for IXMETRA types
		/// <summary>
		/// The .NET event named name + "Changed", used for framework hosts.
		/// </summary>
		EventInfo realEventInfo;                // if hasEvent then this is the event info for .Net types

		/// <summary>
		/// One-way link: OnChange pushes this value into target; a double join adds a link back.
		/// </summary>
		BindingTarget target;                   // the joined binding target

		/// <summary>
		/// Creates a property from the given name of the field.  If the host
		/// does not have an accessible property the binding target is invalid.
		/// </summary>
		/// <param name="host">the class hosting the property</param>
		/// <param name="name">the name of the property</param>
		public BindingTarget (object host, string name)
		{ Apply (host, name); }

		/// <summary>
		/// The host object for the property (or member variable)
		/// </summary>
		public object Host
		{ get { return host; } set { Apply (value, name); } }

		/// <summary>
		/// The name of the property (or member variable)
		/// </summary>
		public string Name
		{ get { return name; } set { Apply (host, value); } }

		/// <summary>
		/// Gets and sets the value to be stored in the BindingTarget
		/// </summary>
		public object Value
		{
			// Reads through the resolved property or field.
			get
			{
				// An unresolved member reads as null.
				if (!isValid)
				{ return null; }
				// Reads through the property when one was found.
				if (isProperty)
				{
					// Write-only properties read as null rather than throwing.
					if (!propertyInfo.CanRead)
					{ return null; }
					// The null argument means the property takes no index.
					return propertyInfo.GetValue (host, null);
				}
				// Otherwise reads the field.
				return fieldInfo.GetValue (host);
			}
			// Writes through the resolved property or field.
			set
			{
				// Writes to an invalid target are ignored.
				if (!isValid)
				{ return; }
				// Writes through the property when one was found.
				if (isProperty)
				{
					// Writes to read-only properties are silently ignored.
					if (!propertyInfo.CanWrite)
					{ return; }
					// The null argument means the property takes no index.
					propertyInfo.SetValue (host, value, null);
				}
				else
				{ fieldInfo.SetValue (host, value); }
			}
		}

		/// <summary>
		/// Is true if the binding target is valid
		/// </summary>
		public bool IsValid
		{ get { return isValid; } }

		/// <summary>
		/// The type of the host
		/// </summary>
		public Type HostType
		{ get { return type; } }

		/// <summary>
		/// The type of the property or member variable
		/// </summary>
		public Type TargetType
		{
			// Gives the resolved member's type.
			get
			{
				// An unresolved member has no type.
				if (!isValid)
				{ return null; }
				// For a property, its declared type.
				if (isProperty)
				{ return propertyInfo.PropertyType; }
				// For a field, its declared type.
				return fieldInfo.FieldType;
			}
		}

		/// <summary>
		/// Drops the outgoing link, and the back link if the target pointed to this.
		/// </summary>
		public void ClearTarget ()
		{ JoinTo (null); }

		/// <summary>
		/// Join the target to the binding target which will then be
		/// updated iff this is updated.  If the target previously joined
		/// to something that join is reomoved.  Will set the value in this
		/// before storing.  To remove the joined target JoinTo (null),
		/// or ClearTarget.
		/// </summary>
		/// <param name="_target">the target to join</param>
		public void JoinTo (BindingTarget _target)
		{
			// Breaks the reverse link only when the old target points back here, so a one-way link
			// someone else owns survives.
			if (target != null && object.Equals (target.target, this))
			{ target.target = null; }

			// Stores the new outgoing link.
			target = _target;
			// This is overwritten at once by the target's current value, so the two start equal.
			if (target != null)
			{ Value = target.Value; }
		}

		/// <summary>
		/// Join the target to the binding target which will then be
		/// updated iff this is updated.  Also this is joined to the
		/// other binding target so that if the other one is updated
		/// then this is updated.  If the target previously joined
		/// to something that join is removed.  If the target is
		/// currently joined to this in a double link then the link is
		/// removed, however if the target is in a single link then that
		/// link is maintained.  Hence after calling this method the links
		/// are: this->target.  target->this may or may not be set.  Will
		/// set the value in this before storing.  To remove the joined
		/// target JoinTo (null)/ClearTarget.
		/// </summary>
		/// <param name="_target">the target to join</param>
		public void DoubleJoinTo (BindingTarget _target)
		{
			// Undoes an existing back link from the old target before relinking.
			if (target != null && object.Equals (target.target, this))
			{ target.target = null; }

			// Stores the new outgoing link.
			target = _target;
			// A null target just clears the join.
			if (target == null)
			{ return; }

			// Replaces whatever link the target already had with one back to this.
			target.target = this;
			// This takes the target's value, so both start equal.
			Value = target.Value;
		}

		/// <summary>
		/// Resolves host and name; throws if host is null because of GetType.
		/// </summary>
		void Apply (object _host, string _name)
		{
			// Unhooks the old host's handler before host and name change.
			RemoveEvent ();
			// Records the new host.
			host = _host;
			// Records the new member name.
			name = _name;
			// The run-time type, not the declared type, is searched.
			type = host.GetType ();

			// Cleared until the member is found below.
			isValid = false;

			// Public properties take priority over fields of the same name.
			propertyInfo = type.GetProperty (name);
			// No property, so a public field is tried.
			if (propertyInfo == null)
			{
				// Looked up by name only.
				fieldInfo = type.GetField (name);
				// Marks the member as a field.
				isProperty = false;
				// Valid only if the field exists.
				isValid = (fieldInfo != null);
			}
			else
			{
				// A property of that name makes the target valid.
				isValid = true;
				// Marks the member as a property.
				isProperty = true;
			}

			// Without a valid member no change event is looked for.
			if (!isValid)
			{ return; } // ignore everything else

			// next we have to determin whether there is an event as well

			// first for .Net style system classes and controls
			realEventInfo = type.GetEvent (name + "Changed");
			// Only a found event is considered.
			if (realEventInfo != null)
			{
				// The event's delegate type decides if it can be hooked.
				Type realEventType = realEventInfo.EventHandlerType;
				// Only plain EventHandler events are hooked; other delegate types fall through to
				// the property check.
				if (realEventType == typeof (EventHandler))
				{
					// Made on first use and kept in handler, so RemoveEvent can take it out.
					if (handler == null)
					{ handler = new EventHandler (OnChange); }
					// Subscribes OnChange to the host's event.
					realEventInfo.AddEventHandler (host, handler);
					// Marks that a change event is now hooked.
					hasEvent = true;
					// A .NET event found stops the search for a IXMETRA-style property.
					return;
				}
			}

			// then for IXMETRA style property changed events
			eventInfo = type.GetProperty (name + "Changed");
			// No such property means no change notification.
			if (eventInfo == null)
			{ return; }
			// The property's type decides if it can be hooked.
			Type eventType = eventInfo.PropertyType;
			// The property must be readable and writable to combine delegates into it.
			if (eventType == typeof (EventHandler) && eventInfo.CanRead && eventInfo.CanWrite)
			{
				// Made on first use and then reused, so the same delegate is added and later
				// removed.
				if (handler == null)
				{ handler = new EventHandler (OnChange); }
				// Reads any handlers already attached to the host.
				EventHandler hdl = (EventHandler) eventInfo.GetValue (host, null);
				// Existing handlers are kept.
				if (hdl != null)
				{
					// Combines the handlers; delegates are immutable, so the result must be
					// written back.
					hdl += handler;
					// Writes the combined handlers back to the host.
					eventInfo.SetValue (host, hdl, null);
				}
				else
				{ eventInfo.SetValue (host, handler, null); }
				// Marks that a change event is now hooked.
				hasEvent = true;
			}
		}

		/// <summary>
		/// Runs when the host reports a change of the bound member.
		/// </summary>
		void OnChange (object sender, EventArgs args)
		{
			// Passes the new value on first; with a double join the target's own handler may push
			// back into this.
			if (target != null)
			{ target.Value = Value; }

			// Copied to a local so a handler removed in between does not cause a null call.
			EventHandler callback = TargetChanged;
			// Calls listeners only when any are attached.
			if (callback != null)
			{ callback (sender, args); }
		}

		/// <summary>
		/// Takes the hooked handler off the host before host or name change.
		/// </summary>
		void RemoveEvent ()
		{
			// Acts only when a change event was hooked and the stored handler exists.
			if (!hasEvent || handler == null)
			{ return; }
			// The hook is gone once removed here.
			hasEvent = false;
			// A .NET event hooked by Apply is unsubscribed directly.
			if (realEventInfo != null && realEventInfo.EventHandlerType == typeof (EventHandler))
			{
				realEventInfo.RemoveEventHandler (host, handler);
				return;
			}
			// Reads the handlers currently on the host.
			EventHandler hdl = (EventHandler) eventInfo.GetValue (host, null);
			// Nothing to remove when no handlers are attached.
			if (hdl != null)
			{
				// Delegates are immutable, so the reduced list must be written back.
				hdl -= handler;
				// Stores the reduced handlers on the host.
				eventInfo.SetValue (host, hdl, null);
			}
		}
	}
}
