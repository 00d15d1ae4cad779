/*
 * Plain data holder for a user header record: number, title, first and last name, group, site and
 * class. Every field starts as an empty string, so a property never returns null unless a caller
 * assigns null. Values are stored exactly as given, with no checks.
 */
namespace LWPlatform
{
    public class UserHeadClass
    {
        private string unumber = string.Empty;
        private string title = string.Empty;
        private string firstname = string.Empty;
        private string lastname = string.Empty;
        private string ugroup = string.Empty;
        private string user_site = string.Empty;
        private string user_class = string.Empty;

        public string UNUMBER { get => unumber; set => unumber = value; }
        public string TITLE { get => title; set => title = value; }
        public string FIRSTNAME { get => firstname; set => firstname = value; }
        public string LASTNAME { get => lastname; set => lastname = value; }
        public string UGROUP { get => ugroup; set => ugroup = value; }
        public string USER_SITE { get => user_site; set => user_site = value; }
        public string USER_CLASS { get => user_class; set => user_class = value; }
    }
}
