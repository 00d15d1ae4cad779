/*
 * Hashes strings to lowercase hex SHA-1 and turns passwords into Base64 DES ciphertext and back,
 * with both directions sharing one static key. EncryptPassword writes text through a DES encryptor
 * into memory and Base64-encodes the bytes, and DecryptPassword reverses those steps, so it
 * accepts only strings shaped like EncryptPassword output.
 */
#region using...
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
#endregion

namespace PRILETOR.LWCryptoService
{
    public class LWCryptoService : ILWCryptoService
    {
        public LWCryptoService() { }

        public string GetHashValue(string input)
        {
            StringBuilder build = new StringBuilder();

            using (SHA1 sha = new SHA1CryptoServiceProvider())
            {
                Byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Each of the 20 SHA-1 bytes becomes two hex digits, so the result is 40
                // characters; byte 10 gives "0a".
                for (int i = 0; i < hash.Length; i++)
                {
                    build.Append(hash[i].ToString("x2"));
                }
            }

            return build.ToString();
        }

        public string EncryptPassword(string toEncrypt, bool useHashing)
        {
            string password = toEncrypt;
            // Null or empty input is returned unchanged rather than encrypted.
            if (!string.IsNullOrEmpty(toEncrypt))
            {
                byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                MemoryStream memStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(memStream, provider.CreateEncryptor(keyArray, keyArray), CryptoStreamMode.Write);
                StreamWriter writer = new StreamWriter(cStream);

                writer.Write(toEncrypt);
                writer.Flush();
                // FlushFinalBlock pads and writes the last DES block; without it the trailing
                // bytes would be missing from memStream.
                cStream.FlushFinalBlock();
                writer.Flush();

                // GetBuffer can be longer than the data written, so only Length bytes are encoded;
                // 5 ASCII characters pad to one 8-byte block.
                password = Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);
            }

            return password;
        }

        public string DecryptPassword(string toDecrypt, bool useHashing)
        {
            string password = toDecrypt;

            if (!string.IsNullOrEmpty(toDecrypt))
            {
                byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                // Text that is not valid Base64 makes FromBase64String throw before any
                // decryption.
                MemoryStream memStream = new MemoryStream(Convert.FromBase64String(toDecrypt));
                CryptoStream cStream = new CryptoStream(memStream, provider.CreateDecryptor(keyArray, keyArray), CryptoStreamMode.Read);
                StreamReader reader = new StreamReader(cStream);

                password = reader.ReadToEnd();
            }

            return password;
        }

        /// <summary>
        /// DES takes an 8-byte key, so the UTF-8 form of this string must be exactly 8 bytes.
        /// </summary>
        private static string key = "KEY_HERE";
    }
}
