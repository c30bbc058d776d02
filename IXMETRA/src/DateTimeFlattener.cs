/*
 * Serialises a DateTime as one 64-bit integer, its UTC file time, through the static WriteTo and
 * ReadFrom pair. The IFlattener members forward to that pair, so Flattenable can look the type up
 * and use it like any other registered flattener.
 */
using System;
using System.IO;

namespace IXMETRA
{
    public class DateTimeFlattener : IFlattener<DateTime>
    {
        public static int BytesRequired { get { return 8; } }

        public static void WriteTo(BinaryWriter writer, DateTime item)
        {
            // ToFileTimeUtc throws for dates before 1601 UTC, and that exception is not caught
            // here.
            writer.Write(item.ToFileTimeUtc());
        }

        public static bool ReadFrom(BinaryReader reader, ref DateTime item)
        {
            try
            {
                item = DateTime.FromFileTimeUtc(reader.ReadInt64());
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        #region IFlattener Members

        public int ItemSize(DateTime item)
        {
            return BytesRequired;
        }

        public bool ReadItem(BinaryReader reader, ref DateTime item)
        {
            return ReadFrom(reader, ref item);
        }

        public void WriteItem(BinaryWriter writer, DateTime item)
        {
            WriteTo(writer, item);
        }

        #endregion
    }
}
