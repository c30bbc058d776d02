using System;

namespace IXMETRA
{

    /// <summary>
    /// Event signature for passing a value.
    /// </summary>
    public delegate void ValueEventHandler<T>(Object sender, ValueArgs<T> args);

    /// <summary>
    /// Handler for passing single value ot control thread.
    /// </summary>
    public delegate void ValueHandler<T>(T value);

}
