/*
 * Colour entries that switch between day, night, dusk and bright variants, plus sets that switch
 * many entries at once. A DayNightColour is a ColourPointer whose Reference is repointed to one of
 * its four stored colours whenever its mode changes, or when the colour for its current mode
 * changes. A DayNightColourSet keeps each colour it creates through InitColour in a list. On a
 * mode change it pushes the new mode to each of them, then raises the static AppColoursChanged
 * event that all sets share. StandardColourSet builds five named entries, and a static instance of
 * it is the default Application set.
 */
using System;

namespace IXMETRA
{
	public class DayNightColour : ColourPointer
	{
		public enum Mode
		{
			Day,
			Night,
			Dusk,
			Bright
		}

		/// <summary>
		/// Dusk falls back to the night colour and bright to the day colour; the base starts
		/// pointing at the day colour, matching the initial Day mode.
		/// </summary>
		public DayNightColour(int ident, string name, IColour _day, IColour _night)
			: base(ident, name, _day)
		{
			day = _day;
			night = _night;
			dusk = _night;
			bright = _day;
			mode = Mode.Day;
		}

		/// <summary>
		/// Bright falls back to the day colour.
		/// </summary>
		public DayNightColour(int ident, string name, IColour _day, IColour _night, IColour _dusk)
			: base(ident, name, _day)
		{
			day = _day;
			night = _night;
			dusk = _dusk;
			bright = _day;
			mode = Mode.Day;
		}

		public DayNightColour(int ident, string name, IColour _day, IColour _night, IColour _dusk, IColour _bright)
			: base(ident, name, _day)
		{
			day = _day;
			night = _night;
			dusk = _dusk;
			bright = _bright;
			mode = Mode.Day;
		}

		public bool IsDay
		{
			get { return mode == Mode.Day; }
			// Clearing a flag does not restore an earlier mode: IsDay = false picks Night, while
			// IsNight, IsDusk or IsBright = false all pick Day.
			set { TheMode = value ? Mode.Day : Mode.Night; }
		}

		public bool IsNight
		{
			get { return mode == Mode.Night; }
			set { TheMode = value ? Mode.Night : Mode.Day; }
		}

		public bool IsDusk
		{
			get { return mode == Mode.Dusk; }
			set { TheMode = value ? Mode.Dusk : Mode.Day; }
		}

		public bool IsBright
		{
			get { return mode == Mode.Bright; }
			set { TheMode = value ? Mode.Bright : Mode.Day; }
		}

		public Mode TheMode
		{
			get { return mode; }
			// Reference is reassigned even when the mode is unchanged, so setting the same mode
			// again re-applies the stored colour.
			set
			{
				mode = value;
				switch (mode)
				{
					case Mode.Day   : { Reference = Day;   break; }
					case Mode.Night : { Reference = Night; break; }
					case Mode.Dusk  : { Reference = Dusk;  break; }
					case Mode.Bright : { Reference = Bright;  break; }
				}
			}
		}

		/// <summary>
		/// Replacing a variant only moves Reference when that variant is the one currently shown;
		/// otherwise it takes effect at the next switch into its mode. Night, Dusk and Bright
		/// behave the same way.
		/// </summary>
		public IColour Day
		{
			set
			{
				day = value;
				if (IsDay) Reference = value;
			}
			get { return day; }
		}

		public IColour Night
		{
			set
			{
				night = value;
				if (IsNight) Reference = value;
			}
			get { return night; }
		}

		public IColour Dusk
		{
			set
			{
				dusk = value;
				if (IsDusk) Reference = value;
			}
			get { return dusk; }
		}

		public IColour Bright
		{
			set
			{
				bright = value;
				if (IsBright) Reference = value;
			}
			get { return bright; }
		}

		/// <summary>
		/// App-wide colour set; the static constructor fills it with a StandardColourSet before the
		/// class is first used.
		/// </summary>
		public static DayNightColourSet Application
		{
			get { return application; }
			set { application = value; }
		}

		/// <summary>
		/// One static event for the whole process: every set's ColoursChanged adds to and removes
		/// from it, so a handler hears changes from every set and can tell them apart only by
		/// sender.
		/// </summary>
		public static event System.EventHandler AppColoursChanged;

		public static void OnAppColoursChanged(object sender)
		{
			if (AppColoursChanged != null) AppColoursChanged(sender, EventArgs.Empty);
		}

		//
		//	accessors
		//

		private Mode		mode;
		private IColour		day;
		private IColour		night;
		private IColour		dusk;
		private IColour		bright;
		private static DayNightColourSet application;

		static DayNightColour()
		{
			// Building the set runs its constructor, which raises AppColoursChanged before any
			// handler can be attached.
			application = new StandardColourSet();
			application = new StandardColourSet();
		}

	} // DayNightColour

	//
	// DayNightColourSet
	//

	public class DayNightColourSet
	{
		/// <summary>
		/// A new set starts in Day mode, as do the colours InitColour creates, so the set and its
		/// colours agree from the start.
		/// </summary>
		public DayNightColourSet()
		{
			mode = DayNightColour.Mode.Day;
			list = new System.Collections.Generic.List<DayNightColour>();
		}

		public bool IsDay
		{
			get { return mode == DayNightColour.Mode.Day; }
			set { TheMode = value ? DayNightColour.Mode.Day : DayNightColour.Mode.Night; }
		}

		public bool IsNight
		{
			get { return mode == DayNightColour.Mode.Night; }
			set { TheMode = value ? DayNightColour.Mode.Night : DayNightColour.Mode.Day; }
		}

		public bool IsDusk
		{
			get { return mode == DayNightColour.Mode.Dusk; }
			set { TheMode = value ? DayNightColour.Mode.Dusk : DayNightColour.Mode.Day; }
		}

		public bool IsBright
		{
			get { return mode == DayNightColour.Mode.Bright; }
			set { TheMode = value ? DayNightColour.Mode.Bright : DayNightColour.Mode.Day; }
		}

		public DayNightColour.Mode TheMode
		{
			get { return mode; }
			set
			{
				// Dispatches to the SetTo methods, so assigning the current mode is ignored rather
				// than re-applied.
				switch (value)
				{
					case DayNightColour.Mode.Day: { SetToDay(); break; }
					case DayNightColour.Mode.Night: { SetToNight(); break; }
					case DayNightColour.Mode.Dusk: { SetToDusk(); break; }
					case DayNightColour.Mode.Bright: { SetToBright(); break; }
				}
			}
		}

		public void SetToDay()
		{
			// Returning early when already in the mode means no colour is touched and no event
			// fires; for example, SetToDay on a fresh set does nothing.
			if (IsDay) return;
			mode = DayNightColour.Mode.Day;
			// Only colours registered through InitColour are switched, and the event is raised
			// once after all of them have changed.
			foreach (DayNightColour colour in list) colour.IsDay = true;
			OnColoursChanged();
		}

		public void SetToNight()
		{
			if (IsNight) return;
			mode = DayNightColour.Mode.Night;
			foreach (DayNightColour colour in list) colour.IsNight = true;
			OnColoursChanged();
		}

		public void SetToDusk()
		{
			if (IsDusk) return;
			mode = DayNightColour.Mode.Dusk;
			foreach (DayNightColour colour in list) colour.IsDusk = true;
			OnColoursChanged();
		}

		public void SetToBright()
		{
			if (IsBright) return;
			mode = DayNightColour.Mode.Bright;
			foreach (DayNightColour colour in list) colour.IsBright = true;
			OnColoursChanged();
		}

		/// <summary>
		/// The base forwards to the shared static event with this set as sender; subclasses can
		/// override to add their own handling.
		/// </summary>
		public virtual void OnColoursChanged()
		{
			DayNightColour.OnAppColoursChanged(this);
		}

		public event EventHandler ColoursChanged
		{
			add { DayNightColour.AppColoursChanged += value; }
			remove { DayNightColour.AppColoursChanged -= value; }
		}

		/// <summary>
		/// Dusk defaults to night and bright to day, the same fallbacks as the DayNightColour
		/// constructors.
		/// </summary>
		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night)
		{
			return InitColour(ident, name, day, night, night, day);
		}

		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night, IColour dusk)
		{
			return InitColour(ident, name, day, night, dusk, day);
		}

		/// <summary>
		/// Adding the colour to this set's list is what lets later mode changes reach it.
		/// </summary>
		protected DayNightColour InitColour(int ident, string name, IColour day, IColour night, IColour dusk, IColour bright)
		{
			DayNightColour colour = new DayNightColour(ident, name, day, night, dusk, bright);
			list.Add(colour);
			return colour;
		}

		//
		// accessors
		//

		private DayNightColour.Mode						mode;
		private System.Collections.Generic.List<DayNightColour>	list;

	} // class


	//
	// StandardColourSet
	//

	public class StandardColourSet : DayNightColourSet
	{
		public DayNightColour Foreground;
		public DayNightColour Background;
		public DayNightColour Good;
		public DayNightColour Warning;
		public DayNightColour Error;

		public StandardColourSet()
		{
			// Idents run consecutively from 101, so Foreground gets 101 through to Error at 105.
			int ident = 101;
			IColour lightGreen = new Colour("Light Green", System.Drawing.Color.LimeGreen);
			// Foreground and Background swap black and white between day and night, Good uses a
			// lighter green at night, and Warning and Error keep one colour in every mode.
			Foreground  = InitColour(ident++, "Foreground",   Colour.Black, Colour.White );
			Background  = InitColour(ident++, "Background",   Colour.White, Colour.Black );
			Good    = InitColour(ident++, "Good",  Colour.Green, lightGreen);
			Warning = InitColour(ident++, "Warning", Colour.Yellow, Colour.Yellow);
			Error   = InitColour(ident++, "Error",   Colour.Red, Colour.Red);
			// Announces the finished set to AppColoursChanged handlers.
			OnColoursChanged();
		}

	} // class
} // namespace
