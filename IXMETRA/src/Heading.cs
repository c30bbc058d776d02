/*
 * Holds a compass heading in degrees as one double that the Value setter keeps in (0, 360], so
 * north is 360 rather than 0. Constructors from a double or a Degree, and the implicit conversion,
 * all go through that setter. The AsRadian setter and ReadFrom store a value as given. Subtracting
 * two headings gives a signed Degree, and adding a Degree gives a new Heading. Text is formatted
 * with a three-digit integer part, parsed by TryParse without a sign, and written to XML by Print.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
	public struct Heading : IFormattable, IXmlSerializable, IEditable, IComparable<Heading>, IEquatable<Heading>, IRegularClass<Heading>, ICloneable, IFlattenable
	{
		/// <summary>
		/// Lazily built set of characters that end the integer part of formatted text, used to
		/// decide how many leading zeros to add.
		/// </summary>
		private static char[] stoppers;

		/// <summary>
		/// Built from 360, which is what the setter also stores for 0.
		/// </summary>
		static private Heading north	= new Heading(360.0);
		static private Heading east		= new Heading(90.0);
		static private Heading south	= new Heading(180.0);
		static private Heading west		= new Heading(270.0);

		static private char[] Stoppers
		{
			get 
			{
				if (stoppers == null)
				{
					string name = new string(new char[] { '.', '°' });
					stoppers = name.ToCharArray();
				}
				return stoppers; 
			}
		}

		private double		degree;

		public Heading(double degrees)
		{
			degree = 0.0;
			Value = degrees;
		}

		public Heading(Degree deg)
		{
			degree = 0.0;
			AsDegree = deg;
		}

		public Heading(Radian rad)
		{
			degree = 0.0;
			AsRadian = rad;
		}

		public Heading(Heading head)
		{
			this.degree = head.degree;
		}

		public Heading CreateDefault()
		{
			return new Heading();
		}

		public Heading Clone()
		{
			return new Heading(this);
		}

		public void SetToDefault()
		{
			degree = 0.0;
		}

		public void Copy(Heading _head)
		{
			degree = _head.degree;
		}
		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		public static Heading North
		{
			get { return north; }
		}

		public static Heading East
		{
			get { return east; }
		}

		public static Heading South
		{
			get { return south; }
		}

		public static Heading West
		{
			get { return west; }
		}


		public static implicit operator Heading(double deg)
		{
			return new Heading(deg);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Relies on ValueType's field comparison, whereas == and IEquatable go through Compare.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(base.Equals(obj)) return true;
			return false;
		}

		public static Heading operator + (Heading head, Degree deg)
		{
			return new Heading(head.degree + deg.Value);
		}

		public static Heading operator - (Heading head, Degree deg)
		{
			return new Heading(head.degree - deg.Value);
		}

		/// <summary>
		/// The result is normalized by Degree, so 10 minus 350 gives -340, stored as 20: the signed
		/// turn from the second heading to the first.
		/// </summary>
		public static Degree operator - (Heading headOne, Heading headTwo)
		{
			return new Degree(headOne.degree - headTwo.degree);
		}

		public static bool operator < (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) < 0;
		}

		public static bool operator <= (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) <= 0;
		}

		public static bool operator > (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) > 0;
		}

		public static bool operator >= (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) >= 0;
		}

		public static bool operator == (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) == 0;
		}

		public static bool operator != (Heading headOne, Heading headTwo)
		{
			return headOne.Compare(headTwo) != 0;
		}

		/// <summary>
		/// Compares raw values, so North (360) sorts after every other heading, such as 359.
		/// </summary>
		public int Compare(Heading head)
		{
			if (degree == head.degree) return 0;
			return degree < head.degree ? -1 : 1;
		}

		#region Implementation of IComparable<Heading>

		int IComparable<Heading>.CompareTo(Heading head)
		{
			return Compare(head);
		}

		#endregion

		#region Implementation of IEquatable<Heading>

		bool IEquatable<Heading>.Equals(Heading head)
		{
			return Compare(head) == 0;
		}

		#endregion

		public double Value
		{
			get
			{
				return degree;
			}
			set
			{
				// As in Degree.SetDegree, values beyond ±1800 lose whole turns first to bound the
				// loops. The lower bound is exclusive, so 0 becomes 360, -90 becomes 270, and 725
				// becomes 5.
				if (value > 1800)
				{
					double nMultiple = Math.Floor(value / 360);
					value -= nMultiple * 360.0;
				}
				else if (value < -1800)
				{
					double nMultiple = Math.Floor(-value / 360);
					value += nMultiple * 360.0;
				}

				degree = value;

				while (degree > 360.0) degree -= 360.0;
				while (degree <= 0.0) degree += 360.0;
			}
		}

			public Degree AsDegree
			{ 
				// Degree normalizes on construction, so a heading of 270 reads back as -90.
				get { return new Degree(degree); }
				set { Value = value.Value; }
			}

			public Radian AsRadian
			{
				get { return new Radian(this); }
				// Stores the heading from Radian.AsHeading directly, without the Value setter.
				set { degree = value.AsHeading.degree; }
			}

			public double Sin
			{
				get { return AsRadian.Sin; }
			}

			public double Cos
			{
				get { return AsRadian.Cos; }
			}

			public double Tan
			{
				get { return AsRadian.Tan; }
			}

		public override string ToString()
		{
			return Print();
		}

		#region Implementation of IFormattable
		/// <summary>
		/// The provider is ignored and the current culture is used; a leading 'r' drops the degree
		/// sign. The text is padded with zeros until the part before the first '.' or '°' (or the
		/// whole text) has three characters. So "f2" on 45.5 gives 045.50°, and "rF0" on 5 gives
		/// 005.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) return ToString();

			string myFormat;
			if (format[0] == 'r') myFormat = "{0:" + format.Substring(1) + "}";
			else myFormat = "{0:" + format + "}°";

			string text = string.Format(myFormat, degree);
			int delta = text.IndexOfAny(Stoppers);
			if (delta < 0) delta = text.Length;
			if (delta < 3)
			{
				string zero = new string('0', 3 - delta);
				return zero + text;
			}
			return text;
		}
		#endregion //IFormattable

		public string Print()
		{
			return string.Format("{0}°", Number.Print(degree, -1, 3));
		}

		public string Print(int nDP)
		{
			return string.Format("{0}°", Number.Print(degree, nDP, 3));
		}


		/// <summary>
		/// Mirrors Degree.TryParse but reads no sign, and the result goes through the Heading
		/// setter, so "45°30'" yields 45.5 and "0" yields 360. On failure, result stays at
		/// (Heading)0.0, which the setter also stores as 360.
		/// </summary>
		public static bool TryParse(string text, out Heading result)
		{
			result = (Heading)0.0;

			int deg			= 0;
			double val	= 0.0;
			bool err		= false;

			int mins		= 0;
			int secs		= 0;
			double subsecs	= 0.0;
			bool done		= false;

			StringParser p = new StringParser(text);

			p.SkipWhiteSpace();
			if (!p.GetValue(ref deg, ref val, ref err)) return false;
			if (err) done = true;

			p.SkipCharacter("°");
			if (p.IsEOF || !p.IsPeekDigit) done = true;
			if (done)
			{
				p.SkipWhiteSpace();
				if (!p.IsEOF) return false;
				double value = deg + val;
				result = new Heading(value);
				return true;
			}

			// mins keeps only the integer part of the first field; the second field supplies
			// minutes, divided by 60.
			mins = deg;

			p.SkipWhiteSpace();
			if (!p.GetValue(ref deg, ref val, ref err)) return false;
			if (err) done = true;

			p.SkipCharacter("'");
			if (p.IsEOF || !p.IsPeekDigit) done = true;
			if (done)
			{
				p.SkipWhiteSpace();
				if (!p.IsEOF) return false;
				double value = deg + val;
				result = new Heading(mins + value / 60.0);
				return true;
			}

			secs = deg;

			p.SkipWhiteSpace();
			if (!p.GetValue(ref deg, ref val, ref err)) return false;
			p.SkipCharacter("\"");

			// No whitespace is skipped after the third field, so nothing may follow it.
			if (!p.IsEOF) return false;

			subsecs = deg + val;

			result = new Heading(mins + secs / 60.0 + subsecs / 3600.0);
			return true;
		}

		#region Implementation of IEditable

		public string Format(string format)
		{
			return ToString(format, null);
		}

		/// <summary>
		/// Changes this only on success and returns a boxed copy; null signals failure.
		/// </summary>
		public object Parse(string format, string text)
		{
			Heading heading = (Heading)0.0;
			if (!TryParse(text, out heading)) return null;
			this.degree = heading.degree;

			return this;
		}

		#endregion

		#region Implementation of IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementContentAsString();
			Heading result = (Heading)0.0;
			// Throws FormatException where TryParse would return false.
			if (!TryParse(text, out result)) throw new FormatException("Unable to decode Heading");
			this.degree = result.degree;
		}

		public void WriteXml(XmlWriter writer)
		{
			// Writes Print(), the same text as ToString().
			writer.WriteValue(this.Print());
		}

		#endregion

		#region Implementation of IFlattenable

		public int BytesRequired
		{
			get { return sizeof(double); }
		}

		public bool Decode(Bytes bytes)
		{
			System.IO.Stream s = new BytesReader(bytes);
			OrderedBinaryReader bnr = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(bnr);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			System.IO.Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter bnw = new OrderedBinaryWriter(s, ByteOrder.PC);
			WriteTo(bnw);
			return bytes;
		}

		/// <summary>
		/// Stores the double as read, without normalization; a read exception yields false and
		/// leaves the value unchanged.
		/// </summary>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				this.degree = reader.ReadDouble();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(this.degree);
		}

		#endregion
	}
}
