using System;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.API
{
    /// <summary>
    /// Data item that can respond to and emit changes to its value, and includes a unit string.
    /// </summary>
    /// <typeparam name="T">Underlying storage type, must be cloneable by implementing the ICloneable interface.</typeparam>
    public class CloneDataItem<T> : DataItem<T> where T : ICloneable
    {
        /// <summary>
        /// Default constructor (empty value).
        /// </summary>
        public CloneDataItem()
            : base()
        { }

        /// <summary>
        /// Initialise with a given value.
        /// </summary>
        /// <param name="value">The initial value.</param>
        public CloneDataItem(T value)
            : base(value)
        { }

        /// <summary>
        /// Create a data item with a (default) value and a units string.
        /// </summary>
        /// <param name="value">The initial value.</param>
        /// <param name="_units">The units string.</param>
        public CloneDataItem(T value, string _units)
            : base(value, _units)
        { }

        /// <summary>
        /// Clone the value using the cloning method. This works for value and reference types.
        /// Objects should implement the ICloneable interface to achieve meaningful cloning behaviour.
        /// </summary>
        /// <returns>The cloned value.</returns>
        public override T CloneValue()
        {
            // Throws if Value is null. For reference types, how deep the copy goes depends on T's
            // Clone.
            return (T)this.Value.Clone();
        }
    }
}
