using System;
using System.Xml.Serialization;

namespace IXMETRA
{
	/// <summary>
	/// This class was introduced so that the fundamental object, Preferences,
	/// would not have a direct view of the GUI aspect of menus. This is
	/// necessary to separate packaging and GUI concerns for objects that need
	/// to work cross-domain with GUI objects.
	/// </summary>
	public class BoolSelection
	{
		[XmlIgnore]
		public System.EventHandler	IsTrueChanged;

		public System.EventHandler	IsFalseChanged;

		private bool isTrue;
		private Selection selection;

		public BoolSelection( string strTrue, string strFalse, bool _isTrue )
		{
			Selection.ValueSource	source	= new Selection.ValueSource();
			source.Add( 0, strFalse );
			source.Add( 1, strTrue );
			// The false entry is added first, so index 0 holds ident 0 and index 1 holds ident 1.
			isTrue				= _isTrue;
			selection			= new Selection( source );
			selection.Ident		= isTrue ? 1 : 0;
		}

		public bool IsTrue
		{
			get
			{
				return selection.Ident == 1;
			}

			set
			{
				SetIsTrue( value );
			}
		}

		public bool IsFalse
		{
			get
			{
				return selection.Ident == 0;
			}

			set
			{
				SetIsTrue( !value );
			}
		}

		public Selection.Value[] Choices
		{
			get
			{
				return selection.Choices;
			}

			set
			{
				selection.Choices	= value;
			}
		}

		public virtual void OnIsTrueChanged()
		{
			IsTrueChanged?.Invoke( this, EventArgs.Empty );
		}

		public virtual void OnIsFalseChanged()
		{
			IsFalseChanged?.Invoke( this, EventArgs.Empty );
		}

		private void Assert()
		{
			bool oldValue	= this.isTrue;
			// The change events fire only when the stored flag actually flips, and both always
			// fire together.
			this.isTrue		= this.selection.Ident == 0 ? false : true;

			if( oldValue == isTrue )
				return;

			this.OnIsTrueChanged();
			this.OnIsFalseChanged();
		}

		private void SetIsTrue( bool isTrue )
		{
			// An ident of 0 or 1 is always present in the source, so this set never clears the
			// selection.
			this.selection.Ident	= isTrue ? 1 : 0;
			Assert();
		}
	}
}
