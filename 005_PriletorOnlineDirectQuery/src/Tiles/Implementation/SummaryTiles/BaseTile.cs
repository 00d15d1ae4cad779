/*
 * Runs one SQL query for a summary tile and returns its rows. GetSummary turns the JSON parameter
 * into a validated TInput, opens a connection from the factory and calls ExecuteQuery.
 * ExecuteQuery runs GetSql() through Dapper and maps the rows to TOutput. Subclasses supply Sql in
 * the non-Oracle dialect, and GetSql converts it when the connection's provider is Oracle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public abstract class BaseTile<TInput, TOutput> : ITile where TInput : class, new() where TOutput : class
    {
        protected IApplicationContext ApplicationContext { get; set; }

        protected IConnectionFactory ConnectionFactory { get; set; }

        protected bool IsOracle => ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

        protected DynamicParameters DynamicParameters { get; private set; } = new DynamicParameters();

        protected abstract string Sql { get; }

        protected virtual string UserFieldsSql { get; }

        protected BaseTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            ApplicationContext = applicationContext;
            ConnectionFactory = connectionFactory;

            // This is a global Dapper setting for the whole process: every DateTime parameter is
            // sent as DbType.DateTime, so the time part is kept in all queries.
            SqlMapper.AddTypeMap(typeof(DateTime), DbType.DateTime);
        }

        protected virtual string GetSql()
        {
            return GetSql(Sql);
        }

        protected virtual string GetSql(string sql)
        {
            if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
            {
                return QueryUtils.ConvertToOracle(sql);
            }

            return sql;
        }

        /// <summary>
        /// A null param means no filter values, so a default TInput is used. Validation checks all
        /// properties (the true flag). A failure is rethrown as JsonReaderException, so callers see
        /// invalid values the same way as malformed JSON.
        /// </summary>
        public virtual ITileSummary GetSummary(string param)
        {
            TInput data = null;

            if (param == null)
            {
                data = new TInput();
            }
            else
            {
                data = JsonConvert.DeserializeObject<TInput>(param);
            }

            try
            {
                Validator.ValidateObject(data, new ValidationContext(data), true);
            }
            catch (ValidationException ex)
            {
                throw new JsonReaderException(ex.Message);
            }

            using (var dapperConnection = ConnectionFactory.GetConnection(ApplicationContext.ConnectionInfo))
            {
                dapperConnection.Open();

                var result = this.ExecuteQuery(dapperConnection, data);

                dapperConnection.Close();

                return new TileSummary { Result = result };
            }
        }

        protected virtual IEnumerable<object> ExecuteQuery(IDbConnection connection, TInput param)
        {
            // When the input carries a user id, it is overwritten from the application context, or
            // set to 0 when the context has none. The @UserId the query sees therefore comes from
            // the context, not from the JSON.
            if (param is ITileParamWithUserId paramWithUserId)
            {
                paramWithUserId.UserId = ApplicationContext.UserId ?? 0;
                // A commandTimeout of 0 is passed to the command, and ADO.NET providers treat that
                // as no time limit.
                return connection.Query<TOutput>(this.GetSql(), paramWithUserId, commandTimeout: 0);
            }

            return connection.Query<TOutput>(this.GetSql(), param, commandTimeout: 0);
        }
    }
}
