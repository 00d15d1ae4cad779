/*
 * Runs the SQL behind a details tile and returns its rows, either as field dictionaries or as
 * group counts, using Dapper. The constructor turns the page request into a typed parameter
 * object, stamps the user id on it when the type supports that, and keeps the field list.
 * Subclasses supply InnerSql and the IsDatamartBased, SkipOwnerships and TilesConditionsExist
 * flags, which the two SQL-building methods hand to the datamart query builders. Each public
 * method builds its SQL, rewrites it for Oracle when the connection is Oracle, and runs it with
 * the tile's single DynamicParameters instance, the same object that was given to the builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    /// <summary>
    /// TInput must be a class with a public parameterless constructor that implements
    /// ISamplePageEngine; subclasses choose it to match the parameters their inner SQL expects.
    /// </summary>
    public abstract class BaseDetailsTile<TInput> : IDetailsTile where TInput : class, ISamplePageEngine, new()
    {
        /// <summary>
        /// Passed to SampleConverter.ToDatamartOutputModel as the excluded names; the list includes
        /// SAMPNO, the key column that the subclasses' inner queries select.
        /// </summary>
        private static readonly string[] ExcludedProperties = {"loginUserPhoto", "loginUserLink", "loginUserCurrentState",
            "modifUserPhoto", "modifUserLink", "modifUserCurrentState", "validUserPhoto", "validUserLink", "validUserCurrentState",
            "SAMPNO", "sortValue"};

        protected IApplicationContext ApplicationContext { get; set; }
        protected IConnectionFactory ConnectionFactory { get; set; }
        /// <summary>
        /// Read on every access from the connection info; it decides whether SQL goes through
        /// QueryUtils.ConvertToOracle and is passed to both builders.
        /// </summary>
        protected bool IsOracle => ApplicationContext.ConnectionInfo.IsOracle;
        protected TInput ParamObject { get; private set; }
        protected IEnumerable<FieldModel> Fields { get; private set; }
        /// <summary>
        /// One parameter bag per tile instance, shared by GetDatamartAsync and GetSampleGroupsAsync
        /// and handed to each builder before Dapper runs the command.
        /// </summary>
        protected DynamicParameters DynamicParameters { get; private set; }  = new DynamicParameters();

        public BaseDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields = null)
        {
            ApplicationContext = applicationContext;
            ConnectionFactory = connectionFactory;
            // Sets the base value of this get-only virtual property; a subclass that overrides it
            // returns its own value instead.
            IsDatamartBased = false;
            // Subclass constructor bodies run after this one, so ParamObject already exists when
            // they call their PrepareSql methods to fill extra values on it.
            ParamObject = SampleConverter.ToRequestParams<TInput>(request);

            // Only parameter types implementing ITileParamWithUserId receive the id; a missing
            // user id becomes 0 through GetValueOrDefault.
            if (ParamObject is ITileParamWithUserId)
            {
                ((ITileParamWithUserId) ParamObject).UserId = ApplicationContext.UserId.GetValueOrDefault();
            }

            // May be null, since the parameter defaults to null; it is passed on unchanged to the
            // builders and the output converter.
            Fields = fields;

            // This changes Dapper's global type map, so every DateTime parameter in the process
            // binds as DbType.DateTime and keeps its time part, not only those of this tile.
            Dapper.SqlMapper.AddTypeMap(typeof(DateTime), DbType.DateTime);
        }

        protected virtual string GetDatamartSql()
        {
            // When TilesConditionsExist is false the builder gets null instead of InnerSql, so no
            // subclass inner query reaches it.
            return new DatamartUserFields<TInput>(ApplicationContext, ParamObject, Fields,
                DynamicParameters, IsOracle, TilesConditionsExist ? InnerSql : null, IsDatamartBased, SkipOwnerships).ToString();
        }

        protected virtual string GetGroupingDatamartSql(string groupBy)
        {
            // Unlike the list query, the grouping builder gets the groupBy argument but not
            // IsDatamartBased or SkipOwnerships.
            return new DatamartGroupQuery<TInput>(ApplicationContext, ParamObject, Fields,
                DynamicParameters, IsOracle, TilesConditionsExist ? InnerSql : null, groupBy).ToString();
        }

        /// <summary>
        /// Without an override these return false, false and null; the base constructor sets
        /// IsDatamartBased to false.
        /// </summary>
        protected virtual bool IsDatamartBased { get; }
        protected virtual bool SkipOwnerships { get; }
        protected virtual string InnerSql { get; }

        /// <summary>
        /// True by default, so InnerSql is passed to the builders unless a subclass turns this off.
        /// </summary>
        protected virtual bool TilesConditionsExist { get => true; }

        public async Task<IEnumerable<IDictionary<string, object>>> GetDatamartAsync(CancellationToken cancellationToken)
        {
            using (var connection = ConnectionFactory.GetConnection(ApplicationContext.ConnectionInfo))
            {
                connection.Open();

                // Only one branch of the conditional runs, so GetDatamartSql is called once per
                // query.
                var sql = IsOracle
                    ? QueryUtils.ConvertToOracle(GetDatamartSql())
                    : GetDatamartSql();

                // Without a type argument Dapper returns dynamic rows, which are cast to
                // IDictionary<string, object> below.
                IEnumerable<dynamic> result = await connection.QueryAsync(new CommandDefinition(sql, DynamicParameters, cancellationToken: cancellationToken));
                connection.Close();

                // Times are normalized with the connection's time zone offset in minutes, and the
                // rebuilt dictionaries ignore key case, so lookups do not depend on how the
                // database cases column names.
                var dict = result.Select(r =>
                    DateTimeExtensions.Normalize((IDictionary<string, object>) r, ApplicationContext.ConnectionInfo.TimeZoneInMinutes)
                        .ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase));

                // ToList materializes the rows so that the qaqcBatch edits below change the same
                // objects that are returned.
                var datamartRows = SampleConverter.ToDatamartOutputModel(dict, Fields, ExcludedProperties, IsOracle).ToList();

                // Replace &string back to &
                foreach (var d in datamartRows.Where(x => x.ContainsKey("qaqcBatch")))
                {
                    // A null value stays null because of the null-conditional call; for example
                    // "A^&amp;B" becomes "A&B".
                    d["qaqcBatch"] = d["qaqcBatch"]?.ToString().Replace("^&amp;", "&").Replace("&lt", "<").Replace("&gt", ">");
                }

                return datamartRows;
            }
        }

        /// <summary>
        /// Builds the grouping SQL for the given column and maps each result row to
        /// SampleGroupModel; the await sits inside the using block, so the connection stays open
        /// until the query completes and is then disposed.
        /// </summary>
        public async Task<IEnumerable<SampleGroupModel>> GetSampleGroupsAsync(string groupBy, CancellationToken cancellationToken)
        {
            using (var connection = ConnectionFactory.GetConnection(ApplicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = GetGroupingDatamartSql(groupBy);
                var commandText = IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;

                return await connection.QueryAsync<SampleGroupModel>(new CommandDefinition(commandText, DynamicParameters,
                    cancellationToken: cancellationToken));
            }
        }
    }
}
