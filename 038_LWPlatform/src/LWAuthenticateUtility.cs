namespace LWPlatform
{
    using System;
    using System.Text;

    public class LWAuthenticateUtility
    {
        #region constructor
        public LWAuthenticateUtility(){}
        #endregion

        // Allow consistent and optional ending with "\" character  
        public static string FixPath(string aPath)
        {
            if (string.IsNullOrEmpty(aPath))
            {
                return aPath;
            }

            aPath = aPath.Trim();

            if (aPath.Length > 0)
            {
                if (aPath.EndsWith(":") || aPath.EndsWith("\\"))
                {
                    return aPath;
                }
                else
                {
                    return aPath + "\\";
                }
            }
            else
            {
                return aPath;
            }
        }

        /// <summary>
        /// Encrypts a password by specifying a cryptkey.
        /// </summary>
        /// <param name="clearText">The password to encrypt.</param>
        /// <param name="cryptKey">The encryption key.</param>
        /// <returns>The encrypted password.</returns>
        public static string EncryptNew(string clearText, string cryptKey)
        {
            // Encryption key and Decryption key are same
            string encryptedText = "";
            if (cryptKey == "_CSPW_")
            {
                cryptKey = CSPW();
            }
            else
            {
                cryptKey = RPAD(cryptKey, 11);
            }

            for (int i = 1; i <= (clearText.Length); i++)
            {
                int j = (i % 11) + 1;
                int x = ASC(clearText.Substring(i - 1, 1));
                int k = ASC(cryptKey.Substring(j - 1, 1));
                int y = (x + k) + (i * i);
                while (y > 126)
                {
                    y = y - 95;
                }
                encryptedText += CHR(y);
            }
            return encryptedText;
        }

        /// <summary>
        /// Decrypts a string by specifying a cryptkey.
        /// </summary>
        /// <param name="encryptedText">The encrypted text to be decrypted.</param>
        /// <param name="cryptKey">The encryption key.</param>
        /// <returns>The decrypted string.</returns>
        public static string DecryptNew(string encryptedText, string cryptKey)
        {
            // Encryption key and Decryption key are same
            string clearText = "";
            if (cryptKey == "_CSPW_")
            {
                cryptKey = CSPW();
            }
            else
            {
                cryptKey = RPAD(cryptKey, 11);
            }
            for (int i = 1; i <= encryptedText.Length; i++)
            {
                int j = (i % 11) + 1;
                int x = ASC(encryptedText.Substring(i - 1, 1));
                int k = ASC(cryptKey.Substring(j - 1, 1));
                int y = (x - k) - (i * i);
                while (y < 32)
                {
                    y = y + 95;
                }

                clearText += CHR(y);
            }
            return clearText;
        }

        public static void Decryption(Object sender, DecryptEventArgs e)
        {
            String clearText = "";
            String encryptedText = e.Value;

            // Encryption key and Decryption key are same
            String cryptKey = "_CSPW_";
            if (cryptKey == "_CSPW_")
            {
                cryptKey = CSPW();
            }
            else
            {
                cryptKey = RPAD(cryptKey, 11);
            }

            for (int i = 1; i <= encryptedText.Length; i++)
            {
                int j = (i % 11) + 1;
                int x = ASC(encryptedText.Substring(i - 1, 1));
                int k = ASC(cryptKey.Substring(j - 1, 1));
                int y = (x - k) - (i * i);
                while (y < 32)
                {
                    y = y + 95;
                }
                clearText += CHR(y);
            }
            e.Value = clearText;
        }

        private static string CSPW()
        {
            int iDate = 1146244951;
            int iDate2 = 1347241300;
            string msTime;

            msTime = MKL(1599297875).Substring(0, 3) + MKL(iDate2) + MKL(iDate);
            return msTime;
        }

        private static string CHR(int charCode)
        {
            // for less then zero and greater then 128 we
            // are converting asci value.
            if ((charCode > 0) && (charCode < 128))
            {
                // convert char code into a bytes array
                byte[] inputBytes = new byte[] { (byte)charCode };
                return (new ASCIIEncoding()).GetString(inputBytes);
            }
            else
            {
                return "";
            }
        }

        public static string MKL(int i)
        {
            byte[] inputBytes = new byte[4];
            inputBytes[3] = (byte)(i / 16777216);
            i = i - (inputBytes[3] * 16777216);
            inputBytes[2] = (byte)(i / 65536);
            i = i - (inputBytes[2] * 65536);
            inputBytes[1] = (byte)(i / 256);
            inputBytes[0] = (byte)(i - (inputBytes[1] * 256));
            return (new ASCIIEncoding()).GetString(inputBytes);
        }

        public static string RPAD(string s, int i)
        {
            if (s.Length > 11)
            {
                return s.Substring(0, 11);
            }
            else
            {
                return s.PadRight(11);
            }
        }

        /// <summary>
        /// Converts the specified character into Ascii.
        /// </summary>
        /// <param name="character">The character to be converted.</param>
        /// <returns>The ASCII of the specified character.</returns>
        private static int ASC(string character)
        {
            if (character != null)
            {
                if (character.Length > 0)
                {
                    // convert character into a bytes array
                    byte[] inputBytes = new byte[character.Length];

                    (new ASCIIEncoding()).GetBytes(character, 0, 1, inputBytes, 0);

                    return inputBytes[0];
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public static bool ConvertCharToBool(char value)
        {
            if (value.Equals('Y'))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static char ConvertBoolToChar(bool value)
        {
            if (value)
            {
                return 'Y';
            }
            else
            {
                return 'N';
            }
        }

        public static string FixSingleQuotes4SQL(string string2Fix)
        {
            string convertedString = "";
            if (!string.IsNullOrEmpty(string2Fix))
            {
                if (string2Fix.Length > 0)
                {
                    for (int iCount = 1; iCount <= string2Fix.Length; iCount++)
                    {
                        string strTemp = string2Fix.Substring(iCount - 1, 1);
                        convertedString = convertedString + strTemp;
                        if (ASC(strTemp) == 39)
                        {
                            convertedString = convertedString + strTemp;
                        }
                    }
                }
            }
            return convertedString;
        }

        /// <summary>
        /// Convertes given date to database specific options.
        /// </summary>
        /// <param name="dateTime">Input Date to be converted.</param>
        /// <param name="databaseType">Database Type.</param>
        /// <returns>Converges Date String.</returns>
        public static string QueryDateTime(DateTime dateTime, string databaseType)
        {
            string SQLDateTime = "";
            if (!string.IsNullOrEmpty(databaseType))
            {
                if (databaseType.ToUpper() == "MSACCESS")
                {
                    SQLDateTime = "#" + dateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "#";
                }
                if (databaseType.ToUpper() == "SQLSERVER")
                {
                    SQLDateTime = "'" + dateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
                }
                if (databaseType.ToUpper() == "ORACLE")
                {
                    SQLDateTime = "TO_DATE('" + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:dd/MMM/yyyy hh:mm:ss tt}", dateTime) + "','DD/MON/YYYY HH:MI:SS AM')";
                }
            }
            return SQLDateTime;
        }

        /// <summary>
        /// This function checks if between 1 and 12th month we are in US date format
        /// else if current date is MM/DD/YYYY format for more than 12 days or else we are in 
        /// new DD/MM/YYYY immediately after 12th day of the month
        /// </summary>
        /// <param name="CurrentDate">Date to check the format</param>
        /// <returns>true if format is MM/DD/YYYY else returns false</returns>
        public static bool IsDateInMMDDYYYYFormat(string CurrentDate)
        {
            string currDate;
            string[] monthDayYearArray;

            //To become sure about the date format it need more than 12 days
            //from 1st to reset to DD/MM format so taking only date to 15
            if (DateTime.Now.Date.Day <= 12)
                currDate = System.DateTime.Now.Date.AddDays(15).ToString();
            else
                currDate = System.DateTime.Now.Date.ToString();


            monthDayYearArray = currDate.Split(new string[] { System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator }, StringSplitOptions.None);

            if (Convert.ToInt32(monthDayYearArray[0]) < 13)
                return true;

            return false;
        }

        /// <summary>
        /// This function converts date time passed to DateTime Object.
        /// While converting the date time passed is parsed with current culture information.
        /// If date format is not proper then it returns minimum date time value.
        /// </summary>
        /// <param name="dateTime">Input date in string format.</param>
        /// <returns>DateTime Object.</returns>
        public static DateTime ToDateTime(string dateTime)
        {
            string[] formates = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns();
            DateTime convertedDate;
            if (!DateTime.TryParseExact(dateTime, formates, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out convertedDate))
            {
                return DateTime.MinValue;
            }
            return convertedDate;
        }
    }
}
