/*
 * Lays out a list of MmiButtons as a grid, pages it when it does not fit, draws the current page
 * and moves the selection with the arrow keys. UpdateWidgetLayout runs from the constructor,
 * ButtonSize, AddField and RemoveField. It derives grid capacity from the widget size and button
 * size. When the buttons overflow one page, it reserves an ArrowMargin strip at each side for page
 * arrows. Draw fixes numColumns and numRows for the current page. GridWidgetKeyDown relies on
 * those values, so a Draw should run before key handling. Both share selected and pageNumber.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    

    /// <summary>
    /// Summary description for GridWidget.
    /// </summary>
    public class GridWidget : BaseWidget
    {
        #region Private Properties

        /// <summary>
        /// Pixel width of the strip kept free at each side for the page arrows; also the starting
        /// button width and height.
        /// </summary>
        private const int ArrowMargin = 20;
        private bool disposed = false;
        private List<Lorlerix.Mmi.BaseClasses.MmiButton> buttonList;
        private Size buttonSize;
        private int maxButtonsPerPage;
        private int maxRows;
        private int maxColumns;
        private int numColumns;
        private int numRows;
        /// <summary>
        /// Index into the whole buttonList, not relative to the current page.
        /// </summary>
        private int selected;
        private bool arrowsVisible;
        private Size pageSize;
        private Point pageLocation;
        /// <summary>
        /// Equals Count when everything fits on one page, otherwise maxButtonsPerPage.
        /// </summary>
        private int buttonsPerPage;
        private int pageNumber;
        private int buttonGapVertical;
        private int buttonGapHorizontal;
        /// <summary>
        /// When set, Draw stops re-marking the selected button, so a hidden selection stays hidden
        /// until RestoreSelection.
        /// </summary>
        private bool selectionLockout;

        #endregion

        #region ctor's

        /// <summary>
        /// Starts with 20x20 buttons, 5-pixel gaps and wrapping on; layout must be recomputed
        /// whenever buttons or button size change.
        /// </summary>
        public GridWidget()
        {
            selected = 0;
            buttonSize = new Size(ArrowMargin, ArrowMargin);
            buttonList = new List<Lorlerix.Mmi.BaseClasses.MmiButton>();
            buttonGapHorizontal = 5;
            buttonGapVertical = 5;
            WrapSelection = true;
            UpdateWidgetLayout();
        }
	
        #endregion

        #region Protected Overriden Methods

        public Size ButtonSize
        {
            get { return buttonSize; }
            set { buttonSize = value; UpdateWidgetLayout(); }
        }

        /// <summary>
        /// Only UP and DOWN honour this; LEFT and RIGHT wrap regardless.
        /// </summary>
        public bool WrapSelection
        {
            set;
            get;
        }

        public int SelectedIndex
        {
            get { return selected; }
            // The setter neither deselects the old button nor changes pageNumber.
            set { selected = value; }
        }
        public void RemoveSelection()
        {
            if (selected >= 0 && selected < buttonList.Count)
            {
                SelectedButton.Selected = false;
                selectionLockout = true;
            }
        }
        public void RestoreSelection()
        {
            if (selected >= 0 && selected < buttonList.Count)
            {
                SelectedButton.Selected = true;
                selectionLockout = false;
            }
        }
        public Lorlerix.Mmi.BaseClasses.MmiButton SelectedButton
        {
            // Indexes the list directly, so callers need a non-empty list and an in-range
            // selected.
            get { return buttonList[selected]; }
        }
        public int Count
        {
            get { return buttonList.Count; }
        }

        public Lorlerix.Mmi.BaseClasses.MmiButton this[int index]
        {
            get { return buttonList[index]; }
            set { buttonList[index] = value; }
        }
       
        public void AddField(Lorlerix.Mmi.BaseClasses.MmiButton field)
        {
            buttonList.Add(field);
            UpdateWidgetLayout();
        }

        /// <summary>
        /// Removes the first button, not the selected one, then re-lays-out.
        /// </summary>
        public void RemoveField()
        {
            buttonList.RemoveAt(0);
            UpdateWidgetLayout();
        }

        /// <summary>
        /// Main draw method
        /// </summary>
        public void Draw()
        {
            if (buttonList.Count == 0)
            {
                return;
            }
            // The selected button is re-marked on every draw unless selection is locked out.
            if (!selectionLockout && selected >= 0 && selected < buttonList.Count)
            {
                buttonList[selected].Selected = true;
            }
            // Calculate number of buttons left to draw
            int numLeft = buttonList.Count - (buttonsPerPage * pageNumber);

            // This is a fix for list box shrinkage.
            while (numLeft <= 0 && pageNumber > 0)
            {
                // The current page can be left empty after buttons are removed, so step back to
                // the last non-empty one. Example: buttonsPerPage 6, page 2, Count now 8 gives
                // 8-12=-4, then page 1 gives 2 buttons.
                pageNumber--;
                numLeft = buttonList.Count - (buttonsPerPage * pageNumber);

                if (numLeft > 0)
                {
                    break;
                }
            }

            // Never draw more than one page's worth.
            if (numLeft > maxButtonsPerPage)
            {
                numLeft = maxButtonsPerPage;
            }

            // A short last page uses fewer columns than maxColumns.
            if (numLeft < maxColumns)
            {
                numColumns = numLeft;
            }
            else
            {
                numColumns = maxColumns;
            }

            // Rows round up: 7 buttons in 3 columns give 2 full rows plus 1 partial, so 3.
            numRows = numLeft / numColumns;

            if (numLeft % numColumns != 0)
            {
                numRows++;
            }

            // Centres the full-width grid horizontally. Example: page width 315, button width 100,
            // gap 5 gives (320 - 3*105)/2 = 2 pixels of left indent.
            int remainder = ((pageSize.Width + buttonGapHorizontal) -
                (maxColumns * (buttonSize.Width + buttonGapHorizontal))) / 2;
            Point nextLocation = pageLocation;
            nextLocation.X += remainder;

            int colCount = 0;

            int start = buttonsPerPage * pageNumber;

            for (int i = 0; i < numLeft; i++)
            {
                // After numColumns buttons, return to the left edge and move down one row plus the
                // vertical gap.
                if (colCount == numColumns)
                {
                    colCount = 0;
                    nextLocation.X = pageLocation.X + remainder;
                    nextLocation.Y += buttonSize.Height + buttonGapVertical;
                }

                colCount++;
                // Each button is sized and placed before drawing; X then advances by the button's
                // actual Width.
                buttonList[i + start].Size = buttonSize;
                buttonList[i + start].Location = nextLocation;
                buttonList[i + start].Draw();
                nextLocation.X += buttonList[i + start].Width + buttonGapHorizontal;
            }

            if (arrowsVisible)
            {
                DrawArrows();
            }
        }

        /// <summary>
        /// Returns whether a redraw is needed: false for an empty list, an out-of-range selection,
        /// an unhandled key, or an UP or DOWN that could not move.
        /// </summary>
        public bool GridWidgetKeyDown(KEY keyCode)
        {
            if (buttonList.Count == 0)
            {
                return false;
            }

            if (selected < 0 || selected >= buttonList.Count)
            {
                return false;
            }

            bool redraw = true;

            int newUpIndex;
            int newDownIndex;

            switch (keyCode)
            {
                case KEY.UP:
                    // UP example with 7 buttons, 3 columns, 3 rows: selected 1 gives -2, below the
                    // page start, so wrap adds 9 to reach 7; that is past the last button, so
                    // subtract 3 to land on 4, the bottom of column 1.
                    newUpIndex = selected - numColumns;

                    if (newUpIndex < pageNumber * maxButtonsPerPage)
                    {
                        if (WrapSelection)
                        {
                            newUpIndex += numRows * numColumns;
                            if (newUpIndex > buttonList.Count - 1)
                            {
                                newUpIndex -= numColumns;
                            }
                        }
                        else
                        {
                            newUpIndex = selected;
                        }
                    }

                    if (newUpIndex != selected)
                    {
                        buttonList[selected].Selected = false;
                        selected = newUpIndex;
                    }
                    else
                    {
                        redraw = false;
                    }

                    break;

                case KEY.DOWN:
                    // DOWN example with the same grid: from 4 the target 7 lies inside the page
                    // but past Count, so subtract 3*(3-1) to reach 1, the top of the column; from
                    // 6 the target 9 leaves the page, so subtract 9 to reach 0.
                    newDownIndex = selected + numColumns;

                    //next key down puts butons off current screen
                    if (newDownIndex >= pageNumber * maxButtonsPerPage + (numColumns * numRows))
                    {
                        if (WrapSelection)
                        {
                            newDownIndex -= numColumns * numRows;

                        }
                        else
                        {
                            newDownIndex = selected;
                        }
                    }
                        //next key down puts buttons off end of the last page of buttons
                    else if (newDownIndex >= buttonList.Count)
                    {
                        if (WrapSelection)
                        {
                            newDownIndex -= numColumns * (numRows - 1);
                        }
                        else
                        {
                            newDownIndex = selected;
                        }
                    }
                    
                    
                    if (newDownIndex != selected)
                    {
                        buttonList[selected].Selected = false;
                        selected = newDownIndex;
                    }
                    else
                    {
                        redraw = false;
                    }

                    break;

                case KEY.RIGHT:
                    // RIGHT always moves and always asks for a redraw.
                    buttonList[selected].Selected = false;
                    selected++;

                    // arrangement for left and right arrows

                    // Detect overstep to the right
                    if (arrowsVisible)
                    {
                        // With arrows shown, stepping past the end of any row turns the page.
                        // Example: 3 columns, 6 per page, 10 buttons: from 2 to 3, 3%3==0, so page
                        // 1 begins and selected becomes 6. Past the last page it wraps to page 0.
                        if (selected % maxColumns == 0)
                        {
                            pageNumber++;
                            if (maxButtonsPerPage * pageNumber >= buttonList.Count)
                            {
                                // Wrap the page number
                                pageNumber = 0;
                            }
                            selected = maxButtonsPerPage * pageNumber;
                            OffScreen.Instance.RedrawAll = true;
                        }
                        else if (selected == buttonList.Count)
                        {
                            // Stepping past the last button returns to the first page.
                            selected = 0;
                            pageNumber = 0;
                            OffScreen.Instance.RedrawAll = true;
                        }
                    }
                    else if (selected == buttonList.Count)
                    {
                        selected = 0;
                    }

                    break;
                case KEY.LEFT:
                    // LEFT always moves and always asks for a redraw.
                    buttonList[selected].Selected = false;

                    if (arrowsVisible)
                    {
                        // With arrows shown, leaving the first column turns back a page.
                        if (selected % maxColumns == 0)
                        {
                            pageNumber--;

                            if (pageNumber < 0)
                            {
                                // The last page index is Count/maxButtonsPerPage rounded up, minus
                                // one: 10 buttons at 6 per page gives 0, plus 1 for the remainder,
                                // so page 1.
                                pageNumber = (buttonList.Count / maxButtonsPerPage) - 1;
                                if ((buttonList.Count % maxButtonsPerPage) != 0)
                                {
                                    pageNumber++;
                                }
                            }

                            // Lands on the last column of the first row of the new page, using
                            // numColumns from the last Draw. If that index is past the end, it
                            // falls back to the page's first button.
                            selected = (maxButtonsPerPage * pageNumber) + numColumns - 1;
                            if (selected >= buttonList.Count)
                            {
                                selected = maxButtonsPerPage * pageNumber;
                            }
                            OffScreen.Instance.RedrawAll = true;
                        }
                        else
                        {
                            selected--;
                        }
                    }
                    else
                    {
                        selected--;
                        if (selected < 0)
                        {
                            // Without paging, LEFT from the first button wraps to the last.
                            selected = buttonList.Count - 1;
                        }
                    }

                    break;
                default:
                    redraw = false;
                    break;
            }
            return redraw;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes every button the grid holds and drops the list; the grid owns its buttons.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (buttonList != null)
                    {
                        foreach (Lorlerix.Mmi.BaseClasses.MmiButton field in this.buttonList)
                        {
                            field.Dispose();
                        }
                        buttonList.Clear();
                        buttonList = null;
                    }
                }
                this.disposed = true;
            }
           base.Dispose(disposing);
        }
        #endregion

        #region Private and Protected variables

        /// <summary>
        /// Copies the widget bounds, then shrinks the page by ArrowMargin on each side only when
        /// paging is needed; capacity is still measured on the full widget width.
        /// </summary>
        protected override void UpdateWidgetLayout()
        {
            pageSize = this.Size;
            pageLocation = this.Location;

            CalcMaxButtonsPerPage();

            if (this.buttonList.Count <= maxButtonsPerPage)
            {
                this.buttonsPerPage = this.buttonList.Count;
                this.arrowsVisible = false;
            }
            else
            {
                this.arrowsVisible = true;
                this.buttonsPerPage = maxButtonsPerPage;
                this.pageSize.Width -= ArrowMargin * 2;
                this.pageLocation.X += ArrowMargin;
                this.arrowsVisible = true;
            }
        }

        private void CalcMaxButtonsPerPage()
        {
            // One gap fewer than buttons fits in a row, hence the added gap. Example: width 315,
            // button 100, gap 5 gives 320/105 = 3 columns.
            maxColumns = (this.Size.Width + buttonGapHorizontal) /
                (this.buttonSize.Width + buttonGapHorizontal);

            maxRows = (this.Size.Height + this.buttonGapVertical) /
                (this.buttonSize.Height + this.buttonGapVertical);

            maxButtonsPerPage = maxColumns * maxRows;
        }

        // Draw an arrow
        private void DrawArrows()
        {
            // Left arrow points left: tip at mid-height, base 10 pixels right, 40 pixels tall.
            Point p1 = new Point(0, 20);
            Point p2 = new Point(10, 0);
            Point p3 = new Point(10, 40);

            //Right
            Point p4 = new Point(0, 0);
            Point p5 = new Point(10, 20);
            Point p6 = new Point(0, 40);

            Point offsetLeft = this.Location;
            offsetLeft.X += 5;
            // Both arrows are centred vertically; the 40-pixel height is twice ArrowMargin.
            offsetLeft.Y += this.Height / 2 - ArrowMargin;

            p1.X += offsetLeft.X; p1.Y += offsetLeft.Y;
            p2.X += offsetLeft.X; p2.Y += offsetLeft.Y;
            p3.X += offsetLeft.X; p3.Y += offsetLeft.Y;

            Point offsetRight = this.Location;
            // The right arrow spans Width-15 to Width-5, inside the right ArrowMargin strip, as
            // the left one spans 5 to 15.
            offsetRight.X += this.Width - 15;
            offsetRight.Y += this.Height / 2 - ArrowMargin;

            p4.X += offsetRight.X; p4.Y += offsetRight.Y;
            p5.X += offsetRight.X; p5.Y += offsetRight.Y;
            p6.X += offsetRight.X; p6.Y += offsetRight.Y;

            Point[] left = { p1, p2, p3 };
            Point[] right = { p4, p5, p6 };

            using (SolidBrush arrow = new SolidBrush(Style.Instance.GetArrowColor()))
            {
                // Fill
                OffScreen.Instance.Gx.FillPolygon(arrow, left);
                OffScreen.Instance.Gx.FillPolygon(arrow, right);
            }
        }
        #endregion
    }
}
