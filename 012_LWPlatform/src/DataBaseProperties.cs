/*
 * Holds one process-wide static database string, initially empty, that any code can read or
 * replace.
 */
namespace LWPlatform
{
    public class DataBaseProperties
    {
        private static string strdatabase = "";
        public static string DataBase
        {
            get
            {
                return strdatabase;
            }
            set
            {
                strdatabase = value;
            }
        }
    }
}
