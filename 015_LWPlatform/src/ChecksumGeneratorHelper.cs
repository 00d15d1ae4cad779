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
    }
}
