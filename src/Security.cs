using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Security
{
	/// <summary>
	/// The save files' cipher: AES-256 (CBC, PKCS7) with the fixed key below; each text gets a fresh IV, written
	/// before the encrypted bytes.
	/// </summary>
	public static class Cipher
	{
		private static readonly byte[] Key =
		{
			0x5C, 0x5B, 0xB7, 0x00, 0x6C, 0xF7, 0xCE, 0x20, 0xCE, 0xB9, 0xC9, 0x34, 0xA7, 0xDB, 0x4C, 0xAC,
			0x0E, 0x7A, 0x71, 0x2A, 0xE7, 0x5A, 0xE7, 0x58, 0x0C, 0xF3, 0x2B, 0xAD, 0x5D, 0xDD, 0x93, 0x42
		};

		public static byte[] Encrypt(this string text)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = Key;
				aes.GenerateIV();
				using (var output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						var bytes = Encoding.UTF8.GetBytes(text);
						crypto.Write(bytes, 0, bytes.Length);
					}
					return output.ToArray();
				}
			}
		}

		public static string Decrypt(this byte[] data)
		{
			using (var aes = Aes.Create())
			{
				aes.Key = Key;
				var iv = new byte[aes.BlockSize / 8];
				System.Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (var decryptor = aes.CreateDecryptor())
				{
					try
					{
						var bytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
						return Encoding.UTF8.GetString(bytes);
					}
					catch (CryptographicException)
					{
						// A damaged file: an empty text, which the loaders take as a save they can't use.
						return string.Empty;
					}
				}
			}
		}
	}
}
