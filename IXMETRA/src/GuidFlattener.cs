/*
 * Serialises a Guid as the 16 bytes from ToByteArray. It offers a shared Standard instance, and
 * its IFlattener members forward to the static WriteTo and ReadFrom.
 */
using System;
using System.IO;

namespace IXMETRA
{
    public class GuidFlattener : IFlattener<Guid>
    {
        public const int GuidLength = 16;
        public static GuidFlattener Standard { get { return standard; } }
        
        public static int BytesRequired { get { return GuidLength; } }

        public static void WriteTo(BinaryWriter writer, Guid item)
        {
            writer.Write(item.ToByteArray());
        }

        public static bool ReadFrom(BinaryReader reader, ref Guid item)
        {
            try
            {
                // At end of stream ReadBytes returns fewer than 16 bytes and the Guid constructor
                // then throws ArgumentException; the catch turns that into a false return with
                // item left unchanged.
                item = new Guid(reader.ReadBytes(GuidLength));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        #region IFlattener Members

        public int ItemSize(Guid item)
        {
            return GuidLength;
        }

        public bool ReadItem(BinaryReader reader, ref Guid item)
        {
            return ReadFrom(reader, ref item);
        }

        public void WriteItem(BinaryWriter writer, Guid item)
        {
            WriteTo(writer, item);
        }

        #endregion

        private static GuidFlattener standard = new GuidFlattener();
    }
}
