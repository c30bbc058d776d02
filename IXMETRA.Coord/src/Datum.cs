namespace IXMETRA.Coord
{
	using System;

	/// <summary>
	/// Combines a name and Spheroid to define a datum
	/// </summary>
	public class Datum
	{
		/// <summary>
		/// The name of this datum (e.g. WGS84)
		/// </summary>
		public string Name;
		
		/// <summary>
		/// The Spheroid on which this datum is created
		/// </summary>
		public Spheroid Spheroid;
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public Datum()
		{
			// Name stays null here for a default-constructed Datum.
			this.Spheroid = IXMETRA.Coord.Spheroid.International1924;
		}

		/// <summary>
		/// New Datum with parameters
		/// </summary>
		/// <param name="_name">Well-known name of the datum</param>
		/// <param name="_spheroid">Spheroid mathematical model of Earth</param>
		public Datum(string _name, Spheroid _spheroid)
		{
			Name = _name;
			this.Spheroid = _spheroid;
		}



		/// <summary>
		/// Yes if datum1 and datum2 are the same
		/// </summary>
		/// <param name="datum1">First Datum</param>
		/// <param name="datum2">Second Datum</param>
		/// <returns>True if the same</returns>
		public static bool operator == (Datum datum1, Datum datum2)
		{
			// Null-safe: two nulls compare equal and one null compares unequal.
			if (Object.ReferenceEquals(datum1, null)) { return Object.ReferenceEquals(datum2, null); }
			if (Object.ReferenceEquals(datum2, null)) { return false; }
			return datum1.IsTheSameAs(datum2);
		}
		
		/// <summary>
		/// Yes if datum1 and datum2 are different
		/// </summary>
		/// <param name="datum1">First Datum</param>
		/// <param name="datum2">Second Datum</param>
		/// <returns>True if different</returns>
		public static bool operator != (Datum datum1, Datum datum2)
		{
			return !(datum1 == datum2);
		}

		/// <summary>
		/// For standard Equals
		/// </summary>
		/// <returns>True if the same</returns>
		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(obj, this)) { return true; }
			Datum other = obj as Datum;
			if (Object.ReferenceEquals(null, other)) { return false; }
			// String.Compare treats two null names as equal and compares case-sensitively.
			if (String.Compare(other.Name, this.Name) != 0) { return false; }
			// This relies on the Spheroid's Equals, while IsTheSameAs uses the Spheroid !=
			// operator; the two must agree for Equals and == to match.
			if (!other.Spheroid.Equals(this.Spheroid)) { return false; }
			return true;
		}
		
		/// <summary>
		/// Hash code consistent with Equals, for use in HashSets
		/// </summary>
		/// <returns>Hash code for this object</returns>
		public override int GetHashCode()
		{
			// Spheroid must be non-null, or this throws; a null Name hashes as 0.
			return (this.Name == null ? 0 : this.Name.GetHashCode()) ^ this.Spheroid.GetHashCode();
		}
		
		/// <summary>
		/// Yes if this Datum is equivalent to datum
		/// </summary>
		/// <param name="datum">The other datum to test</param>
		/// <returns>True if the same</returns>
		public bool IsTheSameAs(Datum datum)
		{
			if (this.Name != datum.Name) { return false; }
			if (this.Spheroid != datum.Spheroid) { return false; }
			return true;
		}



		/// <summary>
		/// These are mutable public static fields, so reassigning one changes it for every user.
		/// </summary>
		public static Datum WGS84 = new Datum("WGS84", Spheroid.WGS84);
		public static Datum OSGB36 = new Datum("OSGB36", Spheroid.Airy1830);
		public static Datum ED50 = new Datum("ED50", Spheroid.International1924);


		/// <summary>
		/// Represents a transformation between datums defined on different Spheroids
		/// </summary>
		public abstract class Transform
		{
			/// <summary>
			/// The datum transformed from
			/// </summary>
			public Datum FromDatum;

			/// <summary>
			/// The datum transformed to
			/// </summary>
			public Datum ToDatum;
			
			public abstract Datum.Transform Clone();

			public Transform()
			{
			}

			public Transform(Datum _from, Datum _to)
			{
				FromDatum = _from;
				ToDatum = _to;
			}

			/// <summary>
			/// Geographic positions are converted through ECEF: the input is read on the source
			/// spheroid and the result written on the target spheroid, so a subclass only has to
			/// implement the ECEF shift.
			/// </summary>
			public virtual bool ForwardGeog(Geog from, Geog to)
			{
				// Returns false before FromSpheroid or ToSpheroid could dereference a null datum.
				if (!IsValid) { return false; }
				ECEF ecefFrom = new ECEF();
				ECEF ecefTo = new ECEF();
				this.FromSpheroid.GeogToECEF(from, ecefFrom);
				if (!ForwardECEF(ecefFrom, ecefTo))
				{
					return false;
				}
				this.ToSpheroid.ECEFToGeog(ecefTo, to);
				return true;
			}

			/// <summary>
			/// Convert from ToDatum back to FromDatum
			/// </summary>
			/// <param name="to">Geographic position in ToDatum</param>
			/// <param name="from">Geographic position in FromDatum</param>
			/// <returns>True for success</returns>
			public virtual bool ReverseGeog(Geog to, Geog from)
			{
				// Mirrors ForwardGeog: the input is read on ToSpheroid and the output written on
				// FromSpheroid.
				if (!IsValid) { return false; }
				ECEF ecefFrom = new ECEF();
				ECEF ecefTo = new ECEF();
				this.ToSpheroid.GeogToECEF(to, ecefTo);
				if (!ReverseECEF(ecefTo, ecefFrom))
				{
					return false;
				}
				this.FromSpheroid.ECEFToGeog(ecefFrom, from);
				return true;
			}

			public abstract bool ForwardECEF(ECEF from, ECEF to);

			public abstract bool ReverseECEF(ECEF to, ECEF from);

			public bool IsValid
			{
				get { return FromDatum != null && ToDatum != null; }
			}

			public Spheroid FromSpheroid
			{
				get { return FromDatum.Spheroid; }
			}

			public Spheroid ToSpheroid
			{
				get { return ToDatum.Spheroid; }
			}
		}
	}

}
