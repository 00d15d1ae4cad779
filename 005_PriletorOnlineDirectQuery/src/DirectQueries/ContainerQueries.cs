/*
 * Reads container headers from CONTAINER_HEADER through one shared SELECT: either every container
 * changed since a sync date, or the containers of one sample, always ordered by container number.
 * Each public method builds its WHERE text with Dapper parameters and hands it to QueryAsync.
 * QueryAsync takes a fresh connection from the factory for the current connection info and maps
 * the rows by the column aliases.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.ContainerModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Containers of samples (CONTAINER_HEADER: number, owning sample, prototype code and id).
    /// </summary>
    public class ContainerQueries : IContainerQueries
    {
        /// <summary>
        /// The aliases must match the ContainerHeaderModel property names, because Dapper maps
        /// columns to properties by name.
        /// </summary>
        private const string SELECT_HEADERS = "SELECT CONT_NO AS ContNo, OBJID AS ObjId, CONT_CODE AS ContCode, CONT_ID AS ContId, MODDATE AS ModDate FROM CONTAINER_HEADER";

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public ContainerQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Containers changed after modDate; every container when it is null.
        /// </summary>
        public async Task<IEnumerable<ContainerHeaderModel>> GetContainerHeaderSyncInfoAsync(DateTime? modDate)
        {
            var parameters = new DynamicParameters();
            var sql = SELECT_HEADERS;
            if (modDate.HasValue)
            {
                // The test is strictly greater, so a container stamped at exactly modDate is left
                // out.
                sql += $" WHERE MODDATE > {parameters.Param("modDate", modDate.Value, _applicationContext.ConnectionInfo.IsOracle)}";
            }

            // ORDER BY is appended after the optional WHERE so that it stays at the end of the
            // statement.
            return await QueryAsync(sql + " ORDER BY CONT_NO", parameters);
        }

        public async Task<IEnumerable<ContainerHeaderModel>> GetContainerHeadersForSample(string sampleId)
        {
            var parameters = new DynamicParameters();
            var sql = $"{SELECT_HEADERS} WHERE OBJID = {parameters.Param("sampleId", sampleId, _applicationContext.ConnectionInfo.IsOracle)} ORDER BY CONT_NO";
            return await QueryAsync(sql, parameters);
        }

        private async Task<IEnumerable<ContainerHeaderModel>> QueryAsync(string sql, DynamicParameters parameters)
        {
            // The factory hands out a closed connection. Dapper opens it for the query, and the
            // using block disposes it once the rows are back.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<ContainerHeaderModel>(sql, parameters);
            }
        }
    }
}
