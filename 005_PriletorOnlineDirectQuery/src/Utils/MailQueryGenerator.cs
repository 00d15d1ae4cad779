/*
 * Adds an insert into the mail list table for one object to a bulk batch, sharing the batch's
 * parameter set. The object id and type become keys, and the modification date is a database-side
 * expression shifted by the given offset. Every other dictionary entry becomes a column named by
 * its upper-cased key once that key passes a character check. The finished SQL is adapted to the
 * dialect before it is appended.
 */
using Dapper;

using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;

namespace Priletor.Online.DirectQuery.Utils
{
    /// <summary> Generates Mail-related query. </summary>
    public static class MailQueryGenerator
    {
        #region Adding (Insertion)

        /// <summary> Applies create mail script. </summary>
        /// <param name="qBulk">The query bulk.</param>
        /// <param name="mail">The mail.</param>
        /// <param name="userName">Username.</param>
        /// <param name="hSec">The hsec value.</param>
        /// <param name="timeZoneInMinutes">Time zone in minutes.</param>
        public static void ApplyCreateMailScript(QBulk qBulk, IDictionary<string, object> mail,
            string userName, long hSec, int timeZoneInMinutes)
        {
            // Create update script.
            var qMailList = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, "LABOBJMAILLIST", MergeType.Insert);

            // Indexing throws KeyNotFoundException when "objid" or "objtype" is missing from the
            // dictionary.
            qMailList.AddKey("OBJID", mail["objid"]);
            qMailList.AddKey("OBJTYPE", mail["objtype"]);

            string moddate = qBulk.IsOracle
                ? $"SYS_EXTRACT_UTC(SYSTIMESTAMP) + INTERVAL '{timeZoneInMinutes}' MINUTE"
                : $"DATEADD(MINUTE,{timeZoneInMinutes},GETUTCDATE())";
            qMailList.AddExpression("MODDATE", moddate);

            foreach (var setting in mail)
            {
                // MODDATE in any casing is skipped so that a caller value cannot replace the date
                // expression set above.
                if (!string.Equals(setting.Key, "MODDATE", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Keys are written into the SQL as column names, so one bad key aborts the
                    // whole script with ArgumentException before anything reaches the batch.
                    if (!IsColumnName(setting.Key))
                        throw new ArgumentException($"Invalid mail setting name '{setting.Key}'.", nameof(mail));

                    qMailList.AddChange(setting.Key.ToUpper(), setting.Value);
                }
            }

            var query = qMailList.ToString();

            // Avoid command parsing error when running query via ODBC
            if (qBulk.IsOracle)
                query = QueryUtils.ConvertToOracle(query);
            else
                query = query.Replace(", PRIMARY", ", [PRIMARY]");

            // Combine query into batch.
            qBulk.Add(query);
        }

        /// <summary>
        /// Accepts a name that starts with a letter or underscore and continues with letters,
        /// digits, "_", "$" or "#". For example, "OBJ_ID$" passes, while "1ABC", "A-B", null and
        /// empty fail. Unicode letters count as letters.
        /// </summary>
        private static bool IsColumnName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
                return false;

            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#'))
                    return false;
            }

            return true;
        }

        #endregion
    }
}
