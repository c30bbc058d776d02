/*
 * Records who changed a configuration setting, with its old and new values, and flattens them to
 * bytes and back. Encode and Decode wrap WriteTo and ReadFrom with a Bytes buffer and a
 * ByteOrder.PC writer or reader. EventReport instead calls WriteTo and the BinaryReader
 * constructor directly to embed this record in its own stream. On the wire it is the three strings
 * in order: user, old value, new value.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;


namespace Lorlerix.API.Logging
{
    public class ConfigChangeRecord : IConfigChange, IFlattenable
    {
        #region Constructors

        ///***********************************************************************
        /// <Summary>
        /// Construct a ConfigChange sub-record from a byte array. (deserialisation)
        /// Inverse operation to ConfigChange.Encode().
        /// </Summary>

        public ConfigChangeRecord(BinaryReader reader)
        {
            // A failed read is not reported here; since ReadFrom assigns only after all three
            // strings are read, such a record is left with all properties null.
            ReadFrom(reader);
        }

        ///***********************************************************************

        public ConfigChangeRecord(String user, String oldValue, String newValue)
        {
            User = user;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ConfigChangeRecord(IEventReport report)
        {
            // With no ConfigChange on the report, all three properties stay null.
            if (report.ConfigChange != null)
            {
                User = report.ConfigChange.User;
                OldValue = report.ConfigChange.OldValue;
                NewValue = report.ConfigChange.NewValue;
            }
        }

        #endregion

        #region IConfigChange

        ///*****************************************************************************
        /// <summary>
        /// Interrogate the ConfigChange sub-record of an event to discover the user name involved.
        /// </summary>

        public String User { get; set; }

        ///*****************************************************************************
        /// <summary>
        /// Interrogate the ConfigChange sub-record of an event to discover the old setting.
        /// </summary>
        public String OldValue { get; set; }

        ///*****************************************************************************
        /// <summary>
        /// Interrogate the ConfigChange sub-record of an event to discover the new setting.
        /// </summary>
        public String NewValue { get; set; }

        public int BytesRequired
        {
            get
            {
                int count = 0;
                // One string size per field, in the same order WriteTo uses.
                count += Bytes.BytesRequiredForString(User);
                count += Bytes.BytesRequiredForString(OldValue);
                count += Bytes.BytesRequiredForString(NewValue);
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

            // Reserves BytesRequired before writing; Decode must use the same ByteOrder.PC to read
            // the result back.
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
                // All three strings are read into local buffers first and assigned only after
                // every read succeeds, so a short or bad stream leaves the properties unchanged.
                Bytes user = new Bytes();
                if (!user.ReadFrom(reader))
                {
                    return false;
                }

                Bytes oldValue = new Bytes();
                if (!oldValue.ReadFrom(reader))
                {
                    return false;
                }

                Bytes newValue = new Bytes();
                if (!newValue.ReadFrom(reader))
                {
                    return false;
                }

                User = user.DirectString();
                OldValue = oldValue.DirectString();
                NewValue = newValue.DirectString();
            }
            catch (Exception)
            {
                // Any exception from the underlying reader, such as reading past the end, becomes
                // a false result.
                return false;
            }

            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            Bytes user = new Bytes(User);
            Bytes oldValue = new Bytes(OldValue);
            Bytes newValue = new Bytes(NewValue);
            user.WriteTo(writer);
            oldValue.WriteTo(writer);
            newValue.WriteTo(writer);
        }
        #endregion
    }
}
