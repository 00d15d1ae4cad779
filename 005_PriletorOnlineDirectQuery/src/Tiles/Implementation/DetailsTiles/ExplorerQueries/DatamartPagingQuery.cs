/*
 * Builds the sorted query over the filtered datamart rows, which the base builder's wrappers then
 * cut into pages or reduce to a total. The filtering lives in DatamartFilterQuery. This class
 * wraps it as source dmf and selects all of its columns. It adds only the ORDER BY, any join that
 * a sort needs, and then the wrappers chosen by Fullness. Construction only stores the arguments,
 * and the SQL is generated on the first ToString, so the parameters object must be complete before
 * the query is first rendered. Bound values go into the DynamicParameters given here, which must
 * be used when the SQL is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dapper;

using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;


namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    /// <summary>
    /// Query that prepares sorted datamart data for the further pagination.
    /// </summary>
    /// <typeparam name="TInput">Type of the paging parameters object</typeparam>
    public class DatamartPagingQuery<TInput> : QBuilder where TInput : class, ISamplePageEngine, new()
    {
        #region Construction

        /// <param name="applicationContext">Current application context</param>
        /// <param name="paramObject">Paging parameters object</param>
        /// <param name="fields">Fields</param>
        /// <param name="dynamicParameters">Dynamic query parameters container</param>
        /// <param name="isOracle">Is ORACLE DB using</param>
        /// <param name="tileQuery">Tile query</param>
        /// <param name="isTileDatamartBased">Is tile datamart-based</param>
        /// <param name="skipOwnerships">Disables filtering samples for users and groups without ownership of these samples</param>
        public DatamartPagingQuery(IApplicationContext applicationContext, TInput paramObject, IEnumerable<FieldModel> fields, DynamicParameters dynamicParameters, bool isOracle, string tileQuery = null, bool isTileDatamartBased = false, bool skipOwnerships = false) : base(dynamicParameters, isOracle)
        {
            this.applicationContext = applicationContext;
            this.paramObject = paramObject;
            this.fields = fields;
            this.tileQuery = tileQuery;
            this.isTileDatamartBased = isTileDatamartBased;
            this.skipOwnerships = skipOwnerships;
            // The same DynamicParameters instance goes to the base builder and to the inner filter
            // query, so the parameters of both end up in one container.
            this.dynamicParameters = dynamicParameters;
            this.isOracle = isOracle;
        }

        #endregion

        #region Public

        /// <inheritdoc />
        public override string ToString()
        {
            // The query is built on the first call only, so later calls do not add the sources,
            // selects, sorts and paging wrappers again.
            if (!isQueryGenerated)
            {
                GenerateQuery();
                isQueryGenerated = true;
            }

            return base.ToString();
        }

        #endregion

        #region Private

        /// <summary>
        /// Adds filters, sorting, pagination query parts to the query
        /// </summary>
        private void GenerateQuery()
        {
            // All constructor arguments are passed through, so the tile query, datamart flag and
            // ownership switch reach the filtering unchanged.
            QBuilder filterQuery = new DatamartFilterQuery<TInput>(applicationContext, paramObject, fields, dynamicParameters, isOracle, tileQuery, isTileDatamartBased, skipOwnerships);
            QSource mainSource = AddSource(filterQuery, "dmf");
            AddSelect("dmf.*");

            // With no sort field, the order is picked in this priority: last viewed by ViewedOn,
            // top viewed by ViewsCount, grouping by log batch, and otherwise newest Submitted
            // first.
            if (string.IsNullOrWhiteSpace(paramObject.SortField))
            {
                if (paramObject.ShowLastViewed)
                {
                    mainSource.GetField("ViewedOn").Sort(SortOrder.Desc.GetTitle());
                }
                else if (paramObject.ShowTopViewed)
                {
                    mainSource.GetField("ViewsCount").Sort(SortOrder.Desc.GetTitle());
                }
                else if (paramObject.GroupFilterField != null && paramObject.GroupFilterField.Equals(ExplorerCustomField.LogBatch.GetTitle()))
                {
                    // Custom sort for batch
                    string logBatchName = QueryUtils.Param(dynamicParameters, ExplorerCustomField.LogBatch.GetTitle(), paramObject.GroupFilterValue, isOracle, true);
                    // The batch name is bound as a parameter. The inner join keeps only samples
                    // listed in that batch, so other rows leave the result.
                    string innerSourceSql = "(SELECT BATCH_INDEX AS BatchIndex, BATCH_SAMPNO FROM BATCHSAMPS WHERE BATCH_NAME = " + logBatchName + ")";
                    QSource innerJoinSource = AddSource(QJoin.Inner, innerSourceSql, "idx", "dmf.SAMPNO = idx.BATCH_SAMPNO");
                    // BatchIndex is selected as well as sorted, so it appears as a column beside
                    // dmf.*. It is the first sort key, and Submitted descending orders rows with
                    // equal indexes.
                    innerJoinSource.GetField("BatchIndex").Select().Sort("ASC");
                    mainSource.GetField("Submitted").Sort(SortOrder.Desc.GetTitle());
                }
                else
                {
                    mainSource.GetField("Submitted").Sort(SortOrder.Desc.GetTitle());
                }
            }
            else
            {
                // Sorting by the current-state field first joins StateMaster and sorts by its
                // SortOrder. The field's own value is then added as the next sort key, in the same
                // direction.
                if (paramObject.SortField.Equals(SampleMapping.Map[SampleField.CurrentState].WebName))
                {
                    QSource joinSource = AddSource(QJoin.Inner, "StateMaster", "stM", "stM.StateName = currentState");
                    joinSource.GetField("SortOrder").Select().Sort(SafeSortDirection(paramObject.SortDirection));
                }

                // The requested field is looked up on dmf by its name, and the direction is
                // reduced to ASC or DESC.
                mainSource.GetField(paramObject.SortField).Sort(SafeSortDirection(paramObject.SortDirection));
            }

            // With TotalOnly only WrapTotalOnly is applied. Otherwise WrapPaging is applied,
            // preceded by WrapTotal when IncludeTotal is set.
            if (paramObject.Fullness == Fullness.TotalOnly)
            {
                WrapTotalOnly();
            }
            else
            {
                if (paramObject.IncludeTotal)
                {
                    WrapTotal();
                }

                WrapPaging();
            }
        }

        /// <summary>
        /// Restricts the requested sort direction to ASC or DESC
        /// </summary>
        private static string SafeSortDirection(string direction)
        {
            // Only DESC, after trimming and ignoring case, gives DESC; anything else gives ASC. So
            // null, "" and " desc " yield ASC, ASC and DESC.
            return string.Equals(direction?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
        }

        #region Fields
        private readonly IApplicationContext applicationContext;
        private readonly TInput paramObject;
        protected readonly IEnumerable<FieldModel> fields;
        private readonly string tileQuery;
        private readonly bool isTileDatamartBased;
        private readonly bool skipOwnerships;
        private readonly DynamicParameters dynamicParameters;
        private readonly bool isOracle;
        private bool isQueryGenerated;
        #endregion

        #endregion
    }
}
