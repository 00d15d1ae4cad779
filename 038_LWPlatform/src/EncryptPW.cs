namespace LWPlatform
{
    public class EncryptPW
    {
        public EncryptPW()
        { }
    }
}
