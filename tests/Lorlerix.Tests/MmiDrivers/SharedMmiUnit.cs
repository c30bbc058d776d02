using System;
using Lorlerix.Tests.MmiScreens;

namespace Lorlerix.Tests.MmiDrivers
{
    /// <summary>
    /// One menu program (MmiUnit) for the test classes of this process's own domain: its drivers
    /// are singletons bound to the first Home screen's stand-ins and UI timer. It ends with the
    /// process.
    /// </summary>
    public static class SharedMmiUnit
    {
        static MmiUnit unit;

        public static MmiUnit Instance
        {
            get
            {
                lock (typeof(SharedMmiUnit))
                {
                    if (unit == null)
                    {
                        unit = new MmiUnit();
                        EventHandler end = (s, e) => unit.Dispose();
                        AppDomain.CurrentDomain.ProcessExit += end;
                        AppDomain.CurrentDomain.DomainUnload += end;
                    }
                    return unit;
                }
            }
        }
    }
}
