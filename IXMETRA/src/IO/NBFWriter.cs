// NBFWriter.cs
//

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IXMETRA.IO
{
/// <summary>
/// Holds the handle for one logged stream. The default of -1 stays unless a caller assigns Handle,
/// and WriteTo writes nothing to the writer it is given.
/// </summary>
public class NBFStream
    {
    public int Handle;

    public NBFStream()
        {
        Handle = -1;
        }

    public void WriteTo(BinaryWriter writer)
        {
        }
    }

public class
NBFWriter
	{
    /// <summary>
    /// Default size threshold in bytes, used by the parameterless SetSizedBasedLogging. A file
    /// rolls over once it exceeds this size and already holds at least 50 records.
    /// </summary>
    public static int FileSizeLimit  = 1048576; // 1 Mb
    private static int NameLen       = 32;

    /// <summary>
    /// Adapter returned to producers through AddStream or writeStream. It forwards their bytes to
    /// the owning NBFWriter, tagged with this stream's handle.
    /// </summary>
    public class StreamWriter
        {
        private NBFStream stream;
        private NBFWriter writer;

        /// <summary>
        /// The handle argument is not stored, so stream.Handle keeps the NBFStream default of -1.
        /// </summary>
        public StreamWriter(int handle)
            {
            stream = new NBFStream();
            }

        public StreamWriter()
            {
            stream = new NBFStream();
            }

        /// <summary>
        /// Must be set before writing; until then WriteBytes and simpleFileWrite do nothing.
        /// </summary>
        public NBFWriter Writer
            { set { writer = value; } }

        public void WriteBytes(Bytes bytes)
            {
            if (writer != null)
                writer.WriteMessage(stream.Handle, bytes);
            }

        /// <summary>
        /// Bypasses the logging file, rotation and record counting, and appends straight through
        /// NBFWriter.flashFile.
        /// </summary>
        public void simpleFileWrite(Bytes bytes)
            {
            if (writer != null)
                writer.flashFile(bytes);
            }
		}

    /// <summary>
    /// Strategy that deletes old log files from a directory. It is handed the logging mode so it
    /// can report completion through CleaningFinished.
    /// </summary>
    public interface ICleaner
        {
        void CleanUpDirectory(ILoggingMode loggingMode, string directory, string file);
        }

    /// <summary>
    /// Deletes .gps files whose timestamped names are older than the given interval, measured from
    /// the timestamp of the file currently being written.
    /// </summary>
    public class IntervalCleaner : ICleaner
        {
        TimeSpan interval;

        public IntervalCleaner(TimeSpan _interval)
            {
            interval = _interval;
            }

        public TimeSpan RolloverInterval { get { return interval; } set { interval = value; } }
        
        public virtual void CleanUpDirectory(ILoggingMode loggingMode, string directory, string file)
            {
            try
                {
                // Reference time comes from the current file's name, not from the clock. If that
                // name does not parse, the method returns without scanning or calling
                // CleaningFinished.
                DateTime now = new DateTime();

                if (!TryParseFileName(file, ref now))
                    return;

                // Example: if the current file is named for 14:30:00 and the interval is one day,
                // any file named for before 14:30:00 the previous day is selected.
                DateTime limit      = now - interval;
                string[] logFiles   = Directory.GetFiles(directory, "*.gps");

                List<string> deleteFiles    = new List<string>();
                DateTime    fileTime        = new DateTime();

                foreach (string logFile in logFiles)
                    {
                    string name = System.IO.Path.GetFileName(logFile);

                    // Files whose names do not match the timestamp pattern are never selected, so
                    // unrelated .gps files survive.
                    if (TryParseFileName(name, ref fileTime))
                        {
                        if (fileTime < limit)
                            {
                            // The file being written is excluded even when its own timestamp falls
                            // before the limit.
                            if (name != file)
                                deleteFiles.Add(logFile);
                            }
                        }
                    }

                if (deleteFiles.Count > 0)
                    {
                    // Deletion runs on its own thread so the cleanup timer is not blocked. That
                    // thread calls CleaningFinished when done, which lets the next cleanup start.
                    LogFileDeleter deleter = new LogFileDeleter(loggingMode, deleteFiles);

                    Thread thread = new Thread(deleter.Run);
                    thread.Name = "LogDeletion";
                    thread.Start();
                    }
                else
                    {
                    // Nothing to delete, so the in-progress flag is released immediately.
                    loggingMode.CleaningFinished();
                    }
                }
            catch (Exception)
                {
                }
            }
        }

    /// <summary>
    /// Runs on a background thread, deleting each listed file and ignoring failures for individual
    /// files.
    /// </summary>
    public class LogFileDeleter
        {
        private ILoggingMode    loggingMode;
        private List<string>    filesToDelete;

        public LogFileDeleter(ILoggingMode _loggingMode, List<string> _filesToDelete)
            {
            loggingMode     = _loggingMode;
            filesToDelete   = _filesToDelete;
            }

        public void Run()
            {
            foreach (string file in filesToDelete)
                {
                try
                    {
                    if (File.Exists(file))
                        File.Delete(file);
                    }
                catch (Exception)
                    {
                    }

                // Pauses a quarter of a second between deletions, which spreads the disk work over
                // time.
                Thread.Sleep(250);
                }

            // Clears the logging mode's cleaningInProgress flag; without this call no later
            // cleanup would run.
            loggingMode.CleaningFinished();
            }
        }

    /// <summary>
    /// Decides when the writer starts a new file and what it is called, and owns directory cleanup.
    /// The writer calls RequiresNewFile before every message.
    /// </summary>
    public interface ILoggingMode
        {
        bool                RequiresNewFile(int nRecord, int fileSize, DateTime now);
        string              CreateFileName(DateTime now);
        void                CleanUpDirectory(string directory, string file);
        void                CleaningFinished();
        }

    /// <summary>
    /// Rolls over on file size. The single-argument constructor leaves cleaner null, so
    /// CleanUpDirectory does nothing in that case.
    /// </summary>
    public class SizeBasedLogging : ILoggingMode
        {
        private bool        cleaningInProgress;
        private int         maxFileSize;
        private ICleaner    cleaner;

        public SizeBasedLogging(int _maxFileSize)
            {
            maxFileSize = _maxFileSize;
            }

        public SizeBasedLogging(int _maxFileSize, TimeSpan rollingInterval)
            {
            maxFileSize = _maxFileSize;
            cleaner     = new IntervalCleaner(rollingInterval);
            }

        /// <summary>
        /// Files with fewer than 50 records never roll over, whatever their size. This keeps very
        /// large early messages from producing a series of tiny files.
        /// </summary>
        public virtual bool RequiresNewFile(int nRecord, int fileSize, DateTime now)
            {
            if (nRecord < 50)
                return false;

            return (fileSize > maxFileSize);
            }

        public virtual string CreateFileName(DateTime now)
            {
            return StandardFileName(now);
            }

        public virtual void CleanUpDirectory(string directory, string file)
            {
            // cleaningInProgress blocks overlapping runs; it is cleared by CleaningFinished,
            // possibly from the deleter thread.
            if (cleaner == null || cleaningInProgress)
                return;

            cleaningInProgress = true;
            cleaner.CleanUpDirectory(this, directory, file);
            }

        public void CleaningFinished()
            {
            cleaningInProgress = false;
            }
        }

    /// <summary>
    /// Rolls over at fixed time-of-day slots. prevHandle holds the index of the slot whose file is
    /// open, and -1 means none yet.
    /// </summary>
    public class IntervalBasedLogging : ILoggingMode
        {
        private bool            cleaningInProgress;
        private TimeSpan        interval;
        private int             prevHandle;
        private IntervalCleaner cleaner;

        public IntervalBasedLogging(TimeSpan _interval)
            {
            interval    = _interval;
            prevHandle  = -1;
            }

        public IntervalBasedLogging(TimeSpan _interval, TimeSpan rollingInterval)
            {
            interval    = _interval;
            prevHandle  = -1;
            cleaner     = new IntervalCleaner(rollingInterval);
            }

        public TimeSpan CheckFrequency
            {
            get { return interval; }
            }

        /// <summary>
        /// Only usable when this instance was built with a rolling interval, because it reads and
        /// writes the cleaner directly.
        /// </summary>
        public TimeSpan RolloverInterval
            {
            get { return cleaner.RolloverInterval; }
            set { cleaner.RolloverInterval = value; }
            }

        public virtual bool RequiresNewFile(int nRecord, int fileSize, DateTime now)
            {
            // Slot index within the day. With a 30-minute interval (1800 s), 14:47:10 is 53230 s,
            // and 53230 / 1800 truncates to 29. The first call in a new slot returns true and
            // records it, so later calls in that slot return false.
            int newNumber = (int)(now.TimeOfDay.TotalSeconds / interval.TotalSeconds);

            if (newNumber == prevHandle)
                return false;

            prevHandle = newNumber;
            return true;
            }

        public virtual string CreateFileName(DateTime now)
            {
            // Also updates prevHandle, so a file opened here is not immediately replaced by the
            // next RequiresNewFile check in the same slot.
            prevHandle              = (int)(now.TimeOfDay.TotalSeconds / interval.TotalSeconds);
            // Rounds the name down to the slot start. Slot 29 × 1800 s = 52200 s, so the file is
            // named for 14:30:00 rather than 14:47:10.
            DateTime newTime        = now.Date + TimeSpan.FromSeconds(prevHandle * interval.TotalSeconds);

            return StandardFileName(newTime);
            }

        public virtual void CleanUpDirectory(string directory, string file)
            {
            if (cleaner == null || cleaningInProgress)
                return;

            cleaningInProgress = true;
            cleaner.CleanUpDirectory(this, directory, file);
            }

        public void CleaningFinished()
            {
            cleaningInProgress = false;
            }
        }

    /// <summary>
    /// Wraps the log file with an in-memory buffer. In size mode the buffer is flushed from Write
    /// once it exceeds maxSize. In time mode Cycle flushes it once flushAt has passed.
    /// </summary>
    public class LoggingStream : IDisposable
        {
        private int         maxSize;
        private DateTime    flushAt;
        private TimeSpan    maxTime;
        private Stream      loggingStream;
        private Bytes       bytes;

        public LoggingStream(string filePath, int _maxSize)
            {
            maxSize = _maxSize;
            bytes   = new Bytes();
            // Reserves twice the threshold, because a single Write can push the buffer past
            // maxSize before the flush.
            bytes.Reserve(2 * maxSize);

            try
                {
                FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                loggingStream     = stream;
                }
            catch (Exception)
                {
                loggingStream     = null;
                throw;
                }
            }

        /// <summary>
        /// Time-mode constructor. maxSize of 0 disables size flushing, and the stream is positioned
        /// at its end so existing content is appended to.
        /// </summary>
        public LoggingStream(string filePath, TimeSpan _maxTime)
            {
            maxSize   = 0;
            maxTime   = _maxTime;

            bytes   = new Bytes();
            bytes.Reserve(5000);

            flushAt = Timer.Now + maxTime;

            try
                {
                FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                stream.Seek(0, SeekOrigin.End);
                loggingStream     = stream;
                }
            catch (Exception)
                {
                loggingStream     = null;
                throw;
                }
            }

        public void Cycle()
            {
            // Size-mode streams flush only from Write, so the timed check is skipped.
            if (maxSize > 0)
                return;

            if (Timer.Now < flushAt)
                return;

            Flush();
            }

        public void Flush()
            {
            WriteDirect(bytes);
            bytes.Empty();

            // Restarts the timer after every flush, including size-triggered and
            // position-triggered ones.
            flushAt = Timer.Now + maxTime;
            }

        /// <summary>
        /// Flushes before closing so buffered bytes reach the file. After this, WriteDirect and
        /// Flush do nothing because loggingStream is null.
        /// </summary>
        public virtual void Close()
            {
            Flush();

            if (loggingStream != null)
                loggingStream.Close();

            loggingStream = null;

            Dispose(true);
            GC.SuppressFinalize(this);
            }

        public void Write(Bytes data)
            {
            bytes.Add(data);

            if (maxSize > 0 && bytes.Length > maxSize)
                {
                Flush();
                }
            }

        /// <summary>
        /// Writes and flushes to disk at once, skipping the buffer. Write errors are swallowed, so
        /// a failed write is silent.
        /// </summary>
        public void WriteDirect(Bytes data)
            {
            if (loggingStream == null)
                return;

            try
                {
                loggingStream.Write(data.Data, 0, data.Length);
                loggingStream.Flush();
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Both accessors flush first, so the position reflects every byte written so far.
        /// </summary>
        public int Position
            {
            get
                {
                Flush();

                if (loggingStream != null)
                    return (int)loggingStream.Position;

                return bytes.Length;
                }
            set
                {
                Flush();

                if (loggingStream != null)
                    loggingStream.Position = value;
                }
            }

        /// <summary>
        /// Counts buffered bytes plus the file position without flushing. NBFWriter passes this
        /// value to RequiresNewFile.
        /// </summary>
        public int Size
            {
            get
                {
                int len = bytes.Length;

                if (loggingStream != null)
                    len += (int)loggingStream.Position;

                return len;
                }
            }

        public void Dispose()
            {
            Close();
            }

        public void Dispose(bool disposing)
            {
            }
        }

    private string			path;
    private List<StreamWriter>	streams;
    private ILoggingMode    loggingMode;
    private int				nextHandle;
    private bool			isLogging;
    private LoggingStream   loggingStream;

    private int				nRecord;
    private DateTime		lastWrite;
    /// <summary>
    /// These offsets are reset to zero on each OpenFile.
    /// </summary>
    private int				nameOffset;
    private int				sizeOffset;
    private int				changeOffset;

    private DiskSpace		reserveDisk;
    private TimeSpan		writeEvery;
    private TimerThread		cleanupThread;
    /// <summary>
    /// Name of the most recently opened file. The cleaner uses it as the reference time and never
    /// deletes it.
    /// </summary>
    private string          loggingModeCleanupFile;

	public
	NBFWriter(DiskSpace _reserveDisk, TimeSpan _writeEvery)
		{
		// Uses the shared Timer.Current for the periodic stream flush check.
		Init(_reserveDisk, _writeEvery, Timer.Current);
		}

	public
	NBFWriter(DiskSpace _reserveDisk, TimeSpan _writeEvery, Timer timer)
		{
		Init(_reserveDisk, _writeEvery, timer);
		}

	public void
	Init(DiskSpace _reserveDisk, TimeSpan _writeEvery, Timer timer)
		{
		path			= string.Empty;
		nextHandle		= 1;
		isLogging		= false;
	    streams         = new List<StreamWriter>();
		
		reserveDisk		= _reserveDisk;
        writeEvery      = _writeEvery;

        // Starts in size-based mode with FileSizeLimit. That mode has no cleaner, so no interval
        // cleanup happens until interval mode is selected.
        SetSizedBasedLogging();

		cleanupThread	= new TimerThread("NbfWriter cleanup thread", 710, 1.0 / 30.0);
		cleanupThread.Start();
		// Runs a disk-space cleanup every ten minutes on the dedicated cleanup thread, starting
		// immediately.
		cleanupThread.TheTimer.AddRepeat
            (0, (int)TimeSpan.FromMinutes(10).TotalMilliseconds, new EventHandler(DiskCleanup));

		// Checks every ten seconds whether a time-mode stream is due to flush, so flushes can lag
		// writeEvery by up to that much.
		timer.AddRepeat(0, (int)TimeSpan.FromSeconds(10).TotalMilliseconds, new EventHandler(LogStreamCycle));
		}

    public void SetSizedBasedLogging(int size)
        {
        loggingMode = new SizeBasedLogging(size);
        }

    public void SetIntervalBasedLogging(TimeSpan interval)
        {
        loggingMode = new IntervalBasedLogging(interval);
        }

    public void SetIntervalBasedLogging(TimeSpan interval, TimeSpan rollingInterval)
        {
        loggingMode = new IntervalBasedLogging(interval, rollingInterval);
        }

    public TimeSpan CheckFrequency
        {
        get
            {
            IntervalBasedLogging intervalLogging = loggingMode as IntervalBasedLogging;

            if (intervalLogging != null) return intervalLogging.CheckFrequency;
            else                         return TimeSpan.Zero;
            }
        }

    public TimeSpan RolloverInterval
        {
        get
            {
            IntervalBasedLogging intervalLogging = loggingMode as IntervalBasedLogging;

            if (intervalLogging != null) return intervalLogging.RolloverInterval;
            else                         return TimeSpan.Zero;
            }
        set
            {
            IntervalBasedLogging intervalLogging = loggingMode as IntervalBasedLogging;

            if (intervalLogging != null) 
                {
                intervalLogging.RolloverInterval = value;
                // Applies the new retention at once, rather than waiting for the next file to
                // open.
                RunLoggingModeCleaner();
                }
            }
        }

    private void RunLoggingModeCleaner(object sender, EventArgs args)
        {
        RunLoggingModeCleaner();
        }

    private void RunLoggingModeCleaner()
        {
        // No file has been opened yet, so there is no reference timestamp for the cleaner.
        if (string.IsNullOrEmpty(loggingModeCleanupFile))
                return;

        loggingMode.CleanUpDirectory(path, loggingModeCleanupFile);
        }

    public bool SizeLogging
        {
        get { return (loggingMode as SizeBasedLogging != null); }
        set 
            { 
            // Setting false switches to interval logging, and setting true switches to size
            // logging. Each switch installs a fresh mode with default settings.
            if (SizeLogging == value)
                return;

            if (value)  SetSizedBasedLogging();
            else        SetIntervalBasedLogging();
            }
        }

    public bool IntervalLogging
        {
        get { return (loggingMode as IntervalBasedLogging != null); }
        set 
            { 
            if (IntervalLogging == value)
                return;

            if (value)  SetIntervalBasedLogging();
            else        SetSizedBasedLogging();
            }
        }

    public void SetSizedBasedLogging()
        {
        SetSizedBasedLogging(FileSizeLimit);
        }

    public void SetIntervalBasedLogging()
        {
        // Default interval mode: a new file every 30 minutes, with files older than one day
        // deleted.
        SetIntervalBasedLogging(TimeSpan.FromMinutes(30), TimeSpan.FromDays(1.0));
        }

	public string
	Path
		{
		get { return path; }
		set 
			{ 
			// The path of the open file is fixed while logging.
			if (isLogging) 
				throw new ArgumentException("Can't change path while logging", "Path");
				
			path	= value; 

			// This is a legitimate downgrading since we are assisting the caller but are
			// not actually dependant on the outcome.
			// --------------------------------------------------------------------------
			if (!Directory.Exists(path))
				{
				// Creates the directory only when its drive or root exists. Otherwise the path is
				// stored as given, and StartLogging tries to create it later.
				string root	= System.IO.Path.GetPathRoot(path);

				if (Directory.Exists(root))
					Directory.CreateDirectory(path);
				}
			}
		}

	public bool
	IsLogging
		{
		get { return isLogging; }
		set { if (value) StartLogging(); else StopLogging(); }
		}

	/// <summary>
	/// Clears settings and registered streams without closing an open loggingStream.
	/// </summary>
	public void
	Reset()
		{
		path			= string.Empty;
		nextHandle		= 1;
		isLogging		= false;
		
		streams.Clear();
		}
		
	public BytesHandler
	AddStream()
		{
		// Handles are assigned in increasing order starting at 1.
		StreamWriter	stream		= new StreamWriter(nextHandle++);
		stream.Writer				= this;
		streams.Add(stream);

		if (isLogging)
			{
			int position			= loggingStream.Position;
			}

		// Producers write through this delegate; their bytes are dropped while logging is stopped.
		return new BytesHandler(stream.WriteBytes);
		}

    public BytesHandler writeStream()
        {
        StreamWriter stream = new StreamWriter();
        stream.Writer       = this;
        return new BytesHandler(stream.simpleFileWrite);
        }

	/// <summary>
	/// Reports failure as false instead of throwing, for example when path is empty or the file
	/// cannot be opened.
	/// </summary>
	public bool
	TryStartLogging()
		{
		try
			{
			StartLogging();
			return true;
			}
		catch (Exception)
			{
			return false;
			}
		}

	public void
	StartLogging()
		{
		if (isLogging)									return;
		// Logging needs a directory; the file name comes from the logging mode.
		if (string.IsNullOrEmpty(path))
			throw new ArgumentException("Can't start logging without a valid path", "path");			

		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);

		OpenFile();
		}

	public void
	StopLogging()
		{
		if (!isLogging)										return;

		// Closing flushes any buffered bytes.
		CloseFile(string.Empty);

		isLogging	= false;
		}

	public void
	WriteMessage(int handle, Bytes data)
		{
		if (!isLogging)										return;

		DateTime now	= Timer.Now;

		// The check runs before the write, so the message that triggers rotation becomes the first
		// record of the new file.
		if (loggingMode.RequiresNewFile(nRecord, loggingStream.Size, now))
			{
			string newFile	= loggingMode.CreateFileName(now); 
			OpenFile(newFile, now);
			}
		
		lastWrite   = now;
		nRecord++;
		
		// Written directly rather than buffered, so each record reaches disk immediately and Size
		// grows with it.
		loggingStream.WriteDirect(data);
		}

    public void flashFile(Bytes content)
        {
        // Appends to a fixed file named test.gps in the logging directory, independent of rotation
        // and the isLogging state.
        string fileName = System.IO.Path.Combine(path, "test.gps");

        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        if(!File.Exists(fileName))
            File.Create(fileName).Close();

        Stream stream = new FileStream(fileName, FileMode.Append);

        try
            {
            using (BinaryWriter bw = new BinaryWriter(stream))
                {
                bw.Write(content.Data, 0, content.Length);
                bw.Flush();
                bw.Close();
                }
            }
        catch
            {
            }
        }

	public void
	DiskCleanup(object sender, EventArgs args)
		{
        DiskSpaceMonitor monitor = new DiskSpaceMonitor(path, reserveDisk);
        monitor.CleanUp();
		}

	/// <summary>
	/// Triggers an immediate disk-space cleanup on the cleanup thread, only while logging.
	/// </summary>
	public void
	DiskCleanup()
		{
		if (isLogging)
			cleanupThread.TheTimer.FireASAP(new EventHandler(DiskCleanup));
		}

	public void
	LogStreamCycle(object sender, EventArgs args)
		{
        if (loggingStream != null)
		    loggingStream.Cycle();
		}

    /// <summary>
    /// Reverses StandardFileName. Characters 0–5 give YYMMDD with 2000 added to the year, character
    /// 6 (the underscore) is skipped, and characters 7–12 give HHMMSS. Any parse or range failure
    /// returns false and leaves now unchanged.
    /// </summary>
    public static bool TryParseFileName(string fileName, ref DateTime now)
        {
        try
            {
		    int year	= int.Parse(fileName.Substring( 0, 2)) + 2000;
		    int month	= int.Parse(fileName.Substring( 2, 2));
		    int day		= int.Parse(fileName.Substring( 4, 2));
		    int hour	= int.Parse(fileName.Substring( 7, 2));
		    int minute	= int.Parse(fileName.Substring( 9, 2));
		    int seconds	= int.Parse(fileName.Substring(11, 2));

		    now	= new DateTime(year, month, day, hour, minute, seconds);

            return true;
            }
        catch (Exception)
            {
            return false;
            }
        }

    public static string StandardFileName(DateTime when)
        {
        // Produces YYMMDD_HHMMSS.gps with two-digit fields. For example, 14:30:00 becomes _143000
        // after the date part.
        return string.Format("{0:00}{1:00}{2:00}_{3:00}{4:00}{5:00}.gps",
            (when.Year % 100), when.Month, when.Day,
			when.Hour, when.Minute, when.Second);
        }
		
	private void
	OpenFile()
		{
		DateTime now    = Timer.Now;
		string newFile	= loggingMode.CreateFileName(now);
		OpenFile(newFile, now);
		}

	private void
	OpenFile(string nextFileName, DateTime now)
		{
		// Any current file is closed first, which also clears isLogging until the new stream is
		// created.
		if (isLogging)
			CloseFile(nextFileName);

		string filePath		= System.IO.Path.Combine(path, nextFileName);

		if (loggingStream != null)
			loggingStream.Close();

		// Always opens a time-mode LoggingStream that flushes every writeEvery. The logging mode
		// only decides when files change.
		loggingStream   = new LoggingStream(filePath, writeEvery);
		isLogging		= true;
		
		nameOffset		= 0;
		sizeOffset		= 0;
		changeOffset	= 0;
		lastWrite       = now;

		lastWrite   = now;
		// The record count restarts per file, which the size-based 50-record minimum relies on.
		nRecord     = 0;
		
        loggingModeCleanupFile = nextFileName;
		// Cleanup runs on the cleanup thread, so deleting old files does not delay the writer.
		cleanupThread.TheTimer.FireASAP(new EventHandler(RunLoggingModeCleaner));
		}
		
	private void
	CloseFile(string nextFileName)
		{
        // Requires an open stream; callers reach this only while isLogging is true.
        loggingStream.Close();
        loggingStream = null;

		isLogging	= false;
        }
	}
}
