namespace LWPlatform
{
    ///<summary><para> A class that provides methods to convert text string to other formats </para></summary>
    internal class ChecksumGeneratorHelper
    {
        #region Constructor
        /// <summary> <para> This is a private constructor to prevent instantiating of the class. </para> </summary>
        /// <returns> This is a private constructor. This constructor will not return anything. </returns>
        private ChecksumGeneratorHelper()
        {
        }
        #endregion Constructor

        #region Methods
        /// <summary> <para> Converts a text to its MD5 hash, 32 lower-case hex digits. </para> </summary>
        internal static string GetMd5Hash(string input)
        {
            return EncryptPW.GetMd5Hash(input);
        }
        #endregion Methods
    }
}
