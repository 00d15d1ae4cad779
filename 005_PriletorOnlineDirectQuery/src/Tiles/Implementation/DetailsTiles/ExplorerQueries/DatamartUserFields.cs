using Dapper;

using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;

using System.Collections.Generic;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries
{
    /// <summary>
    /// Query that prepares datamart data for the further pagination.
    /// </summary>
    /// <typeparam name="TInput">Type of the paging parameters object</typeparam>
    public class DatamartUserFields<TInput> : QBuilder where TInput : class, ISamplePageEngine, new()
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
        public DatamartUserFields(IApplicationContext applicationContext, TInput paramObject, IEnumerable<FieldModel> fields, DynamicParameters dynamicParameters, bool isOracle, string tileQuery = null, bool isTileDatamartBased = false, bool skipOwnerships = false) : base(dynamicParameters, isOracle)
        {
            this.applicationContext = applicationContext;
            this.paramObject = paramObject;
            this.fields = fields;
            this.tileQuery = tileQuery;
            this.isTileDatamartBased = isTileDatamartBased;
            this.skipOwnerships = skipOwnerships;
            this.dynamicParameters = dynamicParameters;
            this.isOracle = isOracle;
        }

        #endregion

        #region Public

        /// <inheritdoc />
        public override string ToString()
        {
            // The query is built on the first call only, so later calls do not add the joins
            // again.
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
            // The paging query is wrapped as "page", so user and batch columns are added only to
            // rows on the current page.
            QBuilder pagingQuery = new DatamartPagingQuery<TInput>(applicationContext, paramObject, fields, dynamicParameters, isOracle, tileQuery, isTileDatamartBased, skipOwnerships);
            QSource mainSource = AddSource(pagingQuery, "page");
            AddSelect("page.*");

            // A total-only result has no page rows, so it gets no ordering and no extensions.
            if (paramObject.Fullness != Fullness.TotalOnly)
            {
                // Sorting on sortValue restores the page order, which the outer joins do not keep.
                mainSource.GetField("sortValue").Sort("ASC");
                // Each extension is a left join, so a row whose login, modifier or validator user
                // is empty or has no extension or upload stays, with that user's columns empty.
                this.AddUserExtension("page", ExplorerCustomField.LoginUser.GetTitle(), "logus", "logex", "logup");
                this.AddUserExtension("page", ExplorerCustomField.ModUser.GetTitle(), "modus", "modex", "modup");
                this.AddUserExtension("page", ExplorerCustomField.ValUser.GetTitle(), "valus", "valex", "valup");
                // A sample in no QA/QC batch stays on the page with no batch count.
                this.AddQaQcBatchExtension("page", "SAMPNO");
            }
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
