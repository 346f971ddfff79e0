/*
 * Encrypts and decrypts with AES in CBC mode with PKCS7 padding, using the key and IV held in this
 * class. The string overloads add UTF-8 encoding and Base64 on top of the byte overloads, and
 * every path runs through Transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuameVio
{
	public static class Encryption
	{
		private static readonly byte[] Key =
		{
			0x5B, 0x7C, 0x6A, 0x48, 0x0C, 0x00, 0x73, 0x20, 0x30, 0x0E, 0x05, 0x28, 0x5B, 0x35, 0x7E, 0x7E,
			0xA0, 0x63, 0x99, 0x76, 0x15, 0xC0, 0x3D, 0xDB, 0x22, 0x5C, 0x83, 0x1C, 0x8B, 0x76, 0xBF, 0x10
		};

		private static readonly byte[] IV =
		{
			0x3F, 0xA1, 0x76, 0x0C, 0xE5, 0x28, 0x9B, 0x54, 0x10, 0xCD, 0x67, 0xF2, 0x8E, 0x31, 0xBA, 0x49
		};

		public static string Encrypt(string plainText)
		{
			return Convert.ToBase64String(EncryptStringToBytes(plainText));
		}

		public static string Decrypt(string cipherText)
		{
			return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(cipherText)));
		}

		public static byte[] EncryptStringToBytes(string plainText)
		{
			// A null string is encrypted as an empty one, which PKCS7 still pads to one 16-byte
			// block.
			return Transform(Encoding.UTF8.GetBytes(plainText ?? string.Empty), true);
		}

		public static byte[] Decrypt(byte[] cipherBytes)
		{
			return Transform(cipherBytes, false);
		}

		private static byte[] Transform(byte[] input, bool encrypt)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				aes.IV = IV;
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
				using (MemoryStream output = new MemoryStream())
				{
					// The CryptoStream must be disposed before ToArray: disposing writes the final
					// padded block, and without it the output would lose its last bytes.
					using (CryptoStream stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
					{
						stream.Write(input, 0, input.Length);
					}
					return output.ToArray();
				}
			}
		}
	}
}
