using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Base class for styled artists. Just draws the base
	/// graphic at the full size, and returns the 'Available'
	/// as its view size.
	/// </summary>
	public class SimpleArtist: IArtist
	{
		#region Constructor
		/// <summary>
		/// Constructor assigns a base font.
		/// </summary>
		public SimpleArtist()
		{
			// A new artist needs calculation before its first draw.
			needsCalc = true;
			baseFont = new Font("Trebuchet", 10, FontStyle.Regular);
		}
		#endregion

		#region Fields
		/// <summary>
		/// A hidden internal font.
		/// </summary>
		public Font TheFont;

		/// <summary>
		/// Flag if calculation needs updating
		/// </summary>
		private bool needsCalc;


		/// <summary>
		/// View size
		/// </summary>
		private Size viewSize;

		/// <summary>
		/// Base font
		/// </summary>
		private Font baseFont;
		#endregion

		#region Properties
		/// <summary>
		/// Called to update the artist with a graphics object,
		/// before a view size request for calculating the given size.
		/// 
		/// This base version calls the SimpleCalculate method too.
		/// </summary>
		/// <param name="g">Graphics context</param>
		/// <param name="available">Available size</param>
		/// <returns>The calculated view size</returns>
		public virtual Size Calculate(Graphics g, Size available)
		{
			// The SimpleCalculate result is cached as the view size and the flag is cleared.
			// Subclasses size themselves by overriding SimpleCalculate.
			viewSize  = this.SimpleCalculate(g, available);
			needsCalc = false;
			return viewSize;
		}


		/// <summary>
		/// Flag whether calculation is needed
		/// </summary>
		public bool NeedsCalculation
		{
			get { return this.needsCalc; }
			set { this.needsCalc = value; }
		}

		/// <summary>
		/// Current view size; changing it flags a recalculation.
		/// </summary>
		public Size ViewSize
		{
			get { return this.viewSize; }
			set
			{
				// Only a real change sets the flag, so assigning the same size does not force a
				// recalculation.
				if (this.viewSize != value)
				{
					this.viewSize = value;
					this.NeedsCalculation = true;
				}
			}
		}

		public virtual Size SimpleCalculate(Graphics g, Size available)
		{
			return available;
		}

		public virtual void Draw(Graphics g)
		{
		}

		/// <summary>
		/// Draw an alternative version of the artist, in a
		/// smallish rectangle.
		/// </summary>
		/// <param name="g">Graphics context</param>
		/// <param name="rect">Rectangle to draw in</param>
		public virtual void DrawThumbnail(Graphics g, Rectangle rect)
		{
			// The base version ignores rect and draws at full size.
			this.Draw(g);
		}

		/// <summary>
		/// Base font for artist.
		/// </summary>
		public virtual Font BaseFont
		{
			get { return this.baseFont; }
			set
			{
				// TheFont is cleared so that anything derived from the old base font is rebuilt on
				// the next calculation.
				this.baseFont = value;
				this.TheFont = null;
				this.NeedsCalculation = true;
			}
		}
		#endregion

	}

	/// <summary>
	/// Delegate artist that just passes function calls
	/// to another artist.
	/// </summary>
	public class TransferArtist : IArtist
	{
		private IArtist artist;

		/// <summary>
		/// Method <c>Calculate</c> A call to the linked artist.
		/// </summary>
		public Size Calculate(Graphics g, Size available)
		{
			// With no linked artist, Calculate returns available, NeedsCalculation is false,
			// ViewSize is empty, and nothing is drawn.
			if (artist != null)
				return artist.Calculate(g, available);
			else
				return available;
		}

		/// <summary>
		/// Whether the linked artist needs calculation; false if no linked artist
		/// </summary>
		public bool NeedsCalculation
		{
			get { return (artist != null && artist.NeedsCalculation); }
		}

		/// <summary>
		/// View size of the linked artist; empty if no linked artist
		/// </summary>
		public Size ViewSize
		{
			get { return artist != null ? artist.ViewSize : new Size(0, 0); }
		}

		/// <summary>
		/// Draw is called to the linked artist.
		/// </summary>
		public void Draw(Graphics g)
		{
			if (artist != null)
				artist.Draw(g);
		}

		/// <summary>
		/// Draw an alternative version of the artist, in a
		/// smallish rectangle.
		/// </summary>
		/// <param name="g">Graphics context</param>
		/// <param name="rect">Rectangle to draw in</param>
		public void DrawThumbnail(Graphics g, Rectangle rect)
		{
			if (artist != null)
				artist.DrawThumbnail(g, rect);
		}

		/// <summary>
		/// <c>Artist</c> is the linked artist.
		/// </summary>
		public IArtist Artist
		{
			get { return this.artist; }
			set { this.artist = value; }
		}
	}
}
