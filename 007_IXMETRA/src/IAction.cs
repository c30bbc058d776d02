using System;

namespace IXMETRA
{

    /// <summary>
    /// Delegates for actions with zero, one or two arguments.
    /// </summary>
    public delegate void ActionDelegate();
    /// <summary>
    /// Forms with one and with two arguments.
    /// </summary>
    public delegate void ActionDelegate1<T>(T t);
    public delegate void ActionDelegate2<T, U>(T t, U u);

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
