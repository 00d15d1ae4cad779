/*
 * Builds an MD5 checksum over chosen column values of one table row, where a checksum version
 * number decides which columns are used and in what order. A caller passes a table name, a version
 * (zero or negative means the current one), and a rows-by-three array of column name, type name
 * and value. A lazily created singleton factory turns the version into a new LWChecksumVersion
 * subclass, whose constructor fills a map from version to upper-case table name to an ordered
 * column list. GenerateChecksum walks that list, appends each matching value as invariant-culture
 * text, and hashes the joined string. GetColumnsRequiredToComputeChecksum returns the same list,
 * so callers can tell which values to supply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LWPlatform
{
    // Class
    //------
    // LWChecksumGenerator
    //
    // Description
    //-------------
    // This class helps in converting text string into other formats
    //
    // Derived From
    //--------------
    // Nothing

    /// <summary>
    /// This class helps in converting text string into other formats
    /// </summary>
    public sealed class LWChecksumGenerator
    {
        #region Variables
        /// <summary>
        /// Fallback version, used when LogonInfo reports no positive version; the factory also uses
        /// it as the case label for version 1.
        /// </summary>
        private const int currentChecksumVersionNumber = 1;
        #endregion Variables

        #region Properties
        private static int CurrentChecksumVersionNumber
        {
            // A LogonInfo value of 0 or below gives 1; for example, 0 gives 1 and 2 stays 2.
            get { return LogonInfo.CurrentChecksumVersionNumber <= 0 ? currentChecksumVersionNumber : LogonInfo.CurrentChecksumVersionNumber; }
        }

        #endregion Properties

        #region Constructor
        private LWChecksumGenerator()
        {
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Method to retrieve columns for given table and checksum version
        /// </summary>
        /// <param name="tableName">Name of the table</param> 
        /// <param name="checksumVersion">version of checksum</param> 
        /// <returns>list of columns</returns>
        public static string[] GetColumnsRequiredToComputeChecksum(string tableName, int checksumVersion)
        {
            // A caller version of 0 or below is replaced by the current version, so passing -1
            // behaves like passing LogonInfo's version.
            int checksumVersionNumber = checksumVersion <= 0 ? CurrentChecksumVersionNumber : checksumVersion;
            LWChecksumVersionFactory checksumVersionFactory = LWChecksumVersionFactory.CreateInstance();
            LWChecksumVersion checksumVersionInstance = checksumVersionFactory.GetChecksumVersion(checksumVersionNumber);

            // Returns null for an unknown or blank table name and throws on a null one, because
            // GetTableColumnsForChecksum trims it before checking it.
            return checksumVersionInstance.GetTableColumnsForChecksum(tableName, checksumVersionNumber);
        }

        /// <summary>
        /// This method is used to generate the checksum as per configured version.
        /// </summary>
        /// <param name="inValues">Values which are required to calculate checksum</param>
        /// <param name="tableName">Table name with which checksum is associated</param>
        /// <param name="checksumVersion">Checksum version to be used to calculate the checksum</param>
        /// <returns>Calculated checksum</returns>
        public static string GenerateChecksum(object[,] inValues, string tableName, int checksumVersion)
        {
            string checksum = string.Empty;
            // Same defaulting as GetColumnsRequiredToComputeChecksum, so both methods agree on the
            // column list for a given input.
            int checksumVersionNumber = checksumVersion <= 0 ? CurrentChecksumVersionNumber : checksumVersion;
            StringBuilder sbChecksum = new StringBuilder();

            try
            {
                LWChecksumVersionFactory checksumVersionFactory = LWChecksumVersionFactory.CreateInstance();
                LWChecksumVersion checksumVersionInstance = checksumVersionFactory.GetChecksumVersion(checksumVersionNumber);
                // Only version numbers 1 and 2 are registered, and each instance registers only
                // its own number. Any other number gets a LWChecksumVersion1, and the lookup then
                // throws KeyNotFoundException.
                string[] columnsRequiredToComputeChecksum = checksumVersionInstance.GetTableColumnsForChecksum(tableName, checksumVersionNumber);

                // An unknown table or a null value array leaves the result as an empty string
                // instead of throwing.
                if (columnsRequiredToComputeChecksum != null && inValues != null)
                {
                    int inValuesLength = inValues.GetLength(0);
                    // The version's column list, not the row order of inValues, sets the order of
                    // concatenation. For NTRLTS with rows (ntresult, NUMBER, 5), (sampno, STRING,
                    // A1) and (acode, STRING, X), the hashed text is A1X5. Reordering or adding
                    // columns in a version therefore changes the checksum for the same input.
                    foreach (string column in columnsRequiredToComputeChecksum)
                    {
                        for (int i = 0; i < inValuesLength; i++)
                        {
                            // Column names match without regard to case, and rows with a null name
                            // are skipped. A column that has no row contributes nothing.
                            if (inValues[i, 0] != null && column.ToUpperInvariant().Equals(inValues[i, 0].ToString().ToUpperInvariant()))
                            {
                                decimal decimalValue;
                                DateTime dtValue;
                                // The type cell of a matched row must not be null, or ToString
                                // throws here.
                                switch (inValues[i, 1].ToString().ToUpperInvariant())
                                {
                                    case "STRING":
                                    // Any type name other than NUMBER or DATETIME is treated as
                                    // text.
                                    default:
                                        sbChecksum.Append(Convert.ToString(inValues[i, 2], CultureInfo.InvariantCulture));
                                        break;
                                    case "NUMBER":
                                        // The value is formatted invariantly, but this TryParse
                                        // overload reads it with the current culture. If parsing
                                        // fails, the value is silently left out of the checksum.
                                        if (Decimal.TryParse(Convert.ToString(inValues[i, 2], CultureInfo.InvariantCulture), out decimalValue))
                                        {
                                            // Re-formatting through decimal normalizes input such
                                            // as "+5" to "5", so equal numbers hash the same.
                                            sbChecksum.Append(decimalValue.ToString(CultureInfo.InvariantCulture));
                                        }
                                        break;
                                    case "DATETIME":
                                        // As with NUMBER, a value that fails to parse as a date
                                        // adds nothing, and a parsed one is written in the
                                        // invariant general date format.
                                        if (DateTime.TryParse(Convert.ToString(inValues[i, 2], CultureInfo.InvariantCulture), out dtValue))
                                        {
                                            sbChecksum.Append(dtValue.ToString(CultureInfo.InvariantCulture));
                                        }
                                        break;
                                }
                                // Leaves the row scan after the first match, so duplicate rows for
                                // a column after the first are ignored.
                                break;
                            }
                        }
                    }
                    // When no value was appended, the result stays an empty string rather than the
                    // hash of an empty string.
                    if (sbChecksum.Length > 0)
                    {
                        checksum = ChecksumGeneratorHelper.GetMd5Hash(sbChecksum.ToString());
                    }
                }
            }
            catch
            {
                // A bare rethrow keeps the original stack trace, so exceptions reach the caller
                // unchanged.
                throw;
            }

            return checksum;
        }

        /// <summary>
        /// This method is used to fetch the latest checksum version
        /// </summary>
        public static int GetCurrentChecksumVersion()
        {
            // Exposes the same defaulted version that both public methods use when the caller
            // passes 0 or below.
            return CurrentChecksumVersionNumber;
        }

        #endregion Methods

        #region Private Factory Class

        /// <summary>
        /// Stateless factory shared through a single lazily created instance. The instance holds
        /// nothing, so each call to GetChecksumVersion still builds a fresh version object with its
        /// own map.
        /// </summary>
        private class LWChecksumVersionFactory
        {
            #region Variables
            private static LWChecksumVersionFactory instance = null;
            private static object syncLock = new Object();
            #endregion Variables

            #region Constructor

            private LWChecksumVersionFactory()
            {
            }

            #endregion Constructor

            #region Methods
            /// <summary>
            /// Method to create instance of the LWChecksumVersionFactory
            /// </summary>
            /// <returns>LWChecksumVersionFactory instance</returns>
            public static LWChecksumVersionFactory CreateInstance()
            {
                // The lock makes concurrent first calls create only one instance.
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new LWChecksumVersionFactory();
                    }
                    return instance;
                }
            }

            /// <summary>
            /// Method to get instance of the checksum version
            /// </summary>
            /// <param name="checksumVersion">checksum version number</param>
            public LWChecksumVersion GetChecksumVersion(int checksumVersion)
            {
                // Only 0 is remapped here; negative or unknown numbers fall to the default branch,
                // which also yields version 1.
                checksumVersion = checksumVersion == 0 ? currentChecksumVersionNumber : checksumVersion;
                switch (checksumVersion)
                {
                    // This label is the outer class's constant 1, so version 1 lands here.
                    case currentChecksumVersionNumber:
                        return new LWChecksumVersion1();
                    case 2:
                        return new LWChecksumVersion2();
                    default:
                        return new LWChecksumVersion1();
                }
            }
            #endregion Methods
        }
        #endregion

        #region Abstract class

        private abstract class LWChecksumVersion
        {
            #region Variables

            /// <summary>
            /// Maps a version number to upper-case table names, each with the ordered columns that
            /// feed the checksum.
            /// </summary>
            private Dictionary<int, Dictionary<string, string[]>> checksumVersionDetails;
            private int currentChecksumVersionNumber;
            #endregion Variables

            #region Properties

            protected Dictionary<int, Dictionary<string, string[]>> ChecksumVersionDetails
            {
                get { return checksumVersionDetails; }
                set { checksumVersionDetails = value; }
            }

            protected int CurrentChecksumVersionNumber
            {
                set { currentChecksumVersionNumber = value; }
            }
            #endregion Properties

            #region Constructor

            protected LWChecksumVersion()
            {
                ChecksumVersionDetails = new Dictionary<int, Dictionary<string, string[]>>();
            }
            #endregion Constructor

            #region Methods

            /// <summary>
            /// Method to retrieve the columns for given table and checksum version
            /// </summary>
            /// <param name="tableName">Table name with which checksum is associated</param>
            /// <param name="checksumVersion">Checksum version to be used to calculate the checksum</param>
            public string[] GetTableColumnsForChecksum(string tableName, int checksumVersion)
            {
                string[] columnsForChecksum = null;
                // Table names are trimmed and upper-cased before lookup, so keys in the map must
                // be upper-case and unpadded.
                if (!string.IsNullOrEmpty(tableName.Trim()))
                {
                    tableName = tableName.ToUpperInvariant().Trim();

                    // The indexer throws if this instance did not register the requested version,
                    // since each subclass adds only its own number.
                    Dictionary<string, string[]> dictchecksumVersion = ChecksumVersionDetails[checksumVersion];

                    if (dictchecksumVersion.ContainsKey(tableName))
                    {
                        columnsForChecksum = dictchecksumVersion[tableName];
                    }
                }
                return columnsForChecksum;
            }
            #endregion Methods
        }
        #endregion Abstract class

        #region Derived classes

        /// <summary>
        /// Registers version 1 columns for the RESULT, NTRLTS and AUDITTRAIL tables. Any table not
        /// listed gets no checksum.
        /// </summary>
        private class LWChecksumVersion1 : LWChecksumVersion
        {
            #region Variables

            private const int checksumVersionNumber = 1;

            #endregion Variables

            #region Constructor

            public LWChecksumVersion1()
            {
                if (ChecksumVersionDetails != null)
                {
                    CurrentChecksumVersionNumber = checksumVersionNumber;
                    Dictionary<string, string[]> dictChecksumVersion = new Dictionary<string, string[]>();

                    dictChecksumVersion.Add("RESULT", new string[] { "SAMPNO", "ACODE", "ANALYTE", "RESULT", "RESULT2", "QUALIFY", "MDL", "VIOLTYPE", "VIOLVALUE", "RMODDATE", "RMODUSER", "PQL" });
                    dictChecksumVersion.Add("NTRLTS", new string[] { "SAMPNO", "ACODE", "NTRESULT" });
                    dictChecksumVersion.Add("AUDITTRAIL", new string[] { "OBJECTTYPE", "OBJECTID", "PROPERTYNAME", "PROPERTYDATATYPE", "OLDVALUETEXT", "NEWVALUETEXT", "OLDVALUENUMBER", "NEWVALUENUMBER", "OLDVALUEDATE", "NEWVALUEDATE", "REASON", "ADDITIONALINFORMATION", "AUDITTYPE", "OLDLONGTEXT", "NEWLONGTEXT" });
                  
                    ChecksumVersionDetails.Add(checksumVersionNumber, dictChecksumVersion);
                }
            }

            #endregion Constructor
        }

        /// <summary>
        /// Registers version 2 under its own number, with the same tables and column lists as
        /// version 1, so both versions give the same checksum for the same input.
        /// </summary>
        private class LWChecksumVersion2 : LWChecksumVersion
        {
            #region Variables

            private const int checksumVersionNumber = 2;

            #endregion Variables

            #region Constructor

            public LWChecksumVersion2()
            {
                if (ChecksumVersionDetails != null)
                {
                    CurrentChecksumVersionNumber = checksumVersionNumber;
                    Dictionary<string, string[]> dictChecksumVersion = new Dictionary<string, string[]>();

                    dictChecksumVersion.Add("RESULT", new string[] { "SAMPNO", "ACODE", "ANALYTE", "RESULT", "RESULT2", "QUALIFY", "MDL", "VIOLTYPE", "VIOLVALUE", "RMODDATE", "RMODUSER", "PQL" });
                    dictChecksumVersion.Add("NTRLTS", new string[] { "SAMPNO", "ACODE", "NTRESULT" });
                    dictChecksumVersion.Add("AUDITTRAIL", new string[] { "OBJECTTYPE", "OBJECTID", "PROPERTYNAME", "PROPERTYDATATYPE", "OLDVALUETEXT", "NEWVALUETEXT", "OLDVALUENUMBER", "NEWVALUENUMBER", "OLDVALUEDATE", "NEWVALUEDATE", "REASON", "ADDITIONALINFORMATION", "AUDITTYPE", "OLDLONGTEXT", "NEWLONGTEXT" });

                    ChecksumVersionDetails.Add(checksumVersionNumber, dictChecksumVersion);
                }
            }

            #endregion Constructor
        }

        #endregion Derived classes
    }
}
