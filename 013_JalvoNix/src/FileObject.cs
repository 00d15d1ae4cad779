using System;
using System.IO;
using System.Security.Cryptography;

namespace JalvoNix
{
    /// <summary>
    /// File helper methods.
    /// </summary>
    public class FileObject
    {
        /// <summary>
        /// Compute SHA1 Checksum
        /// </summary>
        /// <param name="filePath">File path and name. Example: @"C:\Log4net.log"</param>
        /// <returns></returns>
        public static string ComputeSHA1Checksum(String filePath)
        {
            // Returns the SHA-1 hash as 40 uppercase hex digits with the dashes from BitConverter
            // removed.
            string strSHA1Checksum = "";
            FileStream fs = null;
            SHA1CryptoServiceProvider sha;
            try
            {
                sha = new SHA1CryptoServiceProvider();
                // The file is opened read-only with ReadWrite sharing, so files still held open
                // for writing by another process can be hashed.
                fs = GetFileStream(filePath);
                byte[] shaHash = sha.ComputeHash(fs);

                // The stream is closed only on success; if hashing throws, it is left for the
                // finalizer.
                fs.Close();

                //Convert the SHA1 byte array into Hex number displayed as string.
                strSHA1Checksum = BitConverter.ToString(shaHash).Replace("-", "");
            }
            catch
            {
                throw;
            }

            return strSHA1Checksum;
        }

        private static FileStream GetFileStream(string pathName)
        {
            return new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
    }
}
