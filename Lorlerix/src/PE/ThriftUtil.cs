/*
 * Converts Thrift objects to and from bytes through TCSVProtocol over an in-memory stream: ToBytes
 * returns everything written, and FromBytes fills the given object in place.
 */
using Thrift.Protocol;
using Thrift.Transport;
using System.IO;

namespace Lorlerix.PE {
	public class ThriftUtil {
		public static byte[] ToBytes<T>(T t) where T : TBase {
			var mem = new MemoryStream();
			var transport = new TStreamTransport(mem, mem);
			var protocol = new TCSVProtocol(transport);
			t.Write(protocol);
			return mem.ToArray();
		}

		public static void FromBytes<T>(byte[] b, ref T t) where T : TBase {
			var mem = new MemoryStream(b);
			var transport = new TStreamTransport(mem, mem);
			var protocol = new TCSVProtocol(transport);

			t.Read(protocol);
		}
	}
}
