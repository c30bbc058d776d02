using System;
using System.Drawing;
using Lorlerix.Mmi;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// This can be inserted into a table
    /// </summary>
    public class Field : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Construct a Field from a name and a value
        /// </summary>
        /// <param name="name">The name for the field</param>
        /// <param name="value">The value to display</param>
        public Field(string name, string value)
        {
            this.name = new MmiButton();
            this.name.FontSize = Style.Instance.SmallFontSize;
            this.name.Text = name;
            this.name.TextAlign = MmiButton.Align.Left;

            this.value = new MmiButton();
            this.value.FontSize = Style.Instance.SmallFontSize;
            this.value.Text = value;
            this.value.TextAlign = MmiButton.Align.Right;
        }

        /// <summary>
        /// Construct a Field from a name and a value, with a specific font size for the name
        /// </summary>
        /// <param name="name">The name for the field</param>
        /// <param name="value">The value to display</param>
        /// <param name="size">The font size to use for the name</param>
        public Field(string name, string value, int size)
        {
            this.name = new MmiButton();
            // Only the name uses the given size; the value and Height keep the small font size.
            this.name.FontSize = size;
            this.name.Text = name;
            this.name.TextAlign = MmiButton.Align.Left;

            this.value = new MmiButton();
            this.value.FontSize = Style.Instance.SmallFontSize;
            this.value.Text = value;
            this.value.TextAlign = MmiButton.Align.Right;
        }
        /// <summary>
        /// Construct a Field from a name and a value along with a flag that indicates whether the value can
        /// be changed by the user.
        /// </summary>
        /// <param name="name">The name for the field</param>
        /// <param name="value">The value to display</param>
        /// <param name="modifiable">True if the value is changeable by the user, otherwise false</param>
        public Field(string name, string value, bool modifiable)
        {
            this.name = new MmiButton();
            this.name.FontSize = Style.Instance.SmallFontSize;
            this.name.Text = name;
            this.name.TextAlign = MmiButton.Align.Left;

            this.value = new MmiButton();
            this.value.FontSize = Style.Instance.SmallFontSize;
            this.value.Text = value;
            this.value.TextAlign = MmiButton.Align.Right;

            // The other constructors leave this false.
            this.modifiable = modifiable;


        }
        #endregion
        #region Properties

        /// <summary>
        /// Get the height of a field, which is the same for all fields
        /// </summary>
        public static int Height
        {
            get
            {
                // Zero means not yet measured. The height is measured once and shared by every
                // Field, so a later change to the small font size is not picked up.
                if (height == 0)
                {
                    // The font is only needed for measuring and is released right after.
                    using (Font font = new Font(
                            Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
                    {
                        // This is the sample text height plus a margin above and below. For
                        // example, a 14-pixel text with a margin of 2 gives 18.
                        height = OffScreen.Instance.
                            MmiMeasureString("STRING", font).Height + MmiButton.DefaultMargin * 2;
                    }
  
                }

                return height;
            }
        }

      

        /// <summary>
        /// The name of the field
        /// </summary>
        public MmiButton Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The Value to display
        /// </summary>
        public MmiButton Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// The width of the Field
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// True if the value can be changed
        /// </summary>
        public bool Modifiable
        {
            get
            {
                return modifiable;
            }
            set
            {
                modifiable = value;
            }
        }

        /// <summary>
        /// The location on the display of the field
        /// </summary>
        public Point Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;   
            }
            set
            {
                selected = value;
                // The highlight is drawn by the value button, so selection is forwarded to it.
                // Value must still be set when this runs.
                Value.Selected = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Draw the Field
        /// </summary>
        public void Draw()
        {
            Point drawPos = Location;

            // The name starts at the field's left edge.
            name.Location = drawPos;
            name.Draw();

            // drawPos is a copy, so Location is left unchanged. For example, Location.X 10, Width
            // 200 and a value width of 60 put the value at X 150. Width should be at least the
            // value's width to keep the value inside the field.
            drawPos.X += (Width - value.Width); // right justify the value
            value.Location = drawPos;
            value.Draw();
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. Both buttons are released whatever disposing is, and the
            // ones released are whichever buttons the properties hold at that point.
            if (!disposed)
            {
                if (name != null)
                {
                    name.Dispose();
                    name = null;
                }
                if (value != null)
                {
                    value.Dispose();
                    value = null;
                }
                disposed = true;
            }
        }
        #endregion
        #region Data

        private static int height;
        private bool disposed;
        private MmiButton name;
        private MmiButton value;
        private bool modifiable;
        private Point location;
        private int width;
        private bool selected;
        #endregion
    }
}
