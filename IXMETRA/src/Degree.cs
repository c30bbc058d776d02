/*
 * Represents a signed angle in degrees as one double, kept in (-180, 180] by SetDegree. The double
 * and sexagesimal constructors, the Value and AsHeading setters and every arithmetic operator that
 * returns a Degree pass through SetDegree. OutOfRange, the AsPassed constructor, the AsRadian
 * setter and ReadFrom store values as given, which lets M180 and P360 hold -180 and 360. CalcDMS
 * and CalcDM split an angle into the nested DMS and DM parts. Text goes through TryParse for
 * editing and XML, and the binary form is the raw double in ByteOrder.PC order.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
	/// <summary>
	/// Degree structure and utilities
	/// </summary>
	public struct Degree : IFormattable, IXmlSerializable, IEditable, IComparable<Degree>, IEquatable<Degree>, IRegularClass<Degree>, ICloneable, IFlattenable
	{
		/// <summary>
		/// AboutZero passes the value through the normalizing Value setter, while AsPassed stores
		/// it unchanged.
		/// </summary>
		public enum Adjustment { AboutZero, AsPassed };

		static private Degree zero		= new Degree(0.0);
		static private Degree p90		= new Degree(90.0);
		static private Degree m90		= new Degree(-90.0);
		/// <summary>
		/// OutOfRange keeps these values exact, since normalizing would turn -180 into 180 and 360
		/// into 0.
		/// </summary>
		static private Degree p180		= OutOfRange(180.0);
		static private Degree m180		= OutOfRange(-180.0);
		static private Degree p360		= OutOfRange(360.0);

		/// <summary>
		/// IsPositive carries the sign apart from the parts, so an angle of -0°30' keeps its sign
		/// even though Degree is 0.
		/// </summary>
		public struct DMS
		{
			public bool	IsPositive;
			public int	Degree;
			public int	Minute;
			public double	Second;

			public DMS(bool isPositive, int deg, int min, double secs)
			{
				IsPositive = isPositive;
				Degree = deg;
				Minute = min;
				Second = secs;
			}

			/// <summary>
			/// Example: 12, 30, 45 gives 12 + 0.5 + 0.0125 = 12.5125 before the sign is applied.
			/// </summary>
			public double CalcDegrees()
			{
				double abs = Degree + Minute / 60.0 + Second / 3600.0;
				if (IsPositive) return abs;
				return -abs;
			}
		}

		public struct DM
		{
			public bool		IsPositive;
			public int		Degree;
			public double	Minute;

			public DM(bool isPositive, int deg, double min)
			{
				IsPositive = isPositive;
				Degree = deg;
				Minute = min;
			}

			public double CalcDegrees()
			{
				double abs = Degree + Minute / 60.0;
				if (IsPositive) return abs;
				return -abs;
			}
		}

		private double degree;

		public static implicit operator Degree(double deg)
		{
			return new Degree(deg);
		}

		public Degree(double degrees)
		{
			// A struct constructor must assign every field before calling an instance member, so
			// each constructor zeroes degree first.
			degree = 0.0;
			SetDegree(degrees);
		}

		public Degree(bool isPositive, int deg, double mins)
		{
			degree = 0.0;

			double absValue = deg + mins / 60.0;
			if (isPositive) SetDegree(absValue);
			else SetDegree(-absValue);
		}

		public Degree(bool isPositive, int deg, int mins, double secs)
		{
			degree = 0.0;

			double absValue = deg + mins / 60.0 + secs / 3600.0;
			if (isPositive) Value = absValue;
			else Value = -absValue;
		}

		public Degree(Adjustment adjust, double _degree)
		{
			degree = 0.0;

			if (adjust == Adjustment.AsPassed)
			{
				this.degree = _degree;
				return;
			}
			Value = _degree;
		}

		/// <summary>
		/// Goes through the Value setter, so a heading of 270 becomes -90.
		/// </summary>
		public Degree(Heading head)
		{
			degree = 0.0;

			AsHeading = head;
		}

		public Degree(Radian rad)
		{
			degree = 0.0;

			AsRadian = rad;
		}

		public Degree(Degree deg)
		{
			this.degree = deg.degree;
		}
		public Degree CreateDefault()
		{
			return new Degree();
		}

		public Degree Clone()
		{
			return new Degree(this);
		}

		public void SetToDefault()
		{
			degree = 0.0;
		}

		public void Copy(Degree _degree)
		{
			degree = _degree.degree;
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		public static Degree Zero
		{
			get { return zero; }
		}

		public static Degree P90
		{
			get { return p90; }
		}

		public static Degree M90
		{
			get { return m90; }
		}

		public static Degree P180
		{
			get { return p180; }
		}

		public static Degree M180
		{
			get { return m180; }
		}

		public static Degree P360
		{
			get { return p360; }
		}

		public static Degree OutOfRange(double degree)
		{
			return new Degree(Adjustment.AsPassed, degree);
		}

		public override int GetHashCode()
		{
			return degree.GetHashCode();
		}

		/// <summary>
		/// Matches only a boxed Degree holding exactly the same double, with no tolerance.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == null || obj.GetType() != typeof(Degree)) return false;
			Degree d = (Degree) obj;
			return degree == d.degree;
		}

		public static Degree operator - (Degree degOne)
		{
			return new Degree(-degOne.degree);
		}

		public static Degree operator + (Degree degOne, Degree degTwo)
		{
			return new Degree(degOne.degree + degTwo.degree);
		}

		/// <summary>
		/// The difference is normalized: 170 minus -170 is 340, which is stored as -20.
		/// </summary>
		public static Degree operator - (Degree degOne, Degree degTwo)
		{
			return new Degree(degOne.degree - degTwo.degree);
		}

		public static Degree operator * (double factor, Degree deg)
		{
			return new Degree(deg.degree * factor);
		}

		public static Degree operator * (Degree deg, double factor)
		{
			return new Degree(deg.degree * factor);
		}

		/// <summary>
		/// Returns the raw ratio without normalizing it.
		/// </summary>
		public static double operator / (Degree degOne, Degree degTwo)
		{
			return (degOne.degree/degTwo.degree);
		}

		public static bool operator < (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) < 0;
		}

		public static bool operator <= (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) <= 0;
		}

		public static bool operator > (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) > 0;
		}

		public static bool operator >= (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) >= 0;
		}

		public static bool operator == (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) == 0;
		}

		public static bool operator != (Degree degOne, Degree degTwo)
		{
			return degOne.Compare(degTwo) != 0;
		}

		/// <summary>
		/// Compares the stored doubles exactly; if either is NaN, neither test holds and the result
		/// is 1.
		/// </summary>
		public int Compare(Degree deg)
		{
			if (degree == deg.degree) return 0;
			return degree < deg.degree ? -1 : 1;
		}

		#region Implementation of IComparable<Degree>

		int IComparable<Degree>.CompareTo(Degree deg)
		{
			return Compare(deg);
		}

		#endregion

		#region Implementation of IEquatable<Degree>

		bool IEquatable<Degree>.Equals(Degree deg)
		{
			return Compare(deg) == 0;
		}

		#endregion

		public double Value
		{
			get { return degree; }
			set { SetDegree(value); }
		}

		/// <summary>
		/// Values beyond ±1800 first lose whole turns so the loops below run only a few times. For
		/// example, 2000 loses 5 × 360 to become 200, and the loop then gives -160; -2000 becomes
		/// -200, then 160. The upper bound is inclusive, so -180 becomes 180.
		/// </summary>
		private void SetDegree(double value)
		{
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

			while (degree > 180.0) degree -= 360.0;
			while (degree <= -180.0) degree += 360.0;
		}

		public double Absolute
		{
			get
			{
				return degree < 0.0 ? -degree : degree;
			}
		}

		/// <summary>
		/// Zero counts as positive, as in CalcDMS and CalcDM.
		/// </summary>
		public int Sign
		{
			get
			{
				return degree < 0.0 ? -1 : 1;
			}
		}

		public Heading AsHeading
		{ 
			get { return new Heading(degree); }
			set { Value = value.Value; }
		}

		public Radian AsRadian
		{
			get { return new Radian(this); }
			set { degree = value.AsDegree.degree; }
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

		/// <summary>
		/// Passes a copy of dp, so the caller's value is not changed.
		/// </summary>
		public DMS GetDMS(int dp)
		{
			return CalcDMS(ref dp);
		}

		public DM GetDM(int dp)
		{
			return CalcDM(ref dp);
		}

		/// <summary>
		/// Rounds the total in seconds before splitting, so a rounding carry reaches minutes and
		/// degrees instead of leaving 60 seconds. A negative dp lets Number.Neaten choose, and its
		/// choice is written back through dp. Example: -12.5125 is 45045 seconds, giving 750
		/// minutes and 45 seconds, then 12 degrees and 30 minutes, with IsPositive false.
		/// </summary>
		public DMS CalcDMS(ref int dp)
		{
			bool isPositive = degree >= 0.0;
			double valueAsSecs = isPositive ? degree * 3600.0 : -degree * 3600.0;

			if (dp >= 0) valueAsSecs = Number.Round(valueAsSecs, dp);
			else valueAsSecs = Number.Neaten(valueAsSecs, out dp, 9);

			int mins = (int)(valueAsSecs / 60.0);
			valueAsSecs -= mins * 60.0;

			int deg = mins / 60;
			mins -= deg * 60;

			return new DMS(isPositive, deg, mins, valueAsSecs);
		}

		/// <summary>
		/// Works like CalcDMS but in minutes: 12.5125 is 750.75 minutes, giving 12 degrees and
		/// 30.75 minutes.
		/// </summary>
		public DM CalcDM(ref int dp)
		{
			bool isPositive = degree >= 0.0;
			double valueAsMins = isPositive ? degree * 60.0 : -degree * 60.0;

			if (dp >= 0) valueAsMins = Number.Round(valueAsMins, dp);
			else valueAsMins = Number.Neaten(valueAsMins, out dp, 9);

			int deg = (int)(valueAsMins / 60.0);
			valueAsMins -= deg * 60;

			return new DM(isPositive, deg, valueAsMins);
		}

		public override string ToString()
		{
			return string.Format("{0}°", Number.Print(degree));
		}

		#region Implementation of IFormattable
		/// <summary>
		/// The provider is ignored, so string.Format uses the current culture. A leading 'r' drops
		/// the degree sign: "rF2" prints 12.50 and "F2" prints 12.50°.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) return ToString();

			string myFormat;
			if (format[0] == 'r') myFormat = "{0:" + format.Substring(1) + "}";
			else myFormat = "{0:" + format + "}°";

			return string.Format(myFormat, degree);
		}
		#endregion //IFormattable

		/// <summary>
		/// Reads an optional sign, then up to three fields for degrees, minutes and seconds, each
		/// optionally followed by °, ' or ". The sign multiplies the whole total, which is then
		/// normalized. On failure it returns false and result stays zero.
		/// </summary>
		public static bool TryParse(string text, out Degree result)
		{
			result = (Degree)0.0;

			int neg			= 1;
			int deg			= 0;
			double val	= 0.0;
			bool err		= false;

			int mins		= 0;
			int secs		= 0;
			double subsecs	= 0.0;
			bool done		= false;

			StringParser p = new StringParser(text);
			if (!p.GetSignInt(ref neg)) return false;

			p.SkipWhiteSpace();
			if (!p.GetValue(ref deg, ref val, ref err)) return false;
			if (err) done = true;

			p.SkipCharacter("°");
			// A field is the last one when the parser sets err, the text ends or no digit follows;
			// after it only whitespace may remain.
			if (p.IsEOF || !p.IsPeekDigit) done = true;
			if (done)
			{
				p.SkipWhiteSpace();
				if (!p.IsEOF) return false;
				double value = deg + val;
				result = new Degree(neg * value);
				return true;
			}

			// mins keeps only the integer part of the first field, so "12°30'" gives 12 + 30/60 =
			// 12.5.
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
				result = new Degree(neg * (mins + value / 60.0));
				return true;
			}

			secs = deg;

			p.SkipWhiteSpace();
			if (!p.GetValue(ref deg, ref val, ref err)) return false;
			p.SkipCharacter("\"");

			// No whitespace is skipped after the third field, so nothing may follow it.
			if (!p.IsEOF) return false;

			subsecs = deg + val;

			result = new Degree(neg * (mins + secs / 60.0 + subsecs / 3600.0));
			return true;
		}

		#region Implementation of IEditable

		public string Format(string format)
		{
			return ToString(format, null);
		}

		/// <summary>
		/// Overwrites this only on success and returns a boxed copy; on failure it returns null and
		/// leaves the value unchanged.
		/// </summary>
		public object Parse(string format, string text)
		{
			Degree degree = (Degree)0.0;
			if (!TryParse(text, out degree)) return null;
			this.degree = degree.degree;
			return this;
		}

		#endregion

		#region Implementation of IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Throws FormatException where TryParse would return false.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementContentAsString();
			Degree result = (Degree)0.0;
			if (!TryParse(text, out result)) throw new FormatException("Unable to decode Degree");
			this.degree = result.degree;
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteValue(this.ToString());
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
		/// Stores the double without normalizing it; any read exception yields false and leaves the
		/// value unchanged.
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
