/*
 * Collects electronic-signature data before a state transition of one object table's records and
 * keeps it in SignFields for the caller to read. ShowSignDialog either reuses fields already
 * gathered, when ShowSignDialogEveryTime is false, or opens ESignDialog with a sentence naming the
 * object and both states, and on OK overwrites SignFields with the reason and a user id.
 * SetSilentSign fills the same two fields without any dialog. Both write paths clear the
 * dictionary first, so it holds at most the latest signature.
 */
using LWPlatform;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LWStateManagement
{
    public class SignDialogManager
    {
        #region Constants

        private const string EsignRequirementTemplate = "State transition of {0} from {1} state to {2} state.";
        private const string EsignDefaultAuthentication = "DEFAULT WITH AUTHENTICATION";
        private const string EsignAuthentication = "AUTHENTICATION";

        public const string SignReasonField = "SIGNREASON";
        private const string SignUserField = "eSignUserId";

        #endregion

        #region Properties
        
        /// <summary>
        /// Turned off when the user ticks the dialog's apply-to-all option; while false and
        /// SignFields is non-empty, later ShowSignDialog calls return true at once with the earlier
        /// signature.
        /// </summary>
        public bool ShowSignDialogEveryTime { get; set; } = true;

        public Dictionary<string, object> SignFields { get; private set; } = new Dictionary<string, object>();

        #endregion

        #region Fields

        private readonly string objectTable;
        private readonly string connectionString;

        #endregion

        #region Constructor

        public SignDialogManager(string objectTable, string connectionString)
        {
            this.objectTable = objectTable;
            this.connectionString = connectionString;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Check whether esign is required with user authentication
        /// </summary>
        private bool IsAuthRequired(string strESign)
        {
            // Exact, case-sensitive comparison; the first constant equals the ManualESignDialog
            // value that WfaTemplateResetExecutor writes on many manual transitions.
            return strESign == EsignDefaultAuthentication || strESign == EsignAuthentication;
        }

        /// <summary>
        /// Set silent sign
        /// </summary>
        public void SetSilentSign(string signReason, int userId)
        {
            // Clearing first lets Add run without a duplicate-key exception on repeated calls;
            // ShowSignDialogEveryTime is not changed here.
            SignFields.Clear();
            SignFields.Add(SignReasonField, signReason);
            SignFields.Add(SignUserField, userId);
        }

        /// <summary>
        /// Process esign
        /// </summary>
        public bool ShowSignDialog(string strESign, string fromState, string toState, Dictionary<string, object> keys)
        {
            // A blank mode shows no dialog and returns false, and SignFields keeps whatever it
            // held.
            if (string.IsNullOrWhiteSpace(strESign)) return false;
            if (!ShowSignDialogEveryTime && SignFields.Count > 0) return true;

            string objectKey = GetObjectId(keys);
            // Example: table "SAMPLE", keys with SAMPNO 1024, from "A" to "B" gives "State
            // transition of Sample [1024] from A state to B state."
            string objectName = CapitalizeObjectName(objectTable) + (string.IsNullOrEmpty(objectKey) ? string.Empty : " [" + objectKey + "]");
            string requirementText = string.Format(EsignRequirementTemplate, objectName, fromState, toState);

            var eSignDialog = new ESignDialog(strESign, requirementText, connectionString);
            // Any result other than OK returns false and leaves SignFields as it was.
            bool retVal = (eSignDialog.ShowDialog() == DialogResult.OK);
            if (retVal)
            {
                SignFields.Clear();
                SignFields.Add(SignReasonField, eSignDialog.ESignComments.ToString());
                // Only the DEFAULT WITH AUTHENTICATION and AUTHENTICATION modes take the user id
                // entered in the dialog; any other mode records the logged-on user.
                SignFields.Add(SignUserField, IsAuthRequired(strESign) ? eSignDialog.UserId : LogonInfo.UserID);
                ShowSignDialogEveryTime = !eSignDialog.ESignApplyToAll;
            }
            return retVal;
        }

        /// <summary>
        /// Capitalize a word
        /// </summary>
        private string CapitalizeObjectName(string objectName)
        {
            if (string.IsNullOrEmpty(objectName)) return string.Empty;
            if (objectName.Length == 1) return objectName.ToUpper();
            // "sAMPLE" becomes "Sample".
            return char.ToUpper(objectName[0]) + objectName.Substring(1).ToLower();
        }

        /// <summary>
        /// Get object Id
        /// </summary>
        private string GetObjectId(Dictionary<string, object> keys)
        {
            // Only the SAMPLE table's SAMPNO key yields an id; other tables or absent keys give an
            // empty string, and the bracketed part of the text is then dropped.
            if (objectTable == "SAMPLE" && keys != null && keys.ContainsKey("SAMPNO"))
                return keys["SAMPNO"].ToString();
            return string.Empty;
        }

        #endregion
    }
}
