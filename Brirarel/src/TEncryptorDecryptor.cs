/*
 * AES helpers for stored strings. Encrypt puts a fresh random IV in front of the ciphertext and
 * Base64-encodes the whole, and Decrypt splits that IV off again. Both use FKey unless a key is
 * passed, so a value decrypts only with the key that encrypted it. RegistratorInfo.Password reads
 * its value through Decrypt.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Brirarel
{
	public static class TEncryptorDecryptor
	{
		private static readonly byte[] FKey = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");

		/// <summary>
		/// Шифровка строки AES
		/// </summary>
		/// <param name="AValue">Строка</param>
		/// <returns>Зашифрованная строка</returns>
		public static string Encrypt(string AValue, byte[] ANewKey = null)
		{
			/* Криптопровайдер AES */
			var cryptoProvider = Aes.Create();
			// A new IV on each call means the same text encrypts differently each time. The IV
			// travels in the output.
			cryptoProvider.GenerateIV();

			/* Ключ */
			if (ANewKey != null)
			{
				cryptoProvider.Key = ANewKey;
			}
			else
			{
				cryptoProvider.Key = FKey;
			}

			var data = Encoding.UTF8.GetBytes(AValue);

			// Output layout is the IV bytes first, then the encrypted bytes; Decrypt relies on
			// this order.
			var res = (cryptoProvider.IV.Concat(cryptoProvider.CreateEncryptor()
					.TransformFinalBlock(data, 0, data.Length)))
				.ToArray();

			return Convert.ToBase64String(res, 0, res.Length);
		}

		/// <summary>
		/// Расшифровка строки AES
		/// </summary>
		/// <param name="AValue">Строка</param>
		/// <returns>Расшифрованная строка</returns>
		public static string Decrypt(string AValue, byte[] ANewKey = null)
		{
			// An empty string is returned unchanged. A null value is not caught here and fails in
			// FromBase64String.
			if (AValue == "")
			{
				return AValue;
			}

			byte[] encrypted = Convert.FromBase64String(AValue);

			/* Криптопровайдер AES */
			var cryptoProvider = Aes.Create();

			/* Ключ */
			if (ANewKey != null)
			{
				cryptoProvider.Key = ANewKey;
			}
			else
			{
				cryptoProvider.Key = FKey;
			}

			var iv = new byte[16];
			// The IV is the first 16 bytes, the AES block size. Input shorter than 16 bytes makes
			// Array.Copy throw.
			Array.Copy(encrypted, iv, 16);
			cryptoProvider.IV = iv;
			var realData = new byte[encrypted.Length - 16];
			Array.Copy(encrypted, 16, realData, 0, encrypted.Length - 16);

			var decryptedData = cryptoProvider.CreateDecryptor()
				.TransformFinalBlock(realData, 0, realData.Length);

			return Encoding.UTF8.GetString(decryptedData);
		}
	}
}
