/*
 * Reversibly encrypts and decrypts text with Triple DES in ECB mode with PKCS7 padding, using a
 * key built from a fixed string. It also computes MD5 hex digests. Encryption turns UTF-8 bytes
 * into Base64 and decryption reverses this, so both calls must pass the same useHashing flag. Null
 * or empty input is returned unchanged by both.
 */
using System.Security.Cryptography;
using System.Text;
using System;

namespace Priletor.Online.Common.Utils
{
	public static class EncryptUtils
	{
		private static readonly string _key = "ENCRYPTION_KEY_PLACEHOLDER";

		public static string DecryptPassword(string toDecrypt, bool useHashing)
		{
			string decrypted = toDecrypt;

			if (!string.IsNullOrEmpty(toDecrypt))
			{
				byte[] keyArray;
				// Input that is not valid Base64 throws FormatException here.
				byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

				// With hashing, the key is the 16-byte MD5 digest of the string. Without hashing,
				// the raw UTF-8 bytes are used, and they must have a length Triple DES accepts or
				// setting Key throws.
				if (useHashing)
					using (var hashmd5 = new MD5CryptoServiceProvider())
						keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(_key));
				else
					keyArray = UTF8Encoding.UTF8.GetBytes(_key);

				using (var tdes = new TripleDESCryptoServiceProvider())
				{
					tdes.Key = keyArray;
					tdes.Mode = CipherMode.ECB;
					tdes.Padding = PaddingMode.PKCS7;

					ICryptoTransform cTransform = tdes.CreateDecryptor();
					// A mismatched key or flag can surface here as a CryptographicException during
					// padding removal.
					byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

					decrypted = UTF8Encoding.UTF8.GetString(resultArray);
				}
			}

			return decrypted;
		}

		public static string EncryptPassword(string toEncrypt, bool useHashing)
		{
			string encrypted = toEncrypt;

			if (!string.IsNullOrEmpty(toEncrypt))
			{
				byte[] keyArray;
				byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

				if (useHashing)
					using (var hashmd5 = new MD5CryptoServiceProvider())
						keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(_key));
				else
					keyArray = UTF8Encoding.UTF8.GetBytes(_key);

				using (var tdes = new TripleDESCryptoServiceProvider())
				{
					tdes.Key = keyArray;
					tdes.Mode = CipherMode.ECB;
					tdes.Padding = PaddingMode.PKCS7;

					ICryptoTransform cTransform = tdes.CreateEncryptor();
					byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

					encrypted = Convert.ToBase64String(resultArray, 0, resultArray.Length);
				}
			}

			return encrypted;
		}

		public static string GetMd5Hash(string input)
		{
			StringBuilder sBuilder = new StringBuilder();
			using (var md5Hash = MD5.Create())
			{
				byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

				for (int i = 0; i < data.Length; i++)
				{
					// The x2 format renders each byte as two lowercase hex digits, giving a
					// 32-character string.
					sBuilder.Append(data[i].ToString("x2"));
				}
			}

			return sBuilder.ToString();
		}
	}
}
