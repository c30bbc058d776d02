using System;
using System.Collections.Generic;
using IXMETRA;
using System.Collections;
using IXMETRA.IO;

namespace Lorlerix.API
{
	public interface IKeyedDataItemsConfig<KeyType, DataType> : IKeyedDataItems<KeyType, DataType>
	{
		DataType this[KeyType key] { get; set; }
	}

	public interface IKeyedDataItems<KeyType, DataType>
	{
		ICollection<KeyType> Keys { get; }
		DataType this[KeyType key] { get; }
	}

	/// <summary>
	/// The writable form of IDataItem; Value can be set here.
	/// </summary>
	public interface IDataItemConfig<T>:IDataItem<T>, IFlattenable
	{
        T Value { get; set; }
	}

    public interface IDataItem<T> : IFlattenable
    {
        /// <summary>
        /// Value can be read even when IsSupported is false, so callers must check IsSupported
        /// first.
        /// </summary>
        bool IsSupported { get; }             // True, if supported by selected node 
        T Value { get; }                      // Not checked for data supported
        /// <summary>
        /// Unlike Value, this returns a separate copy.
        /// </summary>
        T CloneValue();                       // Returns a COPIED value
        event EventHandler ValueChanged;
        string Units { get; }                 // Not supported may have unites (e.g. "K" for % Batt.)
    }
}
