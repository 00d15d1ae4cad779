/*
 * Keeps a single shared set of option-code values in static fields, so every caller reads and
 * writes the same values through plain properties.
 */
namespace LWPlatform
{
    public static class ObjOptioncodeInfo
    {
        static string optionCodename ="";
        static bool hasLiccount = false;
        static string expdate = "";
        /// <summary>
        /// Defaults to -1 until a caller sets it.
        /// </summary>
        static int noLicUsers = -1;

        public static string OptionCodename { get => optionCodename; set => optionCodename = value; }
        public static bool HasLiccount { get => hasLiccount; set => hasLiccount = value; }
        public static string Expdate { get => expdate; set => expdate = value; }
        public static int NoLicUsers { get => noLicUsers; set => noLicUsers = value; }
    }
}
