using System.Globalization;
using System.Text;
using Thrift.Protocol;
using Thrift.Transport;

namespace Lorlerix.PE {
	/// <summary>
	/// Writes each field as the decimal text of its signed value followed by a comma, which is the
	/// form TelegramDecoder counts commas in (a header starts "64,-87,").
	/// </summary>
	public class TCSVProtocol : TProtocol {
		public TCSVProtocol(TTransport trans) : base(trans) { }

		public override void WriteByte(sbyte b) { WriteField(b); }
		public override void WriteI16(short i16) { WriteField(i16); }
		public override void WriteI32(int i32) { WriteField(i32); }

		public override sbyte ReadByte() { return sbyte.Parse(ReadField(), CultureInfo.InvariantCulture); }
		public override short ReadI16() { return short.Parse(ReadField(), CultureInfo.InvariantCulture); }
		public override int ReadI32() { return int.Parse(ReadField(), CultureInfo.InvariantCulture); }

		private void WriteField(long value) {
			byte[] text = Encoding.ASCII.GetBytes(value.ToString(CultureInfo.InvariantCulture) + ",");
			trans.Write(text, 0, text.Length);
		}

		/// <summary>
		/// Reads up to the next comma and returns the text before it.
		/// </summary>
		private string ReadField() {
			var text = new StringBuilder();
			var one = new byte[1];
			while(true) {
				trans.ReadAll(one, 0, 1);
				if(one[0] == (byte)',')
					return text.ToString();
				text.Append((char)one[0]);
			}
		}
	}
}
