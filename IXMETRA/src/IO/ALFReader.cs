// ALFReader.cs
//

using System;
using System.Collections.Generic;
using System.IO;

namespace IXMETRA.IO
{
/// <summary>
/// Replays a chain of log files one record at a time. Control records drive timing and name the
/// next file, and data records are routed to the handler registered for their handle.
/// </summary>
public class
ALFReader
    {
    /// <summary>
    /// Binds one record handle to its handler. Links are kept in ascending handle order so that
    /// lookups can stop early.
    /// </summary>
    public class Link
	    {
        public BytesHandler ByteData;

        private int handle;

		// Constructor.
		// ------------

	    public
	    Link(int _handle)
		    {
			handle = _handle;
		    }

		// Properties.
		// -----------

	    public int
	    Handle
		    {
		    get { return handle; }
		    }

        public virtual void OnByteData(Bytes bytes)
	        {
            if (ByteData != null) ByteData.Invoke(bytes);
		    }
	    }

    /// <summary>
    /// Indexer wrapper so callers can write reader.ByteData[handle] = handler. Reading or setting
    /// an index creates the link if it is absent.
    /// </summary>
    public class ByteHandles
        {
        private ALFReader parent;

        public ByteHandles(ALFReader _parent)
            {
            parent = _parent;
            }

        public BytesHandler this[int handle]
            { get { return parent.GetByteData(handle); } 
              set { parent.SetByteData(handle, value); } }
        }

    public class StaticBlock
        {
        private int     handle;
        private Bytes   bytes;

        public StaticBlock(int _handle, Bytes _bytes)
            {
            handle  = _handle;
            bytes   = _bytes;
            }

        private int Handle { get { return handle; } }
        private Bytes Bytes { get { return bytes; } }

        }

	// Members.
	// --------

	private string			directory;
	private string			thisFile;
	private string			nextFile;
	private List<Link>		links;
	private ByteHandles		handles;
    private List<StaticBlock> staticBlocks;

	private bool			isReplaying;
	private bool			readHeader;
	private ALFMessage.HeaderInfo	info;
	private Stream			replayStream;
	private ALFMessage		message;

	private bool			isPlaying;
	private DateTime		playTime;
	private DateTime		playNow;
	private double			playRate;
	private bool			isPaused;
	private DateTime		pauseTime;
	private DateTime		startTime;
	private DateTime		endTime;

	private int				nRecord;
	private int				iRecord;

	private ALFStreamSet	streams;
	private ALFVersion		version;

	// Constructor.
	// ------------

	public
	ALFReader()
		{
        // nextFile is also the file that ReadHeader opens next, so it must not be null before Init
        // sets it.
        directory       = string.Empty;
        nextFile        = string.Empty;

        links           = new List<Link>();
        handles         = new ByteHandles(this);
        message         = new ALFMessage();
        streams         = new ALFStreamSet();
        version         = new ALFVersion();
        staticBlocks    = new List<StaticBlock>();

        isPlaying       = false;
        playRate        = 1.0;
        isPaused        = false;
		}
		
	public void
	Init(string firstFile)
		{
		Init(firstFile, true);
		}

	public void
	Init(string firstFile, bool andPlay)
		{
		// First access the file name provided. Record this directory and set the current
		// file to this file.
		// ---------------------------------------------------------------------------------
		directory	= Path.GetDirectoryName(firstFile);
		thisFile	= Path.GetFileName(firstFile);
		// ReadHeader opens nextFile when no stream is open, so setting it to the first file is
		// what makes the first file load.
		nextFile	= thisFile;

		// Ensure any existing stream is closed. READ the header of this file. Do not actually
		// start PLAYING the file.
		// ---------------------------------------------------------------------------------
		if (replayStream != null)
			{
			replayStream.Close();
			replayStream	= null;
			}

		// Clearing readHeader makes the next read fetch a fresh header instead of trusting info
		// from a previous file.
		readHeader		= false;
		isReplaying		= true;

		// Opening the file also runs ReadHeaderBlock, so startTime, streams and the size record
		// are known before Play reads info.
		ReadHeader();

		// If required, start the file playing.
		// ------------------------------------
        if (andPlay) Play();
        }

    private int startCount;
    public event EventHandler EndOfFile;

    public event EventHandler NewFile;

    
	/// <summary>
	/// Consumes the leading records of a newly opened file until two start or live control records
	/// have been seen. Data records found on the way still reach their handlers. nextFile is
	/// cleared first so that only a name record in this file can chain to another file.
	/// </summary>
	private void
	ReadHeaderBlock()
		{
        startCount = 0;
        nRecord    = 0;
        iRecord    = 0;

        nextFile    = string.Empty;

        // ReadHeader is also what opens the next file. Stopping at two start or live records keeps
        // this loop inside the current file's header block.
        while ((startCount < 2) && ReadHeader())
            {
            bool isControl  = (info.Handle == ALFMessage.ControlID);
            Link link       = FindLink(info.Handle);
            bool haveLink   = (link != null);

            if (isControl || haveLink)
                {
                if (ReadMessage())
                    {
                    if (isControl)      ProcessControlMessage();
                    else                link.OnByteData(message.Data);
                    }
                }
            else
                {
                SkipMessage();
                }
            }

        if (NewFile != null) NewFile(this, EventArgs.Empty);
		}

	// Attributes.
	// -----------

	/// <summary>
	/// Cycle should be called every time our parent is called. This causes us to adjust our time.
	/// If we are not playing (i.e. we are replaying in real-time or paused) then we simply act as if our replay-time is our local time.
	/// If however we are playing then this is an accelerated replay and we work out a different replay-time accordingly. 
	/// </summary>
	public void
	Cycle()
		{
		// If not playing we have nothing to do because we are replaying in real-time.
		// ------------------------------------------------------------------------
		if (!isPlaying)			return;
		// While paused, replay time is frozen. Pause shifts playNow on resume so that the paused
		// span is not replayed.
		if (isPaused)			return;

		// We are playing at an accellerated rate therefore the replay time is not the current time
		// but is derived from the following formula. The replayTime is the playTime plus the play-time adjustment
		// multiplied by the playRate.
		// ---------------------------------------------------------------------------------------
		TimeSpan adjust		= playNow - playTime;
		DateTime replayTime	= ReplayTime;
		DateTime calcTime	= info.CalcTime(startTime);
		int reads			= 0;
		
		// replayTime is sampled once, so one Cycle only catches up to that instant. At a high
		// playRate this can step many records in a single call.
		while (isReplaying && (calcTime <= replayTime))
			{
			Step();
			calcTime		= info.CalcTime(startTime);
			if (playRate != 0.0)
				playNow		= playNow + TimeSpan.FromSeconds((calcTime - playTime).TotalSeconds / playRate);
			else
				playNow		= calcTime + adjust;
			playTime		= calcTime;
			reads++;
			}
		}

	/// <summary>
	/// Pause logic.
	/// 
	/// If not in pause, simply remeber this moment and its details and set paused to true.
	/// If in pause, work out how much time has passed while in pause and adjust it to 
	/// previous values to determine our *virtual* now since the pause has finished.
	/// </summary>
	public void
	Pause()
		{
		if (isPaused)
			{
			// On resume, playNow moves forward by the paused span. For example, a 5 s pause moves
			// playNow by 5 s, so replay continues from where it stopped.
			DateTime now	= Timer.Now;
			TimeSpan pause	= now - pauseTime;
			playNow			= playNow + pause;
			isPaused		= false;
			}
		else
			{
			isPaused		= true;
			pauseTime		= Timer.Now;
			}
		}

	public void
	Play()
		{
		isPlaying		= true;
		isPaused		= false;
		// Anchors replay at the current record's time against the wall clock now, and resets the
		// rate to 1.0.
		playTime		= info.CalcTime(startTime);
		playNow			= Timer.Now;
		playRate		= 1.0;
		}

	public bool
	IsReplaying
		{
		get { return isReplaying; }
		}

    public bool
    IsPlaying
        {
        get { return isPlaying; }
        }

    public bool
    IsPaused
        {
        get { return isPaused; }
        }

    public double PlayRate
		{
        get { return playRate; }
        set { playRate = value; }
        }

	public DateTime
	StartTime
		{
		get { return startTime; }
		}

	public DateTime
	EndTime
		{
		get { return endTime; }
		}

	/// <summary>
	/// Delivers the current record, then reads the next header. Reading the header can move on to
	/// the next chained file or end replay.
	/// </summary>
	public void
	Step()
		{
		if (!isReplaying)	return;

		// Only Step's header lookup sends records with a handle but no link to SkipMessage, so the
		// stream stays aligned to the next header.
		Link link = FindLink(info.Handle);

		if (link != null)
			{
			if (ReadMessage())
				link.OnByteData(message.Data);
			}
		else
			{
			SkipMessage();
			}

        iRecord++;
		ReadHeader();

		// While paused, stepping manually re-anchors both clocks to the new record, so resuming
		// starts from it with no jump.
		if (isPlaying && isPaused)
			{
			DateTime now	= Timer.Now;
			playTime		= info.CalcTime(startTime);
			playNow			= now;
			pauseTime		= now;
			}
		}

	public void
	Stop()
		{
		isPlaying	= false;
		isPaused	= false;
		}

	public DateTime
	ReplayTime
		{
		get
			{
			if (isPlaying && !isPaused)
				return CurrentToReplayTime(Timer.Now);
			else
				return info.CalcTime(startTime);
			}
		}

	public DateTime
	CurrentReplayTime
		{
		get { return info.CalcTime(startTime); }
		}

	public DateTime
	CurrentToReplayTime(DateTime now)
		{
		if (!isPlaying || isPaused)
			return info.CalcTime(startTime);

		// replay = playTime + (now - playNow) * playRate. For example, 4 s of wall time at rate
		// 2.5 advances replay by 10 s.
		TimeSpan time	= now - playNow;
		DateTime replay	= playTime + TimeSpan.FromSeconds(time.TotalSeconds * playRate);
		
		return replay;
		}

	public DateTime
	ReplayToCurrentTime(DateTime replay)
		{
		// Only !isPlaying is checked here, unlike the reverse mapping. A paused reader still maps
		// through the frozen anchors.
		if (!isPlaying)
			return Timer.Now;

		TimeSpan time	= replay - playTime;
		// Inverse of CurrentToReplayTime. It divides by playRate, so a rate of 0 produces an
		// infinite or out-of-range time.
		DateTime now	= playNow + TimeSpan.FromSeconds(time.TotalSeconds / playRate);
		
		return now;
		}

	public ByteHandles
	ByteData
		{
		get { return handles; }
		}

	public BytesHandler
	GetByteData(int handle)
		{
		return ObtainLink(handle).ByteData;
		}

	public void
	SetByteData(int handle, BytesHandler value)
		{
		ObtainLink(handle).ByteData = value;
		}

	public string
	Directory
		{
		get { return directory; }
		}

	public string
	NextFile
		{
		get { return nextFile; }
		}

	public string
	ThisFile
		{
		get { return thisFile; }
		}

	public int
	NmrRecord
		{
		get { return nRecord; }
		}

	public int
	Record
		{
		get { return iRecord; }
		}

	public ALFStreamSet
	Streams
		{
		get { return streams; }
		}

	public ALFVersion
	Version
		{
		get { return version; }
		}
		
	/// <summary>
	/// Returns the link for a handle, creating it at its sorted position if needed. This keeps the
	/// list strictly ascending with no duplicate handles, which FindLink's early exit relies on.
	/// </summary>
	private Link
	ObtainLink(int handle)
		{
		// Find a link where this should be placed.
		// -----------------------------------------
		int links = this.links.Count;

		for (int i = 0; i < links; i++)
			{
			Link link = this.links[i];

			if (handle == link.Handle)
				return link;

			if (handle < link.Handle)
				{
				Link newLink = new Link(handle);
				this.links.Insert(i, newLink);
				return newLink;
				}
			}

		// Just add this to the end.
		// -------------------------
		Link addLink = new Link(handle);
		this.links.Add(addLink);
		
		return addLink;
		}

	private Link
	FindLink(int handle)
		{
		// Find the handle and return its link.
		// ------------------------------------
		int links = this.links.Count;

		for (int i = 0; i < links; i++)
			{
			Link link = this.links[i];

			if (handle == link.Handle)
				return link;

			// The list is sorted, so passing a larger handle means the one sought is absent.
			if (handle < link.Handle)
				return null;
			}

		return null;
		}

	// This function is used to read a message from the Nemesis file. If the file has not been opened
	// then it will open it. If it needs to move onto the next file then it will do that too.
	// --------------------------------------------------------------------------------------------
	private bool
	ReadHeader()
		{
		// Reads the next record header, opening the next chained file when no stream is open. It
		// returns false and clears isReplaying when there is no next file, or when that file is
		// outside the directory or missing.
		if (!isReplaying)										return false;

		if (replayStream == null)
			{
			if (string.IsNullOrEmpty(nextFile))
                {
				isReplaying = false;
				return false;
                }

			string path = Path.Combine(directory, nextFile);
			
			// Only files under the first file's directory are opened. Name records taken from a
			// file cannot reach outside it.
			if (!IsInDirectory(path) || !File.Exists(path))
				{
                nextFile		= null;
				isReplaying		= false;
				return false;
				}

			FileStream stream	= new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			replayStream		= stream;

			thisFile			= nextFile;
			// Cleared so that a file without a name record ends the chain instead of reopening
			// itself.
			nextFile			= null;

			ReadHeaderBlock();
			}

		if (!ALFMessage.ReadHeader(replayStream, ref info))
			{
			if (replayStream != null)			replayStream.Close();
			replayStream	= null;

            if (EndOfFile != null) EndOfFile(this, EventArgs.Empty);

			// End of stream: close and recurse. This either opens the next named file or, when
			// there is none, ends replay. Each recursion level consumes one file.
			return ReadHeader();
			}

		readHeader		= true;
		return true;
		}

	private bool
	IsInDirectory(string path)
		{
		// A trailing separator is added below so that a sibling such as "dir2" does not pass as a
		// prefix of "dir".
		string baseDir	= Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
		string fullPath	= Path.GetFullPath(path);

		if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			baseDir += Path.DirectorySeparatorChar;

		return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

	private bool
	ReadMessage()
		{
		// A header that is already read is reused. Otherwise the body would be read against a
		// stale or skipped header.
		if (!readHeader)
            {
			if (!ReadHeader())									return false;
            }

		if (!message.ReadBody(replayStream, info))				return false;

		readHeader		= false;
		return true;
		}

	private bool
	SkipMessage()
		{
		if (!readHeader)
			if (!ReadHeader())									return false;

		if (!ALFMessage.SkipBody(replayStream, info))			return false;

		readHeader		= false;
		return true;
		}

	private void
	ProcessControlMessage()
		{
		BytesReader msgReader			= new BytesReader(message.Data);
		OrderedBinaryReader oReader		= new OrderedBinaryReader(msgReader, ByteOrder.PC);
		// The first short of a control record selects its kind. The rest of the payload is read by
		// the matching handler, in PC byte order.
		ALFMessage.ControlSubID subID	= (ALFMessage.ControlSubID)oReader.ReadShort();

		switch (subID)
			{
			case ALFMessage.ControlSubID.StateID:
				ReadStateMessage(oReader);
				break;

			case ALFMessage.ControlSubID.NameID:
				ReadNameMessage(oReader);
				break;

            case ALFMessage.ControlSubID.StartID:
                // Start and live records both count toward the two that end the header block.
                startCount++;
                break;

			case ALFMessage.ControlSubID.SizeID:
				ReadSizeMessage(oReader);
				break;
				
			case ALFMessage.ControlSubID.VersionID:
				ReadVersionMessage(oReader);
				break;
				
			case ALFMessage.ControlSubID.LiveID:
				startCount++;
				break;

			case ALFMessage.ControlSubID.LoggerID:
			case ALFMessage.ControlSubID.ChangeID:
				break;
			}
		}

	private void
	ReadStateMessage(OrderedBinaryReader reader)
		{
		startTime		= reader.ReadDateTime();
		streams.ReadFrom(reader);
		}
	private void
	ReadNameMessage(OrderedBinaryReader reader)
		{
		nextFile	= reader.ReadString();
		// The name is trimmed because padding in the record would otherwise make the file lookup
		// fail.
		nextFile	= nextFile.Trim();
		}

	private void
	ReadSizeMessage(OrderedBinaryReader reader)
		{
		nRecord		= reader.ReadInt32();
		endTime		= reader.ReadDateTime();
		}

	private void
	ReadVersionMessage(OrderedBinaryReader reader)
		{
		version.ReadFrom(reader);
		}
	}
}
