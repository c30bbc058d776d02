/*
 * Measures time in milliseconds from Environment.TickCount, for deadlines, ages and ordering of
 * moments. Now carries a millisecond offset from the present. Building a ClockTick.System or
 * ClockTick from a Now reads the tick count once and adds the offset, so Now.Plus(500) marks a
 * point half a second ahead. ClockTick wraps one System, keeps its own active flag, and compares
 * by subtracting ticks. A static replay mode replaces the live tick count with a set time for
 * every ClockTick built while it is on.
 */
using System;

namespace IXMETRA
{

/// <summary>
/// X marks the spot!
/// </summary>
public class Now
{
    public Now() { delta = 0; }
    public Now(int offset) { delta = offset; }

    /// <summary>
    /// Milliseconds added to the tick count read at construction; negative values point into the
    /// past.
    /// </summary>
    private int delta;

    public static Now X { get { return new Now(); } }
    public static Now Plus(int offset) { return new Now(offset); }

    /// <summary>
    /// Returns a new Now and leaves the operand unchanged: Now.X + 250 carries offset 250.
    /// </summary>
    public static Now operator +(Now one, int ms) { return new Now(one.delta + ms); }
    public static Now operator -(Now one, int ms) { return new Now(one.delta - ms); }

    public int Offset { get { return delta; } }
}

/// <summary>
/// Use this for tick counting according to System.Environment.TickCount
/// </summary>
public class ClockTick
{
    //-------------------------------------------------------------
    // local class
    //
    // uses the system TickCount
    //

    public class System
    {
        public System() { Init(new Now()); }
        public System(Now now) { Init(now); }
        public System(System system) { Copy(system); }

        /// <summary>
        /// Clears only the active flag and keeps the stored tick, so comparisons and AgeMS still
        /// work, but HasTriggered reports false until Tick is set or milliseconds are added.
        /// </summary>
        public void Reset()
        {
            active = false;
        }

        public void Copy(System system)
        {
            tick = system.tick;
            active = system.active;
        }

        /// <summary>
        /// Two points are equal when they hold the same tick count; the active flag is not
        /// compared.
        /// </summary>
        override public bool Equals(object obj)
        {
            System that = obj as System;
            if ((object)that == null)
                return false;
            return Compare(that) == 0;
        }

        override public int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator System(Now now) { return new System(now); }

        public static bool operator ==(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) == 0; }
        public static bool operator !=(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) != 0; }
        public static bool operator <=(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) <= 0; }
        public static bool operator <(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) < 0; }
        public static bool operator >=(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) >= 0; }
        public static bool operator >(System tickOne, System tickTwo) { return tickOne.Compare(tickTwo) > 0; }

        /// <summary>
        /// Works on a copy, so the operand keeps its tick; the result is active.
        /// </summary>
        public static System operator +(System sys, int ms)
        {
            System sysNew = new System(sys);
            sysNew.AddMS(ms);
            return sysNew;
        }
        /// <summary>
        /// Signed milliseconds from clock to sys: ticks 1500 and 1000 give 500.
        /// </summary>
        public static int operator -(System sys, System clock) { return sys.Delta(clock); }

        /// <summary>
        /// True only for an active point that now lies in the past, so a Reset point never
        /// triggers.
        /// </summary>
        public bool HasTriggered {
            get {
                if (!active)
                    return false;

                return HasExpired;
            }
        }

        /// <summary>
        /// Reads the tick count afresh on each call and is true once the present is strictly beyond
        /// this point, whether active or not.
        /// </summary>
        public bool HasExpired {
            get {
                System now = new System(Now.X);
                return now > this;
            }
        }

        /// <summary>
        /// Milliseconds since this point, now minus tick: a point set 800 ms ago gives 800, and one
        /// 200 ms ahead gives -200.
        /// </summary>
        public int AgeMS {
            get {
                System now = new System(Now.X);
                return -Delta(now);
            }
        }

        /// <summary>
        /// Setting a raw tick count also re-arms the active flag.
        /// </summary>
        public int Tick {
            get { return tick; }
            set {
                active = true;
                tick = value;
            }
        }

        //
        // Core functions
        //

        //private methods
        void   Init(Now now) { tick = Environment.TickCount; int offset = now.Offset; if (offset!=0) AddMS(offset); active = true; }

        void   AddMS(int ms) { tick += ms; active = true; }
        /// <summary>
        /// Comparisons go through this difference rather than the raw values. With unchecked int
        /// arithmetic, two points within about 24.8 days of each other therefore still order
        /// correctly across the TickCount wrap.
        /// </summary>
        int    Delta(System ct) { return tick - ct.tick; }
        int    Compare(System clock) { return Delta(clock); }

        private int tick;
        private bool active;
    }

    //--------------------------------------------------------
    // non-nested clock tick class
    //

    private static bool IsReplayMode = false;
    /// <summary>
    /// SetReplayTime replaces this before replay mode can be switched on, so this starting value is
    /// never used to build ticks.
    /// </summary>
    private static System ReplayNow = new System();

    public ClockTick() { Init(new Now()); }
    public ClockTick(Now now) { Init(now); }
    public ClockTick(ClockTick tick) { Copy(tick); }

    public void Reset()
    {
        active = false;
    }

    /// <summary>
    /// Sets this to a copy of the source.
    /// </summary>
    /// <param name="ct"></param>
    public void Copy(ClockTick ct)
    {
        // Builds a new inner System instead of sharing ct's, so later Tick changes on one
        // ClockTick leave the other alone.
        tick = new System(ct.tick);
        active = ct.active;
    }

    override
    public bool Equals(object obj)
    {
        ClockTick that = obj as ClockTick;
        if ((object)that == null)
            return false;
        return Compare(that) == 0;
    }

    override
    public int GetHashCode()
    {
        return base.GetHashCode();
    }

    // conversion operators
    //

    public static implicit operator ClockTick(Now now) { return new ClockTick(now); }

    // operators
    //
    public static bool operator ==(ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) == 0; }
    public static bool operator !=(ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) != 0; }
    public static bool operator <=(ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) <= 0; }
    public static bool operator < (ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) <  0; }
    public static bool operator >=(ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) >= 0; }
    public static bool operator > (ClockTick tickOne, ClockTick tickTwo) { return tickOne.Compare(tickTwo) >  0; }
    /// <summary>
    /// Copies first so the operand's tick is untouched; the result is active.
    /// </summary>
    public static ClockTick operator +(ClockTick ct, int ms)
    {
        ClockTick ctNew = new ClockTick(ct);
        ctNew.AddMS(ms);
        return ctNew;
    }
    public static int operator -(ClockTick one, ClockTick two) { return one.Delta(two); }

    /// <summary>
    /// Uses this object's own active flag, not the one in the inner System.
    /// </summary>
    public bool HasTriggered {
        get {
            if (!active)
                return false;

            return HasExpired;
        }
    }

    /// <summary>
    /// In replay mode the comparison point is built from the replay time, so expiry changes only
    /// when SetReplayTime moves that time.
    /// </summary>
    public bool HasExpired {
        get {
            ClockTick now = new ClockTick(Now.X);
            return now > this;
        }
    }

    public int AgeMS {
        get {
            ClockTick now = new ClockTick(Now.X);
            return -Delta(now);
        }
    }

    public int Tick {
        get { return tick.Tick; }
        set {
            active = true;
            tick.Tick = value;
        }
    }

    /// <summary>
    /// Only switching off is supported: assigning true throws ArgumentException, so replay is
    /// entered through Replay or SetReplayTime.
    /// </summary>
    public static bool IsReplay {
        get { return IsReplayMode; }
        set {
            if (value == true)
                throw new ArgumentException("Only false supported");
            EndReplay();
        }
    }

    public static ClockTick Replay {
        set { SetReplayTime(value); }
    }

    static
    public void EndReplay()
    {
        IsReplayMode = false;
    }

    static
    public void SetReplayTime(ClockTick when)
    {
        // From here on, every ClockTick constructed starts from this time plus its Now offset,
        // including the present used by HasExpired and AgeMS.
        IsReplayMode = true;
        // Holds when's inner System object itself, not a copy, so setting when.Tick afterwards
        // also moves the replay time.
        ReplayNow = when.tick;
    }

    //------------------ private --------------------------

    public void Init(Now now) { if (IsReplayMode) tick = ReplayNow + now.Offset; else tick = new System(now); active = true; }

    /// <summary>
    /// operator + builds a new System, so the previous inner object is replaced rather than
    /// changed.
    /// </summary>
    public void AddMS(int ms) { tick += ms; active = true; }
    public int Delta(ClockTick ct) { return tick - ct.tick; }
    public int Compare(ClockTick clock) { return Delta(clock); }

    /// <summary>
    /// Every constructor fills this through Init or Copy.
    /// </summary>
    private System tick;
    private bool active;
}

}
