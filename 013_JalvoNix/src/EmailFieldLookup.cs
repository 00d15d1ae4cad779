/*
 * Resolves an email setting that may hold a reference instead of a literal address.
 * GetEmailAddress treats text starting with "%" as a reference. After every "%" is removed, the
 * first two letters pick the SYSMGR table ("SM") or the PICKLISTS table ("PL"), and
 * colon-separated parts supply the keys. Other text is returned unchanged. The private helpers
 * each run one scalar query on the Database given to the constructor, return an empty string when
 * nothing is found, and let errors reach the caller.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.SqlClient;

namespace JalvoNix
{
    public class EmailFieldLookup
    {
        /// <summary>
        /// This is set only by the constructor and shared by both helpers; it is not checked for
        /// null.
        /// </summary>
        private Database theConnection;
        public EmailFieldLookup(Database theCon)
        {
            theConnection = theCon;
        }

        /// <summary>
        /// Get Email address if it is available in Sysmgr table or picklists
        /// </summary>
        /// <param name="strEmailAddress">Email address</param>
        /// <returns>Email address</returns>
        public string GetEmailAddress(string strEmailAddress)
        {
            string emailAddress = strEmailAddress;
            try
            {
                // e.g. "%SM:ADMINMAIL%" becomes "SM:ADMINMAIL", giving source "SM" and key
                // "ADMINMAIL".
                if ((!string.IsNullOrEmpty(strEmailAddress)) && (strEmailAddress).StartsWith("%"))
                {
                    strEmailAddress = strEmailAddress.Replace("%", "").Trim();
                    // If fewer than two characters remain, as with "%S", Substring throws and the
                    // rethrow passes that exception to the caller.
                    string source = strEmailAddress.ToUpperInvariant().Substring(0, 2);
                    switch (source)
                    {
                        case "SM":
                            // Text with no colon after the prefix makes index 1 throw
                            // IndexOutOfRangeException.
                            string sysmgrKey = strEmailAddress.Split(':')[1].Trim();
                            emailAddress = GetEmailAddressFromSysMgr(sysmgrKey);
                            break;

                        case "PL":
                            // e.g. "%PL:NOTIFY:QA%" gives list "NOTIFY" and item "QA"; a missing
                            // third part throws.
                            string pickListName = strEmailAddress.Split(':')[1].Trim();
                            string pickListItem = strEmailAddress.Split(':')[2].Trim();
                            emailAddress = GetEmailAddressFromPickList(pickListName, pickListItem);
                            break;

                        // An unknown prefix returns the original text, "%" signs included.
                        default:
                            break;
                    }
                }

            }
            catch
            {
                throw;

            }
            return emailAddress;
        }

        private string GetEmailAddressFromSysMgr(string strKey)
        {
            string returnEmail = string.Empty;
            string strSql = string.Empty;
            try
            {
                // The key is upper-cased, and any single quotes are doubled before it is placed
                // inside the SQL string literal.
                strSql = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = '" + strKey.ToUpperInvariant().Replace("'", "''") + "'";
                object objEmailAddress = theConnection.ExecuteScalar(CommandType.Text, strSql);
                // A missing row and a NULL value both give the empty string.
                if ((objEmailAddress != null) && (objEmailAddress != DBNull.Value))
                {
                    returnEmail = Convert.ToString(objEmailAddress);
                }

            }
            catch
            {
                throw;
            }
            return returnEmail;

        }

        private string GetEmailAddressFromPickList(string strPickListName, string strPickListItem)
        {
            string returnEmail = string.Empty;
            string strSql = string.Empty;
            try
            {
                // Unlike the SYSMGR key, the list name and item are not upper-cased, so they must
                // match the stored case.
                strSql = "SELECT PLDESCR FROM PICKLISTS WHERE PLNAME = '" + strPickListName.Replace("'", "''") + "' AND PLITEM = '" + strPickListItem.Replace("'", "''") + "'";
                object objEmailAddress = theConnection.ExecuteScalar(CommandType.Text, strSql);
                if ((objEmailAddress != null) && (objEmailAddress != DBNull.Value))
                {
                    returnEmail = Convert.ToString(objEmailAddress);
                }
            }
            catch
            {
                throw;

            }
            return returnEmail;

        }
    }
}
