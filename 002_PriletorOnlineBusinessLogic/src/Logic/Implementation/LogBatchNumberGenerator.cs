/*
 * Produces the next batch identifier for a named format, built from the current UTC time shifted
 * by a configured number of minutes, a running counter read from the previous identifier, or both.
 * GenerateNewLogBatchNumber picks a builder by the upper-cased format name. Date-only builders
 * format the shifted time, while counter builders pass the previous identifier to GetNextNumber,
 * which reads the digits at the format's X positions and adds one. The day-of-year format also
 * calls JDate, which counts days from the January 1 that DecodeDate builds. All date parts come
 * from the same shifted clock in Utc().
 */
using System;
using System.Globalization;
using System.Linq;
using Serilog;
using Serilog.Context;
using Priletor.Online.Common.Constants;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class LogBatchNumberGenerator
    {
        /// <summary>
        /// Minutes added to UtcNow before any date part is formatted; a negative value moves the
        /// clock back.
        /// </summary>
        int _delayInMinutes;

        public LogBatchNumberGenerator(int delayInMinutes)
        {
            _delayInMinutes = delayInMinutes;
        }

        /// <summary>
        /// Matching ignores case because the format is upper-cased first, so a null format throws.
        /// Names that match no case fall to the default yyMMddHHmmss stamp. Only the counter
        /// formats read currentNumber, and they need it non-null because its Length is read.
        /// </summary>
        public string GenerateNewLogBatchNumber(string format, string currentNumber)
        {
            string newLogBatch = "";

            switch (format.ToUpper())
            {
                case "MMDDYYHHNNSS":
                    newLogBatch = LoginBatchMMDDYYHHNNSS();
                    break;

                case "MMDDYY_HHNN":
                    newLogBatch = LoginBatchMMDDYY_HHNN();
                    break;

                case "MMDDYY":
                    newLogBatch = LoginBatchMMDDYY();
                    break;

                case "MMDDYYYY":
                    newLogBatch = LoginBatchMMDDYYYY();
                    break;

                case "MMDDHHNN":
                    newLogBatch = LoginBatchMMDDHHNN();
                    break;

                case "YYMMDDXXX":
                    newLogBatch = LoginBatchYYMMDDXXX(currentNumber);
                    break;

                case "YYMMXXXXX":
                    newLogBatch = LoginBatchYYMMXXXXX(currentNumber);
                    break;

                case "YMMXXXXX":
                    newLogBatch = LoginBatchYMMXXXXX(currentNumber);
                    break;

                case "YYMMXXXX":
                    newLogBatch = LoginBatchYYMMXXXX(currentNumber);
                    break;

                case "XXXXXXXX":
                    newLogBatch = LoginBatchXXXXXXXX(currentNumber);
                    break;

                case "YYYY-MM-DD-XXX":
                    newLogBatch = LoginBatchYYYY_MM_DD_XXX(currentNumber);
                    break;

                case "MMDDYYXXXX":
                    newLogBatch = LoginBatchMMDDYYXXXX(currentNumber);
                    break;

                case "XXXXXX":
                    newLogBatch = LoginBatchXXXXXX(currentNumber);
                    break;

                case "USR-YYYY-MM-DD":
                    newLogBatch = LoginBatchUSR_YYYY_MM_DD();
                    break;

                case "YYJJJXXX":
                    newLogBatch = LoginBatchYYJJJXXX(currentNumber);
                    break;

                default:
                    newLogBatch = LoginBatchDefault();
                    break;
            }

            return newLogBatch;
        }

        private DateTime Utc()
        {
            return DateTime.UtcNow.AddMinutes(_delayInMinutes);
        }

        private string LoginBatchDefault()
        {
            // The "HH" specifier is the 24-hour clock, so 01:30 and 13:30 give different digits.
            return Utc().ToString("yyMMddHHmmss", CultureInfo.CurrentCulture);
        }

        private string LoginBatchMMDDYYHHNNSS()
        {
            return Utc().ToString("MMddyyHHmmss", CultureInfo.CurrentCulture);
        }

        private string LoginBatchMMDDHHNN()
        {
            return Utc().ToString("MMddHHmm", CultureInfo.CurrentCulture);
        }

        private string LoginBatchMMDDYY()
        {
            return Utc().ToString("MMddyy", CultureInfo.CurrentCulture);
        }

        private string LoginBatchMMDDYY_HHNN()
        {
            return Utc().ToString("MMddyy_HHmm", CultureInfo.CurrentCulture);
        }

        private string LoginBatchMMDDYYYY()
        {
            return Utc().ToString("MMddyyyy", CultureInfo.CurrentCulture);
        }

        private string LoginBatchUSR_YYYY_MM_DD()
        {
            return "USR-" + Utc().ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        private string LoginBatchYYMMXXXXX(string currentNumber)
        {
            // Only the X positions and the total length of this pattern matter to GetNextNumber.
            // With five X the counter has no cap, and PadLeft never truncates, so 100000 would
            // come out six digits wide.
            string format = "YYMMXXXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            return Utc().ToString("yyMM", CultureInfo.CurrentCulture)
                + Convert.ToString(nextNumber).PadLeft(5, '0');
        }

        private string LoginBatchYYYY_MM_DD_XXX(string currentNumber)
        {
            string format = "YYYY-MM-DD-XXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            return Utc().ToString("yyyy-MM-dd-", CultureInfo.CurrentCulture)
                + Convert.ToString(nextNumber).PadLeft(3, '0');
        }

        private string LoginBatchMMDDYYXXXX(string currentNumber)
        {
            string format = "MMDDYYXXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            return Utc().ToString("MMddyy", CultureInfo.CurrentCulture)
                + Convert.ToString(nextNumber).PadLeft(4, '0');
        }

        private string LoginBatchYYMMDDXXX(string currentNumber)
        {
            // The lower-case letters have no effect, because GetNextNumber only looks at the X
            // positions and the length of nine.
            string format = "yyMMddXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            return Utc().ToString("yyMMdd", CultureInfo.CurrentCulture)
                + Convert.ToString(nextNumber).PadLeft(3, '0');
        }

        private string LoginBatchYYJJJXXX(string currentNumber)
        {
            string format = "YYJJJXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            // JDate gives the day of the year, padded to three digits; day 32 becomes "032" and
            // sits between the two-digit year and the counter.
            int IntJulianDate = JDate();
            string StrDate = IntJulianDate.ToString().PadLeft(3, '0');
            return Utc().ToString("yy", CultureInfo.CurrentCulture)
               + StrDate
               + Convert.ToString(nextNumber).PadLeft(3, '0');
        }

        private string LoginBatchYMMXXXXX(string currentNumber)
        {
            string format = "YMMXXXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            // Substring(1, 1) keeps the second digit of the two-digit year, so the prefix is one
            // year digit plus the month. Unlike the other builders, this one formats without
            // passing a culture.
            return Utc().ToString("yy").Substring(1, 1)
                + Utc().ToString("MM")
                + Convert.ToString(nextNumber).PadLeft(5, '0');
        }

        private string LoginBatchXXXXXXXX(string currentNumber)
        {
            string format = "XXXXXXXX";
            // A bare counter with no date part. Eight X means no cap applies.
            return Convert.ToString(GetNextNumber(currentNumber, format)).PadLeft(8, '0');
        }

        private string LoginBatchXXXXXX(string currentNumber)
        {
            string format = "XXXXXX";
            return Convert.ToString(GetNextNumber(currentNumber, format)).PadLeft(6, '0');
        }

        private string LoginBatchYYMMXXXX(string currentNumber)
        {
            string format = "YYMMXXXX";
            int nextNumber = GetNextNumber(currentNumber, format);
            return Utc().ToString("yyMM", CultureInfo.CurrentCulture)
                + Convert.ToString(nextNumber).PadLeft(4, '0');
        }

        /// <summary>
        /// Returns the value at the X positions plus one. It returns 1 when the previous identifier
        /// has a different length or its X part is not a number. Date characters are not compared,
        /// so the counter carries on when the date changes instead of restarting. Example:
        /// "YYMMXXXX" with "AB030042" reads "0042", giving 43.
        /// </summary>
        private int GetNextNumber(string currentNumber, string format)
        {
            int number = IsNumberCorrespondToFormat(currentNumber, format);

            if (number != -1) { number = number + 1; }
            else { number = 1; }

            // Formats with three or four X are held at 999 or 9999, so the padded count keeps its
            // width. Other widths are not capped.
            int countOfX = format.Count(x => x == 'X');
            if (countOfX == 3 && number > 999) number = 999;
            if (countOfX == 4 && number > 9999) number = 9999;

            return number;
        }

        private int IsNumberCorrespondToFormat(string currentNumber, string format)
        {
            // A length mismatch is the only case that returns -1.
            if (currentNumber.Length != format.Length) { return -1; }

            char[] chars = format.ToCharArray();

            string numberPart = "";

            // Characters outside the X positions are not checked, so any text of the right length
            // is accepted.
            for (int i = 0; i < format.Length; i++)
            {
                if (chars[i] == 'X')
                {
                    numberPart = numberPart + currentNumber[i];
                }
            }

            int number = -1;
            // When parsing fails, TryParse sets number to 0, so the result is 0 rather than -1,
            // and the caller still starts at 1.
            Int32.TryParse(numberPart, out number);
            return number;
        }

        /// <summary>
        /// Counts whole days between the shifted UTC time and January 1 of the year DecodeDate
        /// names, plus one. So January 1 is day 1, and February 1 is day 32 (31 full days floored,
        /// plus one).
        /// </summary>
        public int JDate()
        {
            DateTime PInput;
            DateTime Date = Utc();
            PInput = Convert.ToDateTime(DecodeDate("YS"));
            TimeSpan dtCurrent = new TimeSpan(Date.Ticks - PInput.Ticks);
            return (Convert.ToInt16(Math.Floor(dtCurrent.TotalDays))) + 1;
        }

        /// <summary>
        /// Handles only the "YS" code, after trimming and upper-casing. It yields the current year
        /// followed by /01/01, and any other code gives an empty string. The year comes from local
        /// DateTime.Now, not from the shifted UTC clock.
        /// </summary>
        private string DecodeDate(string DSTR)
        {
            int iCY, iUY, iUD;
            string DecodeDate = string.Empty;
            DSTR = DSTR.Trim().ToUpper();
            if (DSTR == "YS")
            {
                iCY = DateTime.Now.Year;
                iUY = 1;
                iUD = 1;
                DecodeDate = Convert.ToString(iCY).PadLeft(2, '0') + "/" + Convert.ToString(iUY).PadLeft(2, '0') + "/" + Convert.ToString(iUD).PadLeft(2, '0');
            }
            return DecodeDate;
        }
    }
}
