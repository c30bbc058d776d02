/*
 * Holds the current pick from a list of ident/name pairs supplied by an ISource, optionally
 * preceded by a null value that stands for no pick. The pick is kept as index (position in the
 * source, -1 when none), ident and name, and every setter funnels into SetFields, which raises
 * events only for real changes. Choices is a cached array of the null value followed by the source
 * items, rebuilt by AssertChoices. Assert reconciles the pick after the source changes, trying
 * index, then ident, then name. Enum types get a shared ValueSource built by reflection so a
 * Selection can wrap an enum value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

namespace IXMETRA
{
	/// <summary>
	/// Summary description for Selection.
	/// </summary>
	public class Selection : MarshalByRefObject
	{
		/// <summary>
		/// ChoiceChanged fires on any change of index, ident or name; IdentChanged fires only when
		/// ident changes and is raised before ChoiceChanged; ChoicesChanged fires when the cached
		/// choices array is replaced.
		/// </summary>
		public event EventHandler ChoiceChanged;
		public event EventHandler IdentChanged;
		public event EventHandler ChoicesChanged;

		/// <summary>
		/// When HasNull, choices[0] is the null value and choices[i + 1] matches source position i.
		/// </summary>
		private Value[]		choices;
		private ISource		source;
		private Value			nullSelection;

		private int			ident;
		/// <summary>
		/// Position in the source, not in choices; -1 means no valid pick.
		/// </summary>
		private int			index;
		private string		name;

		#region Constructors

		public Selection()
		{
			this.index	= -1;
			this.ident	= 0;
			this.name	= string.Empty;
			this.AssertChoices();
			Reset();
		}

		/// <summary>
		/// UpdateChoices assigns the other selection's array itself, so both instances share one
		/// Value[] until either is rebuilt.
		/// </summary>
		public Selection( Selection selection )
		{
			this.Copy( selection, true );
		}

		public Selection( ISource _source )
		{
			this.index		= -1;
			this.ident		= 0;
			this.name		= string.Empty;

			this.source		= _source;
			this.AssertChoices();
			Reset();
		}

		/// <summary>
		/// The null value is set before AssertChoices so that it lands at choices[0]; Reset then
		/// adopts its ident and name with index -1.
		/// </summary>
		public Selection( ISource _source, int nullIdent, string nullName )
		{
			this.nullSelection	= new Value( nullIdent, nullName );

			this.source			= _source;
			this.AssertChoices();
			Reset();
		}

		public Selection( int nullIdent, string nullName )
		{
			nullSelection	= new Value( nullIdent, nullName );

			this.AssertChoices();
			Reset();
		}
		/// <summary>
		/// An int cast to the enum type that matches no declared member, such as (MyEnum)99, is not
		/// found by FindIdent and leaves the selection reset.
		/// </summary>
		public Selection( System.Enum se )
		{
			this.index		= -1;
			this.ident		= 0;
			this.name		= string.Empty;

			this.source		= Selection.GetEnumSource( se );
			this.AssertChoices();
			int inIdent	= System.Convert.ToInt32( se );
			this.SetToIdent( inIdent );
		}

		public Selection Clone()
		{
			return new Selection( this );
		}

		#endregion

		#region Equality methods

		/// <summary>
		/// Delegates to IsTheSame, so names and sources play no part in equality.
		/// </summary>
		public override bool Equals( object _object )
		{
			Selection selection	= _object as Selection;

			if( ReferenceEquals( selection, null ) )
				return false;

			return IsTheSame( selection );
		}

		public static bool operator ==( Selection one, Selection two )
		{
			return IsTheSame( one, two );
		}

		public static bool operator !=( Selection one, Selection two )
		{
			return !IsTheSame( one, two );
		}

		public static bool IsTheSame( Selection one, Selection two )
		{
			if( ReferenceEquals( one, two ) )
				return true;

			if( ReferenceEquals( one, null ) || ReferenceEquals( two, null ) )
				return false;

			return one.IsTheSame( two );
		}
		#endregion

		/// <summary>
		/// sets index to -1
		/// </summary>
		public void Reset()
		{
			// Index always ends at -1, so IsValid is false even when a null value supplies the
			// ident and name.
			if( HasNull )
			{
				SetFields( -1, NullSelection.Ident, NullSelection.Name );
			}
			else
			{
				SetFields( -1, 0, string.Empty );
			}
		}

		/// <summary>
		/// Copies only the minimum
		/// </summary>
		/// <param name="updatedChoices"></param>
		/// <returns>true on a choices change</returns>
		private bool UpdateChoices( Value[] updatedChoices )
		{
			// A null updatedChoices throws here. Equal arrays, compared strictly by ident and
			// name, leave the old array in place and raise nothing.
			int len	= updatedChoices.Length;

			// if there are no choices yet
			// or if the lengths aren't the same
			if( this.choices == null || len != this.choices.Length )
			{
				this.choices	= updatedChoices;
				OnChoicesChange();
				return true;
			}

			// now compare them one by one
			for( int i = 0; i < len; ++i )
			{
				if( !this.choices[ i ].IsTheSameStrict( updatedChoices[ i ] ) )
				{
					this.choices	= updatedChoices;
					OnChoicesChange();
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Sets the index, ident and name and raises the change events.
		/// </summary>
		/// <returns>true if there are any event cascade changes caused by assignment. IE True if the assignment caused an actual change.</returns>
		private bool SetFields( int _index, int _ident, string _name )
		{
			// All fields are assigned before any event is raised, so handlers see a consistent
			// state. Example: moving from (2, 5, "A") to (2, 7, "B") raises IdentChanged, then
			// ChoiceChanged, and returns true.
			bool itemChanged	= false;
			bool identChanged	= false;

			if( this.index != _index )
			{
				this.index		= _index;
				itemChanged			= true;
			}

			if( this.ident != _ident )
			{
				this.ident		= _ident;
				itemChanged			= true;
				identChanged		= true;
			}

			if( this.name != _name )
			{
				this.name		= _name;
				itemChanged			= true;
			}

			if( identChanged )
				OnIdentChange();

			if( itemChanged )
				OnChoiceChange();

			return itemChanged;
		}

		#region Sets/Gets

		/// <summary>
		/// The index, ident and name are taken over as stored, without a lookup in the source;
		/// choices are compared strictly and replaced only when they differ.
		/// </summary>
		public void Copy( Selection selection, bool andSource )
		{
			if( andSource )
				this.source	= selection.source;

			this.nullSelection = selection.NullSelection;
			this.UpdateChoices( selection.Choices );

			this.SetFields( selection.index, selection.ident, selection.name );
		}

		/// <summary>
		/// Choices are rebuilt before Assert so that the cache matches the new source when change
		/// events fire.
		/// </summary>
		public void SwitchSource( ISource _source )
		{
			this.source		= _source;
			this.AssertChoices();
			this.Assert();
		}

		public override int GetHashCode()
		{
			return ident.GetHashCode();
		}

		/// <summary>
		/// Two invalid selections are equal whatever their idents and names; two valid ones are
		/// equal exactly when their idents match.
		/// </summary>
		public bool IsTheSame( Selection selection )
		{
			if( ReferenceEquals( this, selection ) )
				return true;

			if( ReferenceEquals( this, null ) || ReferenceEquals( selection, null ) )
				return false;

			if( this.IsValid != selection.IsValid )
				return false;

			if( !this.IsValid )
				return true;

			if( this.ident != selection.ident )
				return false;

			return true;
		}

		/// <summary>
		/// Also requires both sources to list the same idents in the same order; this.source and
		/// selection must be non-null.
		/// </summary>
		public bool IsTheSameStrict( Selection selection )
		{
			if( !this.IsSameSource( selection.source ) )
				return false;

			return IsTheSame( selection );
		}

		/// <summary>
		/// This function asserts assersion that the selection is still valid
		/// by determining that the the selection is really what it thinks it is.
		/// An example is an enumeration; frequently enum are passed as an int.
		/// Because you can cast any int value into an enum type you need to
		/// assert that the int value is really one of the enum 
		/// </summary>
		public bool Assert()
		{
			// Returns true when the state was already consistent and false when it had to change
			// or no source exists; without a source nothing is touched.
			if( this.source == null )
			{
				return false;
			}

			if( index < 0 )
			{
				Reset();
				return false;
			}

			// Fast path: the index still holds the same ident, so only the name is refreshed.
			// Example: ident 4 at index 2 renamed from "Red" to "Crimson" updates the name and
			// Assert returns false.
			int nmr	= this.source.NmrItem;
			if( index < nmr && source.GetIdent( index ) == ident )
				return !SetFields( index, ident, source.GetName( index ) );

			bool itemChanged	= false;

			// Example: after a reorder moves ident 4 from index 2 to 0, FindIdent gives 0 and only
			// the index and name are updated. If the ident is gone, a name match adopts the ident
			// found at that position.
			int ith	= FindIdent( ident );
			if( ith < 0 )
			{
				ith	= FindName( name );

				if( ith < 0 )
				{
					Reset();
					// Counts as a change even when Reset left every field as it was.
					itemChanged	= true;
				}
				else
				{
					itemChanged	= SetFields( ith, source.GetIdent( ith ), name );
				}
			}
			else
			{
				itemChanged	= SetFields( ith, ident, source.GetName( ith ) );
			}

			return !itemChanged;
		}

		/// <summary>
		/// Example: null value (-1, "None") plus three source items gives four entries with the
		/// null value first. Returns true when the cache was already up to date.
		/// </summary>
		public bool AssertChoices()
		{
			int nmrChoice	= this.NmrSourceItem;
			int nmrReal		= nmrChoice;
			if( this.HasNull )
				++nmrReal;

			Value[] realChoices	= new Value[ nmrReal ];

			int i = 0;

			if( HasNull )
				realChoices[ i++ ] = NullSelection;

			for( int j = 0; j < nmrChoice; ++j )
			{
				realChoices[ i++ ] = this.GetChoice( j );
			}

			return !UpdateChoices( realChoices );
		}

		/// <summary>
		/// </summary>
		public void SetToFirst()
		{
			// Picks source position 0, never the null value; an empty or missing source resets.
			if( this.source == null )
			{
				Reset();
				return;
			}

			int nmr	= this.source.NmrItem;
			if( nmr <= 0 )
			{
				Reset();
				return;
			}

			SetFields( 0, source.GetIdent( 0 ), source.GetName( 0 ) );
		}

		public void SetToLast()
		{
			if( this.source == null )
			{
				Reset();
				return;
			}

			int nmr	= this.source.NmrItem;
			if( nmr <= 0 )
			{
				Reset();
				return;
			}

			int ith = nmr - 1;
			SetFields( ith, source.GetIdent( ith ), source.GetName( ith ) );
		}

		/// <summary>
		/// ith is a source position, so the null value cannot be chosen this way; out-of-range
		/// values reset.
		/// </summary>
		public void SetToIth( int ith )
		{
			if( this.source == null )
			{
				Reset();
				return;
			}

			int nmr	= this.source.NmrItem;
			if( ith < 0 || ith >= nmr )
			{
				Reset();
				return;
			}

			SetFields( ith, source.GetIdent( ith ), source.GetName( ith ) );
		}

		/// <summary>
		/// With duplicate idents the first position wins. FindIdent returns -1 when there is no
		/// source, so the source is only dereferenced after a match.
		/// </summary>
		public void SetToIdent( int inID )
		{
			int ith	= this.FindIdent( inID );

			if( ith < 0 )
			{
				Reset();
				return;
			}

			SetFields( ith, inID, this.source.GetName( ith ) );
		}

		/// <summary>
		///	set to the first matching name; if a name is not of this set
		/// the result will be a cleared state.
		/// </summary>
		public void SetToName( string inName )
		{
			// The first position with that name wins, and inName is kept as the name.
			int ith	= this.FindName( inName );

			if( ith < 0 )
			{
				Reset();
				return;
			}

			SetFields( ith, source.GetIdent( ith ), inName );
		}

		/// <summary>
		/// Lookup by ident comes first and takes the name from the source; otherwise lookup by name
		/// keeps value.Name and takes the ident from the source. Example: Value(9, "Blue") with 9
		/// absent and "Blue" at index 1 with ident 3 gives (1, 3, "Blue").
		/// </summary>
		public void SetToValue( Value value )
		{
			if( value == null )
			{
				Reset();
				return;
			}

			if( HasNull && value.Ident == this.NullSelection.Ident )
			{
				Reset();
				return;
			}

			int ith	= this.FindIdent( value.Ident );

			if( ith < 0 )
			{
				ith	= FindName( value.Name );
				if( ith < 0 )
				{
					Reset();
					return;
				}

				SetFields( ith, source.GetIdent( ith ), value.Name );
			}
			else
				SetFields( ith, value.Ident, source.GetName( ith ) );
		}

		/// <summary>
		/// Depends only on index; ident may be nonzero while invalid when a null value supplies it.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.index >= 0;
			}
		}

		/// <summary>
		/// XmlSerializer skips this validating setter; TheIdent, TheName and Index write the fields
		/// directly, with no lookup and no events.
		/// </summary>
		[XmlIgnore]
		public int Ident
		{
			get
			{
				return ident;
			}
			set
			{
				SetToIdent( value );
			}
		}

		[XmlIgnore]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				SetToName( value );
			}
		}

		/// <summary>
		/// An invalid pick yields NullSelection, which may be null. A valid pick is looked up by
		/// ident in the cached choices; if it is missing there, a fresh Value is built from the
		/// current ident and name.
		/// </summary>
		[XmlIgnore]
		public Value Choice
		{
			get
			{
				if( !IsValid )
					return NullSelection;

				foreach( Value choice in choices )
				{
					if( choice.Ident == ident )
						return choice;
				}

				return new Value( ident, name );
			}

			set
			{
				SetToValue( value );
			}
		}

		/**	Number of possible selections. IE the number of choices. */
		public int NmrSourceItem
		{
			get
			{
				if( source != null )
					return this.source.NmrItem;

				return 0;
			}
		}

		[XmlIgnore]
		public Value NullSelection
		{
			get
			{
				return nullSelection;
			}
			set
			{
				nullSelection	= value;
			}
		}

		public bool HasNull
		{
			get
			{
				return NullSelection != null;
			}

		}

		public int NmrChoice
		{
			get
			{
				return NmrSourceItem;
			}
		}

		/// <summary>
		/// index is a source position, with any negative value mapping to the null value; otherwise
		/// the source must be non-null.
		/// </summary>
		public Value GetChoice( int index )
		{
			if( index < 0 )
				return NullSelection;

			return new Value( this.source.GetIdent( index ), this.source.GetName( index ) );
		}

		/// <summary>
		/// The setter replaces the cache directly, with no comparison and no ChoicesChanged.
		/// </summary>
		[XmlIgnore]
		public Value[] Choices
		{
			get
			{
				return choices;
			}
			set
			{
				choices	= value;
			}
		}
		#endregion

		#region Events
		protected virtual void OnChoiceChange()
		{
			ChoiceChanged?.Invoke( this, EventArgs.Empty );
		}

		protected virtual void OnIdentChange()
		{
			IdentChanged?.Invoke( this, EventArgs.Empty );
		}

		protected virtual void OnChoicesChange()
		{
			ChoicesChanged?.Invoke( this, EventArgs.Empty );
		}
		#endregion

		/// <summary>
		/// This index has no relation to the ident. It is a relative index
		/// into the selction space.
		/// </summary>
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index	= value;
			}
		}

		/// <summary>
		/// Sets the field with no lookup and no events; Assert can reconcile the state afterwards.
		/// </summary>
		public int TheIdent
		{
			set
			{
				ident	= value;
			}
			get
			{
				return ident;
			}
		}

		public string TheName
		{
			set
			{
				name	= value;
			}
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Keyed by enum type; every Selection built for the same enum type shares one ValueSource
		/// instance.
		/// </summary>
		public static Dictionary< Type, ISource >	EnumSources = new Dictionary< Type, ISource >();

		public static ISource GetEnumSource( System.Enum se )
		{
			return GetEnumSource( se.GetType() );
		}

		/// <summary>
		/// This method assumes the type is of an enum, and will result in odd
		/// behavior if not
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static ISource GetEnumSource( Type type )
		{
			// A non-enum type yields an empty source, and that empty source is cached as well.
			ISource	source;

			if( EnumSources.TryGetValue( type, out source ) )
				return source;

			source	= new ValueSource( type );
			EnumSources.Add( type, source );

			return source;
		}

		#region Utility
		/// <summary>
		/// Linear scan returning the first match, or -1 when nothing matches or there is no source.
		/// </summary>
		protected int FindIdent( int ident )
		{
			if( source == null )
				return -1;

			int nmrItem		= source.NmrItem;
			for( int ith = 0; ith < nmrItem; ++ith )
			{
				if( source.GetIdent( ith ) == ident )
					return ith;
			}

			return -1;
		}

		protected int FindName( string name )
		{
			if( source == null )
				return -1;

			int nmrItem		= source.NmrItem;
			for( int ith = 0; ith < nmrItem; ++ith )
			{
				if( source.GetName( ith ) == name )
					return ith;
			}

			return -1;
		}

		/// <summary>
		/// source should be non-null
		/// </summary>
		/// <param name="toTest"></param>
		/// <returns></returns>
		protected bool IsSameSource( ISource toTest )
		{
			// Compares the item count and the ident at each position; names are ignored.
			int nmr	= this.source.NmrItem;
			if( nmr != toTest.NmrItem )
				return false;

			for( int ith = 0; ith < nmr; ++ith )
			{
				if( this.source.GetIdent( ith ) != toTest.GetIdent( ith ) )
					return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Class for individual values
		/// </summary>
		public class Value
		{
			private int	ident;
			private string name;

			/// <summary>
			/// Ident and name are set only here, so a Value never changes after construction.
			/// </summary>
			public Value( int _ident, string _name )
			{
				ident	= _ident;
				name	= _name;
			}

			#region Equality

			public override bool Equals( object _object )
			{
				Value value			= _object as Value;

				if( value == null  )
					return false;

				return IsTheSame( value );
			}

			public override string ToString()
			{
				return name;
			}

			/// <summary>
			/// Ident is the only fields compared
			/// </summary>
			/// <param name="one"></param>
			/// <param name="two"></param>
			/// <returns></returns>
			public static bool operator ==( Value one, Value two )
			{
				// Two nulls are equal; exactly one null is unequal; otherwise idents are compared.
				if( ReferenceEquals( one, null ) )
					return ReferenceEquals( two, null );

				if( ReferenceEquals( two, null ) )
					return ReferenceEquals( one, null );

				return one.IsTheSame( two );
			}

			public static bool operator !=( Value one, Value two )
			{
				if( ReferenceEquals( one, null ) )
					return !ReferenceEquals( two, null );

				if( ReferenceEquals( two, null ) )
					return !ReferenceEquals( one, null );

				return !one.IsTheSame( two );
			}

			public bool IsTheSame( Value value )
			{
				return IsTheSame( value, false );
			}

			public bool IsTheSameStrict( Value value )
			{
				return IsTheSame( value, true );
			}

			public override int GetHashCode()
			{
				return ident.GetHashCode();
			}

			/// <summary>
			/// Ident must always match; strict mode also requires the names to be equal under
			/// ordinal string comparison.
			/// </summary>
			public bool IsTheSame( Value value, bool isStrict )
			{
				if( ReferenceEquals( this, value ) )
					return true;

				if( ReferenceEquals( this, null ) )
					return false;

				if( ReferenceEquals( value, null ) )
					return false;

				if( this.Ident != value.Ident )
					return false;

				if( !isStrict )
					return true;

				if( this.Name != value.Name  )
					return false;

				return true;
			}
			#endregion

			public int Ident
			{
				get
				{
					return ident;
				}
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			/// <summary>
			/// Any nonzero ident counts as true, which covers BoolSelection's 0 = false, 1 = true
			/// mapping.
			/// </summary>
			public bool IsTrue
			{
				get
				{
					return Ident != 0;
				}
			}

			public bool IsFalse
			{
				get
				{
					return Ident == 0;
				}
			}
		}

		/// <summary>
		/// Sources have to support throwing exceptions or returning
		/// bad results on out of range calls to GetIdent and GetName.
		/// </summary>
		public interface ISource
		{
			/// <summary>
			/// Valid indexes run from 0 to NmrItem - 1.
			/// </summary>
			int NmrItem
			{ get; }
	
			int GetIdent( int index );
			string GetName( int index );

		}

		/// <summary>
		/// Value source gets values from a local store, such as a local array,
		/// list or what have you.
		/// </summary>
		public class ValueSource : ISource, IListSource
		{
			#region Constructors

			public ValueSource()
			{
				values	= new List< Value >();
			}

			public ValueSource( System.Enum se )
			{
				values	= new List< Value >();
				SetFromEnumType( se.GetType(), string.Empty );
			}

			public ValueSource( Type type )
			{
				values	= new List< Value >();
				SetFromEnumType( type, string.Empty );
			}

			public ValueSource( System.Enum se, string front )
			{
				values	= new List< Value >();
				SetFromEnumType( se.GetType(), front );
			}

			public ValueSource( Type type, string front )
			{
				values	= new List< Value >();
				SetFromEnumType( type, front );
			}

			/// <summary>
			/// Clears first, so repeated calls replace the items rather than append to them. The
			/// public static fields of an enum type are its members.
			/// </summary>
			public void SetFromEnumType( Type type, string front )
			{
				Reset();
				if( !type.IsEnum )
					return;

				bool hasFront	= !string.IsNullOrEmpty( front );
				int lenFront	= 0;

				if( hasFront )
					lenFront = front.Length;

				FieldInfo[] fieldInfo	= type.GetFields( BindingFlags.Public | BindingFlags.Static );
				foreach( FieldInfo fi in fieldInfo )
				{
					string name	= fi.Name;

					// Example: with front "Color", the field "ColorDarkRed" becomes "DarkRed"
					// before RemoveCamelCase; "Red" stays unchanged.
					if( hasFront && name.Length >= lenFront && name.Substring( 0, lenFront ) == front )
						name	= name.Substring( lenFront );

					string camelName	= Utility.RemoveCamelCase( name );
					object value		= fi.GetValue( null );
					// Convert.ToInt32 throws OverflowException for member values outside the int
					// range.
					int ident			= System.Convert.ToInt32( value );
					Add( ident, camelName );
				}
			}
			#endregion

			#region Utility

			public void Reset()
			{
				values.Clear();
			}

			public void Add( int ident, string name )
			{
				values.Add( new Value( ident, name ) );
			}

			#region ISource implementation

			public int NmrItem
			{
				get
				{
					return values.Count;
				}
			}

			/// <summary>
			/// An out-of-range index throws ArgumentOutOfRangeException from the List indexer.
			/// </summary>
			public virtual int GetIdent( int index )
			{
				return values[ index ].Ident;
			}

			public virtual string GetName( int index )
			{
				return values[ index ].Name;
			}
			#endregion

			#region IListSource implementation
			bool IListSource.ContainsListCollection
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Returns the live list, so bound controls see later Add and Reset calls;
			/// Value.ToString supplies the displayed name.
			/// </summary>
			IList IListSource.GetList()
			{
				return values;
			}
			#endregion
			#endregion

			#region Fields
			List< Value > values;
			#endregion
		}
	}
}
