using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Library.Helper
{
	public static class EncryptHelper
	{
		public static string KeyTempStore = "";

		public static string IvTempStore = "";

		/// <summary>
		/// Uses the Aes defaults, CBC mode with PKCS7 padding, so the output is the input length
		/// rounded up to the next 16-byte block; 20 bytes give 32 and 16 bytes give 32.
		/// </summary>
		public static byte[] EncryptData(byte[] data, string key_32byte, string iv_16byte)
		{
			byte[] result;
			using (Aes aes = Aes.Create())
			{
				// The UTF-8 byte count, not the character count, must be a valid AES key length of
				// 16, 24 or 32, or the setter throws; a non-ASCII character takes several bytes.
				aes.Key = Encoding.UTF8.GetBytes(key_32byte);
				// The IV must encode to exactly 16 bytes.
				aes.IV = Encoding.UTF8.GetBytes(iv_16byte);
				result = aes.CreateEncryptor(aes.Key, aes.IV).TransformFinalBlock(data, 0, data.Length);
			}
			return result;
		}

		/// <summary>
		/// Expects the same key, IV, mode and padding that EncryptData used.
		/// </summary>
		public static byte[] DecryptData(byte[] data, string key_32byte, string iv_16byte)
		{
			byte[] result;
			using (Aes aes = Aes.Create())
			{
				aes.Key = Encoding.UTF8.GetBytes(key_32byte);
				aes.IV = Encoding.UTF8.GetBytes(iv_16byte);
				result = aes.CreateDecryptor(aes.Key, aes.IV).TransformFinalBlock(data, 0, data.Length);
			}
			return result;
		}

		public static string EncryptStringThenBase64(string plainText, string key_32byte, string iv_16byte)
		{
			return Convert.ToBase64String(EncryptHelper.EncryptData(Encoding.UTF8.GetBytes(plainText), key_32byte, iv_16byte));
		}

		/// <summary>
		/// Reverses EncryptStringThenBase64 step by step, in the opposite order.
		/// </summary>
		public static string DecryptStringFromBase64(string encryptedText, string key_32byte, string iv_16byte)
		{
			byte[] bytes = EncryptHelper.DecryptData(Convert.FromBase64String(encryptedText), key_32byte, iv_16byte);
			return Encoding.UTF8.GetString(bytes);
		}

		public static byte[] AESEncrypt(byte[] data, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = padding;
			// Key is assigned after KeySize, so the length of the key array decides the key size.
			rijndaelManaged.KeySize = 128;
			rijndaelManaged.BlockSize = 128;
			rijndaelManaged.Key = key;
			rijndaelManaged.IV = iv;
			// With the default PaddingMode.None, data must be a multiple of 16 bytes, or
			// TransformFinalBlock throws.
			byte[] result = rijndaelManaged.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
			rijndaelManaged.Dispose();
			return result;
		}

		/// <summary>
		/// Must get the same padding mode that AESEncrypt used.
		/// </summary>
		public static byte[] AESDecrypt(byte[] data, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = padding;
			rijndaelManaged.KeySize = 128;
			rijndaelManaged.BlockSize = 128;
			rijndaelManaged.Key = key;
			rijndaelManaged.IV = iv;
			byte[] result = rijndaelManaged.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
			rijndaelManaged.Dispose();
			return result;
		}
	}
}
