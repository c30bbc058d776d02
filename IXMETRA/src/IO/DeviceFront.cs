/*
 * Sits between callers and an inner IStandardDevice and moves work between two thread contexts.
 * Calls going down (SendBytes, parameter changes) run on the device side. Events coming up (input,
 * sent bytes, parameter and open-state changes) run on the user side. Each crossing picks the
 * first route that applies: post through a TimerThread if one was given; otherwise, if that side
 * has a Timer, run at once when it is current or defer to its next cycle; otherwise call straight
 * through. Parameters and open state are cached locally, so reading them does not touch the inner
 * device.
 */
using System;

namespace IXMETRA.IO
{

/// <summary>
/// Description of DeviceFront.
/// </summary>
public class DeviceFront : MarshalByRefObject, IStandardDevice
{
    #region constructors
    //
    //  constructors
    //

    public DeviceFront(IStandardDevice _inner)
    {
        inner = _inner;
        // Takes the timer current on the constructing thread as the user side; with no device
        // timer, calls to inner go straight through.
        userTimer = Timer.Current;
        Init();
    }

    public DeviceFront(IStandardDevice _inner, Timer _deviceTimer)
    {
        inner = _inner;
        userTimer = Timer.Current;
        deviceTimer = _deviceTimer;
        Init();
    }

    public DeviceFront(IStandardDevice _inner, Timer _userTimer, Timer _deviceTimer)
    {
        inner = _inner;
        userTimer = _userTimer;
        deviceTimer = _deviceTimer;
        Init();
    }

    public DeviceFront(IStandardDevice _inner, TimerThread _thread)
    {
        // In thread mode both timers stay null, so every crossing goes through this TimerThread.
        if (_thread == null)
            throw new ArgumentNullException("_thread","TimerThread must be valid");
            
        inner = _inner;
        thread = _thread;
        Init();
    }
    #endregion

    #region IDevice overriden functions

    /// <summary>
    /// Cached value, changed only by HandleIsOpenChange, so it can lag the inner device while a
    /// change is queued.
    /// </summary>
    public bool IsOpen
    {
        // Reports the open state last received from inner.
        get { return isOpen; }
    }

    public event EventHandler IsOpenChanged
    {
        add { isOpenChanged += value; }
        remove { isOpenChanged -= value; }
    }

    public virtual void SendBytes(Bytes bytes)
    {
        if (thread != null) {
            // Posting makes inner.SendBytes run on the thread's side; the return skips the timer
            // routes.
            thread.PostToThread("Send Bytes", Action.CreateHandler<Bytes>(inner.SendBytes, bytes));
            return;
        }
        if (deviceTimer != null)
        {
            // When already on the device timer's cycle the bytes go out now; otherwise they wait
            // for its next cycle so the send runs in that timer's context.
            if (deviceTimer.IsCurrent)
                inner.SendBytes(bytes);
            else
                deviceTimer.FireNextCycle(Action.CreateHandler<Bytes>(inner.SendBytes, bytes));
        }
        else
            inner.SendBytes(bytes);
    }
    #endregion

    #region IDevice received event handlers

    public event BytesHandler OnBytes
    {
        add { onBytes += value; }
        remove { onBytes -= value; }
    }

    public event TimedInputHandler TimedInputReceived
    {
        add { inputReceived += value; }
        remove { inputReceived -= value; }
    }

    public event BytesHandler OnSendBytes
    {
        add { onSendBytes += value; }
        remove { onSendBytes -= value; }
    }

    /// <summary>
    /// Reports live whatever the inner device says.
    /// </summary>
    public bool IsLive
    {
        get { return true; }
    }

    #endregion

    #region IStandardDevice overriden interface

    /// <summary>
    /// Returns a new StandardParam built from the cache, not the cache itself; setting goes through
    /// SetIOParam.
    /// </summary>
    public StandardParam Param {
        get { return new StandardParam(param); }
        set { SetIOParam(value); }
    }

    public void SetIOParam(StandardParam value)
    {
        // Values equal to the cache are dropped before any crossing.
        if (param.IsTheSame(value))
            return;
        // The cache changes at once, so Param reads back the new value before the inner device has
        // taken it.
        param.Copy(value);
        if (thread != null) {
            // A clone of value is queued instead of value itself, and the deferred work runs
            // ThreadSetIOParam on the device side.
            thread.PostToThread("SetIOParam",Action.CreateHandler<StandardParam>(ThreadSetIOParam,value.Clone()));
            return;
        }
        if (deviceTimer != null)
        {
            if (deviceTimer.IsCurrent)
              inner.Param = value;
            else
              deviceTimer.FireNextCycle(Action.CreateHandler<StandardParam>(ThreadSetIOParam,value.Clone()));
        }
        else
            inner.Param = value;
    }

    public event EventHandler ParamChanged
    {
        add { paramChanged += value; }
        remove { paramChanged -= value; }
    }

    /// <summary>
    /// The inner device's server is not passed on; this is null.
    /// </summary>
    public IBytesServer BytesServer
    {
        get { return null; }
    }

    #endregion

    #region IStandardDevice main interface

    /// <summary>
    /// Unhooks the four handlers that Init attached and drops inner. A second call skips the
    /// unhooking because inner is then null.
    /// </summary>
    public void Closedown()
    {
        if (inner!=null) {
            inner.ParamChanged -= ThreadHandleParamChange;
            inner.IsOpenChanged -= ThreadHandleIsOpenChange;
            inner.TimedInputReceived -= HandleInput;
            inner.OnSendBytes -= HandleSendBytes;
            inner = null;
        }
        // Dispose(true) is an empty hook for subclasses.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region IDevice protected functions

    //// events raised in the timer thread context
    //// they will be handled by the controller of the front represented by this object
    protected virtual void OnEchoInput(TimedInput input)
    {
        // The delegate is copied to a local first, so a handler removed between the check and the
        // call cannot leave a null to invoke.
        BytesHandler onb = onBytes;
        if (onb!=null)
            onb(input.Bytes);

        // Raised after OnBytes; these subscribers get the whole TimedInput rather than just its
        // bytes.
        TimedInputHandler ri = inputReceived;
        if (ri!=null)
            ri(input);
    }

    protected virtual void OnEchoSendBytes(Bytes bytes)
    {
        BytesHandler sb = onSendBytes;
        if (sb!=null)
            sb(bytes);
    }

    #endregion

    #region IStandardDevice protected functions

    protected virtual void OnParamChanged()
    {
        EventHandler pC = paramChanged;
        if (pC!=null)
            pC(this,EventArgs.Empty);
    }

    protected virtual void OnIsOpenChanged()
    {
        EventHandler ioC = isOpenChanged;
        // ValueArgs<bool> travels as plain EventArgs carrying the new open state.
        if (ioC!=null)
            ioC(this,new ValueArgs<bool>(isOpen));
    }
    #endregion

    #region IDevice event handlers

    //// Initialise connections to device
    private void Init()
    {
        // param must exist before the handlers are attached, because HandleParamChange and
        // SetIOParam both write into it.
        param = new StandardParam();
        param.Copy(inner.Param);
        isOpen = inner.IsOpen;
        inner.ParamChanged += ThreadHandleParamChange;
        inner.IsOpenChanged += ThreadHandleIsOpenChange;
        inner.TimedInputReceived += HandleInput;
        inner.OnSendBytes += HandleSendBytes;
        SetIOParam(inner.Param);
    }

    //// event handlers: these are executed in the timer thread context.

    public void HandleInput(TimedInput input)
    {
        if (thread != null) {
            // A clone crosses to the user side rather than the received object.
            thread.PostToUser("OnEchoBytes", Action.CreateHandler<TimedInput>(OnEchoInput,input.Clone()));
            return;
        }
        // Without a thread, events go to the user timer: inline when already on its cycle,
        // otherwise on its next cycle.
        if (userTimer != null)
        {
            if (userTimer.IsCurrent)
                OnEchoInput(input);
            else
                userTimer.FireNextCycle(Action.CreateHandler<TimedInput>(OnEchoInput, input.Clone()));
        }
        else
            OnEchoInput(input);
    }

    public void HandleSendBytes(Bytes bytes)
    {
        if (thread != null) {
            thread.PostToUser("OnEchoSendBytes",Action.CreateHandler<Bytes>(OnEchoSendBytes,bytes.Clone()));
            return;
        }
        if (userTimer != null)
        {
            if (userTimer.IsCurrent)
                OnEchoSendBytes(bytes);
            else
                userTimer.FireNextCycle(Action.CreateHandler<Bytes>(OnEchoSendBytes, bytes.Clone()));
        }
        else
            OnEchoSendBytes(bytes);
    }

    /// <summary>
    /// Runs on the device side when SetIOParam posts or defers it.
    /// </summary>
    public void ThreadSetIOParam(StandardParam value)
    {
        inner.Param = value;
    }

    public void ThreadHandleParamChange(object sender, EventArgs args)
    {
        if (thread != null) {
            // inner.Param is read when the change is reported, and that object is handed across
            // without a clone.
            thread.PostToUser("IOParamChange", Action.CreateHandler<StandardParam>(HandleParamChange,inner.Param));
            return;
        }
        if (userTimer != null)
        {
            if (userTimer.IsCurrent)
                HandleParamChange(inner.Param);
            else
                userTimer.FireNextCycle(Action.CreateHandler<StandardParam>(HandleParamChange, inner.Param));
        }
        else
            HandleParamChange(inner.Param);
    }

    /// <summary>
    /// The cache is refreshed before ParamChanged fires, so handlers that read Param see the new
    /// value.
    /// </summary>
    public void HandleParamChange(StandardParam value)
    {
        param.Copy(value);
        OnParamChanged();
    }

    public void ThreadHandleIsOpenChange(object sender, EventArgs args)
    {
        if (thread!=null) {
            // The open state is read on the reporting side and passed by value, so the user side
            // sees the state at the time of the event.
            thread.PostToUser("IsOpenChange",Action.CreateHandler<bool>(HandleIsOpenChange,inner.IsOpen));
            return;
        }
        if (userTimer != null)
        {
            if (userTimer.IsCurrent)
                HandleIsOpenChange(inner.IsOpen);
            else
                userTimer.FireNextCycle(Action.CreateHandler<bool>(HandleIsOpenChange, inner.IsOpen));
        }
        else
            HandleIsOpenChange(inner.IsOpen);
    }

    public void HandleIsOpenChange(bool _isOpen)
    {
        // Cache first, then the event, so IsOpen inside handlers matches the argument.
        isOpen = _isOpen;
        OnIsOpenChanged();
    }

    #endregion

    #region IDisposable interface

    /// <summary>
    /// Disposing goes through Closedown, so a using block also unhooks from inner.
    /// </summary>
    void IDisposable.Dispose()
    {
        Closedown();
    }

    #endregion

    #region IDisposable Pattern implementation

    protected virtual void Dispose(bool disposing)
    {

    }

    #endregion

    #region private segment
    //// device to FrontQueue
    private IStandardDevice inner;

    /// <summary>
    /// When set, this takes precedence over both timers in every crossing.
    /// </summary>
    private TimerThread thread;
    /// <summary>
    /// User side: events from inner are delivered in this timer's context.
    /// </summary>
    private Timer userTimer;
    /// <summary>
    /// Device side: SendBytes and parameter changes reach inner in this timer's context; null means
    /// inner is called directly.
    /// </summary>
    private Timer deviceTimer;

    private bool      isOpen;

    private StandardParam param;

    private EventHandler   paramChanged;
    private BytesHandler      onBytes;
    private BytesHandler  onSendBytes;
    private EventHandler  isOpenChanged;
    private TimedInputHandler
                     inputReceived;
    #endregion

}

}
