/*
 * Draws a vertical list of FieldOptions beside a field row, right-aligned within the parent area,
 * and scrolls the options so the selected one sits on the field's own row. UP and DOWN move the
 * selection in the shared FieldOptions. OK closes the popup and keeps the selection; BACK rolls it
 * back and closes. Opening through Visible blurs the whole style and switches to the mute palette;
 * closing restores the day or night palette. Buttons are rebuilt on every Draw, so it is enough to
 * change the options or ScreenIndex and redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Lorlerix.API;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    // ------------------------------------------------------------------------------------
    /// <summary>
    /// Popup list used to pick one of several field options.
    /// </summary>
    // ------------------------------------------------------------------------------------
    public class PopupWidget : BaseWidget
    {
        // ---------------------------------------------------------------------
        // Members
        // ---------------------------------------------------------------------
        #region Class implementation

        private Boolean disposed;
        private Size parentSize;
        private Point parentLocation;
        private Boolean visible;
        private List<MmiButton> buttonList = new List<MmiButton>();
        private FieldOptions fieldOptions;
        private int screenIndex;

        #endregion

        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------
        #region Class implementation

        public bool Visible
        {
            // The setter affects global Style state and forces a full redraw, not just this
            // widget.
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                OffScreen.Instance.RedrawAll = true;
                Style.Instance.Blur = value;
                if (value) // blur
                {
                    Style.Instance.Palette = Style.ColorPalette.Mute;
                }
                else // restore
                {
                    if (Style.Instance.Day)
                    {
                        Style.Instance.Palette = Style.ColorPalette.Day;
                    }
                    else
                    {
                        Style.Instance.Palette = Style.ColorPalette.Night;
                    }
                }
            }
        }

        /// <summary>
        /// The row of the field being edited, counted in Field.Height rows from the top of the
        /// parent area.
        /// </summary>
        public int ScreenIndex
        {
            get
            {
                return screenIndex;
            }
            set
            {
                screenIndex = value;
            }
        }

        public Size ParentSize
        {
            get
            {
                return parentSize;
            }
            set
            {
                parentSize = value;
            }
        }

        public Point ParentLocation
        {
            get
            {
                return parentLocation;
            }
            set
            {
                parentLocation = value;
            }
        }

        #endregion

        // ---------------------------------------------------------------------
        // Public Methods
        // ---------------------------------------------------------------------
        #region Class implementation

        public void SetFieldOptions(FieldOptions fieldOptions)
        {
            this.fieldOptions = fieldOptions;
        }

        /// <summary>
        /// Draws nothing until both Visible is true and options have been set.
        /// </summary>
        public void Draw()
        {
            if (visible == false)
            {
                return;
            }

            if (fieldOptions == null)
            {
                return;
            }

            // Determine number of buttons required
            int buttonCount;
            // The number of rows that fit in the parent. For example, a height of 240 with rows of
            // 40 gives 6, and the popup shows at most that many options.
            int maximum = parentSize.Height / Field.Height;

            if (fieldOptions.Count < maximum)
            {
                buttonCount = fieldOptions.Count;
            }
            else
            {
                buttonCount = maximum;
            }
            
            // Setup buttons
            foreach (MmiButton button in buttonList)
            {
                button.Dispose();
            }
            buttonList.Clear();
            for (int i = 0; i < buttonCount; i++)
            {
                MmiButton button = new MmiButton();
                button.FontSize = Style.Instance.SmallFontSize;
                button.TextAlign = MmiButton.Align.Right;
                button.BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                button.TextColor = Style.Instance.PopupTextColorDelegate;
                button.BlurEnabled = false;
                buttonList.Add(button);
            }

            // Determine popup index
            int popupIndex = screenIndex - ((buttonList.Count - 1) / 2);
            if (popupIndex < 0)
            {
                popupIndex = 0;
            }
            if (popupIndex + buttonList.Count > maximum)
            {
                popupIndex = maximum - buttonList.Count;
            }

            // Determine maximum options text size
            Width = 0;
            using (Font font = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
            {
                for (int index = 0; index < fieldOptions.Count; index++)
                {
                    // The width comes from the longest option text, even ones not shown, plus a
                    // margin on both sides.
                    int width = OffScreen.Instance.MmiMeasureString(fieldOptions[index], font).Width + 2 * MmiButton.DefaultMargin;
                    if (width > Width)
                    {
                        Width = width;
                    }
                }
            }
            Height = buttonCount * Field.Height;

            // Calculate dimensions
            Point location = parentLocation;
            // Right-aligns the popup inside the parent area.
            location.X += parentSize.Width - Width;
            location.Y += popupIndex * Field.Height;
            Location = location;

            // Set button text
            int first = screenIndex - popupIndex;
            int count = fieldOptions.SelectedIndex;
            count -= first;
            if (count < 0)
            {
                count += fieldOptions.Count;
            }
            foreach (MmiButton button in buttonList)
            {
                button.Text = fieldOptions[count];
                if (count == fieldOptions.SelectedIndex)
                {
                    button.BackgroundColor = Style.Instance.PopupSelectColorDelegate;
                }
                count++;
                if (count == fieldOptions.Count)
                {
                    count = 0;
                }
            }

            // Fills the popup area with the select colour before the buttons are drawn.
            using (SolidBrush brush = new SolidBrush(Style.Instance.GetPopupSelectColor()))
            {
                OffScreen.Instance.Gx.FillRectangle(brush, Location.X, Location.Y, Width, Height);
            }

            // Position buttons
            Point buttonLocation = Location;
            foreach (MmiButton button in buttonList)
            {
                button.Height = Field.Height;
                button.Width = Width;
                button.Location = buttonLocation;
                buttonLocation.Y += Field.Height;
            }

            // Draw buttons
            foreach (MmiButton button in buttonList)
            {
                button.Draw();
            }
        }

        /// <summary>
        /// Returns false for any key other than UP, DOWN, OK and BACK, so the caller can handle
        /// that key itself.
        /// </summary>
        public Boolean PopupWidgetKeyDown(KEY keyCode)
        {
            Boolean handled = true;
            switch (keyCode)
            {
                case KEY.UP:
                {
                    if (fieldOptions != null)
                    {
                        fieldOptions.PreviousSelection();
                    }
                    break;
                }
                case KEY.DOWN:
                {
                    if (fieldOptions != null)
                    {
                        fieldOptions.NextSelection();
                    }
                    break;
                }
                case KEY.OK:
                case KEY.BACK:
                {
                    if (keyCode == KEY.BACK)
                    {
                        // Rollback undoes selection changes made since StartEdit.
                        fieldOptions.Rollback();
                    }
                    // Sets the field directly instead of going through Visible, then repeats what
                    // the setter does for false: a full redraw, the day or night palette, and no
                    // blur.
                    visible = false;
                    OffScreen.Instance.RedrawAll = true;
                    if (Style.Instance.Day)
                    {
                        Style.Instance.Palette = Style.ColorPalette.Day;
                    }
                    else
                    {
                        Style.Instance.Palette = Style.ColorPalette.Night;
                    }
                    Style.Instance.Blur = false;
                    break;
                }
                default:
                {
                    handled = false;
                    break;
                }
            }
            return handled;
        }

        #endregion

        // ---------------------------------------------------------------------
        // Protected Methods
        // ---------------------------------------------------------------------
        #region Class implementation

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Override for resource handling
        /// </summary>
        /// <param name="disposing">True if disposing managed resources</param>
        // ------------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls harmless. Buttons are disposed only when
            // called with disposing true, and the list is set to null after that.
            if (disposed == false)
            {
                if (disposing)
                {
                    if (buttonList != null)
                    {
                        foreach (MmiButton button in buttonList)
                        {
                            button.Dispose();
                        }
                        buttonList.Clear();
                        buttonList = null;
                    }
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
