namespace IXMETRA {
	/// <summary>
	/// This class encapsulates a timer thread that dispatches events 
	/// in a roughly timely fashion with user legislated diffs between
	/// ticks and one that is run unawares by the thread in a Cycle 
	/// method.  If the thread is attached (meaning stolen) to some 
	/// other threads action it calls the  run unaware version.  When used
	/// as an anonymous thread this cycle method is called on every
	/// 'tick'.
	/// </summary>
	public class TimerThread {

		/// <summary>
		/// This static field stores the minimum time need to sleep on this
		/// machine.  This is derived from the SleepTest method.
		/// </summary>
		static private int MinSleepMS = -1;

		/// <summary>
		/// This class defines the sort of message that may be posted to this
		/// thread from others that want to incorporate their code into the
		/// timer threads processing with out creating there own lesser
		/// accurate timer with its own thread.
		/// </summary>
		public class Message {

			/// <summary>
			/// This field records the handler.
			/// </summary>
			private System.EventHandler handler;
			/// <summary>
			/// This field records if the timing difference should be measured.
			/// </summary>
			private bool report;
			/// <summary>
			/// This field records the name of this message.
			/// </summary>
			private string name;

			/// <summary>
			/// This constructor sets up this message from the parameters given
			/// to it.
			/// </summary>
			public Message(System.EventHandler _handler, string _name, bool _report) {
				// Storing the handler as given keeps a null handler legal; Fire skips it rather
				// than throwing.
				handler = _handler;
				name = _name;
				report = _report;
			}

			/// <summary>
			/// This method causes the event to be fired.
			/// </summary>
			public void Fire(System.Diagnostics.Stopwatch stopWatch) {
				// When report is set the handler is bracketed by two stopwatch reads, but the
				// difference is only computed locally and never kept or returned.
				if (report) {
					long start = stopWatch.ElapsedMilliseconds;
					if (handler != null) { handler(this, System.EventArgs.Empty); }
					long end = stopWatch.ElapsedMilliseconds;
					int diff = (int)(end - start);
				} else {
					if (handler != null) { handler(this, System.EventArgs.Empty); }
				}
			}
		}

		/// <summary>
		/// This event fires on every tick.
		/// </summary>
		public System.EventHandler OnTick;

		/// <summary>
		/// This field records this threads Id.  With it a debugger may
		/// dump out the threads agenda and related information.
		/// </summary>
		private int threadID;
		/// <summary>
		/// This field records the stop watch used to time the tick and
		/// message processing of this thread.
		/// </summary>
		private System.Diagnostics.Stopwatch stopWatch;
		/// <summary>
		/// This field records the .NET thread that the timer lives on.
		/// </summary>
		private System.Threading.Thread thread;
		/// <summary>
		/// This field records if the timer thread is attached (or stolen).
		/// </summary>
		private bool isAttached;
		/// <summary>
		/// This field records the mechanism for alerting the next tick 
		/// targets that it is time to run, which records the targets of
		/// their agenda in a timely manner.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// This field records the number of milliseconds to delay between
		/// cycles.  Most threads cycle 10 times per second or a delta of
		/// 100 ms.
		/// </summary>
		private int msDelta;
		/// <summary>
		/// This field records the stop watch value for when the next tick 
		/// event should be fired.
		/// </summary>
		private long nextTick;
		/// <summary>
		/// This field records the number of cycles made by this timer.
		/// </summary>
		private int counter;
		/// <summary>
		/// This field records the number of ticks that are missed due
		/// to delays caused by acting on some other threads have
		/// seriously delayed the targets response .
		/// </summary>
		private int missing;
		/// <summary>
		/// This field records the stop state of this timer.
		/// </summary>
		private int stopState;
		/// <summary>
		/// This field records the name of this thread.
		/// </summary>
		private string name;

		/// <summary>
		/// This field records messages from the users thread waiting to be
		/// processed by this thread.
		/// </summary>
		private System.Collections.Generic.Queue<Message> toThread;
		/// <summary>
		/// This field records messages to the users thread sent from this thread.
		/// </summary>
		private System.Collections.Generic.Queue<Message> fromThread;
		/// <summary>
		/// This field records messages sent from this thread to be processed by
		/// the user thread that are waiting.
		/// </summary>
		private System.Collections.Generic.List<Message> userMessages;
		/// <summary>
		/// This field records messages sent from the users thread to be processed 
		/// by this thread that have been processed.
		/// </summary>
		private System.Collections.Generic.List<Message> stdMessages;

		/// <summary>
		/// This constructor sets up this timer.
		/// </summary>
		public TimerThread(int _threadID, double cyclesPerSec) {
			// Passing an empty name makes Init fall back to "Timer {id}", so unnamed timers stay
			// distinguishable by their thread ID.
			Init("", _threadID, cyclesPerSec, false);
		}

		/// <summary>
		/// This constructor sets up this timer.
		/// </summary>
		public TimerThread(string name, int _threadID, double cyclesPerSec) {
			Init(name, _threadID, cyclesPerSec, false);
		}

		/// <summary>
		/// This constructor sets up this timer with its thread at the given priority.
		/// </summary>
		public TimerThread(string name, TimerPriority priority, double cyclesPerSec) {
			Init(name, 0, cyclesPerSec, false);
			thread.Priority = (System.Threading.ThreadPriority)priority;
		}

		/// <summary>
		/// This special constructor is used to create threads which
		/// need the timer in their thread.  The integrated version simply
		/// calls the run method when the Start method is called.
		/// </summary>
		public TimerThread(bool dummy, string name, int _threadID, double cyclesPerSec) {
			// The dummy flag only picks this overload; the timer then runs on the thread that
			// calls Start instead of on its own thread.
			Init(name, _threadID, cyclesPerSec, true);
		}

		/// <summary>
		/// This method creates the timer thread then binds in the calling thread.
		/// In essence it steals the users thread.
		/// </summary>
		static public TimerThread CreateAttached(int threadID, double cyclesPerSec) {
			// This goes through the dummy-flag constructor, so Start will block the calling thread
			// inside Run until Stop is called from elsewhere.
			return new TimerThread(false, string.Empty, threadID, cyclesPerSec);
		}

		/// <summary>
		/// This method creates the timer thread then binds in the calling thread.
		/// In essence it steals the users thread.
		/// </summary>
		static public TimerThread CreateAttached(string name, int threadID, double cyclesPerSec) {
			return new TimerThread(false, name, threadID, cyclesPerSec);
		}

		/// <summary>
		/// This method processes the default and user expected constructors.
		/// </summary>
		private void Init(string _name, int _threadID, double cyclesPerSec, bool _isAttached) {
			//set fields
			threadID = _threadID;
			// The stopwatch is created but not started here or in Start, so every
			// ElapsedMilliseconds read on it stays zero unless something starts it.
			stopWatch = new System.Diagnostics.Stopwatch();
			isAttached = _isAttached;
			if (isAttached) {
				// An attached timer takes over the caller's thread, so the thread it runs on is
				// whichever thread constructs it, not the one that later calls Start.
				thread = System.Threading.Thread.CurrentThread;
			} else {
				thread = new System.Threading.Thread(Run);
			}

			//make collections for messages
			toThread = new System.Collections.Generic.Queue<Message>();
			fromThread = new System.Collections.Generic.Queue<Message>();
			userMessages = new System.Collections.Generic.List<Message>();
			stdMessages = new System.Collections.Generic.List<Message>();

			//initialize things
			counter = 0;
			missing = 0;
			// -1 means never started; Start sets 0, Stop moves 0 to 1, and Run sets 2 on exit.
			// State maps these values to text.
			stopState = -1;

			//compute MSDelta
			msDelta = (int)(1000 / cyclesPerSec);

			// Integer division truncates, so 30 cycles per second gives 1000 / 30 = 33 ms. Rates
			// above 500 per second would give 0 or 1 ms and are raised to 2 ms so the loop always
			// sleeps.
			if (msDelta < 2) { msDelta = 2; }

			//record thread name
			name = _name;
			if (string.IsNullOrEmpty(name)) {
				name = string.Format("Timer {0}", threadID);
			}
			// The name carries the requested rate, so 10 cycles per second on "Timer 3" shows as
			// "Timer 3 (10cyc/sec)" in debuggers.
			thread.Name = string.Format("{0} ({1}cyc/sec)", name, cyclesPerSec);

			//make background
			if (!isAttached) { thread.IsBackground = true; }

			//create timer interface
			timer = new Timer();

			//register timer with thread in global collection
			Timer.Register(thread, timer);
		}
		/// <summary>
		/// This method starts the thread, which begins it's agenda of cycling.
		/// </summary>
		public void Start() {
			//check for thread being null
			if (thread == null) {
				// Run clears the thread field when it finishes, so a restart builds a fresh thread
				// and registers it again. A thread object cannot be started twice.
				thread = new System.Threading.Thread(Run);
				Timer.Register(thread, timer);
			}

			//initialize thread
			System.Threading.Interlocked.Exchange(ref counter, 0);
			// Run loops only while stopState is 0, so this has to be set before Run starts or the
			// loop exits at once.
			System.Threading.Interlocked.Exchange(ref stopState, 0);

			//do ident begin
			if (isAttached) {
				// For an attached timer the log line must come before Run, because Run does not
				// return until the timer stops.
				QuickFile.FlashLine("!Closedown", "Starting Thread: " + name);
				Run();
			} else {
				//start the actual thread
				thread.Start();

				//do ident begin
				QuickFile.FlashLine("!Closedown", "Starting Thread: " + name);
			}
		}
		/// <summary>
		/// This method causes the thread to set it's flag to stop in the near
		/// future.
		/// </summary>
		public void Stop() {
			//flag that we should stop
			System.Threading.Interlocked.CompareExchange(ref stopState, 1, 0);

			//do ident begin
			QuickFile.FlashLine("!Closedown", "Stopping Thread: " + name);
		}
		/// <summary>
		/// This method waits for the thread to die, by joining with it.
		/// </summary>
		public void Join() {
			//get thread
			System.Threading.Thread missThread = null;
			// The field is read once into a local, because Run sets it to null on exit and a
			// second read could see null between the check and the Join.
			System.Threading.Interlocked.Exchange(ref missThread, thread);
			//join with missThread, which could be null because of closedowns
			if (missThread != null) {
				// Joining an attached timer from its own thread would block forever, since that
				// thread is the one running Run.
				missThread.Join();
			}
		}

		/// <summary>
		/// This property returns the cycle count.
		/// </summary>
		public int Counter { get { return counter; } }
		/// <summary>
		/// This property returns the missed ticks count.
		/// </summary>
		public int Missing { get { return missing; } }
		/// <summary>
		/// This property returns the stop state as a string.
		/// </summary>
		public string State {
			get {
				// The values tested are the only ones Init, Start, Stop and Run write. Any other
				// value is reported as invalid.
				switch (stopState) {
					case -1:
						return "Not Started";
					case 0:
						return "Running";
					case 1:
						return "Stopping";
					case 2:
						return "Stopped";
					default:
						return "Invalid State";
				}
			}
		}
		/// <summary>
		/// This property returns the actual thread object.
		/// </summary>
		public System.Threading.Thread TheThread { get { return thread; } }
		/// <summary>
		/// This property returns the timer object.
		/// </summary>
		public Timer TheTimer { get { return timer; } }
		/// <summary>
		/// This property sets the priority of the thread.
		/// </summary>
		public System.Threading.ThreadPriority Priority {
			// After the thread finishes, Run clears the field, so this property throws until Start
			// makes a new thread.
			set { thread.Priority = value; }
			get { return thread.Priority; }
		}

		/// <summary>
		/// This method quickly computes how accurate 1 ms sleeps are
		/// and derives the minimum sleep time from the median.
		/// </summary>
		private void PerformSleepTest() {
			//sleep a few times noting the elapsed time
			int count = 21;
			// 21 samples give an odd count, so times.Length / 2 = 10 is the true middle of the
			// sorted list.
			int[] times = new int[count];
			long last = stopWatch.ElapsedMilliseconds;
			for (int i = 0; i < times.Length; i++) {
				System.Threading.Thread.Sleep(1);
				long now = stopWatch.ElapsedMilliseconds;
				times[i] = (int)(now - last);
				last = now;
			}

			//sort the entries, compute average, use median for estimated reality
			System.Collections.Generic.List<int> sorted = new System.Collections.Generic.List<int>();
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			buf.Append("SleepTest = ");
			int total = 0;
			foreach (int time in times) {
				bool done = false;
				// Insertion sort: each time goes in before the first entry that is equal or
				// larger, so the list stays in ascending order.
				for (int i = 0, size = sorted.Count; !done && i < size; i++) {
					int alt = sorted[i];
					if (time <= alt) {
						sorted.Insert(i, time);
						done = true;
					}
				}
				if (!done) { sorted.Add(time); }
				total += time;
			}

			//display numbers
			foreach (int time in sorted) {
				buf.AppendFormat("{0}:", time);
			}
			int avg = total / times.Length;
			int median = sorted[times.Length / 2];
			int min = sorted[0];
			buf.AppendFormat(" -> {0}:{1}:{2}", avg, median, min);
			// The median is reduced by one and treated as zero below 4. For example, a median of
			// 16 gives 15 and a median of 3 gives 0.
			MinSleepMS = median < 4 ? 0 : median - 1;
		}

		/// <summary>
		/// This method runs the thread.
		/// </summary>
		protected void Run() {
			try {
				//run cycles
				System.DateTime previous = System.DateTime.Now;
				// The loop ends only when Stop changes stopState from 0, so it checks once per
				// pass after any sleep or tick.
				while (stopState == 0) {
					//delay for enough time to make the next tick
					System.DateTime now = System.DateTime.Now;
					System.TimeSpan deltaT = now - previous;
					double ms = deltaT.TotalMilliseconds;
					// A tick fires only once more than msDelta has passed since the last one.
					// Wall-clock time is used here, not the stopwatch.
					if (ms > msDelta) {
						System.Threading.Interlocked.Increment(ref counter);
						Process();
						// The next interval is measured from the end of processing, so the time
						// spent processing is not credited and ticks drift later rather than
						// catching up.
						previous = System.DateTime.Now;
						double elapsed = (previous - now).TotalMilliseconds;
						// If processing overran the interval, the loop still sleeps a full
						// msDelta. This always leaves a gap so the thread cannot spin without
						// pausing.
						if (elapsed > msDelta) {
							System.Threading.Thread.Sleep(msDelta);
						}
					} else {
						// The sleep covers only the rest of the interval, e.g. msDelta 100 with 30
						// ms already passed sleeps 70 ms.
						System.Threading.Thread.Sleep((int)(msDelta - ms));
					}
				}

				//flag that we stopped
				System.Threading.Interlocked.Exchange(ref stopState, 2);

				//remove thread from collection
				Timer.Remove(thread);

				//clear thread field so that we may be restarted at some later time
				System.Threading.Interlocked.Exchange(ref thread, null);

				//do ident end
				QuickFile.FlashLine("!Closedown", "Thread Terminated: " + name);
			} catch (System.Exception) {
				System.Threading.Interlocked.Exchange(ref stopState, 2);
				if (thread != null) {
					Timer.Remove(thread);
					System.Threading.Interlocked.Exchange(ref thread, null);
				}
			}
		}

		/// <summary>
		/// This method processes a single tick.
		/// </summary>
		protected virtual void Process() {
			// Order per tick: the timer is cycled first, then OnTick subscribers run, then posted
			// messages run, so posted actions see the state left by this tick's handlers.
			timer.Cycle();
			ProcessTicks();
			CheckForPost();
		}

		/// <summary>
		/// This method fires the event indicating that this threads time
		/// has come to do something.
		/// </summary>
		public void ProcessTicks() {
			long checkPoint = stopWatch.ElapsedMilliseconds;
			// Exceptions from OnTick handlers are not caught here; they leave the loop and end Run
			// through its outer catch, which marks the timer stopped and clears its thread.
			if (OnTick != null) {
				OnTick(this, System.EventArgs.Empty);
			}
			long nextCheckPoint = stopWatch.ElapsedMilliseconds;
			int elapsedMS = (int)(nextCheckPoint - checkPoint);
		}

		/// <summary>
		/// This method allows another thread to post a method to be run at
		/// the next available GetTick of this thread.  Messages are run to
		/// completion with result or exception.
		/// </summary>
		public void PostToThread(System.EventHandler action) {
			PostToThread(string.Empty, action, false);
		}
		/// <summary>
		/// This method allows another thread to post a method to be run at
		/// the next available GetTick of this thread.  Messages are run to
		/// completion with result or exception.
		/// </summary>
		public void PostToThread(string name, System.EventHandler action) {
			PostToThread(name, action, true);
		}
		/// <summary>
		/// This method allows another thread to post a method to be run at
		/// the next available GetTick of this thread.  Messages are run to
		/// completion with result or exception.
		/// </summary>
		public void PostToThread(string name, System.EventHandler action, bool report) {
			// The queue is the lock object because producers on other threads and this thread's
			// drain must not touch it at the same time.
			lock (toThread) {
				toThread.Enqueue(new Message(action, name, report));
			}
		}

		/// <summary>
		/// This method checks to see if any action are pending in the thread
		/// queue.  Those that are are processed in order.
		/// </summary>
		public void CheckForPost() {
			//interlock and clear list
			stdMessages.Clear();
			// Messages are moved out under the lock and fired after it is released, so a handler
			// may post again without deadlocking. Anything posted during firing waits for the next
			// tick.
			lock (toThread) {
				while (toThread.Count > 0) {
					stdMessages.Add(toThread.Dequeue());
				}
				toThread.Clear();
			}

			//process actions if there are any
			if (stdMessages.Count > 0) {
				foreach (Message message in stdMessages) {
					try {
						// Each message is isolated so that one failing handler neither stops the
						// rest of the batch nor ends the timer thread.
						message.Fire(stopWatch);
					} catch (System.Exception) {
					}
				}
				stdMessages.Clear();
			}
		}

		/// <summary>
		/// This method allows the thread to post a method to be run by the 
		/// users(or threads) action to be run at the next available GetTick.  
		/// Messages are run to completion with result or exception.
		/// </summary>
		public void PostToUser(System.EventHandler action) {
			PostToUser(string.Empty, action, false);
		}
		/// <summary>
		/// This method allows the thread to post a method to be run by the 
		/// users(or threads) action to be run at the next available GetTick.  
		/// Messages are run to completion with result or exception.
		/// </summary>
		public void PostToUser(string name, System.EventHandler action) {
			PostToUser(name, action, true);
		}
		/// <summary>
		/// This method allows the thread to post a method to be run by the 
		/// users(or threads) action to be run at the next available GetTick.  
		/// Messages are run to completion with result or exception.
		/// </summary>
		public void PostToUser(string name, System.EventHandler action, bool report) {
			lock (fromThread) {
				fromThread.Enqueue(new Message(action, name, report));
			}
		}

		/// <summary>
		/// This method checks to see if any action are pending in the thread
		/// queue.  Those that are are processed in order.
		/// </summary>
		public void CheckForUserPost() {
			//build list
			userMessages.Clear();
			// Same pattern as CheckForPost: drain under the lock, then fire outside it on whatever
			// thread calls this method.
			lock (fromThread) {
				while (fromThread.Count > 0) {
					userMessages.Add(fromThread.Dequeue());
				}
				fromThread.Clear();
			}

			//process actions if there are any
			if (userMessages.Count > 0) {
				foreach (Message message in userMessages) {
					try {
						message.Fire(stopWatch);
					} catch (System.Exception) {
					}
				}
				userMessages.Clear();
			}
		}
		/// <summary>
		/// This method checks to see if any action are pending in the thread
		/// queue.  Those that are are processed in order.
		/// </summary>
		public void CheckForUserPost(object sender, System.EventArgs args) {
			// This overload matches EventHandler, so it can be subscribed directly, for example to
			// a UI timer, to pump user messages.
			CheckForUserPost();
		}

		/// <summary>
		/// This property returns the time between Cycles of this thread.
		/// </summary>
		public int MSDelta {
			get {
				// MinSleepMS stays at -1 until PerformSleepTest runs, and then this always returns
				// msDelta.
				return msDelta < MinSleepMS ? MinSleepMS : msDelta;
			}
		}

	}
}
