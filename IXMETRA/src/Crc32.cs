namespace IXMETRA
{
	/// <summary>
	/// 32-bit cyclic redundancy checks, computed bit-reflected (least significant bit first).
	/// </summary>
	public static class Crc32
	{
		/// <summary>
		/// The standard (IEEE 802.3) polynomial, reflected.
		/// </summary>
		public const uint Polynomial = 0xEDB88320;

		/// <summary>
		/// Reflected CRC of the data with the given (reflected) polynomial, starting from seed,
		/// with no final XOR. Run over data followed by its own CRC (least significant byte first)
		/// it gives 0.
		/// </summary>
		public static uint Compute(uint polynomial, uint seed, byte[] data)
		{
			return Compute(polynomial, seed, data, data.Length);
		}

		public static uint Compute(uint polynomial, uint seed, byte[] data, int length)
		{
			uint crc = seed;
			for (int i = 0; i < length; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
			}
			return crc;
		}

		/// <summary>
		/// The standard CRC-32 (IEEE 802.3, as in zip) of the first length bytes.
		/// </summary>
		public static uint Compute(byte[] data, int length)
		{
			return Compute(Polynomial, 0xFFFFFFFF, data, length) ^ 0xFFFFFFFF;
		}
	}
}
