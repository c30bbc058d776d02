/*
 * Colour wraps a System.Drawing colour with a name and builds its pen, dotted pen, brush and
 * per-thickness pens on first access, then caches each one for reuse. ColourPointer offers the
 * same members by forwarding to its Reference. Changing Reference therefore changes what every
 * holder of the pointer draws with, while the pointer keeps its own Ident and Name. Colours are
 * compared by ARGB value, not by name.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IXMETRA
{
	/// <summary>
	/// A named colour with its pens and brush.
	/// </summary>
	public class Colour : IColour
	{
		public static readonly Colour Black  = new Colour("Black",  Color.Black);
		public static readonly Colour White  = new Colour("White",  Color.White);
		public static readonly Colour Green  = new Colour("Green",  Color.Green);
		public static readonly Colour Yellow = new Colour("Yellow", Color.Yellow);
		public static readonly Colour Red    = new Colour("Red",    Color.Red);

		/// <summary>
		/// Pens of one colour indexed by thickness, made on first use.
		/// </summary>
		private class PenList : IPenList
		{
			private Color colour;
			private System.Collections.Generic.Dictionary<int, Pen> pens = new System.Collections.Generic.Dictionary<int, Pen>();

			public PenList(Color _colour)
			{
				colour = _colour;
			}

			public Pen this[int thickness]
			{
				get
				{
					Pen pen;
					// Each thickness gets one pen, made the first time it is asked for, so
					// ThickPen[3] returns the same Pen object on every later call for this colour.
					if (!pens.TryGetValue(thickness, out pen))
					{
						pen = new Pen(colour, thickness);
						pens[thickness] = pen;
					}
					return pen;
				}
			}
		}

		private string name;
		private Color colour;
		private Pen pen;
		private Pen dottedPen;
		private Brush brush;
		private PenList thickPen;

		public Colour(string _name, Color _colour)
		{
			name = _name;
			colour = _colour;
		}

		public bool IsTheSameAs(IColour other)
		{
			// Only the ARGB values are compared, so differently named colours with the same value
			// match. Because TheColour forwards, a ColourPointer matches whatever colour it
			// currently refers to.
			return other != null && other.TheColour.ToArgb() == colour.ToArgb();
		}

		/// <summary>
		/// The colour's ARGB value.
		/// </summary>
		public int Ident { get { return colour.ToArgb(); } }

		public string Name { get { return name; } }

		public Color TheColour { get { return colour; } }

		public Pen Pen
		{
			get
			{
				if (pen == null) pen = new Pen(colour);
				return pen;
			}
		}

		public Pen DottedPen
		{
			get
			{
				if (dottedPen == null)
				{
					dottedPen = new Pen(colour);
					dottedPen.DashStyle = DashStyle.Dot;
				}
				return dottedPen;
			}
		}

		public Brush Brush
		{
			get
			{
				if (brush == null) brush = new SolidBrush(colour);
				return brush;
			}
		}

		/// <summary>
		/// The complementary colour.
		/// </summary>
		public IColour Inverse
		{
			// Alpha is kept and each other channel is flipped, so (255, 200, 50, 0) becomes (255,
			// 55, 205, 255). A new Colour is built on every access, so its pens are not shared.
			get { return new Colour("Inverse " + name, Color.FromArgb(colour.A, 255 - colour.R, 255 - colour.G, 255 - colour.B)); }
		}

		/// <summary>
		/// Black or white, whichever stands out more against this colour.
		/// </summary>
		public IColour StandOut
		{
			// GetBrightness is HSL lightness from 0 to 1. Pure yellow has (1 + 0) / 2 = 0.5, which
			// is not above the threshold, so it gets White.
			get { return colour.GetBrightness() > 0.5f ? Black : White; }
		}

		public IPenList ThickPen
		{
			get
			{
				if (thickPen == null) thickPen = new PenList(colour);
				return thickPen;
			}
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// A named colour that forwards to another colour (its Reference), which can be changed.
	/// </summary>
	public class ColourPointer : IColour
	{
		private int ident;
		private string name;
		private IColour reference;

		public ColourPointer(int _ident, string _name, IColour _reference)
		{
			ident = _ident;
			name = _name;
			reference = _reference;
		}

		public IColour Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public bool IsTheSameAs(IColour other)
		{
			// Every member except Ident and Name reads reference, so these calls depend on
			// Reference having been set.
			return other != null && reference.IsTheSameAs(other);
		}

		public int Ident { get { return ident; } }
		public string Name { get { return name; } }
		public Color TheColour { get { return reference.TheColour; } }
		public Pen Pen { get { return reference.Pen; } }
		public Pen DottedPen { get { return reference.DottedPen; } }
		public Brush Brush { get { return reference.Brush; } }
		public IColour Inverse { get { return reference.Inverse; } }
		public IColour StandOut { get { return reference.StandOut; } }
		public IPenList ThickPen { get { return reference.ThickPen; } }

		public override string ToString()
		{
			return name;
		}
	}
}
