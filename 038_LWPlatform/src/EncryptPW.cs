namespace LWPlatform
{
    using System.Security.Cryptography;
    using System.Text;
    using PRILETOR.LWCryptoService;

    public class EncryptPW
    {
        public EncryptPW()
        { }

        /// <summary>
        /// MD5 hash of the UTF-8 text as 32 lower-case hex digits (the form USERHEAD.ENCRYPT_PWD holds).
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            StringBuilder hash = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    hash.Append(b.ToString("x2"));
                }
            }
            return hash.ToString();
        }

        /// <summary>Encrypts a password with the platform's crypto service.</summary>
        public static string EncryptPassword(string toEncrypt, bool useHashing)
        {
            return new LWCryptoService().EncryptPassword(toEncrypt, useHashing);
        }

        /// <summary>Decrypts a password that EncryptPassword encrypted.</summary>
        public static string DecryptPassword(string toDecrypt, bool useHashing)
        {
            return new LWCryptoService().DecryptPassword(toDecrypt, useHashing);
        }
    }
}
