namespace PRILETOR.LWCryptoService
{
    /// <summary>
    /// The platform's crypto functions: a hash of a text and a reversible password cipher.
    /// </summary>
    public interface ILWCryptoService
    {
        string GetHashValue(string input);

        string EncryptPassword(string toEncrypt, bool useHashing);

        string DecryptPassword(string toDecrypt, bool useHashing);
    }
}
