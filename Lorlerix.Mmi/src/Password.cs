using System;
using System.Collections.Generic;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
	/// <summary>
	/// The letters entered on the password screen. Passed compares them with the administration
	/// password in the unit's settings; while none is set, no entry passes.
	/// </summary>
	public sealed class Password
	{
		#region constants

		/// <summary>
		/// Number of letters shown while no password is set.
		/// </summary>
		public const int DefaultNumberOfDigits = 6;

		#endregion

		private int selected;
		private List<MmiButton> digits = new List<MmiButton>();

		#region Singleton
		private Password()
		{
			Reset();
		}

		public static Password Instance
		{
			get { return instance; }
		}

		private static readonly Password instance = new Password();
		#endregion

		/// <summary>
		/// Accumulated width of the letter buttons.
		/// </summary>
		public int Width
		{
			get
			{
				int width = 0;
				foreach (MmiButton digit in digits)
				{
					width += digit.Width;
				}
				return width;
			}
		}

		/// <summary>
		/// The letter button being edited.
		/// </summary>
		public MmiButton SelectedButton
		{
			get { return digits[selected]; }
		}

		public void SelectNextDigit()
		{
			digits[selected].Selected = false;
			selected++;
			if (selected == digits.Count)
				selected = 0;
			digits[selected].Selected = true;
		}

		public void SelectPreviousDigit()
		{
			digits[selected].Selected = false;
			selected--;
			if (selected < 0)
				selected = digits.Count - 1;
			digits[selected].Selected = true;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			for (int i = 0; i < digits.Count; i++)
				yield return digits[i];
		}

		/// <summary>
		/// True when the entered letters equal the administration password of the unit's settings.
		/// </summary>
		public bool Passed()
		{
			string expected = Configuration.Settings.Instance.AdminPassword;
			if (string.IsNullOrEmpty(expected))
			{
				return false;
			}

			string local = string.Empty;
			foreach (MmiButton digit in digits)
			{
				local += digit.Text;
			}
			return string.Equals(local, expected, StringComparison.Ordinal);
		}

		/// <summary>
		/// Masks every letter and selects the first; one letter for each of the password's.
		/// </summary>
		public void Reset()
		{
			string expected = Configuration.Settings.Instance.AdminPassword;
			int count = string.IsNullOrEmpty(expected) ? DefaultNumberOfDigits : expected.Length;
			while (digits.Count < count)
			{
				MmiButton digit = new MmiButton();
				digit.FontSize = Style.Instance.LargeFontSize;
				digits.Add(digit);
			}
			if (digits.Count > count)
			{
				digits.RemoveRange(count, digits.Count - count);
			}
			for (int index = 0; index < digits.Count; index++)
			{
				digits[index].Text = "*";
				digits[index].Selected = false;
			}
			selected = 0;
			digits[0].Selected = true;
		}
	}
}
