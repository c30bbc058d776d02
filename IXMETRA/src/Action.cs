using System;

namespace IXMETRA
{
    /// <summary>
    /// A way to an operate on a fixed target without passing a reference to it and without any loss of performance
    /// </summary>
    public delegate void ActionDelegate();
    /// <summary>
    /// A way to perform an operation on a specific target without passing a reference all the time as well as to include fixed parameters
    /// </summary>
    /// <param name="param">A parameter to use in the operation</param>
    public delegate void ActionDelegate1<T>(T param);
    /// <summary>
    /// A way to perform an operation on a specific target without passing a reference all the time as well as to include fixed parameters
    /// </summary>
    /// <param name="param1">A first parameter to use in the operation</param>
    /// <param name="param2">A second parameter to use in the operation</param>
    public delegate void ActionDelegate2<T, U>(T param1, U param2);

    /// <summary>
    /// Captures a delegate method for use as a per-instance operation
    /// </summary>
    public class Action : IAction
    {
        private ActionDelegate toPerform = null;

        /// <summary>
        /// Create a new action
        /// </summary>
        public Action() { }
        /// <summary>
        /// Create a new action with initial delegate method
        /// </summary>
        /// <param name="toSet">Delegate method for invocation</param>
        public Action(ActionDelegate toSet)
        {
            // A null delegate is allowed; Perform then does nothing.
            this.toPerform = toSet;
        }

        /// <summary>
        /// Create a new action
        /// </summary>
        /// <returns>The action object</returns>
        new public static IAction Create()
        {
            return new Action();
        }
        /// <summary>
        /// Create a new action with initial delegate method
        /// </summary>
        /// <param name="del">Delegate method for invocation</param>
        /// <returns>The action object</returns>
        new public static IAction Create(ActionDelegate del)
        {
            return new Action(del);
        }
        /// <summary>
        /// Create an action for invocation with a specific target and parameter
        /// </summary>
        /// <param name="del">Delegate to invoke</param>
        /// <param name="param">Invocation parameter</param>
        /// <returns>Captured action</returns>
        new public static IAction Create<T>(ActionDelegate1<T> del, T param)
        {
            // The parameter is captured when the action is created and passed unchanged at every
            // invocation.
            return new ActionParam<T>(del, param);
        }
        /// <summary>
        /// Create an action for invocation with two specific parameters
        /// </summary>
        /// <param name="del">Delegate to invoke</param>
        /// <param name="param1">First invocation parameter</param>
        /// <param name="param2">Second invocation parameter</param>
        /// <returns>Captured action</returns>
        new public static IAction Create<T, U>(ActionDelegate2<T, U> del, T param1, U param2)
        {
            return new ActionParam2<T, U>(del, param1, param2);
        }

        /// <summary>
        /// Create an event handler that invokes a new no-parameter action
        /// </summary>
        /// <returns>The new event handler</returns>
        new public static EventHandler CreateHandler()
        {
            // The handler returned keeps the new action alive; there is no other reference to it.
            return Create().Handler;
        }
        /// <summary>
        /// Create an event handler that invokes a newly created delegate method upon instance data
        /// </summary>
        /// <param name="del">Delegate method to invoke upon instance data</param>
        /// <returns>The new event handler</returns>
        new public static EventHandler CreateHandler(ActionDelegate del)
        {
            return Create(del).Handler;
        }
        /// <summary>
        /// Create an event handler that invokes a parameterized delegate
        /// </summary>
        /// <param name="del">Delegate to invoke upon instance data</param>
        /// <param name="param">Parameter to always pass with del</param>
        /// <returns>The new event handler</returns>
        new public static EventHandler CreateHandler<T>(ActionDelegate1<T> del, T param)
        {
            return Create<T>(del, param).Handler;
        }
        /// <summary>
        /// Create an event handler that invokes a parameterized delegate
        /// </summary>
        /// <param name="del">Delegate to invoke upon instance data</param>
        /// <param name="param1">First parameter to always pass with del</param>
        /// <param name="param2">Second parameter to always pass with del</param>
        /// <returns>The new event handler</returns>
        new public static EventHandler CreateHandler<T, U>(ActionDelegate2<T, U> del, T param1, U param2)
        {
            return Create<T, U>(del, param1, param2).Handler;
        }

        /// <summary>
        /// Erase the currently assigned method to invoke
        /// </summary>
        /// <remarks>
        /// This can allow action capture and allocation outside loops to minimize memory allocations and garbage collection
        /// </remarks>
        public void Reset()
        {
            // Reset and Set let one action object be reused with new targets, avoiding allocation
            // inside loops.
            this.toPerform = null;
        }
        /// <summary>
        /// Replace the currently assigned method to invoke
        /// </summary>
        /// <param name="toSet">Delegate to now use</param>
        /// <remarks>
        /// This can allow action capture and allocation outside loops to minimize memory allocations and garbage collection
        /// </remarks>
        public void Set(ActionDelegate toSet)
        {
            this.toPerform = toSet;
        }
        /// <summary>
        /// Combine the currently assigned method to invoke with another
        /// </summary>
        /// <param name="toAdd">Second delegate method to also invoke</param>
        /// <remarks>
        /// This can allow action capture and allocation outside loops to minimize memory allocations and garbage collection
        /// </remarks>
        public void Add(ActionDelegate toAdd)
        {
            // Delegates added this way run in the order added, each on every Perform.
            this.toPerform += toAdd;
        }

        /// <summary>
        /// Execute the currently assigned actions
        /// </summary>
        public void Perform()
        {
            // The null check lets an empty or reset action be performed without error.
            if (this.toPerform != null)
                this.toPerform();
        }
        /// <summary>
        /// Execute the currently assigned actions
        /// </summary>
        /// <remarks>
        /// Same as 'Perform()'
        /// </remarks>
        new public void Invoke()
        {
            this.Perform();
        }

        /// <summary>
        /// Perform the action on subscription to an event
        /// </summary>
        /// <param name="obj">The event sender</param>
        /// <param name="args">The event parameters</param>
        public void EventMethod(object obj, EventArgs args)
        {
            this.Invoke();
        }

        /// <summary>
        /// To manage event flow, create a new event handler method that invokes a captured a delegate method for use as a per-instance operation
        /// </summary>
        /// <value>New event handler method that invokes the action's method</value>
        public System.EventHandler Handler
        {
            // Make new object on each call so no one can clear it
            get {System.EventHandler del =  new System.EventHandler(this.EventMethod); return del; }
        }

    }
    /// <summary>
    /// A compound method that always has an instance on which to execute, with a fixed parameter
    /// </summary>
    public class ActionParam<T> : IAction
    {
        private ActionDelegate1<T> paramDel;
        private T param;

        /// <summary>
        /// New method instance with a parameter passing mechanism
        /// </summary>
        /// <param name="_paramDel">Delegate method requiring a parameter to execute on target</param>
        /// <param name="_param">Argument to provide to delegate method at execution</param>
        public ActionParam(ActionDelegate1<T> _paramDel, T _param)
        {
            this.paramDel = _paramDel;
            this.param = _param;
        }
        /// <summary>
        /// Execute the action on its target
        /// </summary>
        public void Perform()
        {
            // A null delegate makes Perform a no-op rather than an error.
            if (this.paramDel != null)
                this.paramDel(this.param);
        }
        /// <summary>
        /// Execute the actions on target
        /// </summary>
        /// <remarks>
        /// Same as 'Perform()'
        /// </remarks>
        new public void Invoke()
        {
            this.Perform();
        }

        /// <summary>
        /// Perform the action on subscription to an event
        /// </summary>
        /// <param name="obj">The event sender</param>
        /// <param name="args">The event parameters</param>
        public void EventMethod(object obj, EventArgs args)
        {
            this.Invoke();
        }

        /// <summary>
        /// To manage event flow, create a new event handler method that invokes a captured a delegate method for use as a per-instance operation
        /// </summary>
        /// <value>New event handler method that invokes the action's method</value>
        public System.EventHandler Handler
        {
            // Make new object on each call so no one can clear it
            get { System.EventHandler del = new System.EventHandler(this.EventMethod); return del; }
        }

    }
    /// <summary>
    /// A compound method that always has an instance on which to execute, with two fixed parameters
    /// </summary>
    public class ActionParam2<T, U> : IAction
    {
        private ActionDelegate2<T, U> paramDel;
        private T param1;
        private U param2;

        /// <summary>
        /// New method instance with a parameter passing mechanism
        /// </summary>
        /// <param name="_paramDel">Delegate method requiring two parameters to execute on target</param>
        /// <param name="_param1">First argument to provide to delegate method at execution</param>
        /// <param name="_param2">Second argument to provide to delegate method at execution</param>
        public ActionParam2(ActionDelegate2<T, U> _paramDel, T _param1, U _param2)
        {
            this.paramDel = _paramDel;
            this.param1 = _param1;
            this.param2 = _param2;
        }
        /// <summary>
        /// Execute the action on its target
        /// </summary>
        public void Perform()
        {
            // Both parameters are fixed at construction and passed in the same order every time.
            if (this.paramDel != null)
                this.paramDel(this.param1, this.param2);
        }
        /// <summary>
        /// Execute the actions on target
        /// </summary>
        /// <remarks>
        /// Same as 'Perform()'
        /// </remarks>
        new public void Invoke()
        {
            this.Perform();
        }

        /// <summary>
        /// Perform the action on subscription to an event
        /// </summary>
        /// <param name="obj">The event sender</param>
        /// <param name="args">The event parameters</param>
        public void EventMethod(object obj, EventArgs args)
        {
            this.Invoke();
        }

        /// <summary>
        /// To manage event flow, create a new event handler method that invokes a captured a delegate method for use as a per-instance operation
        /// </summary>
        /// <value>New event handler method that invokes the action's method</value>
        public System.EventHandler Handler
        {
            // Make new object on each call so no one can clear it
            get { System.EventHandler del = new System.EventHandler(this.EventMethod); return del; }
        }

    }
}
