using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorlerix.Mmi
{
	/// <summary>
	/// Reversible encryption of the text kept in the unit's files (Licence.info): AES with a key
	/// derived from the unit's name, and a fresh IV written before the cipher text.
	/// </summary>
	public static class Encryption
	{
		private const int KeySize = 32;
		private const int IvSize = 16;
		private const int Iterations = 1000;

		public static byte[] EncryptString(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = UnitKey();
				aes.GenerateIV();
				using (MemoryStream output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
						crypto.Write(plain, 0, plain.Length);
						crypto.FlushFinalBlock();
					}
					return output.ToArray();
				}
			}
		}

		/// <summary>
		/// Throws a CryptographicException for data that EncryptString did not write on this unit.
		/// </summary>
		public static string DecryptString(byte[] data)
		{
			if (data == null || data.Length <= IvSize)
			{
				throw new CryptographicException("No encrypted text");
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = UnitKey();
				byte[] iv = new byte[IvSize];
				Array.Copy(data, iv, IvSize);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, IvSize, data.Length - IvSize);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		private static byte[] UnitKey()
		{
			byte[] salt = Encoding.UTF8.GetBytes("Lorlerix.Mmi.Encryption");
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Environment.MachineName, salt, Iterations))
			{
				return derive.GetBytes(KeySize);
			}
		}
	}
}
