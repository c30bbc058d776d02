using System;

namespace IXMETRA
{
	/// <summary>
	/// Description of IFactory.
	/// </summary>
	public interface IFactory
	{
	    /// <summary>
	    /// The untyped form, for callers that do not know T.
	    /// </summary>
	    Object Create();
	}

	public interface IFactory<T>: IFactory
	{
		/// <summary>
		/// Hides the untyped Create with one typed as T.
		/// </summary>
		new
	    T Create();
	}

	/// <summary>
	/// Description of IConfigurableFactory.
	/// </summary>
	public interface IConfigurableFactory<T,Config>
	{
	    T Create(Config config);
	}

	// Creator<T> stands in Factory.cs.
	
	/// <summary>
	/// Clone returns T here; ICloneable.Clone still returns object.
	/// </summary>
	public interface IRegularClass<T> : ICloneable
	{
	    T CreateDefault();

	    T Clone();

	    void SetToDefault();
	    void Copy(T t);
	}

}
