namespace IXMETRA {

	/// <summary>
	/// This class defines an umbrella mapping for all clock objects
	/// by 4 level identification labels.  This class, in contrast to the Key
	/// class, is a given mapping of objects, or in other words, a specific set
	/// of identifiers that will uniquely map to some form of a clock object.
	/// <example>
	/// The Index{49.12.5.9} indexes actor 49, desk 12, folder 5 and 
	/// clock field 9.
	/// </example>
	/// </summary>
	public class Index {

		/// <summary>
		/// This field specifies the allocation block size when the search
		/// dimension size is changed in units of BlockSize ident's.
		/// </summary>
		static public int BlockSize = 5;

		/// <summary>
		/// This field specifies the Null or empty Index that is useful for 
		/// comparisons and what not.
		/// </summary>
		static public Index Null = new Index();

		/// <summary>
		/// This field specifies the array that contains the number of identifiers
		/// used in trying to find our specific clock.
		/// </summary>
		private int[] ident;
		/// <summary>
		/// This field records the number of identifiers in the identification 
		/// search.
		/// </summary>
		private int length;

		/// <summary>
		/// This is the default create constructor for the Index class
		/// that clears out the length of our data to zero.
		/// </summary>
		public Index() {
			// A null array marks the Null state that IsNull reports. SetLength also returns to
			// null when the length shrinks to zero.
			ident = null;
			length = 0;
		}

		/// <summary>
		/// This constructor creates an index of 1 identifier.
		/// </summary>
		public Index(int one) {
			ident = null;
			length = 0;
			Set(one);
		}

		/// <summary>
		/// This constructor creates an index of 2 identifiers.
		/// </summary>
		public Index(int one, int two) {
			ident = null;
			length = 0;
			Set(one, two);
		}

		/// <summary>
		/// This constructor creates an index of 3 identifiers.
		/// </summary>
		public Index(int one, int two, int three) {
			ident = null;
			length = 0;
			Set(one, two, three);
		}

		/// <summary>
		/// This constructor creates an index of 4 identifiers.
		/// </summary>
		public Index(int one, int two, int three, int four) {
			ident = null;
			length = 0;
			Set(one, two, three, four);
		}

		/// <summary>
		/// This constructor creates an index of 5 identifiers.
		/// </summary>
		public Index(int one, int two, int three, int four, int five) {
			ident = null;
			length = 0;
			Set(one, two, three, four, five);
		}

		/// <summary>
		/// This constructor creates an index of 6 identifiers.
		/// </summary>
		public Index(int one, int two, int three, int four, int five, int six) {
			ident = null;
			length = 0;
			Set(one, two, three, four, five, six);
		}

		/// <summary>
		/// This constructor creates a copy of the given Index class(key).
		/// </summary>
		public Index(Index index) {
			ident = null;
			length = 0;
			Copy(index);
		}

		/// <summary>
		/// This property will return a boolean value stating if our data has
		/// been set/initialized.
		/// </summary>
		public bool IsNull {
			get { return ident == null; }
		}
		/// <summary>
		/// This operator function sees if an Index class 1 is equal to an
		/// Index class 2.
		/// </summary>
		static public bool operator ==(Index index1, Index index2) {
			// Two null references are equal and a null reference never equals an Index.
			// Comparing against Index.Null is safe.
			if (object.ReferenceEquals(index1, null)) { return object.ReferenceEquals(index2, null); }
			return index1.IsTheSame(index2);
		}
		/// <summary>
		/// This operator function sees if an Index class 1 is not equal to an
		/// Index class 2.
		/// </summary>
		static public bool operator !=(Index index1, Index index2) {
			return !(index1 == index2);
		}
		/// <summary>
		/// This less than or equals function compares two Index classes.
		/// </summary>
		static public bool operator <=(Index index1, Index index2) {
			// Compare also dereferences its argument, so none of the ordering operators accept
			// null on either side.
			int result = index1.Compare(index2);
			return (result <= 0);
		}
		/// <summary>
		/// This less than function compares two Index classes.
		/// </summary>
		static public bool operator <(Index index1, Index index2) {
			int result = index1.Compare(index2);
			return (result < 0);
		}
		/// <summary>
		/// This greater than or equals function compares two Index classes.
		/// </summary>
		static public bool operator >=(Index index1, Index index2) {
			int result = index1.Compare(index2);
			return (result >= 0);
		}
		/// <summary>
		/// This greater than function compares two Index classes.
		/// </summary>
		static public bool operator >(Index index1, Index index2) {
			int result = index1.Compare(index2);
			return (result > 0);
		}
		/// <summary>
		/// This add operator function returns a copy of the index with the
		/// given integer identifier appended.
		/// </summary>
		static public Index operator + (Index index, int ident) {
			// The left operand is copied first, so the + operators never modify their inputs.
			Index copy = new Index(index);
			copy.Add(ident);
			return copy;
		}
		/// <summary>
		/// This add operator function adds an Index to our index class.
		/// </summary>
		static public Index operator +(Index index1, Index index2) {
			Index copy = new Index(index1);
			copy.Add(index2);
			return copy;
		}

		/// <summary>
		/// This method compares the given object with this object to see if
		/// they are equal.
		/// </summary>
		public override bool Equals(object obj) {
			Index other = obj as Index;
			return this.IsTheSame(other);
		}
		/// <summary>
		/// This method returns a hash code for this object (when used in
		/// a dictionary as a key).
		/// </summary>
		public override int GetHashCode() {
			// The sum ignores order, so {1.2} and {2.1} share a hash code. That is allowed because
			// Equals still tells them apart.
			int hashCode = 0;
			for (int i = 0; i < length; i++) {
				hashCode += ident[i];
			}
			return hashCode;
		}
		/// <summary>
		/// This method copies the given index (key) into our Index class.
		/// </summary>
		public void Copy(Index index) {
			// SetLength without transfer may reallocate and drop the old values, which is fine
			// because every position is overwritten next.
			SetLength(index.length, false);
			for (int i = 0; i < length; i++) {
				ident[i] = index.ident[i];
			}
		}
		/// <summary>
		/// This method sees if the given Index class has identical data
		/// to this class.
		/// </summary>
		public bool IsTheSame(Index index) {
			// Only the length and the first length values are compared. Spare slots past the
			// length in the block array never affect equality.
			if (object.ReferenceEquals(index, null)) { return false; }
			if (this.length != index.length) { return false; }
			for (int i = 0; i < this.length; i++) {
				if (this.ident[i] != index.ident[i])
					return false;
			}
			return true;
		}
		/// <summary>
		/// This method comparers the given index to this index to see which
		/// one has a greater index point distance starting at the most
		/// significant byte.
		/// </summary>
		public int Compare(Index index) {
			// Order is lexicographic: the first differing ident decides, and a strict prefix sorts
			// first, e.g. {1.2} < {1.2.0}.
			int otherLength = index.length;
			for (int i = 0; i < length; i++) {
				if (i >= otherLength) {
					return 1;
				} else {
					// The raw difference is returned, which can overflow for values of opposite
					// sign far apart, so callers should use only its sign.
					int diff = ident[i] - index.ident[i];
					if (diff != 0) {
						return diff;
					}
				}
			}
			if (otherLength != length) {
				return -1;
			}
			return 0;
		}
		/// <summary>
		/// This method compares this index with the given one and returns the
		/// extent of their commonality.
		/// </summary>
		public int CommonWidth(Index index) {
			int min = (length < index.length) ? length : index.length;
			for (int i = 0; i < min; i++) {
				if (ident[i] != index.ident[i]) {
					return i;
				}
			}
			return min;
		}
		/// <summary>
		/// This method resets the length of this index to zero.
		/// </summary>
		public void Reset() {
			SetLength(0, false);
		}
		/// <summary>
		/// This method sets the given integer as the only identifier if this
		/// index function.
		/// </summary>
		public void Set(int one) {
			SetLength(1, false);
			ident[0] = one;
		}
		/// <summary>
		/// This method sets both given integers in the specific index order
		/// as identifiers for this index function.
		/// </summary>
		public void Set(int one, int two) {
			SetLength(2, false);
			ident[0] = one;
			ident[1] = two;
		}
		/// <summary>
		/// This method sets all three class integers in the specific index
		/// as identifiers for this index function.
		/// </summary>
		public void Set(int one, int two, int three) {
			SetLength(3, false);
			ident[0] = one;
			ident[1] = two;
			ident[2] = three;
		}
		/// <summary>
		/// This method sets all four given integers, in the specific index order,
		/// as identifiers for this index function.
		/// </summary>
		public void Set(int one, int two, int three, int four) {
			SetLength(4, false);
			ident[0] = one;
			ident[1] = two;
			ident[2] = three;
			ident[3] = four;
		}
		/// <summary>
		/// This method sets all five given integers, in the specific index order,
		/// as identifiers for this index function.
		/// </summary>
		public void Set(int one, int two, int three, int four, int five) {
			SetLength(5, false);
			ident[0] = one;
			ident[1] = two;
			ident[2] = three;
			ident[3] = four;
			ident[4] = five;
		}
		/// <summary>
		/// This method sets all six given integers in the specific index order
		/// as identifiers for this index function.
		/// </summary>
		public void Set(int one, int two, int three, int four, int five, int six) {
			SetLength(6, false);
			ident[0] = one;
			ident[1] = two;
			ident[2] = three;
			ident[3] = four;
			ident[4] = five;
			ident[5] = six;
		}
		/// <summary>
		/// This method adds the given integer identifier to our index class.
		/// </summary>
		public void Add(int _ident) {
			// Transfer keeps the existing values when growing crosses a block boundary; the new
			// last slot is then filled.
			SetLength(length + 1, true);
			ident[length - 1] = _ident;
		}
		/// <summary>
		/// This method inserts the given integer in the first position of our
		/// index class, shifting everything else back.
		/// </summary>
		public void Insert(int _ident) {
			// A shift of 1 moves the existing values up one slot, which frees position 0.
			SetLength(length + 1, true, 1);
			ident[0] = _ident;
		}
		/// <summary>
		/// This method adds the given Index(key) to our Index class.
		/// </summary>
		public void Add(Index index) {
			if (index.IsEmpty) { return; }
			// Copying into an empty index avoids the shift logic and handles a null array.
			if (IsEmpty) { this.Copy(index); return; }
			int lastLength = length;
			SetLength(length + index.length, true, 0);
			for (int i = 0; i < index.length; i++) {
				ident[lastLength + i] = index.ident[i];
			}
		}
		/// <summary>
		/// This method inserts the given Index(key) to the first position of our
		/// Index class, shifting everything else back.
		/// </summary>
		public void Insert(Index index) {
			if (index.IsEmpty) { return; }
			if (IsEmpty) { this.Copy(index); return; }
			// The shift equals the inserted length, so the old values move up past the front block
			// being filled.
			SetLength(index.length + length, true, index.length);
			for (int i = 0; i < index.length; i++) {
				ident[i] = index.ident[i];
			}
		}
		/// <summary>
		/// This method sets the value of the specific index with the newly
		/// given value.
		/// </summary>
		public void SetIndex(int index, int value) {
			// No bounds check against length: a position inside the spare capacity of the block is
			// written without error and without changing Length.
			ident[index] = value;
		}
		/// <summary>
		/// This method gets and returns the front index point for the specified
		/// width in the Index given.
		/// </summary>
		public bool GetFront(int width, Index index) {
			bool result = true;
			// A width beyond the length is clamped. The copy still happens, but false reports that
			// the request was cut short.
			if (width > length) {
				width = length;
				result = false;
			}
			if (width == 0) {
				index.Reset();
			} else {
				index.SetLength(width, false);
				for (int i = 0; i < width; i++) {
					index.ident[i] = ident[i];
				}
			}
			return result;
		}
		/// <summary>
		/// This method returns a copy of the back width point in our Index
		/// class.
		/// </summary>
		public bool GetBack(int width, Index index) {
			bool result = true;
			if (width > length) {
				width = length;
				result = false;
			}
			if (width == 0) {
				index.Reset();
			} else {
				// The back width is taken from the end, e.g. length 5 and width 2 copies positions
				// 3 and 4.
				int lastDiff = length - width;
				index.SetLength(width, false);
				for (int i = 0; i < width; i++) {
					index.ident[i] = ident[i + lastDiff];
				}
			}
			return result;
		}
		/// <summary>
		/// This method returns a copy of the back point to the end of our Index
		/// class.
		/// </summary>
		public bool GetBackAt(int point, Index index) {
			return GetBack(length - point, index);
		}
		/// <summary>
		/// This method returns a copy of the front index point for the specific
		/// width.
		/// </summary>
		public Index GetFront(int width) {
			Index result = new Index();
			GetFront(width, result);
			return result;
		}
		/// <summary>
		/// This method returns a copy of the back width point in our Index
		/// class.
		/// </summary>
		public Index GetBack(int width) {
			Index result = new Index();
			GetBack(width, result);
			return result;
		}
		/// <summary>
		/// This method returns a copy of the back point to the end of our Index
		/// class.
		/// </summary>
		public Index GetBackAt(int point) {
			Index result = new Index();
			GetBackAt(point, result);
			return result;
		}
		/// <summary>
		/// This method returns the first ident of the index, or -1 if no
		/// ident is present.
		/// </summary>
		public int Front() {
			// -1 is the marker for an empty index, so it cannot be told apart from a stored -1
			// ident.
			if (Length <= 0) { return -1; }
			return ident[0];
		}
		/// <summary>
		/// This method returns the last ident of the index, or -1 if no
		/// ident is present.
		/// </summary>
		public int Back() {
			if (Length <= 0) { return -1; }
			return ident[length - 1];
		}
		/// <summary>
		/// This method removes and returns the front ident of this index.
		/// It will return -1 if no identifier is present.
		/// </summary>
		public int RemoveFront() {
			if (length == 0) { return -1; }
			int result = ident[0];
			ChopFront(1);
			return result;
		}
		/// <summary>
		/// This method removes and returns the back ident of this index.
		/// It will return -1 if no identifier is present.
		/// </summary>
		public int RemoveBack() {
			if (length == 0) { return -1; }
			int result = ident[length - 1];
			ChopBack(1);
			return result;
		}
		/// <summary>
		/// This method removes and returns the ident established by the given
		/// position in the ident vector.
		/// </summary>
		public int Remove(int fromWhere) {
			if (fromWhere < 0 || fromWhere >= length) { return -1; }
			int result = ident[fromWhere];
			// Later values move down one slot over the removed one before the last slot is
			// dropped.
			for (int i = length - 1, j = fromWhere; j < i; j++) {
				ident[j] = ident[j + 1];
			}
			ChopBack(1);
			return result;
		}
		/// <summary>
		/// This method chops off the front of this index lessening the size
		/// of this index by the given width.
		/// </summary>
		public void ChopFront(int width) {
			// A negative shift tells SetLength to move the kept values down by width. A width
			// larger than the length leaves the index empty.
			SetLength(length - width, true, -width);
		}
		/// <summary>
		/// This method chops off the back of the Index lessening our index
		/// class by the given width.
		/// </summary>
		public void ChopBack(int width) {
			SetLength(length - width, true, 0);
		}
		/// <summary>
		/// This method splits the given width from the front of our Index
		/// class and returns it to the caller.
		/// </summary>
		public bool SplitFront(int width, Index index) {
			bool result = GetFront(width, index);
			// The chop uses the requested width, not the clamped one, and SetLength stops at zero.
			ChopFront(width);
			return result;
		}
		/// <summary>
		/// This method splits the given width from our Index and returns the
		/// split to the caller.
		/// </summary>
		public bool SplitBack(int width, Index index) {
			bool result = GetBack(width, index);
			ChopBack(width);
			return result;
		}
		/// <summary>
		/// This method splits our Index from our point to the end of the Index,
		/// returning the split to the caller.
		/// </summary>
		public bool SplitBackAt(int point, Index index) {
			return SplitBack(length - point, index);
		}
		/// <summary>
		/// This method splits and returns the given width of our Index from
		/// the front of the Index.
		/// </summary>
		public Index SplitFront(int width) {
			Index result = new Index();
			SplitFront(width, result);
			return result;
		}
		/// <summary>
		/// This method splits and returns the width of our Index from the back
		/// of the Index.
		/// </summary>
		public Index SplitBack(int width) {
			Index result = new Index();
			SplitBack(width, result);
			return result;
		}
		/// <summary>
		/// This method splits our Index class at the given point and returns
		/// it to the caller.
		/// </summary>
		public Index SplitBackAt(int point) {
			Index result = new Index();
			SplitBackAt(point, result);
			return result;
		}
		/// <summary>
		/// This method splits our Index into two parts with front being from
		/// our zero index to the given point, and the back from the point to
		/// the end of the Index class.
		/// </summary>
		public bool Split(int point, Index front, Index back) {
			if (point >= length) {
				// The whole index is copied into the caller's front object and back is left empty.
				front.Copy(this);
				back.Reset();
				return false;
			}
			int width = (point < length) ? point : length;
			GetFront(width, front);
			GetBack(length - width, back);
			return true;
		}
		/// <summary>
		/// This property returns the boolean value that determines if our
		/// Index class is empty.
		/// </summary>
		public bool IsEmpty {
			get { return (Length == 0); }
		}
		/// <summary>
		/// This property returns the current size of our Index class from
		/// zero to the end of our valid index class data.
		/// </summary>
		public int Length {
			get { return length; }
		}
		/// <summary>
		/// This method indexer returns the integer value at index i in
		/// the index.
		/// </summary>
		public int this[int i] {
			get {
				return ident[i];
			}
		}
		/// <summary>
		/// This method indexer returns the integer value at index i in
		/// the index.
		/// </summary>
		public int GetIdent(int i) {
			return ident[i];
		}
		/// <summary>
		/// This method prints out the given Index class by separating
		/// each identifier by a dot.
		/// </summary>
		public string Print() {
			if (length == 0) { return "Null"; }
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			// The estimate is four characters per ident plus the braces. The builder grows past it
			// if numbers are longer.
			buf.Capacity = 2 + (length * 4);//allow space for integers and commas..or periods
			buf.Append('{');
			for (int i = 0; i < length; i++) {
				if (i > 0) {
					buf.Append('.');
				}
				buf.Append(ident[i].ToString());
			}
			buf.Append('}');
			return buf.ToString();
		}
		/// <summary>
		/// This method scans the given string for an index class and sets our
		/// index class, returning true if successful.
		/// </summary>
		public bool Scan(string text) {
			// A null text throws here. An empty string, "Null" or "{}" all reset to the empty
			// index and count as success.
			string trimmed = text.Trim();
			if (string.IsNullOrEmpty(trimmed) || trimmed == "Null") {
				Reset();
				return true;
			}
			Index result = new Index();
			// Trim removes every leading and trailing brace, so "{{1.2}}" parses the same as
			// "{1.2}".
			trimmed = trimmed.Trim('{', '}').Trim();//get rid of curly braces
			if (string.IsNullOrEmpty(trimmed)) {
				Reset();
				return true;
			}
			int i = 0;
			int j = trimmed.IndexOf('.', i);
			while (j >= 0) {
				// A leading dot fails, while ".." or a trailing dot fails later when int.Parse
				// gets an empty string.
				if (j == 0) { return false; }
				string sub = trimmed.Substring(i, j-i);
				int id;
				try { id = int.Parse(sub); } catch (System.Exception) { return false; }
				result.Add(id);
				i = j + 1;
				j = trimmed.IndexOf('.', i);
			}
			int id2;
			string last = trimmed.Substring(i);
			try { id2 = int.Parse(last); } catch (System.Exception) { return false; }
			result.Add(id2);
			// Results build in a temporary first, so a failed parse leaves this index unchanged.
			Copy(result);
			return true;
		}
		/// <summary>
		/// This method overloads the ToString method to return a string of our
		/// Index class data.
		/// </summary>
		public override string ToString() {
			return Print();
		}
		/// <summary>
		/// This method returns the index position of the given identifier.
		/// </summary>
		public int Find(int id) {
			for (int i = 0; i < length; i++) {
				if (ident[i] == id) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// This method reads a number of shorts from the given binary reader
		/// using this classes format where the first short is the length
		/// and then the actual short items of the ident.
		/// </summary>
		public bool ReadFrom(System.IO.BinaryReader input) {
			Index temp = new Index();
			try {
				// The format is a 16-bit count followed by that many 16-bit idents. A negative
				// count reads as empty.
				int size = input.ReadInt16();
				for (int i = 0; i < size; i++) {
					int id = input.ReadInt16();
					temp.Add(id);
				}
			} catch (System.Exception) {
				return false;
			}
			// The index changes only after the whole record reads, so a short stream leaves it
			// untouched and returns false.
			this.Copy(temp);
			return true;
		}
		/// <summary>
		/// This method writes its data to the given writer using a format
		/// like ReadFrom.
		/// </summary>
		public void WriteTo(System.IO.BinaryWriter writer) {
			// The count and the values are truncated to 16 bits, so idents outside -32768 to 32767
			// do not come back the same through ReadFrom.
			writer.Write((short)length);
			for (int i = 0; i < length; i++) {
				writer.Write((short)ident[i]);
			}
		}
		/// <summary>
		/// This method turns this Index class a length that is a multiple of our
		/// block size without changing any of our data.
		/// </summary>
		private void SetLength(int _length, bool andTransfer) {
			SetLength(_length, andTransfer, 0);
		}
		/// <summary>
		/// This method turns this Index class to length that is a multiple of our
		/// block size without changing any of our data.
		/// </summary>
		private void SetLength(int _length, bool andTransfer, int shift) {
			if (_length < 0) { _length = 0; }
			// Capacity counts whole blocks, e.g. with BlockSize 5 a length of 7 uses 2 blocks (10
			// slots).
			int currLines = (length + BlockSize - 1) / BlockSize;
			int futuLines = (_length + BlockSize - 1) / BlockSize;
			// A new array is allocated only when the block count changes. Within the same block
			// count the old array is reused and old values past the length stay there.
			if (currLines != futuLines) {
				//create new array
				int[] futuIdent = (futuLines > 0) ? new int[futuLines * BlockSize] : null;

				//do copy if necessary
				if (andTransfer) {
					// A positive shift moves kept values up by shift, a negative one drops -shift
					// values from the front. The count moved is limited by both sizes.
					int futuSize = _length - shift;
					int transfer = (length > futuSize) ? futuSize : length;
					if (transfer > 0) {
						int currBegin, futuBegin;
						if (shift < 0) {
							currBegin = -shift;
							futuBegin = 0;
							transfer += shift;
						} else {
							currBegin = 0;
							futuBegin = shift;
						}
						for (int i = 0; i < transfer; i++) {
							futuIdent[i + futuBegin] = ident[i + currBegin];
						}
					}
				}

				//transfer to this
				ident = futuIdent;
			} else {
				if (andTransfer && shift != 0) {
					int futuSize = _length - shift;
					int transfer = (length > futuSize) ? futuSize : length;
					if (transfer > 0) {
						int currBegin, futuBegin;
						if (shift < 0) {
							futuBegin = 0;
							currBegin = -shift;
							transfer += shift;
						} else {
							futuBegin = shift;
							currBegin = 0;
						}
						// When moving up inside the same array the copy runs backwards, so no
						// value is overwritten before it is read.
						if (futuBegin > currBegin) {
							for (int i = transfer - 1; i >= 0; i--) {
								ident[i + futuBegin] = ident[i + currBegin];
							}
						} else {
							for (int i = 0; i < transfer; i++) {
								ident[i + futuBegin] = ident[i + currBegin];
							}
						}
					}
				}
			}

			//set length to new value
			length = _length;
		}

	}

}
