/*
 * Holds process-wide language state and maps a language name to a .NET culture for the calling
 * thread. SetCurrentCulture turns an upper-cased language name into a culture code and applies it
 * as the current thread's CurrentCulture, showing a message box if the culture cannot be created.
 * GetLocalText looks up a localized string through Localize and returns the supplied default if
 * the lookup throws. The connection and language name are static fields shared by every caller.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LWPlatform;


namespace JalvoNix
{
    public class I18N
    {
        private static string strLanguageName;
        private static Database theConnection = null;

        /// <summary>
        /// The Database connection object
        /// </summary>
        public static Database LWConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }
        
        /// <summary>
        /// Name of the Language
        /// </summary>
        public static string LanguageName
        {
            get { return strLanguageName; }
            // Upper-cases the value on assignment so readers see one form; assigning null throws.
            set { strLanguageName = value.ToUpper(); }
        }
        /// <summary>
        /// Keeps the last chosen culture code across calls.
        /// </summary>
        static string strCultureName = "";
        /// <summary>
        /// Enables to set the Culture at the runtime. Currently Culture is being selected based on the settings file. 
        /// </summary>
        /// <param name="language"></param>
        public static void SetCurrentCulture(string language)
        {

            // Matching ignores case through ToUpper, and unknown names such as "Portuguese" fall
            // to en-US. A null language throws here, outside the try block.
            switch (language.ToUpper())
            {
                case "ENGLISH":
                    strCultureName = "en-US";
                    break;
                case "FRENCH":
                    strCultureName = "fr";
                    break;
                // CHINESE and CHINESE-TRADITIONAL both map to the neutral zh culture.
                case "CHINESE":
                    strCultureName = "zh";
                    break;
                case "SPANISH":
                    strCultureName = "es";
                    break;
                case "JAPANESE":
                    strCultureName = "ja";
                    break;
                case "GERMAN":
                    strCultureName = "de-DE";
                    break;
                case "ITALIAN":
                    strCultureName = "it";
                    break;
                case "CHINESE-TRADITIONAL":
                    strCultureName = "zh";
                    break;

                default:
                    strCultureName = "en-US";
                    break;
            }
            try
            {
                // Only CurrentCulture changes, which governs number and date formatting on this
                // thread; CurrentUICulture is left as it was.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(strCultureName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An exception has occurred. Please contact System Administrator:" + ex.Message);
            }
        }
        /// <summary>
        /// Get the local language text of the corresponding string identifier
        /// </summary>
        /// <param name="strId"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public static string GetLocalText(int strId, string defaultString)
        {
            try
            {
                // Any exception from the lookup, not only a missing entry, makes the method return
                // defaultString.
                return Localize.GetLocalText(strId, defaultString);
            }
            catch (Exception)
            {

                return defaultString;
            }
        }
    }
}
