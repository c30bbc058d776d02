using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.Coord
{
	///
	/// Longitude is an [Angle] with a particular interpretation (longitude is signed)
	/// and a particular domain.  Latitudes and longitudes are usually measured
	/// in [Degree]s.
	///
	public class Longitude: 
		IRegularClass<Longitude>, 
		ICloneable,
		IFormattable,
		IXmlSerializable,
		IEditable,
		IEquatable<Longitude>, IComparable<Longitude>,
		IFlattenable
	{
		/// <summary>
		/// Every constructor and Copy assign a newly made Angle, so a Longitude never takes the
		/// caller's Angle object itself.
		/// </summary>
		private Angle angle;

		///
		/// Create a zero Longitude
		///
		public Longitude()
		{
			angle = Angle.Zero;
		}

		///
		/// Create a Longitude with the specified components.
        ///
        /// \param deg the longitude degree
        /// \param min the longitude arcminute 0 <= min <= 60.0 
        /// \param ew the longitude character 'E' or 'W'
		/// 
		public Longitude(int deg, double min, char ew)
		{
			// Any character other than 'E' or 'e', including an invalid one, is treated as west.
			bool isEast = ((ew=='E')||(ew=='e')) ? true : false;
			angle = new Angle(new Degree(isEast, deg,min));
		}

        ///
        /// Create a Longitude with the specified components.
        ///
        /// \param deg the longitude degree
        /// \param min the longitude arcminute 0 <= min <= 60
        /// \param ew the longitude character 'E' or 'W'
        ///
		public Longitude(int deg, int min, double sec, char ew)
		{
			bool isEast = ((ew=='E')||(ew=='e')) ? true : false;
			angle = new Angle(new Degree(isEast, deg,min, sec));
		}

		///
		/// Create a longitude from the specified angle.
		///
		public Longitude(Angle a)
		{
			// A new Angle is made from a; later changes made through the new Longitude are not
			// written into the object a.
			angle = new Angle(a);
		}

		///
		/// Copy constructor
		///
		public Longitude(Longitude lon)
		{
			angle = new Angle(lon.AsAngle);
		}



		///
		/// Create a Longitude with default parameters.
		///
		public Longitude CreateDefault()
		{
			return new Longitude();
		}

		///
		/// Reset to a default value.
		public void SetToDefault()
		{
			angle = new Angle();
		}

		///
		/// Copy the value from the object argument to this object.
		///
		///\sa Clone
		public void Copy(Longitude t)
		{
			// Copy assigns a newly made Angle rather than t's own object, so later changes to t do
			// not show through this object.
			angle = new Angle(t.angle);
		}

		///
		/// Clone this object.
		///
		///\sa Copy
		public Longitude Clone()
		{
			return new Longitude(angle);
		}

		///
		/// Clone this object.
		///
		object ICloneable.Clone()
		{
			return Clone();
		}


		///
		///	Equality operator
		///
		public static bool operator==(Longitude one, Longitude two)
		{
			if (ReferenceEquals(one, null) || ReferenceEquals(two, null))
				return ReferenceEquals(one, two);
			return (Compare(one, two) == 0);
		}

		///
		/// Inequality operator
		///
		public static bool operator!=(Longitude one, Longitude two)
		{
			if (ReferenceEquals(one, null) || ReferenceEquals(two, null))
				return !ReferenceEquals(one, two);
			return !(Compare(one, two) == 0);
		}

		///
		/// Comparison <= operator
		///
		public static bool operator<=(Longitude one, Longitude two)
		{
			return (Compare(one, two) <= 0);
		}

		///
		/// Comparison < operator
		///
		public static bool operator<(Longitude one, Longitude two)
		{
			return (Compare(one, two) < 0);
		}

		///
		/// Comparison >= operator
		///
		public static bool operator>=(Longitude one, Longitude two)
		{
			return (Compare(one, two) >= 0);
		}

		///
		/// Comparison > operator
		///
		public static bool operator>(Longitude one, Longitude two)
		{
			return (Compare(one, two) > 0);
		}



	
		///
		/// Evaluate one <=> two
		///
		public static int Compare(Longitude one, Longitude two)
		{
			return Compare(one, two, 0);
		}

        ///
        /// Evaluate one <=> two 
        ///
        ///\param tol angular difference tolerance in arc-seconds
        ///
		public static int Compare(Longitude one, Longitude two, double tol)
		{
			return Angle.Compare(one.angle, two.angle);
		}


		///
		/// Unminus: unary negation operator.
		///
		/// The returned value is a new object.
		///
		public static Longitude operator-(Longitude one)
		{
			// Negation mirrors east and west, so 10° E becomes 10° W.
			return new Longitude(-one.angle);
		}
		
		///
		/// Binary plus: returns one + two
		///
		public static Longitude operator+(Longitude one, Angle two)
		{
			return new Longitude(one.angle + two);
		}

		///
		/// Binary minus: returns one - two
		///
		public static Longitude operator-(Longitude one, Angle two)
		{
			return new Longitude(one.angle-two);
		}

		///
		/// Separation between two longitudes.
		///
		public static Angle operator-(Longitude one, Longitude two)
		{
			// The result is a plain Angle, not a Longitude, because it is a separation between two
			// positions rather than a position.
			return new Angle(one.angle - two.angle);
		}

		///
		/// Get the sine of the longitude.
		///
		public double Sin
		{
			get { return angle.Sin; }
		}

		///
		/// Get the Cosine of the longitude.
		///
		public double Cos
		{
			get { return angle.Cos; }
		}


		///
		/// Return the Longitude as an [Angle] object.
		///
		public Angle AsAngle
		{ 
			// Each set and get makes a new Angle, so a caller's Angle object is not the instance
			// held in this field.
			set { angle = new Angle(value); }
			get { return new Angle(angle); }
		}

		///
		/// Return the Longitude as a [Radian] object.
		///
		public Radian AsRadian
		{
			get { return angle.AsRadian; }
			// This writes into the current angle object rather than replacing it.
			set { angle.AsRadian = value; }
		}

		///
		/// Return the Longitude as a [Degree] object.
		///
		public Degree AsDegree
		{
			set { angle.AsDegree = value; }
			get { return angle.AsDegree; }
		}



		///
		/// PrintMode flags that can be passed to [Longitude.Print].
		///
		public enum PrintMode
		{
			DMS,
			DM,
			D
		};





		//
		//	STRING METHODS
		//


		///
		/// Convert the Longitude to a string.
		///
		public string Print()
		{
			// With a precision of -1 and DMS mode, this output is also what WriteXml stores, so
			// XML text round-trips only to the precision Print produces.
			return Print(-1, PrintMode.DMS);
		}






		///
		/// Convert the Longitude to a string, in some mode,
		/// and with some precision (decimal places).
		///
		public string Print(int dp, PrintMode mode)
		{
			// Every mode prints the magnitude followed by 'E' or 'W'. The sign is carried by the
			// letter, never by a minus sign.
			switch (mode)
			{
				case PrintMode.DM:
					Degree.DM dm = angle.AsDegree.GetDM(dp);
					// The sign is taken from the DM split after rounding to dp places, not from
					// the raw angle.
					string ew1 = (dm.IsPositive) ? "E" : "W";

					// The degree field is printed at width 3 and the minute field at width 2,
					// leaving room for 180 and for 59.
					return string.Format("{0}° {1}' {2}",
							Number.IntPrint(dm.Degree, 3),
							Number.Print(dm.Minute, dp, 2),
							ew1);

				case PrintMode.D:
					double argDeg = angle.AsDegree.Value;
					// Zero counts as non-negative, so 0 prints with 'E'.
					bool nonNeg = (argDeg >= 0);
					if (!nonNeg)
						argDeg = -argDeg;
					string ew2 = (nonNeg) ? "E" : "W";

					return string.Format("{0}° {1}",
							Number.Print(argDeg, dp, 3),
							ew2);

				case PrintMode.DMS:
				default:
					Degree.DMS dms = angle.AsDegree.GetDMS(dp);
                    string ew3 = (dms.IsPositive) ? "E" : "W";

					return string.Format("{0}° {1}' {2}\" {3}",
							Number.IntPrint(dms.Degree, 3),
							Number.IntPrint(dms.Minute, 2),
							Number.Print(dms.Second, dp, 2),
							ew3);
			}
		}

		///
		/// Convert the Longitude to a string by invoking Print()
		///
		public override string ToString()
		{
			return Print();
		}

		///
		/// Convert the Longitude to a string using IFormattable.
		///
		public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			// A null or empty format gives the default DMS text.
			if ( string.IsNullOrEmpty(format) ) return ToString();

			PrintMode mode = PrintMode.DMS;
			int dp = -1;

			int len = format.Length;
			
			// The format is a case-insensitive prefix "D", "DM" or "DMS" followed by an optional
			// count of decimal places. For example, "dm3" gives DM with 3 places, "D1" gives D
			// with 1 place, and "DMS2" gives DMS with 2 places.
			if (Utility.ToUpper(format[0])=='D')
			{
				mode = PrintMode.D;

				if (len>1)
				{
					if (Utility.ToUpper(format[1])=='M')
					{
						mode = PrintMode.DM;

						if (len>2)
						{
							if (Utility.ToUpper(format[2])=='S')
							{
								mode = PrintMode.DMS;

								if (len>3)
								{
									// Digits that do not parse leave dp at -1 and raise no error.
									try 
									{
										 dp = int.Parse(format.Substring(3));
									} 
									catch (Exception) { }
								}
							}
							else
								try 
								{
									 dp = int.Parse(format.Substring(2));
								} 
								catch (Exception) { }
						}
					}
					else
					{
						try 
						{
							dp = int.Parse(format.Substring(1));
						} 
						catch (Exception) { }
					}
				}
			}
			else
			{
				try 
				{
					// A format that does not start with 'D' is read wholly as the decimal places
					// in DMS mode, so "4" gives DMS with 4 places.
					dp = int.Parse(format);
				} 
				catch (Exception) { }
			}

			return Print(dp, mode);
		}




			
		///
		/// Parse a longitude from a string and return a 
		/// bool success or failure indicator.
		///
		public static bool TryParse(string text, out Longitude result)
		{
			int pint = 0;
			double pfrac = 0.0;
			bool usedFraction = false;

			int deg  = 0;
			int min  = 0;
			double dsec = 0;
			bool pos = true;
			bool posFound = false;
			bool dropBack = false;

			StringParser sp = new StringParser(text);
			result = new Longitude();


			// A leading '+' or '-' is read first; when one is found, the later 'E'/'W' suffix is
			// never read, so text carrying both a sign and a hemisphere letter fails the
			// end-of-text check.
			if (!sp.GetSign(ref pos, ref posFound, '+', '-'))
				return false;

			sp.SkipWhiteSpace();

			// A fractional value here, such as "12.5", can only be whole degrees, so parsing falls
			// back to the degrees-only form.
			if ( !sp.GetValue(ref pint, ref pfrac, ref usedFraction) )
				return false;

			if (usedFraction)
				dropBack = true;

			sp.SkipCharacter("°");

			// When the text ends, or no digit follows the optional degree sign, the text holds
			// degrees only.
			if (sp.IsEOF || !sp.IsPeekDigit)
				dropBack = true;

			if (dropBack)
			{
				///degrees only
				if (!posFound && sp.IsGetValid())
					sp.GetSign(ref pos, ref posFound, 'E', 'W');

				sp.SkipWhiteSpace();
				// Anything left after the value and the optional letter makes the whole text
				// invalid.
				if (!sp.IsEOF)
					return false;

				double dangle = pint + pfrac ;
				// Only a sign or a 'W' found in the text negates the value; with neither, pos
				// stays true and the value is east.
				if (posFound && !pos)
					dangle = -dangle;

				// Longitude is limited to -180..180 degrees inclusive, so "181" is rejected.
				if (dangle < -180 || dangle > 180)
					return false;

				result.AsAngle = new Angle(new Degree(dangle)); 
				return true;
			}



			// Reaching here means the first value was an integer followed by more digits, so it is
			// taken as whole degrees.
			deg = pint;

			sp.SkipWhiteSpace();
			if ( !sp.GetValue(ref pint, ref pfrac, ref usedFraction) )
				return false;

			// A fractional second value, such as "12 30.5", is read as decimal arcminutes.
			if (usedFraction)
				dropBack = true;

			sp.SkipCharacter("'");

			if (sp.IsEOF || !sp.IsPeekDigit)
				dropBack = true;

			if (dropBack)
			{
				///degrees and arcminutes only
				if (!posFound && sp.IsGetValid())
					sp.GetSign(ref pos, ref posFound, 'E', 'W');

				sp.SkipWhiteSpace();
				if (!sp.IsEOF)
					return false;

				double dangle = pint + pfrac;
				// Arcminutes must lie in 0..60 inclusive.
				if (dangle < 0 || dangle > 60)
					return false;

				// This checks only the signed total. For example, 12° 30' gives 12 + 30/60 = 12.5,
				// and 179° 60' gives 180, which is the largest value accepted.
				double fracdegrees = deg + dangle*1/60;
				if (!pos)
					fracdegrees = -fracdegrees;
				if (fracdegrees < -180.0 || fracdegrees > 180)
					return false;

				// The value is built from its degree and minute parts rather than from
				// fracdegrees; the total was computed only for the range check.
				result.AsAngle = new Angle(new Degree(pos, deg, dangle)); 
				return true;
			}


			// Reaching here means the second value was a whole number followed by more digits, so
			// the value is taken as whole minutes.
			min = pint;
			if (min < 0 || min > 60)
				return false;
			
			sp.SkipWhiteSpace();
			if ( !sp.GetValue(ref pint, ref pfrac, ref usedFraction) )
				return false;

			// The closing '"' and the hemisphere letter are looked for only when no leading sign
			// was found.
			if (!posFound && sp.IsGetValid())
			{
				sp.SkipCharacter("\"");
				sp.GetSign(ref pos, ref posFound, 'E', 'W');
			}

            if (sp.IsGood)
                sp.SkipWhiteSpace();

			dsec = pint + pfrac;
			if (dsec < 0 || dsec > 60)
				return false;

			// Signed total for the range check. For example, 12° 30' 36" gives 12 + 0.5 + 0.01 =
			// 12.51 degrees.
			double dangleiarg = deg + min*1.0/60.0 + dsec*1.0/3600.0;
			if (!pos)
				dangleiarg = -dangleiarg;
			if (dangleiarg < -180.0 || dangleiarg > 180.0)
				return false;

			
			// Minutes plus seconds, counted in minutes, must not pass 60. For example, 60' 30"
			// gives 60.5 and is rejected, while 59' 60" gives exactly 60 and is accepted.
			double sdsec = min + dsec*1.0/60.0;
			if (sdsec < 0 || sdsec > 60)
				return false;


			result.AsAngle = new Angle(new Degree(pos, deg, min, dsec)); 
			return true;
		}









		///
		/// Parse a longitude from a string and return a Longitude.
        ///
        /// If the text is not a valid angle, return 0.
		///
		public static Longitude Parse(string text)
		{
			Longitude result;
			TryParse(text, out result);
			return result;
		}

		///
		/// Zero value Longitude
		///
		public static Longitude Zero
		{
			get { return new Longitude(); }
		}

		
		//
		//	IEditable
		//


		///
		/// Utility function to format an object for editing.
		///
		public virtual string Format(string format)
		{
			// formatProvider is passed as null; the output depends only on Number's formatting.
			return ToString(format,null);
		}
		

		///
		/// Parse this object from text in a specified format.
		///
        ///\return the Longitude or null.
		///
		public virtual object Parse(string format, string text)
		{
			Longitude lo;
			if (TryParse(text, out lo))
			{
				// This instance is updated in place and returned; on failure it is left unchanged
				// and null is returned.
				angle.AsRadian = lo.angle.AsRadian;
				return this;	
			}
			return null;
		}


		
		//
		//
		//	IXmlSerializable
		//
		//


		///
		/// Get the Xml Schema for this class.
		///
		public virtual System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

	
		///
		/// Read state information for an Xml Serializable class
		///
		///\param reader Xml source
		/// 
		public virtual void ReadXml(XmlReader reader)
		{
			// This consumes the whole element. Text that does not parse throws FormatException and
			// leaves the value unchanged.
			string ss = reader.ReadElementContentAsString();
			Longitude lo;
			if (!TryParse(ss, out lo))
				 throw new FormatException("Unable to decode Longitude");
			else
				angle.AsRadian = lo.angle.AsRadian;
		}


		///
		/// Write state information for an Xml Serializable class
		///
		///\param writer Xml destintation object.
		///
		public virtual void WriteXml(XmlWriter writer)
		{
			// The value is written as DMS text, not as a number, so ReadXml must parse it with
			// TryParse.
			writer.WriteValue(Print());
		}









		//
		//
		//	IFlattenable
		//
		//

		///
		/// Return the number of bytes required to encode this object into
		/// a byte buffer.
		///
		public int BytesRequired { get { return angle.BytesRequired; } }

		///
		/// Decode a byte buffer into this object.
		///
		public bool Decode(Bytes bytes)
		{
			Stream  st = new BytesReader(bytes);
			// The byte order must match Encode's writer, or the decoded angle will differ.
			OrderedBinaryReader br = new OrderedBinaryReader(st, ByteOrder.PC);
			return ReadFrom(br);
		}

		///
		/// Encode this object into a byte buffer.
		///
		///\return The encoded buffer.
		///
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// The buffer is sized up front from BytesRequired.
			bytes.Capacity = BytesRequired;
			Stream st = new BytesWriter(bytes);
			// The writer uses PC byte order, which must match the reader in Decode for a round
			// trip.
			OrderedBinaryWriter bw = new OrderedBinaryWriter(st, ByteOrder.PC);
			WriteTo(bw);
			return bytes;
		}


		///
		/// Restore this [Longitude] from a binary stream.
		///
		public bool ReadFrom(BinaryReader reader)
		{
			return angle.ReadFrom(reader);
		}

		///
		/// Save this [Longitude] to a binary stream.
		///
		public void WriteTo(BinaryWriter writer)
		{
			angle.WriteTo(writer);
		}
		#region IEquatable<Longitude> Members

        ///<summary>Equality comparison with other and object comparisons.</summary>
        public override bool Equals(Object obj)
        {
            var other = obj as Longitude;
            // Any non-Longitude, including null, is unequal.
            if(ReferenceEquals( other, null ))
                return false;

            return Compare( this, other ) == 0;
        }
        
        ///<summary>Hash code of the underlying angle.</summary>
        public override int GetHashCode()
        {
            // Equality and hashing both go through the single angle field.
            return angle.GetHashCode();
        }

        bool IEquatable<Longitude>.Equals(Longitude other)
        {
            return Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<Longitude> Members

        int IComparable<Longitude>.CompareTo(Longitude other)
        {
            return Compare(this, other);
        }

        #endregion


	}

    ///<summary>\copybrief IXMETRA::Coord::Longitude</summary>
    ///\copydoc IXMETRA::Coord::Longitude
    ///
    ///SLongitude is a value-type wrapper over an [SAngle].
    public struct SLongitude : 
        IRegularClass<SLongitude>, 
        ICloneable,
        IFormattable,
        IXmlSerializable,
        IEditable,
        IEquatable<SLongitude>, IComparable<SLongitude>,
        IFlattenable
    {
        /// <summary>
        /// This is the default struct value, which is returned by Zero and CreateDefault.
        /// </summary>
        private static SLongitude zeroLong = new SLongitude();

        private SAngle angle;

        ///
        /// Create a SLongitude with the specified components.
        ///
        /// \param deg the longitude degree
        /// \param min the longitude arcminute 0 <= min <= 60.0 
        /// \param ew the longitude character 'E' or 'W'
        /// 
        public SLongitude(int deg, double min, char ew)
        {
            bool isEast = ((ew == 'E') || (ew == 'e')) ? true : false;
            // Any character other than 'E' or 'e' is treated as west.
            angle = (SAngle)new Degree(isEast, deg, min);
        }

        ///
        /// Create a Longitude with the specified components.
        ///
        /// \param deg the longitude degree
        /// \param min the longitude arcminute 0 <= min <= 60
        /// \param ew the longitude character 'E' or 'W'
        ///
        public SLongitude(int deg, int min, double sec, char ew)
        {
            bool isEast = ((ew == 'E') || (ew == 'e')) ? true : false;
            angle = (SAngle)new Degree(isEast, deg, min, sec);
        }

        ///
        /// Create a longitude from the specified angle.
        ///
        public SLongitude(SAngle a)
        {
            // SAngle is a struct, so the value is copied into the field.
            angle = a;
        }

        ///
        /// Copy constructor.
        ///
        public SLongitude(SLongitude lon)
        {
            angle = lon.angle;
        }



        ///
        /// Create a longitude from a number of degrees.
        ///
        public static SLongitude FromDegrees(double degrees)
        {
            return new SLongitude(new SAngle(new Degree(degrees)));
        }

        ///
        /// Create a zero-angle SLongitude
        ///
        public SLongitude CreateDefault()
        {
            return Zero;
        }

        ///
        /// Reset to a default value.
        ///
        public void SetToDefault()
        {
            angle = SAngle.Zero;
        }

        ///
        /// Copy the value from the object argument to this object.
        ///
        ///\sa Clone
        public void Copy(SLongitude t)
        {
            angle = t.angle;
        }

        ///
        /// Clone this object.
        ///
        ///\sa Copy
        public SLongitude Clone()
        {
            return new SLongitude(this);
        }

        ///
        /// Clone this object.
        ///
        object ICloneable.Clone()
        {
            return Clone();
        }


        ///
        ///	Equality operator
        ///
        public static bool operator ==(SLongitude one, SLongitude two)
        {
            return (Compare(one, two) == 0);
        }

        ///
        /// Inequality operator
        ///
        public static bool operator !=(SLongitude one, SLongitude two)
        {
            return !(Compare(one, two) == 0);
        }

        ///
        /// Comparison <= operator
        ///
        public static bool operator <=(SLongitude one, SLongitude two)
        {
            return (Compare(one, two) <= 0);
        }

        ///
        /// Comparison < operator
        ///
        public static bool operator <(SLongitude one, SLongitude two)
        {
            return (Compare(one, two) < 0);
        }

        ///
        /// Comparison >= operator
        ///
        public static bool operator >=(SLongitude one, SLongitude two)
        {
            return (Compare(one, two) >= 0);
        }

        ///
        /// Comparison > operator
        ///
        public static bool operator >(SLongitude one, SLongitude two)
        {
            return (Compare(one, two) > 0);
        }


        ///
        /// Evaluate one <=> two
        ///
        public static int Compare(SLongitude one, SLongitude two)
        {
            return Compare(one, two, 0);
        }

        ///
        /// Evaluate one <=> two 
        ///
        ///\param tol angular difference tolerance in arc-seconds
        ///
        public static int Compare(SLongitude one, SLongitude two, double tol)
        {
            return SAngle.Compare(one.angle, two.angle);
        }


        ///
        /// Unminus: unary negation operator.
        ///
        /// The returned value is a new object.
        ///
        public static SLongitude operator -(SLongitude one)
        {
            return new SLongitude(-one.angle);
        }

        ///
        /// Binary plus: returns one + two
        ///
        public static SLongitude operator +(SLongitude one, SAngle two)
        {
            return new SLongitude(one.angle + two);
        }

        ///
        /// Binary minus: returns one - two
        ///
        public static SLongitude operator -(SLongitude one, SAngle two)
        {
            return new SLongitude(one.angle - two);
        }

        ///
        /// Separation between two longitudes.
        ///
        public static SAngle operator -(SLongitude one, SLongitude two)
        {
            return new SAngle(one.angle - two.angle);
        }

        ///
        /// Get the sine of the longitude.
        ///
        public double Sin
        {
            get { return angle.Sin; }
        }

        ///
        /// Get the Cosine of the longitude.
        ///
        public double Cos
        {
            get { return angle.Cos; }
        }


        ///
        /// Return the Longitude as an [Angle] object.
        ///
        public Angle AsAngle
        {
            set { angle = (SAngle)value; }
            get { return (Angle)angle; }
        }

        ///
        /// Return the Longitude as a [Radian] object.
        ///
        public Radian AsRadian
        {
            get { return angle.AsRadian; }
            set { angle.AsRadian = value; }
        }

        ///
        /// Return the Longitude as a [Degree] object.
        ///
        public Degree AsDegree
        {
            set { angle.AsDegree = value; }
            get { return angle.AsDegree; }
        }



        ///
        /// PrintMode flags that can be passed to [Longitude.Print].
        ///
        public enum PrintMode
        {
            DMS,
            DM,
            D
        };


        //
        //	STRING METHODS
        //


        ///
        /// Convert the Longitude to a string.
        ///
        public string Print()
        {
            return Print(-1, PrintMode.DMS);
        }



        ///
        /// Convert the Longitude to a string, in some mode,
        /// and with some precision (decimal places).
        ///
        public string Print(int dp, PrintMode mode)
        {
            switch (mode)
            {
                case PrintMode.DM:
                    Degree.DM dm = angle.AsDegree.GetDM(dp);
                    string ew1 = (dm.IsPositive) ? "E" : "W";

                    return string.Format("{0}° {1}' {2}",
                            Number.IntPrint(dm.Degree, 3),
                            Number.Print(dm.Minute, dp, 2),
                            ew1);

                case PrintMode.D:
                    double argDeg = angle.AsDegree.Value;
                    bool nonNeg = (argDeg >= 0);
                    if (!nonNeg)
                        argDeg = -argDeg;
                    string ew2 = (nonNeg) ? "E" : "W";

                    return string.Format("{0}° {1}",
                            Number.Print(argDeg, dp, 3),
                            ew2);

                case PrintMode.DMS:
                default:
                    Degree.DMS dms = angle.AsDegree.GetDMS(dp);
                    string ew3 = (dms.IsPositive) ? "E" : "W";

                    return string.Format("{0}° {1}' {2}\" {3}",
                            Number.IntPrint(dms.Degree, 3),
                            Number.IntPrint(dms.Minute, 2),
                            Number.Print(dms.Second, dp, 2),
                            ew3);
            }
        }

        ///
        /// Convert the Longitude to a string by invoking Print()
        ///
        public override string ToString()
        {
            return Print();
        }

        ///
        /// Convert the Longitude to a string using IFormattable.
        ///
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) return ToString();

            PrintMode mode = PrintMode.DMS;
            int dp = -1;

            int len = format.Length;

            if (Utility.ToUpper(format[0]) == 'D')
            {
                mode = PrintMode.D;

                if (len > 1)
                {
                    if (Utility.ToUpper(format[1]) == 'M')
                    {
                        mode = PrintMode.DM;

                        if (len > 2)
                        {
                            if (Utility.ToUpper(format[2]) == 'S')
                            {
                                mode = PrintMode.DMS;

                                if (len > 3)
                                {
                                    try
                                    {
                                        dp = int.Parse(format.Substring(3));
                                    }
                                    catch (Exception) { }
                                }
                            }
                            else
                                try
                                {
                                    dp = int.Parse(format.Substring(2));
                                }
                                catch (Exception) { }
                        }
                    }
                    else
                    {
                        try
                        {
                            dp = int.Parse(format.Substring(1));
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
            {
                try
                {
                    dp = int.Parse(format);
                }
                catch (Exception) { }
            }

            return Print(dp, mode);
        }





        ///
        /// Parse a longitude from a string and return a 
        /// bool success or failure indicator.
        ///
        public static bool TryParse(string text, out SLongitude result)
        {
            int pint = 0;
            double pfrac = 0.0;
            bool usedFraction = false;

            int deg = 0;
            int min = 0;
            double dsec = 0;
            bool pos = true;
            bool posFound = false;
            bool dropBack = false;

            StringParser sp = new StringParser(text);
            result = new SLongitude();


            // The parse steps match Longitude.TryParse: a leading sign, then degrees, optional
            // arcminutes, and optional arcseconds.
            if (!sp.GetSign(ref pos, ref posFound, '+', '-'))
                return false;

            sp.SkipWhiteSpace();

            if (!sp.GetValue(ref pint, ref pfrac, ref usedFraction))
                return false;

            if (usedFraction)
                dropBack = true;

            sp.SkipCharacter("°");

            if (sp.IsEOF || !sp.IsPeekDigit)
                dropBack = true;

            if (dropBack)
            {
                /// degrees only
                if (!posFound && sp.IsGetValid())
                    sp.GetSign(ref pos, ref posFound, 'E', 'W');

                sp.SkipWhiteSpace();
                if (!sp.IsEOF)
                    return false;

                double dangle = pint + pfrac;
                // Only a sign or a 'W' found in the text negates the value; otherwise it is east.
                if (posFound && !pos)
                    dangle = -dangle;

                result.angle = SAngle.FromDegrees(dangle);
                return true;
            }



            deg = pint;

            sp.SkipWhiteSpace();
            if (!sp.GetValue(ref pint, ref pfrac, ref usedFraction))
                return false;

            if (usedFraction)
                dropBack = true;

            sp.SkipCharacter("'");

            if (sp.IsEOF || !sp.IsPeekDigit)
                dropBack = true;

            if (dropBack)
            {
                /// degrees and arcminutes only
                if (!posFound && sp.IsGetValid())
                    sp.GetSign(ref pos, ref posFound, 'E', 'W');

                sp.SkipWhiteSpace();
                if (!sp.IsEOF)
                    return false;

                double dangle = pint + pfrac;

                result.angle = (SAngle)new Degree(pos, deg, dangle);
                return true;
            }


            min = pint;

            sp.SkipWhiteSpace();
            if (!sp.GetValue(ref pint, ref pfrac, ref usedFraction))
                return false;

            // The closing '"' and the hemisphere letter are read only when no leading sign was
            // found.
            if (!posFound && sp.IsGetValid())
            {
                sp.SkipCharacter("\"");
                sp.GetSign(ref pos, ref posFound, 'E', 'W');
            }

            sp.SkipWhiteSpace();
            // Any text left after the seconds and the letter makes the parse fail.
            if (!sp.IsEOF)
                return false;

            dsec = pint + pfrac;

            result.angle = (SAngle)new Degree(pos, deg, min, dsec);
            return true;
        }



        ///
        /// Parse a longitude from a string and return a Longitude.
        ///
        /// If the text is not a valid angle, return 0.
        ///
        public static SLongitude Parse(string text)
        {
            SLongitude result;
            TryParse(text, out result);
            return result;
        }

        ///
        /// Zero value Longitude
        ///
        public static SLongitude Zero
        {
            get { return zeroLong; }
        }


        //
        //	IEditable
        //


        ///
        /// Utility function to format an object for editing.
        ///
        public string Format(string format)
        {
            return ToString(format, null);
        }


        ///
        /// Parse this object from text in a specified format.
        ///
        ///\return the Longitude or null.
        ///
        public object Parse(string format, string text)
        {
            SLongitude lo;
            if (TryParse(text, out lo))
            {
                angle = lo.angle;
                // Because this is a struct, the caller receives a boxed copy taken after the
                // update.
                return this;
            }
            return null;
        }



        //
        //
        //	IXmlSerializable
        //
        //


        ///
        /// Get the Xml Schema for this class.
        ///
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }


        ///
        /// Read state information for an Xml Serializable class
        ///
        ///\param reader Xml source
        /// 
        public void ReadXml(XmlReader reader)
        {
            // Text that does not parse throws FormatException and leaves the value unchanged.
            string ss = reader.ReadElementContentAsString();
            SLongitude lo;
            if (!TryParse(ss, out lo))
                throw new FormatException("Unable to decode Longitude");
            else
                angle = lo.angle;
        }


        ///
        /// Write state information for an Xml Serializable class
        ///
        ///\param writer Xml destintation object.
        ///
        public void WriteXml(XmlWriter writer)
        {
            // The value is written as DMS text, which ReadXml parses back.
            writer.WriteValue(Print());
        }









        //
        //
        //	IFlattenable
        //
        //

        ///
        /// Return the number of bytes required to encode this object into
        /// a byte buffer.
        ///
        public int BytesRequired { get { return angle.BytesRequired; } }

        ///
        /// Decode a byte buffer into this object.
        ///
        public bool Decode(Bytes bytes)
        {
            Stream st = new BytesReader(bytes);
            OrderedBinaryReader br = new OrderedBinaryReader(st, ByteOrder.PC);
            return ReadFrom(br);
        }

        ///
        /// Encode this object into a byte buffer.
        ///
        ///\return The encoded buffer.
        ///
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream st = new BytesWriter(bytes);
            // The writer uses PC byte order, which must match the reader in Decode.
            OrderedBinaryWriter bw = new OrderedBinaryWriter(st, ByteOrder.PC);
            WriteTo(bw);
            return bytes;
        }



        ///
        /// Restore this [Longitude] from a binary stream.
        ///
        public bool ReadFrom(BinaryReader reader)
        {
            return angle.ReadFrom(reader);
        }

        ///
        /// Save this [Longitude] to a binary stream.
        ///
        public void WriteTo(BinaryWriter writer)
        {
            angle.WriteTo(writer);
        }
        #region IEquatable<Longitude> Members

        ///<summary>Equality comparison with other and object comparisons.</summary>
        public override bool Equals(object obj)
        {
            // Anything that is not an SLongitude, including null, is unequal.
            if(!(obj is SLongitude))
                return false;
            SLongitude other = (SLongitude)obj;
            if(ReferenceEquals( null, other ))
                return false;
                
            return Compare( this, other ) == 0;
        }
        
        ///<summary>Hash code of the underlying angle.</summary>
        public override int GetHashCode()
        {
            return angle.GetHashCode();
        }

        bool IEquatable<SLongitude>.Equals(SLongitude other)
        {
            return Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<Longitude> Members

        int IComparable<SLongitude>.CompareTo(SLongitude other)
        {
            return Compare(this, other);
        }

        #endregion
    }
}
