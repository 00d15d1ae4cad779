using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.DirectQueryLib.Utils;
using Dapper;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for comments on lab objects, keyed by objType and objId. Comment numbers are passed
    /// as strings.
    /// </summary>
    public interface ILabObjCommentsQueries
    {
        /// <summary>
        /// Generates SQL to creates or updates/DELETES sample comments
        /// </summary>
        /// <param name="dynamicParameters">Parameters</param>
        /// <param name="model">Model</param>
        /// <param name="insertOnly">Allows only inserts all</param>
        string GenerateSaveCommentScript(DynamicParameters dynamicParameters, LabObjCommentModel model, bool insertOnly = false);

        /// <summary>
        /// Creates or updates/DELETES sample comments
        /// </summary>
        /// <param name="model">Model</param>
        Task SaveCommentAsync(LabObjCommentModel model);

        /// <summary>
        /// Gets sample comments
        /// </summary>
        /// <param name="objType">Object type</param>
        /// <param name="objId">Object id</param>
        /// <returns>Sample comments</returns>
        Task<IEnumerable<CommentUserInfo>> GetCommentsAsync(string objType, string objId);

        /// <summary>
        /// Deletes sample comments
        /// </summary>
        /// <param name="objType">Object type</param>
        /// <param name="objId">Object id</param>
        /// <param name="commentNumbers">Comment numbers</param>
        Task DeleteComments(string objType, string objId, IEnumerable<string> commentNumbers);
    }
}
