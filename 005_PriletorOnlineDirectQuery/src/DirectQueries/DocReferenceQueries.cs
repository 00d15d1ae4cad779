/*
 * Reads document references from DOCREFERENCE on the connection given by the application context.
 * One overload fetches a single row by name, type and creation date. The other lists SOP
 * references for the analyses of a sample, optionally only those created after a given time. It
 * returns either images or other documents, decided by comparing the file extension with the
 * comma-separated Extensions of the 'Image' row in CIM_UploadTypes.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class DocReferenceQueries : IDocReferenceQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private readonly IQueryExecutor _queryExecutor;

        public DocReferenceQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory, IQueryExecutor queryExecutor)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
            _queryExecutor = queryExecutor;
        }

        public async Task<Models.DocReferenceModel> GetDocReferenceAsync(string refName, string refType, DateTime createDate)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                string sql = @"SELECT REFNAME, REFTYPE, CREATEDATE, REFERENCE, REFTITLE, REMARKS, CREATEINIT, CREATENAME, hSec FROM DOCREFERENCE WHERE REFNAME = @refName AND REFTYPE = @refType AND CREATEDATE = @createDate";
                if (_applicationContext.ConnectionInfo.IsOracle)
                    sql = sql.Replace("@", ":");

                // Gives null when no row matches and throws if more than one does.
                return await connection.QuerySingleOrDefaultAsync<Models.DocReferenceModel>(sql, new
                {
                    refName,
                    refType,
                    createDate
                });
            }
        }

        /// <summary>
        /// Get all the document reference associated with a given sample no
        /// </summary>
        /// <param name="sampNo">The sample no</param>
        /// <param name="modified">only the last ones</param>
        /// <param name="images">Get all the images instead of the documents</param>
        /// <returns></returns>
        public async Task<IEnumerable<Models.DocReferenceModel>> GetDocReferenceAsync(string sampNo,
            DateTime? modified = null,
            bool images = false)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // REFNAME is matched against the ACODE of every analysis with this SAMPNO; only
                // SOP references with a non-empty REFERENCE are kept.
                string sql = $"SELECT REFNAME, REFTYPE, CREATEDATE, REFERENCE, REFTITLE, REMARKS, CREATEINIT, CREATENAME, hSec FROM DOCREFERENCE WHERE REFNAME IN (SELECT ACODE FROM ANALYSIS WHERE SAMPNO = @sampNo) AND REFTYPE = 'SOP' AND NULLIF(REFERENCE, '') IS NOT NULL";

                if (modified != null)
                {
                    // Strictly after: a reference created exactly at modified is left out.
                    sql += $" AND CREATEDATE > @modified";
                }


                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    // The marker swap runs before the extension clause is appended, so only the
                    // parameter markers are affected.
                    sql = sql.Replace("@", ":");

                    // Both sides are lowercased and wrapped in commas, so only whole list entries
                    // match: "scan.PNG" gives "png", which is found in ",jpg,png," while "pn"
                    // would not be.
                    sql += " AND (SELECT ',' || LOWER(Extensions) || ',' FROM CIM_UploadTypes WHERE Name = 'Image') LIKE '%,' || LOWER(SUBSTR(REFERENCE, NULLIF(INSTR(REFERENCE, '.', -1) + 1, 1))) || ',%' ";
                }
                else
                {
                    // On SQL Server the extension is taken from the reversed string; a reference
                    // with no '.' gives an empty extension, as on Oracle, and so never matches.
                    sql += " AND (SELECT ',' + Extensions + ',' FROM CIM_UploadTypes WHERE Name = 'Image') LIKE '%,' + ISNULL(REVERSE(LEFT(REVERSE(REFERENCE), NULLIF(CHARINDEX('.', REVERSE(REFERENCE)), 0) - 1)), '') + ',%'";
                }

                if (!images)
                {
                    // The text holds a single LIKE, so this inverts the extension test and returns
                    // the non-image documents.
                    sql = sql.Replace("LIKE", "NOT LIKE");
                }

                // modified is always sent, even when null and absent from the SQL.
                return await connection.QueryAsync<Models.DocReferenceModel>(sql, new
                {
                    sampNo,
                    modified,
                });
            }
        }
    }
}
