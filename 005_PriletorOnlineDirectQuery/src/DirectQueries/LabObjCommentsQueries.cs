/*
 * Reads, saves and deletes the numbered comments on a lab object in LABOBJCOMMENTS.
 * GenerateSaveCommentScript only builds SQL into parameters that the caller supplies, so its
 * script can join a larger batch. SaveCommentAsync runs that script on its own connection. Reads
 * join each comment to its author's user records, and deletes take comment numbers as text.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Comments on lab objects (LABOBJCOMMENTS), one row per object type, object id and comment
    /// number.
    /// </summary>
    public class LabObjCommentsQueries : ILabObjCommentsQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public LabObjCommentsQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// An empty text deletes the comment; otherwise the comment is written, replacing a stored
        /// one unless insertOnly is set. The model's user, date and hSec are used when given, else
        /// the current user, the database clock and the context's hSec.
        /// </summary>
        public string GenerateSaveCommentScript(DynamicParameters dynamicParameters, LabObjCommentModel model, bool insertOnly = false)
        {
            // A null text counts as empty, so the comment row is deleted rather than saved.
            if (string.IsNullOrEmpty(model.CommentText))
            {
                return $"DELETE FROM LABOBJCOMMENTS WHERE OBJTYPE = {dynamicParameters.Param("objType", model.ObjectType, IsOracle)} AND OBJID = {dynamicParameters.Param("objId", model.ObjectId, IsOracle)} AND COMMENTNUMB = {dynamicParameters.Param("commentNumb", model.CommentNumber, IsOracle)}";
            }

            // With insertOnly the merge type is Insert alone, and otherwise the row is inserted or
            // updated.
            var updater = new QUpdater(dynamicParameters, IsOracle, "LABOBJCOMMENTS", insertOnly ? MergeType.Insert : MergeType.Insert | MergeType.Update);
            // The three key columns are written into a new row and also identify the row to merge.
            updater.AddChange("OBJTYPE", model.ObjectType, isKey: true);
            updater.AddChange("OBJID", model.ObjectId, isKey: true);
            updater.AddChange("COMMENTNUMB", model.CommentNumber, isKey: true);
            updater.AddChange("COMMENTTEXT", model.CommentText);
            updater.AddChange("MODUSER", model.ModifiedUser ?? _applicationContext.UserName);
            // default(DateTime) marks a date that was not given.
            if (model.ModifiedDate != default(DateTime))
            {
                updater.AddChange("MODDATE", model.ModifiedDate);
            }
            else
            {
                // The date comes from the database clock, through a dialect-specific expression
                // shifted by the connection's timezone offset, rather than from a bound value.
                updater.AddExpression("MODDATE", _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle));
            }
            // A Hsec of 0 counts as unset, so the context's value is used in its place.
            updater.AddChange("hSec", model.Hsec != 0 ? model.Hsec : _applicationContext.Hsec);
            return updater.ToString();
        }

        public async Task SaveCommentAsync(LabObjCommentModel model)
        {
            // A fresh parameter set is used, since the script's parameter names are only unique
            // within one DynamicParameters object.
            var parameters = new DynamicParameters();
            var sql = GenerateSaveCommentScript(parameters, model);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }

        /// <summary>
        /// Ordered by comment number, each with the state and photo of the user who wrote it.
        /// </summary>
        public async Task<IEnumerable<CommentUserInfo>> GetCommentsAsync(string objType, string objId)
        {
            var parameters = new DynamicParameters();
            // LEFT JOINs keep comments whose author has no USERHEAD, extension or upload row. The
            // state, photo and link then come back null.
            var sql = $@"SELECT c.OBJID AS ObjectId, c.OBJTYPE AS ObjectType, c.COMMENTNUMB AS CommentNumber, c.COMMENTTEXT AS CommentText,
  c.MODDATE AS ModifiedDate, c.MODUSER AS ModifiedUser, c.hSec AS Hsec,
  uh.CURRENT_STATE AS ModUserCurrentState, ue.DefaultPhoto AS ModUserPhoto, up.Path AS ModUserLink
FROM LABOBJCOMMENTS c
  LEFT JOIN USERHEAD uh ON uh.INITIALS = c.MODUSER
  LEFT JOIN CIM_UserExtensions ue ON ue.Id = uh.UNUMBER
  LEFT JOIN CIM_Uploads up ON up.Id = ue.UploadId
WHERE c.OBJTYPE = {parameters.Param("objType", objType, IsOracle)} AND c.OBJID = {parameters.Param("objId", objId, IsOracle)}
ORDER BY c.COMMENTNUMB";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<CommentUserInfo>(sql, parameters);
            }
        }

        /// <summary>
        /// Numbers that are not whole numbers are skipped; no numbers deletes nothing.
        /// </summary>
        public async Task DeleteComments(string objType, string objId, IEnumerable<string> commentNumbers)
        {
            // For example, ["2", "abc", "5"] deletes comments 2 and 5, and a null list returns
            // without touching the database.
            var numbers = (commentNumbers ?? Enumerable.Empty<string>())
                .Select(x => int.TryParse(x, out var number) ? (int?)number : null)
                .Where(x => x.HasValue).Select(x => x.Value).ToList();
            if (!numbers.Any())
            {
                return;
            }

            var parameters = new DynamicParameters();
            // Both keys are bound as parameters, and SplitInExpression adds the comment numbers
            // under the "commentNumb" base name.
            var sql = $"DELETE FROM LABOBJCOMMENTS WHERE OBJTYPE = {parameters.Param("objType", objType, IsOracle)} AND OBJID = {parameters.Param("objId", objId, IsOracle)} AND {QueryUtils.SplitInExpression("COMMENTNUMB", "commentNumb", numbers, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }
    }
}
