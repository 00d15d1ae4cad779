/*
 * Reads a licence control file from a folder and turns its encrypted fixed-offset header into
 * static state and LogonInfo values: owner, serial number, expiry date, user count, database type
 * and one record per option code. LWSerialInfoEx loads the file and derives the decryption key. It
 * then calls GetInterfaceComponentList, which walks the option records and fills the option-code
 * DataTable that getOptCodeInforamtion searches. OptionCodeHasLicense, CheckPRILETORMainLicense
 * and CheckApplicationLicense compare that data with the licence and instance counts reported by
 * the session service proxy. When a service call throws a communication or fault exception, they
 * try to reconnect and repeat the call, and they log the error if reconnection fails. All later
 * members read CTLHEADER, XKEY and dtOptCodeInfo, so LWSerialInfoEx must succeed before any of
 * them is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;
using System.Text.RegularExpressions;
using System.Data;
using System.Xml.Linq;

namespace LWPlatform
{
    #region LWLicense
    /// <summary>
    /// Every member is static. Several fields (i, b, XSTR, O, OPTS, SepChar) act as scratch storage
    /// that more than one method overwrites, so each call replaces the values an earlier call left
    /// behind.
    /// </summary>
    public class LWLicense
    {
        /// <summary>
        /// Raw bytes of the whole control file as read by LWSerialInfoEx; numBytes is the file
        /// length used to size that read.
        /// </summary>
        private static byte[] data = null;
        private static long numBytes = 0;

        private static string[] CTLFILES;
        /// <summary>
        /// Character arrays of the seed string S and of the upper-cased file name, combined
        /// position by position to build XKEY.
        /// </summary>
        private static char[] Schar, XSTRchar;
        private static string CTLFILE, SepChar, CTLSPEC, CTLNUM, CTLPATH;
        private static int i, Z1, Z2, Z3, D, b;
        /// <summary>
        /// The whole control file decoded as ASCII, so each byte maps to one character and the
        /// fixed header offsets below index bytes directly.
        /// </summary>
        private static string CTLHEADER = "";
        /// <summary>
        /// Set by the version switch in LWSerialInfoEx; when either is true the licensed user count
        /// is decrypted.
        /// </summary>
        private static bool HasDT = true;
        private static bool HasEnt = true;
        private static string O = "", SE = "";
        /// <summary>
        /// XKEY holds the 11-character key derived from the file name and used for every DecryptNew
        /// and EncryptNew call. XSTR is reused first for the file name and then for each encrypted
        /// field, both before and after decryption.
        /// </summary>
        private static Object S, XKEY, XSTR, DBBYTE;
        private static string DBCHAR;
        private static int OPTS;
        /// <summary>
        /// Option-code table built by GetInterfaceComponentList("") and searched by
        /// getOptCodeInforamtion through its "Option Code" primary key.
        /// </summary>
        private static DataTable dtOptCodeInfo;
        private static int LicUsers;
        /// <summary>
        /// Licence expiry date read from the header; DateTime.MinValue when the header field is
        /// blank.
        /// </summary>
        private static DateTime dtTB;
        private static string TB = "";
        private static int day, month, year;
        /// <summary>
        /// Default session types. GenerateSiteConfig writes one SESSIONTYPE and one USERCLASS
        /// element for each entry, in list order.
        /// </summary>
        private static List<SessionTypesClass> theSessionList = new List<SessionTypesClass>()
        {
            new SessionTypesClass()
            {
                Name = "EXPLORER",
                OptionCode = "LWEXPLORER",
                DisplayText = "Read Only"
            },
            new SessionTypesClass()
            {
                Name = "DESKTOP",
                OptionCode = "WIN_ENTERPRISE",
                DisplayText = "Full"
            },
            new SessionTypesClass()
            {
                Name = "AUTOMATION",
                OptionCode = "AUTOMATION",
                DisplayText = "Automation"
            },
            new SessionTypesClass()
            {
                Name = "LOGIN",
                OptionCode = "SAMPLELOGIN",
                DisplayText = "Login"
            }
        };

        /// <summary>
        /// Returns the same list instance that GenerateSiteConfig iterates, so changes made through
        /// the getter or a list assigned through the setter show up in the generated XML.
        /// </summary>
        public static List<SessionTypesClass> SessionList
        {
            get { return theSessionList; }
            set { theSessionList = value; }
        }

        private static bool CheckLicenseFileNameValidation(string fileName)
        {
            // Starts as true and becomes false only when at least one message was collected; a
            // null or empty name skips every check and returns true.
            bool iResult = true;
            // Collects every broken rule into one message instead of stopping at the first, so the
            // log shows all problems at once.
            StringBuilder sbErrMsg = new StringBuilder();

            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The file controlname must be in => LEXXXXXX.CTL format.
                    // The XXXXXX must have digits value.

                    string temp = fileName.Replace("LE", "").Replace(".CTL", "");

                    // Matches any character that is not an ASCII letter or digit. It is applied to
                    // the name without ".CTL", so a name such as "LE12_456.CTL" is rejected.
                    Regex regex = new Regex(@"[^A-Za-z0-9]");
                    int tempNo;
                    bool lengthInvalid = false;

                    if (!fileName.StartsWith("LE"))
                    {
                        sbErrMsg.Append("Control file does not start with 'LE'. ");
                    }

                    if (regex.IsMatch(fileName.Replace(".CTL", "")))
                    {
                        sbErrMsg.AppendLine("Control file name contains special character(s). ");
                    }

                    // The part before ".CTL" must be exactly 8 characters: "LE" plus six more, for
                    // example "LE123456".
                    if (fileName.Replace(".CTL", "").Length < 8 ||
                        fileName.Replace(".CTL", "").Length > 8)
                    {
                        sbErrMsg.AppendLine("Control file name is not in 'LEXXXXXX.CTL' format. The length of control file name without '.CTL' extension is other than '8' characters. ");
                        lengthInvalid = true;
                    }

                    // temp has every "LE" and ".CTL" removed, so "LE123456.CTL" becomes "123456"
                    // and parses. The wording of the message depends on whether the length message
                    // has already explained the expected format.
                    if (!int.TryParse(temp, out tempNo))
                    {
                        if (lengthInvalid)
                        {
                            sbErrMsg.AppendLine("The 'XXXXXX' contains characters other than digits. ");
                        }
                        else
                        {
                            sbErrMsg.AppendLine("Control file name is not in 'LEXXXXXX.CTL' format. The 'XXXXXX' contains characters other than digits. ");
                        }
                    }

                    // When any rule failed, the combined message is written to the log file and
                    // false is returned to LWSerialInfoEx.
                    if (sbErrMsg.Length > 0)
                    {
                        iResult = false;
                        LWErrorHandler.LogErrorToFile(sbErrMsg.ToString(), Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "CheckLicenseFileNameValidation");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the checks is logged and leaves iResult at its current
                // value.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
            }
            return iResult;
        }
        /// <summary>
        /// FileName is the folder to search, not a file. Each failure logs an error, optionally
        /// shows a message box, and returns false. Exceptions from the parsing steps (too short a
        /// file, non-numeric fields, invalid dates) are caught at the end and also return false. On
        /// success the decoded values are stored in the static fields and in LogonInfo.
        /// </summary>
        public static bool LWSerialInfoEx(string FileName, bool showMessageBox = true)
        {
            try
            {
                CTLPATH = FileName;
                CTLPATH = LWAuthenticateUtility.FixPath(CTLPATH.ToString());
                // Directory.GetFiles throws if the folder does not exist, which ends in the catch
                // block and returns false. Its result holds full paths.
                CTLFILES = System.IO.Directory.GetFiles(CTLPATH, "LE*.CTL");
                // With several matching files only the first returned entry is used, and
                // Directory.GetFiles does not guarantee any order.
                if (CTLFILES.Length == 0)
                {
                    LWErrorHandler.LogErrorToFile("Control file was not found", Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(),
                                                         Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "LWSeralInfoEx");
                    if (showMessageBox)
                    {
                        MessageBox.Show("Control file was not found", "PRILETOR - License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                else
                    CTLSPEC = CTLFILES[0];

                if (!File.Exists(Convert.ToString(CTLSPEC)))
                {
                    LWErrorHandler.LogErrorToFile("Control file '" + CTLSPEC + "' starting with 'LE' was not found", Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(),
                                                Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "LWSeralInfoEx");
                    if (showMessageBox)
                    {
                        MessageBox.Show("Control file '" + CTLSPEC + "' starting with 'LE' was not found", "PRILETOR - License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                FileInfo FI = new System.IO.FileInfo(CTLSPEC.ToString());
                // XSTR becomes the upper-cased bare file name, for example "LE123456.CTL". That is
                // 12 characters, of which the key loop uses the first 11.
                XSTR = FI.Name.ToUpper();

                #region Check file name validation (LEXXXXXX.CTL)
                // The file controlname must be in => LEXXXXXX.CTL format.
                // The XXXXXX must have digits value.

                if (!CheckLicenseFileNameValidation(FI.Name.ToUpper()))
                {
                    if (showMessageBox)
                    {
                        MessageBox.Show("Control file '" + CTLSPEC + "' is not valid. Check error log file for details.", "PRILETOR - License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return false;
                }
                #endregion

                CTLNUM = XSTR.ToString().PadRight(11);
                // The folder and name are joined by plain concatenation, so CTLPATH must already
                // end with a directory separator for CTLFILE to name the same file as CTLSPEC.
                CTLFILE = CTLPATH.ToString() + XSTR.ToString();
                // Three fixed integers are turned into characters by MKL and joined into the seed
                // S. The key loop below reads 11 characters of S, taking 3 from the Z3 part
                // followed by the Z2 and Z1 parts.
                Z1 = 1146244951;
                Z2 = 1347241300;
                Z3 = 1599297875;
                S = LWAuthenticateUtility.MKL(Z3).ToString().Substring(0, 3) + LWAuthenticateUtility.MKL(Z2) + LWAuthenticateUtility.MKL(Z1);
                // D is the sum of the six digits at positions 2 to 7 of the file name. For
                // "LE123456.CTL" that is 1+2+3+4+5+6 = 21. The earlier name validation guarantees
                // these are digits.
                D = 0;
                i = 2;
                while (i < 8)
                {
                    D += Int32.Parse(XSTR.ToString().Substring(i, 1));
                    i = (i + 1);
                }
                XKEY = "";

                // Reads the whole file into data. The (int) cast limits the read to files smaller
                // than 2 GB.
                FileInfo f = new System.IO.FileInfo(CTLFILE);
                numBytes = f.Length;
                FileStream fs = new FileStream(CTLFILE, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                data = br.ReadBytes((int)numBytes);
                br.Close();
                fs.Close();
                CTLHEADER = "";
                // The same bytes as text, so CTLHEADER.Substring(offset, length) addresses byte
                // offsets in the file.
                CTLHEADER = new System.Text.ASCIIEncoding().GetString(data);
                Schar = S.ToString().ToCharArray();
                XSTRchar = XSTR.ToString().ToCharArray();
                // Each key character is the seed character code plus the file-name character code
                // plus D, reduced by 95 until it is at most 126. Example: codes 70 and 76 ('L')
                // with D = 21 give 167, then 72.
                i = 0;
                while (i < 11)
                {
                    b = Convert.ToInt32(Schar[i]) + Convert.ToInt32(XSTRchar[i]) + D;
                    while (b > 126)
                    {
                        b = b - 95;
                    }
                    XKEY = XKEY.ToString() + Convert.ToChar(b).ToString();
                    i = i + 1;
                }
                // The byte at offset 123 gives the licence version as a decimal string (a byte of
                // 60 gives "60"). A file shorter than 124 bytes throws here and the method returns
                // false.
                DBCHAR = data.GetValue(123).ToString();
                DBBYTE = Convert.ToInt32(DBCHAR);    // Gets compatible
                // Files of at least 8198 bytes carry a 6-character encrypted version at offset
                // 8192. Its first four decrypted characters replace the single-byte version, and a
                // decrypted value shorter than four characters throws and returns false.
                if (data.Length >= 8198)
                {
                    XSTR = CTLHEADER.Substring(8192, 6);
                    SE = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString()).Trim();
                    SE = SE.Substring(0, 4);
                    DBBYTE = SE; // Gets values from the header.

                }
                // DBBYTE may hold an int or a string at this point; Convert.ToInt32 accepts both,
                // and a non-numeric string throws into the catch block.
                if (Convert.ToInt32(DBBYTE) < 60)
                {
                    LWErrorHandler.LogErrorToFile("License file not compatible: " + CTLSPEC + ". \nPlease contact Priletor for an updated license.",
                        Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(),
                                                Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "LWSeralInfoEx");

                    if (showMessageBox)
                    {
                        MessageBox.Show("License file not compatible: " + CTLSPEC + ". \nPlease contact Priletor for an updated license.", "PRILETOR - License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                FileVersionInfo FVI;
                FVI = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Major and minor file versions are joined as text, so 6.1 becomes 61 and 10.2
                // becomes 102. The licence version must be at least this number.
                int SW = Convert.ToInt32(FVI.FileMajorPart.ToString() + FVI.FileMinorPart.ToString());
                if (SW > Convert.ToInt32(DBBYTE))
                {
                    int temp = Convert.ToInt32(DBBYTE);
                    LWErrorHandler.LogErrorToFile("Software exceeds license version: \nSoftware version : " + SW.ToString() + " \nLicense version : " + DBCHAR,
                        Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(),
                                                Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "LWSeralInfoEx");

                    if (showMessageBox)
                    {
                        MessageBox.Show("Software exceeds license version: \nSoftware version : " + SW.ToString() + " \nLicense version : " + DBCHAR, "PRILETOR - License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return false;

                }
                // Maps the licence version to the database type string stored in
                // LogonInfo.CtlDbType; any value without its own case gets "ENT_ACCESS2_410".
                switch (int.Parse(DBBYTE.ToString()))
                {
                    case 30:
                        HasDT = true; LogonInfo.CtlDbType = "DT_NATIVE";
                        break;
                    case 42:
                        HasDT = true; HasEnt = true;
                        LogonInfo.CtlDbType = "ENT_ACCESS2_410";
                        break;
                    case 51:
                        HasDT = true;
                        HasEnt = true;
                        LogonInfo.CtlDbType = "ENT_SQL6_410";
                        break;
                    case 55: HasDT = true; HasEnt = true;
                        LogonInfo.CtlDbType = "ENT_ORACLE7";
                        break;
                    case 1:
                        LogonInfo.CtlDbType = "";
                        break;
                    default:
                        LogonInfo.CtlDbType = "ENT_ACCESS2_410";
                        HasDT = true; HasEnt = true;
                        break;
                }
                // Header layout used below: owner at 0–35, serial at 36–43, expiry at 44–51, user
                // count at 52–56, option count at 57–60, and option records from offset 128.
                if (HasDT || HasEnt)
                {
                    XSTR = CTLHEADER.Substring(52, 5);
                    XSTR = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString());
                    // Int32.Parse throws on a decrypted count that is not numeric, and the method
                    // then returns false.
                    LicUsers = Int32.Parse(XSTR.ToString());
                    LogonInfo.TotalNoOfLicenses = LicUsers;
                }
                XSTR = CTLHEADER.Substring(57, 4);
                XSTR = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString());
                // OPTS is the number of 32-character option records that GetInterfaceComponentList
                // walks.
                OPTS = Int32.Parse(XSTR.ToString());
                LogonInfo.CtlNoLicensedOptions = OPTS.ToString();

                XSTR = CTLHEADER.Substring(0, 36);
                O = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString()).Trim();
                LogonInfo.CtlOwnerName = O;

                XSTR = CTLHEADER.Substring(36, 8);
                SE = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString()).Trim();
                LogonInfo.CtlSerialNumber = SE;

                XSTR = CTLHEADER.Substring(44, 8);
                XSTR = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString()).Trim();
                // The decrypted expiry is trimmed first, so an all-blank field becomes "" and
                // takes the MinValue branch.
                if (XSTR != null && XSTR.ToString() != "")
                {
                    SepChar = "/";
                    // The field is read as year (4), month (2) and day (2). TB rearranges it into
                    // month/day/year text, and an impossible date makes new DateTime throw, which
                    // returns false.
                    TB = XSTR.ToString().Substring(4, 2) + SepChar + XSTR.ToString().Substring(6, 2) + SepChar + XSTR.ToString().Substring(0, 4);

                    month = Convert.ToInt32(XSTR.ToString().Substring(4, 2));
                    year = Convert.ToInt32(XSTR.ToString().Substring(0, 4));
                    day = Convert.ToInt32(XSTR.ToString().Substring(6, 2));
                    dtTB = new DateTime(year, month, day);
                }
                else
                {
                    dtTB = DateTime.MinValue;
                }
                // Stored with the current culture's DateTime.ToString. CheckPRILETORMainLicense
                // parses it back with Convert.ToDateTime in the same culture and compares it with
                // MinValue converted the same way.
                LogonInfo.CtlExpiryDate = dtTB.ToString();
                // The "IAI_" and "MC_" calls return matching option names with the prefix removed.
                // The "" call rebuilds dtOptCodeInfo from every record, so it must run before the
                // table is published on the next lines.
                LogonInfo.GetSCInterfaceList = GetInterfaceComponentList("IAI_");
                LogonInfo.GetMCInterfaceList = GetInterfaceComponentList("MC_");
                GetInterfaceComponentList("");
                LogonInfo.GetOptionCodeInfo = dtOptCodeInfo;
                LogonInfo.CompanyName = O;
            }
            catch (Exception ex)
            {

                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
                LWErrorHandler.LogErrorToFile("Control file is invalid", Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.LOG.ToString(),
                                             Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWLicense.cs", "LWSeralInfoEx");

                return false;

            }

            return true;

        }

        /// <summary>
        /// Returns the expiry read by LWSerialInfoEx; before that it is default(DateTime), which
        /// equals DateTime.MinValue.
        /// </summary>
        public static DateTime TimeBomb
        {
            get
            {
                return dtTB;
            }
        }
        /// <summary>
        /// XKEY is null until LWSerialInfoEx has derived it, so reading this earlier throws
        /// NullReferenceException.
        /// </summary>
        public static string LWControlFileKey
        {
            get
            {
                return XKEY.ToString();
            }
        }
        /// <summary>
        /// User count decrypted from header offset 52; 0 until LWSerialInfoEx has run.
        /// </summary>
        public static int NoOfLicense
        {
            get
            {
                return LicUsers;
            }
        }
        /// <summary>
        /// Walks the option records and returns the decrypted names whose encrypted form starts
        /// with the encrypted OTYPE prefix, with the prefix removed. An empty OTYPE returns every
        /// name and also fills dtOptCodeInfo. Each record is 32 characters at Index*32+96: a
        /// 16-character name, an 8-character expiry, a 1-character flag and a 5-character count.
        /// </summary>
        private static string[] GetInterfaceComponentList(string OTYPE)
        {
            bool PC = false;
            int n, OT, I;
            int optionLicenseUsers = 0;
            string CO = "", D = "", hasInterface;
            bool InterfacePresent;
            string[] TF, SF;

            // n counts the matching records and sizes the returned array; OT is the prefix length
            // compared against each encrypted name.
            n = 0; OT = 0; OTYPE = OTYPE.Trim().ToUpper();
            OT = OTYPE.Length;
            if (OT > 0)
            {
                // The prefix is encrypted with the same key, so the match is made on ciphertext
                // without decrypting every name.
                CO = LWAuthenticateUtility.EncryptNew(OTYPE.ToString(), XKEY.ToString());
            }
            XSTR = CTLHEADER.Substring(0, 36);
            O = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString()).Trim();

            XSTR = CTLHEADER.Substring(57, 4);
            XSTR = LWAuthenticateUtility.DecryptNew(XSTR.ToString(), XKEY.ToString());
            // The option count is read again from offset 57, so this method relies only on
            // CTLHEADER and XKEY.
            OPTS = Int32.Parse(XSTR.ToString());

            // TF is indexed from 1 to OPTS; slot 0 and the slots of records that do not match stay
            // null.
            TF = new string[OPTS + 1];
            I = 0;
            SF = new string[OPTS + 1];

            // Only the unfiltered call creates a new table, which replaces any table built by an
            // earlier call.
            if (OTYPE == "")
            {
                dtOptCodeInfo = createOptCodeDataTable();
            }

            for (int Index = 1; Index <= OPTS; Index += 1)
            {

                // Index 1 reads from offset 128 and Index 2 from 160. A header too short for OPTS
                // records makes Substring throw, and the exception reaches the caller.
                if (OT == 0 || CTLHEADER.Substring((Index * 32) + 96, OT) == CO)
                {
                    ++I;

                    InterfacePresent = true;
                    // This local string D hides the static int D used in key derivation.
                    D = LWAuthenticateUtility.DecryptNew(CTLHEADER.Substring((Index * 32) + 112, 8).ToString(), XKEY.ToString());
                    if (D != "        ")
                    {
                        XSTR = D;
                        SepChar = "/";
                        if (PC)
                        {
                            D = XSTR.ToString().Substring(4, 2) + SepChar + XSTR.ToString().Substring(6, 2) + SepChar + XSTR.ToString().Substring(0, 4);

                        }
                        else
                        {
                            D = XSTR.ToString().Substring(6, 2) + SepChar + XSTR.ToString().Substring(4, 2) + SepChar + XSTR.ToString().Substring(0, 4);

                        }

                    }
                    //Interfaces Detection
                    if (InterfacePresent)
                    {
                        // The 16-character name field is decrypted, and TF keeps its trimmed form.
                        hasInterface = LWAuthenticateUtility.DecryptNew(CTLHEADER.Substring(Index * 32 + 96, 16).ToString(), XKEY.ToString());
                        n = n + 1;
                        TF[Index] = hasInterface.Trim();

                        string optionDisplayName = hasInterface.ToString();

                        // The 8-character expiry field is read from offset +16 of the record.
                        hasInterface = LWAuthenticateUtility.DecryptNew(CTLHEADER.Substring(Index * 32 + 96 + 16, 8).ToString(), XKEY.ToString());

                        string optionExpiryDateString = string.Empty;
                        string tempOptionExpiryDateString = hasInterface.ToString();

                        // A blank expiry becomes DateTime.MinValue written in the current culture.
                        if (tempOptionExpiryDateString.Trim() == "")
                        {
                            DateTime dt = DateTime.MinValue;
                            optionExpiryDateString = dt.ToString();
                        }
                        else if (!string.IsNullOrEmpty(tempOptionExpiryDateString.Trim()))
                        {
                            // The offsets come from the lengths of the literals: "yyyy" gives 4
                            // for the month and "yyyydd" gives 6 for the day, matching the
                            // year-month-day layout of the field.
                            optionExpiryDateString = tempOptionExpiryDateString.Trim().Substring("yyyy".Length, 2) + "/" +
                                        tempOptionExpiryDateString.Trim().Substring("yyyydd".Length, 2) + "/" +
                                    tempOptionExpiryDateString.Trim().Substring(0, 4);
                            DateTime dtOptionExpiryDate = new DateTime(int.Parse(tempOptionExpiryDateString.Trim().Substring(0, 4)),
                                        int.Parse(tempOptionExpiryDateString.Trim().Substring("yyyy".Length, 2)),
                                        int.Parse(tempOptionExpiryDateString.Trim().Substring("yyyydd".Length, 2)));
                            // The date is written out and parsed back with the current culture,
                            // and the short date string of the result is what the table stores.
                            optionExpiryDateString = DateTime.Parse(dtOptionExpiryDate.ToString(), System.Globalization.CultureInfo.CurrentCulture).ToShortDateString();
                        }

                        // The 1-character flag at offset +24; "T" means the option carries a
                        // licence count.
                        hasInterface = LWAuthenticateUtility.DecryptNew(CTLHEADER.Substring(Index * 32 + 96 + 16 + 8, 1).ToString(), XKEY.ToString());
                        string hasOptionLicenseCount = hasInterface.ToString();

                        // The 5-character licence count at offset +25.
                        hasInterface = LWAuthenticateUtility.DecryptNew(CTLHEADER.Substring(Index * 32 + 96 + 16 + 8 + 1, 5).ToString(), XKEY.ToString());
                        string optionLicenseCount = hasInterface.ToString();

                        if (OTYPE == "")
                        {
                            ObjOptioncodeInfo.OptionCodename = optionDisplayName.Trim();
                            ObjOptioncodeInfo.Expdate = optionExpiryDateString.ToString();

                            // CompareTo("T") == 0 only for exactly "T" after trimming; every other
                            // value is stored as false.
                            if (hasOptionLicenseCount.ToString().Trim().CompareTo("T") == 0)
                            {
                                ObjOptioncodeInfo.HasLiccount = true;
                            }
                            else
                            {
                                ObjOptioncodeInfo.HasLiccount = false;
                            }

                            try
                            {
                                // Blanks or any other non-numeric text make Convert throw, and the
                                // count becomes -1, which CheckApplicationLicense treats as
                                // unlimited.
                                ObjOptioncodeInfo.NoLicUsers = Convert.ToInt32(optionLicenseCount);
                            }
                            catch (Exception)
                            {
                                //if For the license count is not set in the license file (String is not digit : like ' ') then it will be set as '-1'.
                                ObjOptioncodeInfo.NoLicUsers = -1;
                            }

                            optionLicenseUsers = ObjOptioncodeInfo.NoLicUsers;

                            // Values are passed in the table's column order. AddDataToTable skips
                            // a name that is already present, so the first record with a given
                            // name wins.
                            AddDataToTable(new[] { optionDisplayName.Trim(), optionExpiryDateString.Trim(), hasOptionLicenseCount.Trim(), optionLicenseUsers.ToString() }, dtOptCodeInfo);
                        }

                    }

                }

            }
            // Compacts the non-null TF entries in record order and strips the prefix, so "IAI_ABC"
            // is returned as "ABC".
            SF = new string[n];
            int count = 0;
            for (int Index = 0; Index < TF.Length; Index++)
            {
                if (TF[Index] != null)
                {
                    SF[count] = TF[Index].Substring(OTYPE.Length);
                    count = count + 1;
                }
            }

            return SF;

        }

        // Create DataTable to store Option Code information.

        private static DataTable createOptCodeDataTable()
        {
            try
            {
                // Four columns in the order AddDataToTable fills them. "Option Code" is the
                // primary key, which Rows.Find and Rows.Contains depend on.
                DataTable dtOptCodeInfo = new DataTable();
                string strOptCodeName = string.Empty;

                DataColumn dtColOptCodeName = new DataColumn();
                dtColOptCodeName.DataType = System.Type.GetType("System.String");
                dtColOptCodeName.ColumnName = "Option Code";
                dtOptCodeInfo.Columns.Add(dtColOptCodeName);

                // Define Primary key
                DataColumn[] pk = new DataColumn[1];
                pk[0] = dtOptCodeInfo.Columns["Option Code"];

                dtOptCodeInfo.PrimaryKey = pk;

                dtColOptCodeName = new DataColumn();
                dtColOptCodeName.DataType = System.Type.GetType("System.String");
                dtColOptCodeName.ColumnName = "Expiry Date";
                dtOptCodeInfo.Columns.Add(dtColOptCodeName);

                dtColOptCodeName = new DataColumn();
                // The flag column is typed Char, so it holds the single character read from the
                // record.
                dtColOptCodeName.DataType = System.Type.GetType("System.Char");
                dtColOptCodeName.ColumnName = "Has License Count";
                dtOptCodeInfo.Columns.Add(dtColOptCodeName);

                dtColOptCodeName = new DataColumn();
                dtColOptCodeName.DataType = System.Type.GetType("System.Int32");
                dtColOptCodeName.ColumnName = "License Count";
                dtOptCodeInfo.Columns.Add(dtColOptCodeName);

                return dtOptCodeInfo;
            }
            catch (Exception ex)
            {
                // On failure null is returned, and the caller then uses that null as the table.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
                return null;
            }
        }

        // Adding Option Code, Option Code Expiry date, 
        //          { If the "Option Code" has licenses allocated Hence it becomes TRUE or otherwise FALSE }
        //          { Allocated License Count } in the "global" Option Code.

        private static void AddDataToTable(string[] RowValues, DataTable dtTable)
        {
            // Contains searches the primary-key column, so a duplicate option name is ignored
            // instead of causing a constraint exception.
            if (!dtTable.Rows.Contains(RowValues[0]))
            {
                DataRow Row = dtTable.NewRow();

                // Values are assigned by position, so RowValues must follow the column order
                // created by createOptCodeDataTable.
                for (int SubIndex = 0; SubIndex < RowValues.Length; SubIndex++)
                {
                    Row[SubIndex] = RowValues[SubIndex];
                }

                dtTable.Rows.Add(Row);
            }
        }

        // For a particular 'Option Code', this method is returning
        // 1. Expiry date of the Option Code
        // 2. Active status of the 'Option Code' whether it has the licenses to access the particular feature.
        // 3. If the 'Option Code' has licenses associated with it then 'License Count'
        // This method has to be called when the Option Code is physically
        // present in the Control File.
        public static void getOptCodeInforamtion(string strOptionCode, out string strExpiryDate, out bool blnHasLicense, out int intLicenseCnt)
        {
            // The outputs default to an empty date, no licence and a count of 0, which is what the
            // caller receives when the table is missing or the code is not found.
            strExpiryDate = string.Empty;
            blnHasLicense = false;
            intLicenseCnt = 0;

            if (LogonInfo.GetOptionCodeInfo != null)
            {
                // The lookup uses the table's primary key; with DataTable's default
                // case-insensitive comparison, differences in letter case still match.
                DataRow foundRow = dtOptCodeInfo.Rows.Find(strOptionCode);

                if (foundRow != null)
                {
                    strExpiryDate = foundRow[1].ToString();

                    // Column 2 holds the flag from the record; only "T" counts as having a
                    // licence.
                    if (foundRow[2].ToString() == "T")
                    {
                        blnHasLicense = true;
                    }
                    else
                    {
                        blnHasLicense = false;
                    }

                    // The count is read only for flagged rows. For example, a row with flag 'T'
                    // and count 5 gives true and 5, while a row with 'F' leaves the count at 0.
                    if (blnHasLicense && foundRow[3].ToString() != "")
                    {
                        intLicenseCnt = Convert.ToInt32(foundRow[3].ToString());
                    }
                }
                else
                {
                    blnHasLicense = false;
                }
            }
        }

        /* Optioncode has license or not */
        public static bool OptionCodeHasLicense(string strApplicationName, string strOptionCode, string strDatabaseName)
        {
            // Starts as true. Only the paths below for an empty code, full allocation, expiry or
            // instance limits set it to false, and any exception that reaches the outer catch
            // returns false.
            bool bTemp = true;

            try
            {
                if (strOptionCode.Trim().Length == 0)
                {
                    bTemp = false;
                }
                else
                {
                    // This first service call is outside the inner try, so a communication failure
                    // here goes to the outer catch and the method returns false.
                    int intTotalAllocatedLicenses = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();

                    // New access is possible only while the control file's user count exceeds the
                    // number of licences already allocated. For example, 10 licensed with 10
                    // allocated gives false.
                    if (LogonInfo.TotalNoOfLicenses > intTotalAllocatedLicenses)
                    {
                        string strExpiryDate = string.Empty;
                        bool blnHasLicense = false;
                        int intLicenseCount = 0;

                        try
                        {
                            // Each service exception type below follows the same pattern: try to
                            // reconnect the session proxy, repeat the call once if that succeeds,
                            // and otherwise log the error.
                            getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);
                        }
                        catch (FaultException<LWError> ex)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);
                            }
                            else
                            {
                                LWError lwError = ex.Detail;
                                if (lwError != null)
                                {
                                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.ERROR.ToString(),
                                     Error.LOG_TYPE.DATABASE.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName,
                                     "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                                }
                            }
                        }
                        catch (FaultException faultException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);
                            }
                            else
                            {
                                LogError(faultException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                    Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:FaultException");
                            }
                        }
                        catch (CommunicationObjectFaultedException communicationObjectFaultedException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);
                            }
                            else
                            {
                                LogError(communicationObjectFaultedException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                            }
                        }
                        catch (CommunicationException communicationException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);
                            }
                            else
                            {
                                LogError(communicationException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:CommunicationException");
                            }
                        }
                        catch (Exception ex)
                        {
                            LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
                        }

                        // Only these two application names, compared in upper case, get the expiry
                        // and instance-count checks; every other name is allowed once allocation
                        // is below the total.
                        if (strApplicationName.ToUpperInvariant().Equals("DISCHARGEMONITOR_DOTNET") || strApplicationName.ToUpperInvariant().Equals("LWCHEMINVENTORY"))
                        {
                            if (blnHasLicense)
                            {
                                if (strExpiryDate.Trim().Length != 0)
                                {
                                    // The stored expiry string is parsed with the invariant
                                    // culture. A blank date skips the checks below and leaves the
                                    // result true.
                                    DateTime ExpiryDate = Convert.ToDateTime(strExpiryDate.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                    if (ExpiryDate != DateTime.MinValue)
                                    {
                                        if (ExpiryDate <= System.DateTime.Today)
                                        {
                                            bTemp = false;
                                        }
                                        else
                                        {
                                            int intAppCount = 0;

                                            try
                                            {
                                                // Asks the session service how many instances of the
                                                // executable are running. If the call fails and
                                                // reconnection does not help, intAppCount stays 0.
                                                intAppCount = LogonInfo.TheSessionProxy.GetNoOfApplicationInstanceRunning(strApplicationName + ".exe");
                                            }
                                            catch (FaultException<LWError> ex)
                                            {
                                                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                                                {
                                                    intAppCount = LogonInfo.TheSessionProxy.GetNoOfApplicationInstanceRunning(strApplicationName + ".exe");
                                                }
                                                else
                                                {
                                                    LWError lwError = ex.Detail;
                                                    if (lwError != null)
                                                    {
                                                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.ERROR.ToString(),
                                                         Error.LOG_TYPE.DATABASE.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName,
                                                         "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                                                    }
                                                }
                                            }
                                            catch (FaultException faultException)
                                            {
                                                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                                                {
                                                    intAppCount = LogonInfo.TheSessionProxy.GetNoOfApplicationInstanceRunning(strApplicationName + ".exe");
                                                }
                                                else
                                                {
                                                    LogError(faultException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:FaultException");
                                                }
                                            }
                                            catch (CommunicationObjectFaultedException communicationObjectFaultedException)
                                            {
                                                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                                                {
                                                    intAppCount = LogonInfo.TheSessionProxy.GetNoOfApplicationInstanceRunning(strApplicationName + ".exe");
                                                }
                                                else
                                                {
                                                    LogError(communicationObjectFaultedException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                                            Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                                                }
                                            }
                                            catch (CommunicationException communicationException)
                                            {
                                                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                                                {
                                                    intAppCount = LogonInfo.TheSessionProxy.GetNoOfApplicationInstanceRunning(strApplicationName + ".exe");
                                                }
                                                else
                                                {
                                                    LogError(communicationException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                                            Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:OptionCodeHasLicense, ServiceName:Session, ExceptionType:CommunicationException");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
                                            }

                                            // Access needs a free slot: a licence count of 3 with
                                            // 2 instances running gives true, and with 3 running
                                            // gives false.
                                            if (intLicenseCount > intAppCount)
                                            {
                                                bTemp = true;
                                            }
                                            else
                                            {
                                                bTemp = false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The option has no licence flag in the control file, so these
                                // applications are refused.
                                bTemp = false;
                            }
                        }
                        else
                        {
                            // Other Priletor Applications
                            bTemp = true;
                        }
                    }
                    else
                    {
                        // Every licence in the control file is already allocated.
                        bTemp = false;
                    }

                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.DATABASE.ToString());
                return false;
            }

            return bTemp;
        }

        // Checks the Licenses allocated for the Main Control file { "CTL" file defined with No license }
        private static int CheckPRILETORMainLicense(bool bForExplorerApp)
        {
            try
            {
                // Returns -1 when nothing blocks use, 0 when the explorer path finds no licences
                // (a total of -1 is treated as valid), 1 when the control file has expired, and 2
                // when the allocated count has reached the licensed total.
                if (bForExplorerApp)
                {
                    if (LogonInfo.TotalNoOfLicenses == -1 || LogonInfo.TotalNoOfLicenses > 0)
                    {
                        int n = 0;

                        try
                        {
                            // n stays 0 if the service call fails and reconnection does not
                            // succeed, so the allocation limit then cannot trigger.
                            n = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                        }
                        catch (FaultException<LWError> ex)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                n = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                            }
                            else
                            {
                                LWError lwError = ex.Detail;
                                if (lwError != null)
                                {
                                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.ERROR.ToString(),
                                     Error.LOG_TYPE.DATABASE.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName,
                                     "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                                }
                            }
                        }
                        catch (FaultException faultException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                n = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                            }
                            else
                            {
                                LogError(faultException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                    Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckPRILETORMainLicense, ServiceName:Session, ExceptionType:FaultException");
                            }
                        }
                        catch (CommunicationObjectFaultedException communicationObjectFaultedException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                n = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                            }
                            else
                            {
                                LogError(communicationObjectFaultedException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckPRILETORMainLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                            }
                        }
                        catch (CommunicationException communicationException)
                        {
                            if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                            {
                                n = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                            }
                            else
                            {
                                LogError(communicationException, Error.SECURITY_LEVEL.ERROR.ToString(),
                                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckPRILETORMainLicense, ServiceName:Session, ExceptionType:CommunicationException");
                            }
                        }

                        // For example, a total of 10 with 10 allocated returns 2; a total of -1
                        // skips this test and goes on to the expiry check.
                        if (LogonInfo.TotalNoOfLicenses > 0 && LogonInfo.TotalNoOfLicenses <= n)
                        {
                            return 2;
                        }
                        // Check for expiry date.
                        else if (LogonInfo.CtlExpiryDate.Trim().Length != 0)
                        {
                            // CtlExpiryDate was written with the current culture and is parsed
                            // with it here. MinValue is round-tripped through the same text form
                            // so that a blank expiry compares equal and is treated as never
                            // expiring.
                            DateTime dtExpiry = Convert.ToDateTime(LogonInfo.CtlExpiryDate);

                            if (dtExpiry != Convert.ToDateTime(DateTime.MinValue.ToString()) && dtExpiry <= System.DateTime.Today)
                            {
                                return 1;
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (LogonInfo.CtlExpiryDate.Trim().Length != 0)
                    {
                        DateTime dtExpiry = Convert.ToDateTime(LogonInfo.CtlExpiryDate);

                        // An expiry on today or earlier returns 1; a later date falls through to
                        // the final -1.
                        if (dtExpiry != Convert.ToDateTime(DateTime.MinValue.ToString()) && dtExpiry <= System.DateTime.Today)
                        {
                            return 1;
                        }
                    }
                }
            }
            catch
            {
                // Rethrows with the original stack trace, so callers see the exception from the
                // parsing or proxy call unchanged.
                throw;
            }
            return -1;
        }

        /*
         * CheckLicense for all application
         * Returns an integer
         * -1 => valid license
         * 0 => Product is not licensed
         * 1 => Time bomb has expired
         * 3 => Option Code is invalid
         * 4 => Related option-code expired
         * 5 => Number of licenses exceeded
         */


        public static int CheckApplicationLicense(string strApplicationName, string strDatabaseName, string strOptionCode)
        {
            // -1 means valid; the other values are the ones listed in the comment above. Each
            // check below either keeps -1 or replaces it.
            int intReturnValue = -1;

            string strExpiryDate = string.Empty;
            bool blnHasLicense = false;
            int intLicenseCount = 0;

            try
            {
                //Work station is not running
                if (!LogonInfo.TheSessionProxy.IsWorkstationSessionRunning(LogonInfo.WorkStationName))
                {
                    intReturnValue = CheckPRILETORMainLicense(false);// Check for Main License
                }

                //All standard checks have passed check for option-code level licensing
                if (intReturnValue == -1 && !string.IsNullOrEmpty(strOptionCode))
                {
                    // Option-code licensing is checked only when the main licence passed and an
                    // option code was given; the values come from dtOptCodeInfo.
                    getOptCodeInforamtion(strOptionCode, out strExpiryDate, out blnHasLicense, out intLicenseCount);

                    if (blnHasLicense)
                    {
                        // A count of -1, which is stored when the count field is not numeric, is
                        // treated as unlimited.
                        if (intLicenseCount == -1 || intLicenseCount > 0) // Infinite license count OR Licensed number of times
                        {
                            //Check the option code's expiry date also
                            if (strExpiryDate.Trim().Length != 0)
                            {
                                DateTime dt = Convert.ToDateTime(strExpiryDate);
                                if (dt != Convert.ToDateTime(DateTime.MinValue.ToString()))
                                {
                                    if (dt <= System.DateTime.Today)
                                    {
                                        // return 4 for expired related option code
                                        intReturnValue = 4;
                                    }
                                    else
                                    {
                                        intReturnValue = -1;
                                    }
                                }
                            }
                            else
                            {
                                intReturnValue = 4;
                            }
                        }
                        else  // Number of license is exceeded
                        {
                            // A count of 0 returns 3; any other non-positive count except -1
                            // returns 5.
                            if (intLicenseCount == 0)
                            {
                                intReturnValue = 3;
                            }
                            else
                            {
                                intReturnValue = 5;
                            }
                        }
                    }
                    else
                    {
                        intReturnValue = 3;
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                // After a successful reconnect the whole check is run again by recursion, so
                // repeated failures that keep reconnecting keep recursing.
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    intReturnValue = CheckApplicationLicense(strApplicationName, strDatabaseName, strOptionCode);
                }
                else
                {
                    LWError lwError = ex.Detail;
                    if (lwError != null)
                    {
                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.ERROR.ToString(),
                         Error.LOG_TYPE.DATABASE.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName,
                         "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException faultException)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    intReturnValue = CheckApplicationLicense(strApplicationName, strDatabaseName, strOptionCode);
                }
                else
                {
                    LogError(faultException, Error.SECURITY_LEVEL.ERROR.ToString(),
                        Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckApplicationLicense, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException communicationObjectFaultedException)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    intReturnValue = CheckApplicationLicense(strApplicationName, strDatabaseName, strOptionCode);
                }
                else
                {
                    LogError(communicationObjectFaultedException, Error.SECURITY_LEVEL.ERROR.ToString(),
                            Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckApplicationLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException communicationException)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    intReturnValue = CheckApplicationLicense(strApplicationName, strDatabaseName, strOptionCode);
                }
                else
                {
                    LogError(communicationException, Error.SECURITY_LEVEL.ERROR.ToString(),
                            Error.LOG_TYPE.DATABASE.ToString(), "LWLicense", "Method:CheckApplicationLicense, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch
            {
                throw;
            }

            return intReturnValue;
        }

        public static string GenerateSiteConfig()
        {
            string strSiteLicenseConfig = string.Empty;
            try
            {
                // Builds a SITELICENSE element with a SESSIONTYPES list and a single USERSITE
                // named FLOATING, which holds one USERCLASS with COUNT "0" for each session type.
                XElement root = new XElement("SITELICENSE");

                XElement sessionNode = new XElement("SESSIONTYPES");
                XElement userNode = new XElement("USERSITES");
                XElement siteNode = new XElement("USERSITE", new XAttribute("NAME", "FLOATING"));
                // Calling ToString on a null Name, OptionCode or DisplayText throws
                // NullReferenceException, which the catch below rethrows.
                foreach (SessionTypesClass sessionTypesClass in theSessionList)
                {
                    XElement sessionElement = new XElement("SESSIONTYPE",
                        new XAttribute("NAME", sessionTypesClass.Name.ToString()),
                        new XAttribute("OPTIONCODE", sessionTypesClass.OptionCode.ToString()),
                        new XAttribute("DISPLAYTEXT", sessionTypesClass.DisplayText.ToString()));
                    XElement userElement = new XElement("USERCLASS",
                        new XAttribute("NAME", sessionTypesClass.Name.ToString()),
                        new XAttribute("COUNT", "0"));
                    sessionNode.Add(sessionElement);
                    siteNode.Add(userElement);
                }

                userNode.Add(siteNode);
                root.Add(sessionNode);
                root.Add(userNode);

                // XElement.ToString returns indented XML; Trim removes only leading and trailing
                // whitespace.
                strSiteLicenseConfig = root.ToString().Trim();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strSiteLicenseConfig;
        }

        /// <summary>
        /// Logs the exception to the database under the assembly name "LWLicenseManagement" with
        /// the assembly version, class and method text. The level and type written are always
        /// ERROR, whatever values are passed in.
        /// </summary>
        internal static void LogError(Exception ex, string security_Level, string log_Type, string className, string methodName)
        {
            string version = "";
            int versionPos = 0;
            int cutPosition = 0;
            try
            {
                version = Assembly.GetExecutingAssembly().FullName;
                // Extracts the version from an assembly full name of the form "Name,
                // Version=a.b.c.d, Culture=..., PublicKeyToken=...": first cut after "Version=",
                // then cut before the next comma.
                versionPos = version.IndexOf("Version");
                version = version.Substring(versionPos + "Version=".Length, version.Length - versionPos - "Version=".Length);
                cutPosition = version.IndexOf(",");
                version = version.Substring(0, cutPosition);
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName,
                       "LWLicenseManagement", version, className, methodName);
            }
            catch (Exception mainEx)
            {
                // If extracting the version or logging fails, that exception is logged to the
                // database instead.
                LWErrorHandler.LogErrorToDB(mainEx, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

    }
    #endregion

}
