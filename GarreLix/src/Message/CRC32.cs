using System;
using System.Security.Cryptography;

namespace GarreLix.Message
{
	/// <summary>
	/// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final xor 0xFFFFFFFF);
	/// Hash holds the four bytes in big-endian order.
	/// </summary>
	public class CRC32 : HashAlgorithm
	{
		private static uint[] table;
		private uint crc;

		public CRC32()
		{
			HashSizeValue = 32;
			if (table == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				table = t;
			}
			Initialize();
		}

		public override void Initialize()
		{
			crc = 0xFFFFFFFF;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			for (int i = ibStart; i < ibStart + cbSize; i++)
				crc = table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
		}

		protected override byte[] HashFinal()
		{
			uint value = crc ^ 0xFFFFFFFF;
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
