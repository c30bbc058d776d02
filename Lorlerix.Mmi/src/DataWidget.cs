using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Reflection;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
	public class DataWidget : BaseWidget
	{
		public const string cDefaultApplyText = "  Apply  ";

		private const int ArrowMargin = 20; // Space reserved for arrows.
		private const int InvalidSelection = -1;

		private bool disposed;


		private List<Field> fieldList = new List<Field>();
		private bool enabled = true;
		private bool modifiable;
		private MmiButton applyButton = new MmiButton();
		private MmiButton clientButton = new MmiButton();

		private Size pageSize;
		private Point pageLocation;

		private int selectedField = InvalidSelection; // The index the field the cursor is set to.
		private int fieldsPerPage;
		private int pageNumber;                       // The currently selected page.
		private int pageCount;                        // The number of pages needed to display the field list.
		private bool arrowsVisible;

		private Bitmap buttonBitmap;

		public event EventHandler FieldSelected;

		///////////////////////////////
		// Public Member Functions.
		///////////////////////////////

		/// <summary>
		/// Initializes a new instance of the DataWidget class.
		/// </summary>
		public DataWidget()
		{
			ResourceManager imageMananger = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

			// Load resources.
			buttonBitmap = (Bitmap)imageMananger.GetObject("black_button");

			// Initialize components
			applyButton.RegularBitmap = buttonBitmap;
			applyButton.SelectedBitmap = buttonBitmap;
			applyButton.DrawUnselectedBorder = true;
			applyButton.TextMarginWidth = 8;
			applyButton.SelectedBorderWidth = 4;
			applyButton.UnselectedBorderWidth = 1;
			applyButton.TextAlign = MmiButton.Align.Centre;
			applyButton.Text = cDefaultApplyText;
			applyButton.Enabled = true;

			clientButton.Visible = false;
			clientButton.Enabled = true;
			clientButton.RegularBitmap = buttonBitmap;
			clientButton.SelectedBitmap = buttonBitmap;
			clientButton.DrawUnselectedBorder = true;
			clientButton.TextMarginWidth = 8;
			clientButton.SelectedBorderWidth = 4;
			clientButton.UnselectedBorderWidth = 1;
			clientButton.TextAlign = MmiButton.Align.Centre;

			enabled = true;
		}

		/// <summary>
		/// if the Datawidget is modifiable
		/// </summary>
		public bool Modifiable
		{
			get { return modifiable; }

			set
			{
				modifiable = value;

				// Update page layout based upon modifiable status.
				UpdateWidgetLayout();
			}
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>
		/// Reset the properties of the DataWidget.
		/// </summary>
		public void Reset()
		{
			selectedField = InvalidSelection;
			SetSelectField();
		}

		/// <summary>
		/// read-only DataWidget.ApplyButton of MmiButton.
		/// </summary>
		public MmiButton ApplyButton
		{
			get { return applyButton; }
		}

		/// <summary>
		/// General Method
		/// </summary>
		public void ActivateClientButton(string clientButtonText)
		{
			clientButton.Visible = true;
			clientButton.Enabled = true;
			clientButton.Text = clientButtonText;

			// Update page layout based upon client login stauts.
			UpdateWidgetLayout();
		}

		/// <summary>
		/// General Method
		/// </summary>
		public void DeactivateClientButton()
		{
			clientButton.Visible = false;
			clientButton.Enabled = false;

			// Update page layout based upon client login stauts.
			UpdateWidgetLayout();
		}

		/// <summary>
		/// read-only for the Datawidget client button.
		/// </summary>
		public MmiButton ClientButton
		{
			get { return clientButton; }
		}

		/// <summary>
		/// read-only size of the page.
		/// </summary>
		public Size PageSize
		{
			get { return pageSize; }
		}

		/// <summary>
		/// read-only integer of the current page nummber.
		/// </summary>
		public int PageNumber
		{
			get { return pageNumber; }
		}

		/// <summary>
		/// read-only integer of the number of pages.
		/// </summary>
		public int PageCount
		{
			get { return pageCount; }
		}

		/// <summary>
		/// read-only location of the page.
		/// </summary>
		public Point PageLocation
		{
			get { return pageLocation; }
		}

		/// <summary>
		/// DataWidget.SelectedField of a selected field.
		/// </summary>
		public Field SelectedField
		{
			get { return fieldList[selectedField]; }
		}

		/// <summary>
		/// DataWidget.SelectedFieldIndex of the Field List.
		/// </summary>
		public int SelectedFieldIndex
		{
			get { return selectedField; }
		}

		/// <summary>
		/// read-only the field to be print in the index
		/// </summary>
		public int SelectedFieldScreenIndex
		{
			get { return selectedField % fieldsPerPage; }
		}

		/// <summary>
		/// general method for the number of Fields.
		/// </summary>
		public int FieldCount
		{
			get { return fieldList.Count; }
		}

		/// <summary>
		/// General Method to clear all the fields
		/// </summary>
		public void ClearFields()
		{
			foreach (Field w in fieldList)
			{
				w.Dispose();
			}
			fieldList.Clear();
			// The new fields' buttons never drew the old texts, so they cannot erase them.
			OffScreen.Instance.RedrawAll = true;

			UpdateWidgetLayout();
		}

		/// <summary>
		/// General Method to set fields Names
		/// </summary>
		public void SetFieldNames(string[] fieldNames)
		{
			// Destroy any existing field objects.
			foreach (Field w in fieldList)
			{
				w.Dispose();
			}
			fieldList.Clear();
			OffScreen.Instance.RedrawAll = true;

			selectedField = InvalidSelection;

			// Set the number of pages to 0 the fields are not yet loaded so it is not
			// sure they will to be render in the screen.
			pageNumber = 0;

			// Create a new list (using the new values) using the string array parameter
			foreach (string n in fieldNames)
			{
				fieldList.Add(new Field(n, string.Empty));
			}

			UpdateWidgetLayout();

		}

		/// <summary>
		/// Overload of SetFieldName
		/// </summary>
		public void SetFieldNames(string[] fieldNames, int size)
		{
			// Clean View for new page.
			foreach (Field w in fieldList)
			{
				w.Dispose();
			}
			fieldList.Clear();

			selectedField = InvalidSelection;
			pageNumber = 0;

			foreach (string n in fieldNames)
			{
				fieldList.Add(new Field(n, string.Empty, size));
			}
			UpdateWidgetLayout();

		}


		/// <summary>
		/// Add a field with the given name and an empty value
		/// </summary>
		public void AddFieldName(string fieldName)
		{
			fieldList.Add(new Field(fieldName, string.Empty));
			UpdateWidgetLayout();
		}

		public void AddField(string fieldName, string fieldValue, bool modifiable)
		{
			fieldList.Add(new Field(fieldName, fieldValue, modifiable));
			UpdateWidgetLayout();
		}

		/// <summary>
		/// Set the value of a cell identify by an index.
		/// </summary>
		public void SetFieldValue(int index, string value)
		{
			if (fieldList.Count == 0)
				return;

			fieldList[index].Value.Text = value;
		}

		/// <summary>
		/// Set the value of a cell identified by an index, and it is modifiable.
		/// </summary>
		public void SetFieldValue(int index, object value, bool modifiable)
		{
			if (fieldList.Count != 0)
			{
				fieldList[index].Value.Text = value.ToString();
				fieldList[index].Modifiable = modifiable;
			}
		}

		/// <summary>
		/// Overlaod of SetFieldValue - it can change the fontSize
		/// </summary>
		public void SetFieldValue(int index, object value, bool modifiable, int size)
		{
			if (fieldList.Count != 0)
			{
				fieldList[index].Value.Text = value.ToString();
				fieldList[index].Modifiable = modifiable;
				fieldList[index].Value.FontSize = size;
			}
		}

		/// <summary>
		/// Overlaod of SetFieldValue - it can change the font
		/// </summary>
		public void SetFieldValue(int index, object value, bool modifiable, int size, string font)
		{
			if (fieldList.Count != 0)
			{
				fieldList[index].Value.Text = value.ToString();
				fieldList[index].Modifiable = modifiable;
				fieldList[index].Value.FontSize = size;
				fieldList[index].Value.FontName = font;
			}
		}

		/// <summary>
		/// Overlaod of SetFieldValue - it can change the font
		/// </summary>
		public void SetFieldValue(int index, object value, bool modifiable, string font)
		{
			if (fieldList.Count != 0)
			{
				fieldList[index].Value.Text = value.ToString();
				fieldList[index].Modifiable = modifiable;
				fieldList[index].Value.FontName = font;
			}
		}

		/// <summary>
		/// GetFieldValue for a specific index.
		/// </summary>
		public string GetFieldValue(int index)
		{
			if (fieldList.Count != 0)
			{
				return fieldList[index].Value.Text;
			}

			return string.Empty;
		}

		/// <summary>
		/// Getname for a specific index.
		/// </summary>
		public string GetFieldName(int index)
		{
			if (fieldList.Count != 0)
			{
				return fieldList[index].Name.Text;
			}

			return string.Empty;
		}

		/// <summary>
		/// draw method.
		/// </summary>
		public void Draw()
		{
			if (selectedField == InvalidSelection)
				SetSelectField();

			if ((clientButton.Visible == true) || ((modifiable == true) && (applyButton.Visible == true)))
				DrawButtons();

			if (arrowsVisible == true)
				DrawArrows();

			DrawFieldList();
		}

		/// <summary>
		/// Key presses on datawidget.
		/// </summary>
		public bool DataWidgetKeyDown(KEY keyCode)
		{
			if (enabled == false)
				return false;

			bool dataWidgetKeyPressed = true;

			try
			{
				switch (keyCode)
				{
					case KEY.UP:
						SelectNextField(false);
						break;
					case KEY.DOWN:
						SelectNextField(true);
						break;
					case KEY.LEFT:
						if ((clientButton.Selected == true) && (modifiable == true) && (applyButton.Visible == true) && (applyButton.Enabled == true))
						{
							clientButton.Selected = false;
							applyButton.Selected = true;
						}
						else
						{
							if ((applyButton.Selected == true) && (clientButton.Visible == true) && (clientButton.Enabled == true))
							{
								applyButton.Selected = false;
								clientButton.Selected = true;
							}
							else
							{
								if (arrowsVisible == true)
								{
									pageNumber--;

									if (pageNumber < 0)
										pageNumber = pageCount - 1;

									SetSelectField();
									OffScreen.Instance.RedrawAll = true;
								}
							}
						}
						break;
					case KEY.RIGHT:
						if ((clientButton.Selected == true) && (modifiable == true) && (applyButton.Visible == true) && (applyButton.Enabled == true))
						{
							clientButton.Selected = false;
							applyButton.Selected = true;
						}
						else
						{
							if ((applyButton.Selected == true) && (clientButton.Visible == true) && (clientButton.Enabled == true))
							{
								applyButton.Selected = false;
								clientButton.Selected = true;
							}
							else
							{
								if (arrowsVisible == true)
								{
									pageNumber++;

									if (pageNumber >= pageCount)
										pageNumber = 0;

									SetSelectField();
									OffScreen.Instance.RedrawAll = true;
								}
							}
						}
						break;
					case KEY.OK:
						// if clientButton is selected or if there are fields.
						if ((clientButton.Selected == true) || ((fieldList.Count > 0) && (modifiable == true)))
						{
							// Notify sink button is pressed.
							EventHandler handler = FieldSelected;
							if (handler != null)
							{
								handler(this, EventArgs.Empty);
							}
						}
						break;
					default:
						dataWidgetKeyPressed = false;
						break;
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.ToString());
			}
			return dataWidgetKeyPressed;
		}

		///////////////////////////////
		// Protected Member Functions.
		///////////////////////////////

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if ((disposing == true) && (fieldList != null))
				{
					// Dispose of fields stored in the field list.
					foreach (Field w in fieldList)
					{
						w.Dispose();
					}

					// Clear the field list.
					fieldList.Clear();
					fieldList = null;
				}

				if (applyButton != null)
				{
					applyButton.Dispose();
					applyButton = null;
				}

				if (clientButton != null)
				{
					clientButton.Dispose();
					clientButton = null;
				}

				if (buttonBitmap != null)
				{
					buttonBitmap.Dispose();
					buttonBitmap = null;
				}

				disposed = true;
			}

			base.Dispose(disposing);
		}

		///////////////////////////////
		// Private Member Functions.
		///////////////////////////////

		/// <summary>
		/// Updates the page and field list layouts based on the context of the MMI window.
		/// </summary>
		protected override void UpdateWidgetLayout()
		{
			// Copy the size and location of the whole widget widget to the pagesivze and pagelocation.
			pageSize = Size;
			pageLocation = Location;

			if (((modifiable == true) && (applyButton.Visible == true)) || (clientButton.Visible == true))
				pageSize.Height -= Field.Height;

			int fieldsPerPageLocal = pageSize.Height / Field.Height;

			if (fieldList.Count <= fieldsPerPageLocal)
			{
				fieldsPerPage = fieldList.Count;
				arrowsVisible = false;
				pageCount = 1;
			}
			else
			{
				fieldsPerPage = fieldsPerPageLocal;
				pageSize.Width -= ArrowMargin * 2;
				pageLocation.X += ArrowMargin;
				arrowsVisible = true;
				pageCount = fieldList.Count / fieldsPerPage;

				if (fieldList.Count > (pageCount * fieldsPerPage))
					pageCount++;
			}
		}

		/// <summary>
		/// Draw the Arrows.
		/// </summary>
		private void DrawArrows()
		{
			Point[] arrowLeft = new Point[3]
				{
				new Point(0,ArrowMargin),
				new Point(10,0),
				new Point(10,40)
				};

			Point[] arrowRight = new Point[3]
				{
				new Point(0,0),
				new Point(10,ArrowMargin),
				new Point(0,40)
				};


			int offset = 0;

			if ((modifiable == true) && (applyButton.Visible == true))
				offset = applyButton.Height;

			Point location = Location;

			location.X += 5;
			location.Y += (Height / 2) - offset - ArrowMargin;

			for (int i = 0; i < 3; i++)
			{
				arrowLeft[i].X += location.X;
				arrowLeft[i].Y += location.Y;
			}

			location = Location;
			location.X += Width - 15;
			location.Y += (Height / 2) - offset - ArrowMargin;

			for (int i = 0; i < 3; i++)
			{
				arrowRight[i].X += location.X;
				arrowRight[i].Y += location.Y;
			}

			SolidBrush brush = new SolidBrush(Style.Instance.GetArrowColor());

			try
			{
				OffScreen.Instance.Gx.FillPolygon(brush, arrowLeft);
				OffScreen.Instance.Gx.FillPolygon(brush, arrowRight);
			}
			finally
			{
				if (brush != null)
					brush.Dispose();
			}
		}

		/// <summary>
		/// Draw the embbeded buttons.
		/// </summary>
		private void DrawButtons()
		{
			// Calculate total width required for buttons.
			Size totalButtonSize = new Size(0, Math.Max(applyButton.Height, clientButton.Height));

			bool buttonsEnabled = ((modifiable == true) && (applyButton.Visible == true));

			if (buttonsEnabled == true)
				totalButtonSize.Width += applyButton.Width;

			if (clientButton.Visible == true)
			{
				if (buttonsEnabled == true)
					totalButtonSize.Width += 5; // Allow for margin space.

				totalButtonSize.Width += clientButton.Width;
			}

			// Prepare location for draw
			Point buttonLocation = Location;
			buttonLocation.X += ((Width - totalButtonSize.Width) / 2);
			buttonLocation.Y += Height - totalButtonSize.Height - 3;

			// Check if redraw is required and clear off the background.
			if ((OffScreen.Instance.RedrawAll == true) || ((buttonsEnabled == true) && (applyButton.Dirty == true)) || ((clientButton.Visible == true) && (clientButton.Dirty == true)))
			{
				clientButton.Dirty = true;

				// Clear off background.
				using (SolidBrush brush = new SolidBrush(Style.Instance.BackgroundColorDelegate()))
				{
					OffScreen.Instance.Gx.FillRectangle(brush, 0, buttonLocation.Y, Width, totalButtonSize.Height);
				}
			}

			// Draw applybutton if atleast any one of the criteria are satified.
			if (buttonsEnabled == true)
			{
				// Set button size.
				applyButton.FontSize = Style.Instance.SmallFontSize;

				// Max height is height of button and Margin.
				Point currentLoaction = buttonLocation;
				currentLoaction.Y += ((totalButtonSize.Height - applyButton.Height) / 2);

				// Set location of applybutton.
				applyButton.Location = currentLoaction;

				// Draw apply button.Text
				applyButton.Draw();

			}

			// Draw clientbutton if atleast any one of the criteria are satified.
			if (clientButton.Visible == true)
			{
				clientButton.FontSize = Style.Instance.SmallFontSize;

				// Max height is height of button and Margin.
				Point currentLoaction = buttonLocation;

				if (buttonsEnabled == true)
					currentLoaction.X += (applyButton.Width + 5);

				currentLoaction.Y += (totalButtonSize.Height - applyButton.Height) / 2;

				clientButton.Location = currentLoaction;

				// Draw textbox to screen.
				clientButton.Draw();

			}
		}

		/// <summary>
		/// Draw the List of fields.
		/// </summary>
		private void DrawFieldList()
		{
			// Handle page index out of range.
			if (pageNumber >= pageCount)
				pageNumber = pageCount - 1;

			if (pageNumber < 0)
				pageNumber = 0;

			// Calculate index for first field on page.
			int startIndex = fieldsPerPage * pageNumber;

			Point fieldLocation = pageLocation;

			// Draw all fields on page.
			for (int fieldIndex = startIndex; (fieldIndex < startIndex + fieldsPerPage) && (fieldIndex < fieldList.Count); fieldIndex++)
			{
				// Set width of field.
				fieldList[fieldIndex].Width = pageSize.Width;
				fieldLocation.X = pageLocation.X;

				// Set location of field.
				fieldList[fieldIndex].Location = fieldLocation;

				// Go to the next field location.
				fieldLocation.Y += Field.Height;

				// Draw field to screen.
				fieldList[fieldIndex].Draw();
			}
		}

		/// <summary>
		/// Sets the current field cursor to the first visible field.
		/// </summary>
		private void SetSelectField()
		{
			// Nothing to select.
			if (fieldList.Count == 0)
				return;

			if (modifiable == true)
			{
				// deselect the current field item to set another location
				if ((selectedField != InvalidSelection) && (selectedField < fieldList.Count))
					if (fieldList[selectedField] != null)
						fieldList[selectedField].Selected = false;

				selectedField = InvalidSelection;

				int end;
				// end index of field selection
				int start = fieldsPerPage * pageNumber;

				if (start + fieldsPerPage < fieldList.Count)
					end = start + fieldsPerPage - 1;
				else
					end = fieldList.Count - 1;

				if (applyButton != null)
					applyButton.Selected = false;

				if (clientButton != null)
					clientButton.Selected = false;

				for (int index = start; index <= end; index++)
					fieldList[index].Selected = false;

				for (int index = start; index <= end; index++)
				{
					if (fieldList[index].Modifiable == true)
					{
						selectedField = index;
						fieldList[index].Selected = true;
						break;
					}
				}

				if ((selectedField == InvalidSelection) && (applyButton.Visible == true) && (applyButton.Enabled == true))
				{
					// No modifiable field found. Select apply button.
					applyButton.Selected = true;
				}
			}
			else if (clientButton.Visible == true && clientButton.Enabled == true)
				clientButton.Selected = true;
		}

		/// <summary>
		/// Sets the cursor to the next field less the conditions are given
		/// </summary>
		/// <param name="forward"> </param>
		private void SelectNextField(bool forward)
		{
			if (fieldList.Count == 0)
				return;

			if (selectedField == InvalidSelection)
				return;

			if (modifiable == true)
			{
				int end;
				bool applyOn = ((modifiable == true) && (applyButton.Visible == true) && (applyButton.Enabled == true));
				bool clientOn = ((clientButton.Visible == true) && (clientButton.Enabled == true));

				if ((applyOn == true) && (applyButton.Selected == true))
				{
					applyButton.Selected = false;
				}
				else
				{
					if ((clientOn == true) && (clientButton.Selected == true))
					{
						clientButton.Selected = false;
					}
					else
					{
						fieldList[selectedField].Selected = false;
					}
				}
				int start = fieldsPerPage * pageNumber;

				if (start + fieldsPerPage < fieldList.Count)
					end = start + fieldsPerPage - 1;
				else
					end = fieldList.Count - 1;

				if (applyOn || clientOn)
					end++;

				for (int i = start; i <= end; i++)
				{
					if (forward == true)
					{
						selectedField++;

						if (selectedField > end)
							selectedField = start;
					}
					else
					{
						selectedField--;

						if (selectedField < start)
							selectedField = end;
					}

					if ((applyOn == true) || (clientOn == true))
					{
						if (selectedField == end)
						{
							if (applyOn == true)
							{
								applyButton.Selected = true;
							}
							else
							{
								clientButton.Selected = true;
							}
							break;
						}
					}

					if (fieldList[selectedField].Modifiable == true)
					{
						fieldList[selectedField].Selected = true;
						break;
					}
				}
			}
		}
	}
}
