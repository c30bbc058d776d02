namespace IXMETRA {
	/// <summary>
	/// This class encapsulates the developers working on this project.
	/// </summary>
	public class Developer {
		/// <summary>
		/// This field records the developer responsible for clocks and
		/// their remarks as well as most of the threading system.
		/// </summary>
		static public Developer Stan = new Developer(1, "Avery");
		/// <summary>
		/// This field records the developer responsible for the whole
		/// Path object hierarchy and strings.
		/// </summary>
		static public Developer Sean = new Developer(2, "Jordan");
		/// <summary>
		/// This field records the tools developer who created the clock
		/// database exchange format.
		/// </summary>
		static public Developer Chris = new Developer(3, "Casey");
		/// <summary>
		/// This field records the developer who contributed to the
		/// QuickFile object.
		/// </summary>
		static public Developer Bob = new Developer(4, "Riley");
		/// <summary>
		/// This field records the developer who has supplied some Graph ideas.
		/// </summary>
		static public Developer GMan = new Developer(5, "Morgan");

		/// <summary>
		/// This field records the unique identifier for this developer.
		/// </summary>
		private int ident;
		/// <summary>
		/// This field is the records the name of the developer.
		/// </summary>
		private string name;

		/// <summary>
		/// This constructor sets up the identifier and name of this
		/// developer.
		/// </summary>
		public Developer(int _ident, string _name) {
			// Equality and hashing use only ident, so two developers with the same ident but
			// different names are equal.
			ident = _ident;
			name = _name;
		}

		/// <summary>
		/// This operator func compares two developers for their equivalence
		/// returning true if they are the same.
		/// </summary>
		static public bool operator ==(Developer developer1, Developer developer2) {
			// Two null operands are equal; a single null operand is not.
			if (object.ReferenceEquals(developer1, null)) { return object.ReferenceEquals(developer2, null); }
			return developer1.IsTheSame(developer2);
		}
		/// <summary>
		/// This operator func compares two developers for their not equivalence
		/// returning true if they are not the same.
		/// </summary>
		static public bool operator !=(Developer developer1, Developer developer2) {
			return !(developer1 == developer2);
		}
		/// <summary>
		/// This method overloads the equal method to see if the developer is
		/// the same as this one.
		/// </summary>
		public override bool Equals(object obj) {
			Developer other = obj as Developer;
			if (object.ReferenceEquals(other, null)) { return false; }
			return this.IsTheSame(other);
		}
		/// <summary>
		/// This method returns the hash code of this object.
		/// </summary>
		public override int GetHashCode() {
			return ident;
		}
		/// <summary>
		/// This method returns the name of this developer as a string.
		/// </summary>
		public override string ToString() {
			return name;
		}
		/// <summary>
		/// This method compares the given developer to this one to see if it
		/// has a duplicate identifier.
		/// </summary>
		public bool IsTheSame(Developer developer) {
			if (object.ReferenceEquals(developer, null)) { return false; }
			return ident == developer.ident;
		}

		/// <summary>
		/// This method returns the identifier of this developer.
		/// It is used internally by the ID generator to overlay
		/// a date with this developers identifier.
		/// </summary>
		public int GetIdent() {
			return ident;
		}
		/// <summary>
		/// This method returns the name of this developer.
		/// </summary>
		public string GetName() {
			return name;
		}

		/// <summary>
		/// This method takes the given date and the current version 
		/// day to create a unique identifier.  It computes a days 
		/// offset from a base date and combines it with this 
		/// developers identifier and the given version day into a 
		/// four byte integer.  The developer is the highest byte, the
		/// day offset takes the middle two bytes and the version day
		/// is the lowest byte, so the identifier may be reversed by
		/// factoring out the fields.
		/// </summary>
		public int GenerateID(Date when, int today) {
			// The day count comes from the Date subtraction operator. It is split into base-256
			// digits so it fills two bytes.
			int daySince = when - Date.Acclaimed;
			int centDay = daySince / 256;
			int daySlice = daySince % 256;
			// Layout is developer, high day byte, low day byte, today. With ident 1, 300 days and
			// today 7: centDay 1, daySlice 44, giving 0x01012C07. Fields only reverse cleanly when
			// each part is 0 to 255 and the day count is not negative.
			int IDvalue = (((ident * 256) + centDay) * 256 + daySlice) * 256 + today;
			return IDvalue;
		}
		/// <summary>
		/// This method generates an ID like the GenerateID method,
		/// but without an object.
		/// </summary>
		static public int GenerateID(Developer who, Date date, int today) {
			return who.GenerateID(date, today);
		}

	}
}
