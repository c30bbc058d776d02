/*
 * Checks Timer scheduling, where events only ever fire from calls to Cycle. CycleFor stands in for
 * a caller's loop by calling Cycle for a set time, and each test compares fire counts taken before
 * and after such a span.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;
using Timer = IXMETRA.Timer;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Timer scheduling: events fire from Cycle when they fall due.
    /// </summary>
    public class TimerTests
    {
        /// <summary>
        /// Calls Cycle about every 2 ms until ms milliseconds have passed, so any event that falls
        /// due in that span gets its chance to fire.
        /// </summary>
        private static void CycleFor(Timer timer, int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                timer.Cycle();
                Thread.Sleep(2);
            }
        }

        [Fact]
        public void AddWaitFiresOnceAfterItsWait()
        {
            Timer timer = new Timer();
            int fired = 0;
            timer.AddWait(150, delegate { fired++; });

            // A Cycle at once after adding finds the 150 ms wait not yet due.
            timer.Cycle();
            Assert.Equal(0, fired);

            CycleFor(timer, 400);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void AddRepeatFiresItsCountThenStops()
        {
            Timer timer = new Timer();
            int counted = 0;
            int unlimited = 0;
            // The first argument is the wait before the first firing, 20 the period and 3 the
            // count; AddRepeat without a count keeps firing.
            timer.AddRepeat(0, 20, 3, delegate { counted++; });
            timer.AddRepeat(20, delegate { unlimited++; });

            CycleFor(timer, 300);

            Assert.Equal(3, counted);
            // 300 ms at 20 ms is about 15 firings; the wide range absorbs sleep and scheduling
            // jitter.
            Assert.InRange(unlimited, 5, 20);
        }

        [Fact]
        public void AddRepeatKeepsAWaitLongerThanTenPeriods()
        {
            Timer timer = new Timer();
            int fired = 0;
            // A 400 ms wait is twenty 20 ms periods, so nothing fires in the first 200 ms and the
            // single firing falls in the next 400 ms.
            timer.AddRepeat(400, 20, 1, delegate { fired++; });

            CycleFor(timer, 200);
            Assert.Equal(0, fired);

            CycleFor(timer, 400);
            Assert.Equal(1, fired);
        }
    }
}
