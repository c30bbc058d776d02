using System;
using System.Collections.Generic;
using Lorlerix.Mmi.BaseClasses;
using System.IO;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi
{
	public sealed class License
	{
		#region constants

		/// <summary>
		/// Six entry buttons, and six hex digits fill the 24 bits that the mask and the byte
		/// shuffle work on.
		/// </summary>
		public const int NumberOfDigits = 6;
		public const string LICENSE_MARKER_FILE = @"\Application\Lorlerix\config\Licence.info";

		#endregion
		private int selected;
		private List<MmiButton> digits;

		public bool isValid { get; set; }
		public bool checkComplete { get; set; }

		private const uint licenseMask = 0x79ACF4;
		// the entered key is read as hex and xor'ed with the mask before its bytes are rearranged.
		private string licenseKey = "";

		#region Singleton
		private License() { checkComplete = false; }

		public static License Instance
		{
			get { return instance; }
		}

		private static readonly License instance = new License();
		#endregion

		/// <summary> 
		/// Initialise the license Object.
		/// </summary>
		public void init()
		{
			// Must run before Width, SelectedButton, the selection methods, Passed or Reset, which
			// all index digits. When isValid is set, licenseKey needs at least six characters.
			digits = new List<MmiButton>(NumberOfDigits);
			if (!isValid)
				for (int index = 0; index < NumberOfDigits; index++)
				{
					digits.Add(new MmiButton());
					digits[index].FontSize = Style.Instance.LargeFontSize;
					digits[index].Text = "*";
				}
			else
				for (int index = 0; index < NumberOfDigits; index++)
				{
					digits.Add(new MmiButton());
					digits[index].FontSize = Style.Instance.LargeFontSize;
					digits[index].Text = licenseKey.Substring(index, 1);
				}
			selected = 0;
			digits[0].Selected = true;
		}

		/// <summary>
		/// Accumulated width of each of the Mmi button of the Licence.
		/// </summary>
		public int Width
		{
			get
			{
				int width = 0;
				for (int index = 0; index < NumberOfDigits; index++)
				{
					width += digits[index].Width;
				}
				return width;
			}
		}

		/// <summary>
		/// Reference to a selected Mmi Button of the Licence.
		/// </summary>
		public MmiButton SelectedButton
		{
			get { return digits[selected]; }
		}

		/// <summary>
		/// Moves to select the next MmiButton.
		/// </summary>
		public void SelectNextDigit()
		{
			digits[selected].Selected = false;
			selected++;
			// Selection wraps from the last digit to the first, and below zero back to the last.
			if (selected == digits.Count)
				selected = 0;
			digits[selected].Selected = true;
		}

		/// <summary>
		/// Moves to select the previous MmiButton.
		/// </summary>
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

		public bool Passed()
		{
			string local = string.Empty;

			foreach (MmiButton digit in digits)
			{
				local += digit.Text;
			}

			// A digit still showing "*" is not hex, so Convert throws and the check returns false.
			try
			{
				string serial = decryptLicenceKey(local);

				if (serial == ((Lorlerix.API.Device.IModuleInformation)LBandDriver.Instance.Demodulator).SerialNumber)
					return true;

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Selects the first digit and masks all digits again.
		/// </summary>
		public void Reset()
		{
			selected = 0;
			digits[0].Selected = true;
			for (int index = 0; index < NumberOfDigits; index++)
			{
				digits[index].Text = "*";
			}
		}

		/// <summary>
		/// Decodes the serial number from the licence key and stores the key when it matches the demodulator.
		/// </summary>
		private string decryptLicenceKey(string local)
		{
			uint ekey = Convert.ToUInt32(local, 16);
			ekey = ekey ^ licenseMask;

			// Bits above 24 are dropped; byte 2 moves to byte 1, byte 1 to byte 0 and byte 0 to
			// byte 2, then the result is printed in decimal. For example 0x123456 becomes
			// 0x561234, written "5640756".
			string key = (((ekey & 0xff0000) >> 8) | ((ekey & 0xff00) >> 8) | ((ekey & 0xff) << 16)).ToString();
			//must ensure that the serial number cant be overwritten
			if (key == ((Lorlerix.API.Device.IModuleInformation)LBandDriver.Instance.Demodulator).SerialNumber)
			{
				// A match also stores and persists the key, so both Passed and loadLicense save it
				// as a side effect.
				isValid = true;
				licenseKey = local;
				saveLicense();
			}

			return key;
		}

		/// <summary>
		/// Check if the software and hardware is valid for the local stored onto the PCFS.
		/// </summary>
		public void checkLicense()
		{
			if (!loadLicense())
			{
				isValid = false;
				return;
			}
			isValid = true;
			saveLicense();
		}

		/// <summary>
		/// Save the local licence onto the PCFS.
		/// </summary>
		public void saveLicense()
		{
			// An existing file is never overwritten, and a failed write leaves no file without any
			// report.
			if (!File.Exists(LICENSE_MARKER_FILE))
			{
				byte[] keyEncrypted = Encryption.EncryptString(licenseKey);
				try
				{
					using (StreamWriter log = new StreamWriter(LICENSE_MARKER_FILE))
					{
						log.Write(Convert.ToBase64String(keyEncrypted));
					}
				}
				catch
				{
					//we cannot write to the speciified file, ignore
				}
			}
		}

		/// <summary>
		/// Load the local licence if it has been written to the PCFS file.
		/// </summary>
		private bool loadLicense()
		{
			if (File.Exists(LICENSE_MARKER_FILE))
			{
				// we have a local file on the flash, read it
				string encryptedKey;
				//reading the file
				try
				{
					using (StreamReader reader = new StreamReader(LICENSE_MARKER_FILE))
					{
						encryptedKey = reader.ReadToEnd();
					}
				}
				catch
				{
					return false;
				}
				//ensure the key has been read from the module
				if (((Lorlerix.API.Device.IModuleInformation)LBandDriver.Instance.Demodulator).SerialNumber.Length > 0)
				{
					// From here the check counts as complete even if decryption fails; it stays
					// incomplete when the file cannot be read or the serial number is still empty.
					checkComplete = true;
					try
					{
						licenseKey = Encryption.DecryptString(Convert.FromBase64String(encryptedKey));
					}
					catch
					{
						return false;
					}
					string serial;
					// decrypt the serial number.
					serial = decryptLicenceKey(licenseKey);
					// check if serialnumbers are the same
					if (serial == ((Lorlerix.API.Device.IModuleInformation)LBandDriver.Instance.Demodulator).SerialNumber)
						return true;
					return false;
				}
				else
					// license data ar not ready yet
					return false;
			}
			else
			{
				// Ignore silently, since if no local fileStore available, we are happy
				checkComplete = true;
				// With no file there is nothing to wait for, so the check is complete but the
				// licence is not valid.
				return false;
			}
		}

	}
}
