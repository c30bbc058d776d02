/*
 * Represents one logged event and flattens it to and from bytes. An event has a description, time,
 * type, source, parameter, originating application and optional tag, plus an optional
 * config-change or subsystem-error detail record. Every constructor funnels through Set, which
 * applies the static UseUTC switch to the time and stamps the static TheApp name, so both statics
 * must be set before reports are created. The wire form puts the four strings first, then the time
 * as a UTC file time and the type as Int32. After those come a presence flag and body for the tag,
 * the config change and the subsystem error, with ConfigChangeRecord and SubsystemErrorRecord
 * writing and reading their own bodies.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Event record for events to be stored in flash memory.
    /// To create an empty EventReport, use <code>ConfigChange == null &amp;&amp; SubSystemError == null</code> 
    /// to differentiate from regular event tags.
    /// </summary>

    public class EventReport : IEventReport, IFlattenable, IRegularClass<IEventReport>, ICloneable
    {
        #region Static

        ///***************************************************************************

        public static string TheApp { get; set; }

        /// <summary>
        /// When true, Set converts every incoming time to UTC before storing it; decoded reports
        /// are UTC either way, because ReadFrom uses FromFileTimeUtc.
        /// </summary>
        public static Boolean UseUTC { get; set; }

        static EventReport()
        {
            // Defaults that apply until other code sets them: reports are stamped with unknown as
            // App and keep their times as given.
            TheApp = "unknown";
            UseUTC = false;
        }

        #endregion

        #region Public IF

        ///***************************************************************************

        public EventReport()
        {
            SetToDefault();
        }

        ///***************************************************************************

        public EventReport(string desc, EventType type)
        {
            // The time defaults to Timer.Now at construction, with an empty source and parameter
            // and no tag.
            Set(desc, Timer.Now, type, string.Empty, string.Empty, null);
        }

        ///***************************************************************************

        public EventReport(string desc, EventType type, string param)
        {
            Set(desc, Timer.Now, type, string.Empty, param, null);
        }

        ///***************************************************************************

        public EventReport(string desc, EventType type, string source, string param)
        {
            Set(desc, Timer.Now, type, source, param, null);
        }

        ///***************************************************************************

        public EventReport(string desc, DateTime when, EventType type, string source, string param)
        {
            Set(desc, when, type, source, param, null);
        }

        ///***************************************************************************

        public EventReport(string desc, DateTime when, EventType type, string source, string param, string tag)
        {
            Set(desc, when, type, source, param, tag);
        }

        ///***************************************************************************

        public EventReport(EventReport e)
        {
            // Copies through Copy, so App, ConfigChange and the subsystem error come from the
            // source rather than from the static defaults.
            Copy(e);
        }

        ///***************************************************************************
        /// <summary>
        /// The test description.
        /// </summary>

        public string Desc { get; set; }

        ///***************************************************************************
        /// <summary>
        /// The test time.
        /// </summary>

        public DateTime When { get; set; }

        ///***************************************************************************
        /// <summary>
        /// The test type.
        /// </summary>

        public EventType Type { get; set; }

        ///***************************************************************************
        /// <summary>
        /// The software or hardware that caused the error.
        /// </summary>

        public String Source { get; set; }

        ///***************************************************************************
        /// <summary>
        /// The argument of SW or HW.
        /// </summary>

        public String Param { get; set; }

        ///***************************************************************************
        /// <summary>
        /// Name of application that registered error.
        /// </summary>

        public String App { get; private set; }

        ///***********************************************************************
        /// <Summary>
        /// An event report tag - if supplied, one of possible two
        /// sub-classes may be applied for its meaning.
        /// </Summary>

        public String Tag { get; set; }

        ///***************************************************************************
        /// <summary>
        ///  User and change details for ConfigChange events
        /// </summary>

        public IConfigChange ConfigChange { get; set; }

        ///***************************************************************************
        /// <summary>
        ///  Error details for subsystem error events
        /// </summary>

        public ISubsystemError SubsystemError
        {
            get
            {
                return subsystemError;
            }
            set
            {
                // Setting goes through OnSubsystemError, which wraps the value in a new record and
                // overwrites Desc.
                OnSubsystemError(value);
            }
        }

        #endregion

        #region Private Methods

        //***************************************************************************

        private void OnSubsystemError(ISubsystemError error)
        {
            // Set copies the four fields into a new record, so later changes to the caller's
            // object do not reach this report; a null value throws NullReferenceException inside
            // the record's constructor.
            subsystemError = new SubsystemErrorRecord(error);
            // Desc is replaced by the record's GetDescription text, whatever it held before.
            Desc = subsystemError.GetDescription();
        }


        ///***************************************************************************

        protected void Set(string desc, DateTime when, EventType type, string source, string param, string tag)
        {
            Desc = desc;
            // Example: with UseUTC true, a Local 12:00 in a zone one hour ahead of UTC is stored
            // as 11:00 UTC; with UseUTC false, the DateTime is kept with its original Kind.
            if (UseUTC)
            {
                When = when.ToUniversalTime();
            }
            else
            {
                When = when;
            }
            Type = type;
            Source = source;
            Param = param;
            Tag = tag;
            // App never comes from a parameter here; Set always takes the current TheApp, and only
            // Copy and ReadFrom put another value in.
            App = TheApp;
        }

        #endregion

        #region IFlattenable

        public int BytesRequired
        {
            get
            {
                int count = 0;
                count += Bytes.BytesRequiredForString(Desc);
                count += sizeof(System.Int64);           // DateTime; 
                count += sizeof(Int32);                  // Type; 
                count += Bytes.BytesRequiredForString(Source);
                count += Bytes.BytesRequiredForString(App);
                count += sizeof(Byte);                   // tag present
                // Tag bytes count only when a tag exists, matching WriteTo, which writes just the
                // presence flag for a null tag.
                if (Tag != null)                         // tag optional
                {
                    count += Bytes.BytesRequiredForString(Tag);
                }
                count += sizeof(Byte);                   // has config record yes/no
                count += sizeof(Byte);                   // has subsystem record yes/no
                // sub-classes...
                if (ConfigChange != null)
                {
                    count += ConfigChange.BytesRequired;
                }
                if (SubsystemError != null)
                {
                    count += SubsystemError.BytesRequired;
                }
                count += Bytes.BytesRequiredForString(Param);
                return count;
            }
        }

        public bool Decode(Bytes bytes)
        {
            var sourceStream = new BytesReader(bytes);
            var reader = new OrderedBinaryReader(sourceStream, ByteOrder.PC);
            return ReadFrom(reader);
        }
        public Bytes Encode()
        {
            Bytes result = new Bytes();

            // Reserves the computed size before writing through a ByteOrder.PC writer; Decode must
            // use the same order to read it back.
            result.Capacity = BytesRequired;

            var targetStream = new BytesWriter(result);
            var writer = new OrderedBinaryWriter(targetStream, ByteOrder.PC);
            WriteTo(writer);

            return result;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // The four strings come first on the wire and are read into buffers before any
                // property is assigned, so a failure among them leaves the report unchanged; a
                // failure later on leaves the earlier fields already updated.
                Bytes desc = new Bytes();
                if (!desc.ReadFrom(reader))
                {
                    return false;
                }

                Bytes source = new Bytes();
                if (!source.ReadFrom(reader))
                {
                    return false;
                }

                Bytes param = new Bytes();
                if (!param.ReadFrom(reader))
                {
                    return false;
                }

                Bytes app = new Bytes();
                if (!app.ReadFrom(reader))
                {
                    return false;
                }

                Desc = desc.DirectString();
                // The time is stored as a UTC file time, so the decoded When has DateTimeKind.Utc.
                When = DateTime.FromFileTimeUtc(reader.ReadInt64());
                Type = (EventType)reader.ReadInt32();
                Source = source.DirectString();    // Event generator name
                Param = param.DirectString();      // Event parameter
                App = app.DirectString();          // App generator name
                // Each optional part is preceded by a one-byte flag; when the flag is false,
                // nothing is read and the property keeps its current value.
                if (reader.ReadBoolean())   // optional tag
                {
                    Bytes arg = new Bytes();
                    if (!arg.ReadFrom(reader))
                    {
                        return false;
                    }
                    Tag = arg.DirectString();
                }
                if (reader.ReadBoolean())
                {
                    ConfigChange = new ConfigChangeRecord(reader);
                }
                if (reader.ReadBoolean())
                {
                    // Assigning through the property runs OnSubsystemError, so the Desc decoded
                    // above is replaced by the record's description.
                    SubsystemError = new SubsystemErrorRecord(reader);
                }
            }
            catch (Exception)
            {
                // Exceptions from the reader, such as the stream ending early, become a false
                // result.
                return false;
            }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            Bytes desc = new Bytes(Desc);
            Bytes source = new Bytes(Source);
            Bytes param = new Bytes(Param);
            Bytes app = new Bytes(App);

            // The order here must match ReadFrom: description, source, parameter, app, then time
            // and type.
            desc.WriteTo(writer);
            source.WriteTo(writer);
            param.WriteTo(writer);
            app.WriteTo(writer);

            // ToFileTimeUtc converts a Local time to UTC first and treats an Unspecified one as
            // already UTC.
            writer.Write(When.ToFileTimeUtc());
            writer.Write((Int32)Type);

            writer.Write((Tag != null));
            if (Tag != null)
            {
                Bytes arg = new Bytes(Tag);
                arg.WriteTo(writer);
            }
            writer.Write((ConfigChange != null));
            if (ConfigChange != null)
            {
                ConfigChange.WriteTo(writer);
            }
            writer.Write((SubsystemError != null));
            if (SubsystemError != null)
            {
                SubsystemError.WriteTo(writer);
            }
        }
        #endregion

        #region ICloneable

        public IEventReport CreateDefault()
        {
            return new EventReport();
        }

        public IEventReport Clone()
        {
            return new EventReport(this);
        }

        public void SetToDefault()
        {
            // Resets to empty strings, a zero DateTime, EventType.NotSet and an empty (not null)
            // tag, and restamps App from TheApp; ConfigChange and the subsystem error are left as
            // they were.
            Set(String.Empty, new DateTime(), EventType.NotSet, String.Empty, String.Empty, String.Empty);
        }


        public void Copy(IEventReport other)
        {
            Set(other.Desc, other.When, other.Type, other.Source, other.Param, other.Tag);
            App = other.App;
            // The ConfigChange object is shared with the source, while the subsystem error is
            // copied into a new record; the field is set directly, so Desc keeps the source's
            // value instead of being overwritten.
            ConfigChange = other.ConfigChange;
            subsystemError = other.SubsystemError != null ? new SubsystemErrorRecord(other.SubsystemError) : null;
        }

        /// <summary>
        /// Explicit ICloneable implementation that delegates to the typed Clone, which copies
        /// through the copy constructor.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        ISubsystemError subsystemError;
    }
}
