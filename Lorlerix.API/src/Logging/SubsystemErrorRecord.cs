/*
 * Holds the details of a subsystem error and flattens them to bytes and back. The details are the
 * component text in Type, an integer code, a message and a timestamp. Encode and Decode wrap
 * WriteTo and ReadFrom with a ByteOrder.PC writer or reader over a Bytes buffer. EventReport
 * instead embeds the record in its own stream through WriteTo and the BinaryReader constructor.
 * The wire order is the Type string, the message string, the Int32 code, then the timestamp as a
 * UTC file time.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class SubsystemErrorRecord : ISubsystemError, IFlattenable
    {
        #region Constructors

        /// ***********************************************************************
        /// <Summary>
        /// Construct a SubsystemError sub-record from a byte array. (deserialisation)
        /// Inverse operation to SubsystemError.Encode().
        /// </Summary>

        public SubsystemErrorRecord(BinaryReader reader)
        {
            // A failed read is not reported; because ReadFrom assigns only after both strings are
            // read, a stream that ends inside them leaves every field at its default.
            ReadFrom(reader);
        }

        ///***********************************************************************

        public SubsystemErrorRecord(ISubsystemError error)
        {
            // Copies the four values through Set, so the new record does not refer back to the
            // source object.
            Set(error.Type, error.ErrorCode, error.Message, error.TimeStamp);
        }

        ///***********************************************************************

        public SubsystemErrorRecord(String type, int errorCode, String message, DateTime timeStamp)
        {
            Set(type, errorCode, message, timeStamp);
        }

        public void Set(String type, int errorCode, String message, DateTime timeStamp)
        {
            Type = type;
            ErrorCode = errorCode;
            Message = message;
            TimeStamp = timeStamp;
        }

        public SubsystemErrorRecord(IEventReport report)
        {
            // With no subsystem error on the report, the record keeps null strings, code 0 and a
            // zero timestamp.
            if (report.SubsystemError != null)
            {
                Type = report.SubsystemError.Type;
                ErrorCode = report.SubsystemError.ErrorCode;
                Message = report.SubsystemError.Message;
                TimeStamp = report.SubsystemError.TimeStamp;
            }
        }

        #endregion

        public String GetDescription()
        {
            // Returns the same fixed text for every record; EventReport uses this text as Desc
            // whenever a subsystem error is set.
            return "Description";
        }

        #region ISubsystemError

        ///***********************************************************************
        /// <Summary>
        /// Get the component the logged error is attributed to
        /// (arbitrary text string).
        /// </Summary>

        public String Type { get; set; }

        ///***********************************************************************
        /// <Summary>
        /// Get the error code (arbitrary int).
        /// </Summary>

        public int ErrorCode { get; set; }

        ///***********************************************************************
        /// <Summary>
        /// Get the message logged with the wrapper error event function.
        /// </Summary>

        public String Message { get; set; }

        ///***********************************************************************
        /// <Summary>
        /// Get the timestamp logged with the wrapper error event function.
        /// </Summary>

        public DateTime TimeStamp { get; set; }

        public int BytesRequired
        {
            get
            {
                int count = 0;
                count += Bytes.BytesRequiredForString(Type);
                // Four bytes for the Int32 error code and eight for the file-time timestamp,
                // counted alongside the two string sizes.
                count += sizeof(int);
                count += sizeof(System.Int64);
                count += Bytes.BytesRequiredForString(Message);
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
                // Both strings are buffered first, and Type and Message are assigned only after
                // both reads succeed; the code and timestamp are then read straight from the
                // stream.
                Bytes type = new Bytes();
                if (!type.ReadFrom(reader))
                {
                    return false;
                }

                Bytes message = new Bytes();
                if (!message.ReadFrom(reader))
                {
                    return false;
                }

                Type = type.DirectString();
                ErrorCode = reader.ReadInt32();
                Message = message.DirectString();
                // Decoded timestamps have DateTimeKind.Utc, whatever kind was written.
                TimeStamp = DateTime.FromFileTimeUtc(reader.ReadInt64());
            }
            catch (Exception)
            {
                // Reader exceptions, such as reaching the end of the stream, become false; a
                // failure while reading the code or timestamp leaves Type and Message already set.
                return false;
            }

            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            Bytes type = new Bytes(Type);
            Bytes message = new Bytes(Message);
            type.WriteTo(writer);
            message.WriteTo(writer);
            // The code and timestamp follow the two strings, the order ReadFrom expects.
            writer.Write(ErrorCode);
            // A TimeStamp earlier than the year 1601, such as the default DateTime, makes
            // ToFileTimeUtc throw ArgumentOutOfRangeException.
            writer.Write(TimeStamp.ToFileTimeUtc());
        }
        #endregion
    }
}
