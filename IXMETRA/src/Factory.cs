using System.Collections.Generic;
using System;

namespace IXMETRA {
	public delegate T Creator<T>();

	/// <summary>
	/// This class holds a callback interface for creation of most any type.
	/// </summary>
	public class Factory {
		/// <summary>
		/// This field records the idents/keys to the factories.
		/// </summary>
		private Dictionary<Type, IFactory> factories;

		/// <summary>
		/// This constructors sets the internals up.
		/// </summary>
		public Factory() {
			factories = new Dictionary<Type, IFactory>();
		}

		/// <summary>
		/// This method adds a factory to internals.
		/// </summary>
		public void Add<T>(IFactory<T> factory) {
			// Dictionary.Add throws on a duplicate key, so only one factory can be registered per
			// type.
			factories.Add(typeof(T), factory);
		}

		/// <summary>
		/// This method calls upon a factory to create a new object of the given type.
		/// </summary>
		public T Create<T>() {
			// A missing factory gives null, so for a value type T this cast throws instead of
			// returning a default.
			return (T)Create(typeof(T));
		}

		/// <summary>
		/// This method does a lookup and find a single factory of a type.
		/// </summary>
		public IFactory<T> Find<T>() {
			IFactory fac;
			if (!factories.TryGetValue(typeof(T), out fac)) { return null; }
			// The lookup is by exact type only. No base-type or interface matching is done.
			return fac as IFactory<T>;
		}

		/// <summary>
		/// This method calls upon a factory to create a new object of the given type.
		/// </summary>
		public object Create(Type type) {
			//get factory
			IFactory fac;
			// An unregistered type returns null rather than throwing.
			if (!factories.TryGetValue(type, out fac)) { return null; }

			//call factory
			return fac.Create();
		}

		/// <summary>
		/// This field provides a general factor used across the system.
		/// </summary>
		static Factory Default = new Factory();

		/// <summary>
		/// This method adds a factory to the global factory.
		/// </summary>
		static public void AddToDefault<T>(IFactory<T> factory) {
			// Default is a static instance with no locking, so registrations from several threads
			// must not overlap.
			Factory.Default.Add<T>(factory);
		}

		/// <summary>
		/// This method searches all the factories for one providing the give type.
		/// </summary>
		static public IFactory<T> FindDefault<T>() {
			return Factory.Default.Find<T>();
		}

		/// <summary>
		/// This method calls upon a factory to create a new object of the given type.
		/// </summary>
		static public T DefaultCreate<T>() {
			return Factory.Default.Create<T>();
		}

	}

	/// <summary>
	/// This class provides a simple factory given a delegate to create the objects.
	/// </summary>
	public class CreatorFactory<T> : IFactory<T> {
		/// <summary>
		/// This field contains the creator method for the factory.
		/// </summary>
		Creator<T> creator;

		/// <summary>
		/// This constructor merely sets the internals.
		/// </summary>
		public CreatorFactory(Creator<T> _creator) {
			creator = _creator;
		}

		#region IFactory Members

		/// <summary>
		/// This method creator a default object.
		/// </summary>
		public T Create() { return creator(); }
		/// <summary>
		/// The explicit implementation boxes value types, so the untyped Factory.Create path still
		/// works.
		/// </summary>
		object IFactory.Create() { return creator(); }

		#endregion
	}

	/// <summary>
	/// This class provides a simple factory given a new method to create the objects.
	/// </summary>
	public class NewFactory<T> : IFactory<T> where T: new() {
		#region IFactory Members

		/// <summary>
		/// This method creator a default object.
		/// </summary>
		public T Create()   {
			// For value types the constraint's new() would also give the zeroed value, so both
			// branches yield the same default.
			if (typeof(T).IsValueType) {
				return default(T);
			}
			return new T();
		}
		object IFactory.Create()   {
			if (typeof(T).IsValueType) {
				return default(T);
			}
			return new T();
		}

		#endregion
	}
}
