using System;

namespace IXMETRA
{

    // ActionDelegate, ActionDelegate1<T> and ActionDelegate2<T, U> stand in Action.cs.

    /// <summary>
    /// An action that can be performed or invoked.
    /// </summary>
    public interface IAction
    {
        void Perform();
        void Invoke();

        /// <summary>
        /// The same action in the form of an EventHandler.
        /// </summary>
        EventHandler Handler { get; }
    }

}
