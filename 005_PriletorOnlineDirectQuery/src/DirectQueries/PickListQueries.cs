/*
 * Reads pick-list data (named value lists stored in the PICKLISTS table, plus value lists drawn
 * from analysis definitions in ANL_LIST and from earlier results) and returns them as pages, flat
 * lists or dictionaries keyed by analysis or location. Each public method opens its own connection
 * from connectionFactory. It picks the Oracle or SQL Server form of its SQL from
 * applicationContext.ConnectionInfo.IsOracle, either by holding two SQL texts or by passing the
 * text through ConvertToOracle. The paged methods wrap one of the SQL fields below as a sub-query
 * in QBuilder, add sorting and LIKE/equality filters, then wrap it with a total count and paging.
 * Some methods then swap the RLT_TYPE column name in the finished text for RLT2_TYPE or QUAL_TYPE
 * so that the same SQL reads the secondary-result or qualifier definition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Реализация интерфейса для работы с пиклистами.
    /// </summary>
    public class PickListQueries : IPickListQueries
    {
        /// <summary>
        /// Supplies a new connection for every call; each method disposes its connection in a using
        /// block, so no connection is held between calls.
        /// </summary>
        private readonly IConnectionFactory connectionFactory;
        /// <summary>
        /// Its ConnectionInfo is both the target of every connection and, through IsOracle, the
        /// switch between the two SQL dialects.
        /// </summary>
        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// SQL Server recursive CTE that splits the pipe-separated list held after the first nine
        /// characters of RLT_TYPE into one row per item. Appending '|' before CHARINDEX lets the
        /// last item, which has no trailing pipe, still be found. For a remainder of "A|B|C" the
        /// anchor row yields A with "B|C", then B with "C", then C with "", and the WHERE
        /// ParsedString &gt; '' test stops the recursion. It must be placed in front of
        /// getResultPickListSql, which reads tmp.
        /// </summary>
        private readonly string getResultPickListSqlCTEPart = @"
WITH tmp(PickListItem, ParsedString) AS
(
    SELECT
        CONVERT(varchar(255),LEFT(ParsedString, CHARINDEX('|', ParsedString + '|') - 1)),
        CONVERT(varchar(255),STUFF(ParsedString, 1, CHARINDEX('|', ParsedString + '|'), ''))
    FROM
        (SELECT SUBSTRING(RLT_TYPE, 10, LEN(RLT_TYPE) - 9) AS ParsedString FROM ANL_LIST WHERE ACODE = @aCode AND RLT_TYPE LIKE 'LIST%' AND LEN(RLT_TYPE) > 9) pl

    UNION all

    SELECT
        CONVERT(varchar(255),LEFT(ParsedString, CHARINDEX('|', ParsedString + '|') - 1)),
        CONVERT(varchar(255),STUFF(ParsedString, 1, CHARINDEX('|', ParsedString + '|'), ''))
    FROM tmp
    WHERE ParsedString > ''
)
";

        private readonly string getResultPickListSql = $@"
SELECT 2 AS {PickListItemField.PickListType.GetTitle()}, {PickListItemField.PickListItem.GetTitle()}, {PickListItemField.PickListItem.GetTitle()} AS {PickListItemField.PickListValue.GetTitle()} FROM tmp

UNION

SELECT 2 AS PickListType, PLITEM AS PickListItem, PLDESCR AS PickListValue FROM PICKLISTS WHERE PLITEMNO <> 0 AND PLNAME = 
    (SELECT SUBSTRING(RLT_TYPE, 14, LEN(RLT_TYPE) - 13) AS PickListName FROM ANL_LIST WHERE ACODE = @aCode AND RLT_TYPE LIKE 'PICKLIST%' AND LEN(RLT_TYPE) > 13)

UNION

SELECT DISTINCT
    3 AS PickListType, RESULT AS PickListItem, RESULT AS PickListValue
FROM
    RESULT r
    JOIN SAMPLE s ON r.SAMPNO = s.SAMPNO
WHERE
    @aCode LIKE '@%'
    AND r.ACODE LIKE '@%'
    AND r.REPLNUM = 0
    AND r.RESULTPART = 'MEAN_AVG'
    AND s.LOCCODE = (SELECT LOCCODE FROM SAMPLE WHERE SAMPNO = @sampNo)

UNION

SELECT
    1 AS PickListType,
    PLDESCR AS PickListItem,
    PLDESCR AS PickListValue
FROM
    PICKLISTS
WHERE
    PLITEMNO <> 0 AND PLNAME = 'RLTCODES'
    AND EXISTS(
        SELECT 1 FROM ANL_LIST
        WHERE
            ACODE = @aCode
            AND (LEFT(ACODE, 1) = '@' -- bottle analysis
                OR LEFT(ACODE, 1) NOT IN ('#', '$', '@', '!') AND (NULLIF(RLT_TYPE, '') IS NULL OR RLT_TYPE LIKE 'PICKLIST-INC%' OR RLT_TYPE LIKE 'LIST-INC%')) -- single analysis and free input
    )
";

        /// <summary>
        /// Oracle form of getResultPickListSql. Instead of a CTE, CONNECT BY raises LEVEL until
        /// REGEXP_SUBSTR finds no further run of non-pipe characters, so LEVEL n yields the nth
        /// item. The free-input test uses RLT_TYPE IS NULL alone because Oracle stores an empty
        /// string as NULL.
        /// </summary>
        private readonly string getResultPickListOracle = $@"
SELECT 2 AS {PickListItemField.PickListType.GetTitle()}, REGEXP_SUBSTR(ParsedString,'[^|]+', 1, LEVEL) AS {PickListItemField.PickListItem.GetTitle()}, REGEXP_SUBSTR(ParsedString,'[^|]+', 1, LEVEL) AS {PickListItemField.PickListValue.GetTitle()}
FROM
    (SELECT SUBSTR(RLT_TYPE, 10, LENGTH(RLT_TYPE) - 9) AS ParsedString FROM ANL_LIST WHERE ACODE = :aCode AND RLT_TYPE LIKE 'LIST%' AND LENGTH(RLT_TYPE) > 9) pl
CONNECT BY REGEXP_SUBSTR(ParsedString, '[^|]+', 1, LEVEL) IS NOT NULL

UNION

SELECT 2 AS PickListType, PLITEM AS PickListItem, PLDESCR AS PickListValue FROM PICKLISTS WHERE PLITEMNO <> 0 AND PLNAME = 
    (SELECT SUBSTR(RLT_TYPE, 14, LENGTH(RLT_TYPE) - 13) AS PickListName FROM ANL_LIST WHERE ACODE = :aCode AND RLT_TYPE LIKE 'PICKLIST%' AND LENGTH(RLT_TYPE) > 13)

UNION

SELECT DISTINCT
    3 AS PickListType, RESULT AS PickListItem, RESULT AS PickListValue
FROM
    RESULT r
    JOIN SAMPLE s ON r.SAMPNO = s.SAMPNO
WHERE
    :aCode LIKE '@%'
    AND r.ACODE LIKE '@%'
    AND r.REPLNUM = 0
    AND r.RESULTPART = 'MEAN_AVG'
    AND s.LOCCODE = (SELECT LOCCODE FROM SAMPLE WHERE SAMPNO = :sampNo)

UNION

SELECT
    1 AS PickListType,
    PLDESCR AS PickListItem,
    PLDESCR AS PickListValue
FROM
    PICKLISTS
WHERE
    PLITEMNO <> 0 AND PLNAME = 'RLTCODES'
    AND EXISTS(
        SELECT 1 FROM ANL_LIST
        WHERE
            ACODE = :aCode
            AND (SUBSTR(ACODE, 1, 1) = '@' -- bottle analysis
                OR SUBSTR(ACODE, 1, 1) NOT IN ('#', '$', '@', '!') AND (RLT_TYPE IS NULL OR RLT_TYPE LIKE 'PICKLIST-INC%' OR RLT_TYPE LIKE 'LIST-INC%')) -- single analysis and free input
    )
";

        /// <summary>
        /// The RLTCODES list, where the item and the value shown are both PLDESCR. PLNAME is
        /// returned so that the caller can filter on it. Rows with PLITEMNO 0 are left out here and
        /// in every other item query in this class.
        /// </summary>
        private readonly string getStandardPickList = @"
SELECT
    1 AS PickListType,
    PLDESCR AS PickListItem,
    PLDESCR AS PickListValue,
    PLNAME
FROM
    PICKLISTS
WHERE
    PLITEMNO <> 0
";

        /// <summary>
        /// Any named list, where the item is PLITEM and the value shown is PLDESCR. It differs from
        /// getStandardPickList only in the item column.
        /// </summary>
        private readonly string getSpecifiedPickList = @"
SELECT
    1 AS PickListType,
    PLITEM AS PickListItem,
    PLDESCR AS PickListValue,
    PLNAME
FROM
    PICKLISTS
WHERE
    PLITEMNO <> 0
";

		/// <summary>
		/// One row per list name. ItemsNumber is the row count less one, and Title is the PLITEM of
		/// the list's PLITEMNO 0 row, or the name when that row is missing or its PLITEM is empty.
		/// For example, a name with a 0 row titled "Colours" and four other rows gives Title
		/// "Colours" and ItemsNumber 4.
		/// </summary>
		private readonly string getPickLists = @"SELECT COALESCE(NULLIF(pl1.PLITEM,''),pl.PlName) as Title, pl.* FROM (SELECT PLNAME as PlName, COUNT(*)-1 as ItemsNumber FROM PICKLISTS GROUP BY PLNAME) pl LEFT JOIN PICKLISTS pl1 ON pl.PlName = pl1.PLNAME AND pl1.PLITEMNO = 0";

		private readonly string getPicklistsForLocationsRequest = @"SELECT DISTINCT
    s.LOCCODE AS LocationCode, 3 AS PickListType, RESULT AS PickListItem, RESULT AS PickListValue
FROM
    RESULT r
    JOIN SAMPLE s ON r.SAMPNO = s.SAMPNO
WHERE
    r.ACODE LIKE '@%'
    AND r.REPLNUM = 0
    AND r.RESULTPART = 'MEAN_AVG'
    AND s.LOCCODE IN @locationCodes
ORDER BY RESULT";

        /// <summary>
        /// Oracle batch form of getResultPickListOracle covering several analyses, with
        /// AnalysisCode on each row so that callers can group by it. Every "a.ACODE IN
        /// :analysesCodes" occurrence is a placeholder that GetPicklistsForAnalyses replaces before
        /// running. RLTCODES rows are produced by crossing each qualifying analysis with the list.
        /// </summary>
        private readonly string getPicklistsForAnalysesRequestOracle = $@"SELECT AnalysisCode, 2 AS PickListType, REGEXP_SUBSTR(ParsedString,'[^|]+', 1, LEVEL) AS {nameof(PickListItemModel.PickListItem)}, REGEXP_SUBSTR(ParsedString,'[^|]+', 1, LEVEL) AS {nameof(PickListItemModel.PickListValue)}
FROM
    (SELECT ACODE AS AnalysisCode, SUBSTR(RLT_TYPE, 10, LENGTH(RLT_TYPE) - 9) AS ParsedString FROM ANL_LIST a WHERE a.ACODE IN :analysesCodes AND RLT_TYPE LIKE 'LIST%' AND LENGTH(RLT_TYPE) > 9) pl
CONNECT BY REGEXP_SUBSTR(ParsedString, '[^|]+', 1, LEVEL) IS NOT NULL

UNION

SELECT a.ACODE AS AnalysisCode, 2 AS PickListType, PLITEM AS PickListItem, PLDESCR AS PickListValue
FROM ANL_LIST a
JOIN PICKLISTS ON PLNAME = (SELECT SUBSTR(RLT_TYPE, 14, LENGTH(RLT_TYPE) - 13) AS PickListName FROM ANL_LIST WHERE ACODE = a.ACODE AND RLT_TYPE LIKE 'PICKLIST%' AND LENGTH(RLT_TYPE) > 13)
WHERE PLITEMNO <> 0 AND a.ACODE IN :analysesCodes AND RLT_TYPE LIKE 'PICKLIST%' AND LENGTH(RLT_TYPE) > 13
   

UNION

SELECT
	a.ACODE AS AnalysisCode,
    1 AS PickListType,
    PLDESCR AS PickListItem,
    PLDESCR AS PickListValue
FROM
    ANL_LIST a
	CROSS JOIN PICKLISTS
WHERE
	a.ACODE IN :analysesCodes AND
    PLITEMNO <> 0 AND PLNAME = 'RLTCODES'
    AND EXISTS(
        SELECT 1 FROM ANL_LIST
        WHERE
            ACODE = a.ACODE
            AND (SUBSTR(ACODE, 1, 1) = '@' -- bottle analysis
                OR SUBSTR(ACODE, 1, 1) NOT IN ('#', '$', '@', '!') AND (NULLIF(RLT_TYPE, '') IS NULL OR RLT_TYPE LIKE 'PICKLIST-INC%' OR RLT_TYPE LIKE 'LIST-INC%')) -- single analysis and free input
    )";

		private readonly string getPicklistsForAnalysesRequestMsSql = $@"WITH tmp(AnalysisCode, PickListItem, ParsedString) AS
(
    SELECT
		AnalysisCode,
        CONVERT(varchar(255),LEFT(ParsedString, CHARINDEX('|', ParsedString + '|') - 1)),
        CONVERT(varchar(255),STUFF(ParsedString, 1, CHARINDEX('|', ParsedString + '|'), ''))
    FROM
        (SELECT ACODE AS AnalysisCode, SUBSTRING(RLT_TYPE, 10, LEN(RLT_TYPE) - 9) AS ParsedString FROM ANL_LIST a WHERE a.ACODE IN @analysesCodes AND RLT_TYPE LIKE 'LIST%' AND LEN(RLT_TYPE) > 9) pl

    UNION all

    SELECT
		AnalysisCode,
        CONVERT(varchar(255),LEFT(ParsedString, CHARINDEX('|', ParsedString + '|') - 1)),
        CONVERT(varchar(255),STUFF(ParsedString, 1, CHARINDEX('|', ParsedString + '|'), ''))
    FROM tmp
    WHERE ParsedString > ''
)

SELECT
pls.AnalysisCode,
pls.PickListType AS PickListType,
pls.PickListItem AS PickListItem,
pls.PickListValue AS PickListValue
FROM
 (
SELECT AnalysisCode, 2 AS PickListType, PickListItem, PickListItem AS PickListValue FROM tmp

UNION

SELECT a.ACODE AS AnalysisCode, 2 AS PickListType, PLITEM AS PickListItem, PLDESCR AS PickListValue
FROM ANL_LIST a
JOIN PICKLISTS ON PLNAME = 
    (SELECT SUBSTRING(RLT_TYPE, 14, LEN(RLT_TYPE) - 13) AS PickListName FROM ANL_LIST WHERE a.ACODE = ACODE AND RLT_TYPE LIKE 'PICKLIST%' AND LEN(RLT_TYPE) > 13)
WHERE PLITEMNO <> 0 AND a.ACODE IN @analysesCodes AND RLT_TYPE LIKE 'PICKLIST%' AND LEN(RLT_TYPE) > 13

UNION

SELECT
	a.ACODE AS AnalysisCode,
    1 AS PickListType,
    PLDESCR AS PickListItem,
    PLDESCR AS PickListValue
FROM
    ANL_LIST a
	CROSS JOIN PICKLISTS
WHERE
	a.ACODE IN @analysesCodes AND
    PLITEMNO <> 0 AND PLNAME = 'RLTCODES'
    AND EXISTS(
        SELECT 1 FROM ANL_LIST
        WHERE
            ACODE = a.ACODE
            AND (LEFT(ACODE, 1) = '@' -- bottle analysis
                OR LEFT(ACODE, 1) NOT IN ('#', '$', '@', '!') AND (NULLIF(RLT_TYPE, '') IS NULL OR RLT_TYPE LIKE 'PICKLIST-INC%' OR RLT_TYPE LIKE 'LIST-INC%')) -- single analysis and free input
    )
) pls";

		/// <summary>
		/// Sql-запрос пакетов для журнала пакетов.
		/// </summary>
		private readonly string sqlLogBatchPickLists = @"select PLITEM, PLITEMNO , PLNAME, PLDESCR from PICKLISTS  where PLNAME =@plName {likeQuery} AND PLITEMNO != 0 order by PLNAME, PLITEMNO  ";

		/// <summary>
		/// Sql-запрос всех пикистов.
		/// </summary>
		private readonly string sqlAllPickLists = @"  select distinct PLNAME from PICKLISTS";


		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="connectionFactory">Фабрика соединений.</param>
		/// <param name="applicationContext">Контекст приложения.</param>
		public PickListQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext) {
            this.connectionFactory = connectionFactory;
            this.applicationContext = applicationContext;
        }


        /// <summary>
        /// Получение пиклистов.
        /// </summary>
        /// <param name="skip">Сколько записей пропустить.</param>
        /// <param name="take">Сколько записей взять.</param>
        /// <param name="filter">Фильтр.</param>
        /// <param name="sortField">Поле сортировки.</param>
        /// <param name="sortOrder">Порядок сортировки.</param>
        /// <returns>Пиклисты.</returns>
        public async Task<PageResponse<PickListModel>> GetAllPageAsync(int skip, int take, PickListFilter filter, PickListFields? sortField, SortOrder sortOrder) {
            // Offset and Limit are the parameters used by the paging wrapper that is added at the
            // end.
            var parameters = new DynamicParameters(new { Offset = skip, Limit = take });

            var qBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);
            // The PickListFields titles must match the Title, PlName and ItemsNumber aliases of
            // getPickLists, or the selected fields will not resolve.
            var qSource = qBuilder.AddSource($"({getPickLists})", "pls");
            var pickListName = qSource.GetField(PickListFields.Title.GetTitle()).Select();
            var pickListItemsNumber = qSource.GetField(PickListFields.PlName.GetTitle()).Select();
            var pickListBatchesNumber = qSource.GetField(PickListFields.ItemsNumber.GetTitle()).Select();

            // With Title, a second ascending sort on PlName orders rows that share a title. With
            // no sort field, the list is ordered by PlName.
            if (sortField == PickListFields.Title) {
                pickListName.Sort(sortOrder.GetTitle());
                pickListItemsNumber.Sort(SortOrder.Asc.GetTitle());
            } else if (sortField == null || sortField == PickListFields.PlName) {
                pickListItemsNumber.Sort(sortOrder.GetTitle());
            } else if (sortField == PickListFields.ItemsNumber) {
                pickListBatchesNumber.Sort(sortOrder.GetTitle());
                pickListItemsNumber.Sort(SortOrder.Asc.GetTitle());
            }

            // Empty or null filter values add no condition. Title and PlName each get a LIKE on
            // their own field.
            if (!string.IsNullOrEmpty(filter?.Title)) {
                qBuilder.GetFilter().AddLike(pickListName, filter.Title);
            }

            if (!string.IsNullOrEmpty(filter?.PlName)) {
                qBuilder.GetFilter().AddLike(pickListItemsNumber, filter.PlName);
            }

            // WrapTotal is applied before WrapPaging, so the total counts all filtered rows and
            // not only the returned page.
            var query = qBuilder.WrapTotal().WrapPaging().ToString();
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                connection.Open();
                var pickListItems = await connection.QueryAsync<PickListModel>(query, parameters);
                // The total is read from the Total of the first row, and an empty page reports 0.
                return new PageResponse<PickListModel>(skip, take) { TotalCount = pickListItems.Any() ? pickListItems.First().Total : 0, PageItems = pickListItems };
            }
        }


		/// <summary>
		/// Получение содержимого пиклиста.
		/// </summary>
		/// <param name="skip">Сколько записей пропустить.</param>
		/// <param name="take">Сколько записей взять.</param>
		/// <param name="filter">Фильтр.</param>
		/// <param name="sortField">Поле сортировки.</param>
		/// <param name="sortOrder">Порядок сортировки.</param>
		/// <returns>Содержимое пиклиста.</returns>
		public async Task<PageResponse<PickListItemModel>> GetStandardPageAsync(int skip, int take, PickListItemFilter filter, PickListItemField? sortField, SortOrder sortOrder) {
			// The RLTCODES name makes GetSpecifiedPageAsync use the standard query, where item and
			// value are both PLDESCR.
			return await GetSpecifiedPageAsync("RLTCODES", skip, take, filter, sortField, sortOrder);
		}

		/// <summary>
		/// Получение содержимого пиклиста.
		/// </summary>
		/// <param name="name">Название пиклиста.</param>
		/// <param name="skip">Сколько записей пропустить.</param>
		/// <param name="take">Сколько записей взять.</param>
		/// <param name="filter">Фильтр.</param>
		/// <param name="sortField">Поле сортировки.</param>
		/// <param name="sortOrder">Порядок сортировки.</param>
		/// <returns>Содержимое пиклиста.</returns>
		public async Task<PageResponse<PickListItemModel>> GetSpecifiedPageAsync(string name, int skip, int take, PickListItemFilter filter, PickListItemField? sortField, SortOrder sortOrder) {
            var parameters = new DynamicParameters(new { Offset = skip, Limit = take });

            var qBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);
            // The name selects the SQL: RLTCODES takes PLDESCR as the item, and any other name
            // takes PLITEM.
            var qSource = qBuilder.AddSource($"({(name == "RLTCODES" ? getStandardPickList : getSpecifiedPickList)})", "pls");
            var pickListType = qSource.GetField(PickListItemField.PickListType.GetTitle()).Select();
            var pickListItem = qSource.GetField(PickListItemField.PickListItem.GetTitle()).Select();
            var pickListValue = qSource.GetField(PickListItemField.PickListValue.GetTitle()).Select();
            // PLNAME is only filtered on, not selected, so it does not appear in the returned
            // rows.
            var plName = qSource.GetField(PickListFields.PlName.GetTitle());

            // Restricts the shared PICKLISTS query to the requested list; an unknown name simply
            // gives an empty page.
            qBuilder.GetFilter().AddEqual(plName, name);

            // PickListType is constant 1 in these queries, so this sort only takes effect in front
            // of the item or value sort that follows.
            if (sortField == PickListItemField.PickListType) {
                pickListType.Sort(sortOrder.GetTitle());
            } else {
                pickListType.Sort(SortOrder.Asc.GetTitle());
            }

            // Any sort field other than PickListValue, including none, orders by item in the
            // requested direction.
            if (sortField == PickListItemField.PickListValue) {
                pickListValue.Sort(sortOrder.GetTitle());
            } else {
                pickListItem.Sort(sortOrder.GetTitle());
            }

            if (!string.IsNullOrEmpty(filter?.PickListValue)) {
                qBuilder.GetFilter().AddLike(pickListValue, filter.PickListValue);
            }

            // Without an item filter, rows with a null item are excluded.
            if (!string.IsNullOrEmpty(filter?.PickListItem)) {
                qBuilder.GetFilter().AddLike(pickListItem, filter.PickListItem);
            } else {
                qBuilder.GetFilter().AddIsNotNull(pickListItem, true);
            }

            // Both the standard and the specified queries use only PICKLISTS and need no CTE, so
            // the wrapped text runs as is on either server.
            var query = qBuilder.WrapTotal().WrapPaging().ToString();

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                connection.Open();
                var pickListItems = await connection.QueryAsync<PickListItemModel>(query, parameters);
                return new PageResponse<PickListItemModel>(skip, take) { TotalCount = pickListItems.Any() ? pickListItems.First().Total : 0, PageItems = pickListItems };
            }
        }

        /// <summary>
        /// Поиск пиклистов по образцу, анализу. Один из пиклистов включает список пиклистов, использованных в образце и аналитической линии.
        /// </summary>
        /// <param name="sampNo">Номер образца.</param>
        /// <param name="aCode">Код аналитической линии.</param>
        /// <param name="skip">Сколько записей пропустить.</param>
        /// <param name="take">Сколько записей взять.</param>
        /// <param name="filter">Фильтр.</param>
        /// <param name="sortField">Поле сортировки.</param>
        /// <param name="sortOrder">Порядок сортировки.</param>
        /// <returns>Пиклисты.</returns>
        public async Task<PageResponse<PickListItemModel>> GetPageAsync(string sampNo, string aCode, int skip, int take, PickListItemFilter filter, PickListItemField? sortField, SortOrder sortOrder) {
            // Bottle and container analyses have no pick-list values, so an empty page is returned
            // without querying.
            if (aCode != null && aCode.ToAnalysisType() == AnalysisType.BottleContainer) {
                return new PageResponse<PickListItemModel>(skip, take) {
                    PageItems = new List<PickListItemModel>(),
                    TotalCount = 0
                };
            }

            // Oracle splits the list inline with CONNECT BY, so it needs no CTE; SQL Server needs
            // the recursive CTE in getResultPickListSqlCTEPart, which has to be prepended ahead of
            // the wrapped query below.
            var pickListSql = applicationContext.ConnectionInfo.IsOracle ? getResultPickListOracle : getResultPickListSql;
            // aCode and sampNo bind to @aCode/:aCode and @sampNo/:sampNo in the union SQL.
            var parameters = new DynamicParameters(new { sampNo, aCode, skip, take });

            var qBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);
            var qSource = qBuilder.AddSource($"({pickListSql})", "pls");

            var pickListType = qSource.GetField(PickListItemField.PickListType.GetTitle()).Select();
            var pickListItem = qSource.GetField(PickListItemField.PickListItem.GetTitle()).Select();
            var pickListValue = qSource.GetField(PickListItemField.PickListValue.GetTitle()).Select();

            // Type is always a sort key, ascending unless it was the requested field, so the
            // groups keep a stable order.
            if (sortField == PickListItemField.PickListType) {
                pickListType.Sort(sortOrder.GetTitle());
            } else {
                pickListType.Sort(SortOrder.Asc.GetTitle());
            }

            // The requested order goes to the item when it is the sort field, and otherwise to the
            // value, including when no field is given.
            if (sortField == PickListItemField.PickListItem) {
                pickListItem.Sort(sortOrder.GetTitle());
            } else {
                pickListValue.Sort(sortOrder.GetTitle());
            }

            // Restricts the page to one source, for example 3 for earlier results.
            if (filter?.PickListType != null) {
                qBuilder.GetFilter().AddEqual(pickListType, (int)filter.PickListType);
            }

            if (!string.IsNullOrEmpty(filter?.PickListValue)) {
                qBuilder.GetFilter().AddLike(pickListValue, filter.PickListValue);
            }

            // As in GetSpecifiedPageAsync, a missing item filter drops rows whose item is null.
            if (!string.IsNullOrEmpty(filter?.PickListItem)) {
                qBuilder.GetFilter().AddLike(pickListItem, filter.PickListItem);
            } else {
                qBuilder.GetFilter().AddIsNotNull(pickListItem, true);
            }

            // On SQL Server the text becomes the CTE followed by the wrapped select, so tmp is
            // defined before the sub-query that reads it.
            var query = applicationContext.ConnectionInfo.IsOracle
				? qBuilder.WrapTotal().WrapPaging().ToString()
				: $"{getResultPickListSqlCTEPart}\n{qBuilder.WrapTotal().WrapPaging().ToString()}";

			// A null filter or the Result field leaves RLT_TYPE unchanged. The replacement covers
			// the whole text, the CTE included, so every branch reads the secondary-result or
			// qualifier definition instead.
			if (filter != null && filter.PickListField != PickListField.Result) {
                if (filter.PickListField == PickListField.SecondaryResult) {
                    query = query.Replace("RLT_TYPE", "RLT2_TYPE");
                } else if (filter.PickListField == PickListField.Qualifier) {
                    query = query.Replace("RLT_TYPE", "QUAL_TYPE");
                }
            }

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                connection.Open();
                var pickListItems = await connection.QueryAsync<PickListItemModel>(query, parameters);
                return new PageResponse<PickListItemModel>(skip, take) { TotalCount = pickListItems.Any() ? pickListItems.First().Total : 0, PageItems = pickListItems };
            }
        }

        /// <summary>
        /// Получает содержимое пиклиста.
        /// </summary>
        /// <param name="pickListName">Название пиклиста.</param>
        /// <returns>Содержимое пиклиста.</returns>
        public async Task<IEnumerable<string>> GetSpecifiedPickListAsync(string pickListName) {
			using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {

				// Items are returned as PLITEM in the order the database yields them, since no
				// ORDER BY is given.
				var sql = @"SELECT PLITEM FROM PICKLISTS WHERE PLNAME = @plName AND PLITEMNO <> 0";
				// The SQL is written in SQL Server form and converted for Oracle.
				sql = applicationContext.ConnectionInfo.IsOracle ? sql.ConvertToOracle() : sql;

				connection.Open();
				return await connection.QueryAsync<string>(sql, new { plName = pickListName });
			}
		}

        /// <summary>
        /// Получает содержимое пиклистов.
        /// </summary>
        /// <param name="plNames">Названия пиклистов.</param>
        /// <returns>Содержимое пиклистов.</returns>
        public async Task<IEnumerable<SpecifiedPickListModel>> GetSpecifiedPickListAsync(IEnumerable<string> plNames) {
            // A null or empty set of names returns null, not an empty sequence.
            if (plNames == null || !plNames.Any()) {
                return null;
            }

            // The parameters start empty; the filters below add their own values to them.
            var parameters = new DynamicParameters();
            var qBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);
            var qSource = qBuilder.AddSource("PICKLISTS", "pls");
            qBuilder.AddSelect("pls.*");

            var plItemNo = qSource.GetField("PlItemNo");
            // PlItemNo 0 rows are excluded, as in the other item queries.
            qBuilder.GetFilter().AddNotEqual(plItemNo, 0);

            var plName = qSource.GetField("PlName");
            // One IN condition fetches all requested lists in a single query.
            qBuilder.GetFilter().AddIn(plName, plNames);

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                // Rows are grouped by PlName into one model per list. Names with no rows produce
                // no model.
                var result = (await connection.QueryAsync<PickListNativeModel>(qBuilder.ToString(), parameters)).GroupBy(pl => pl.PlName);
                return result.Select(g => {
                    return new SpecifiedPickListModel {
                        Name = g.Key,
                        Items = g.Select(x => x.PlItem)
                    };
                });
            }
        }

		/// <summary>
		/// Получение всех пиклистов.
		/// </summary>
		/// <param name="modDate">Дата модификации.</param>
		/// <returns>Все пиклисты.</returns>
		public async Task<IEnumerable<PickListSyncModel>> GetPickListSyncInfoAsync(DateTime? modDate) {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                // Without a date, every PICKLISTS row is returned, including PLITEMNO 0 rows. With
                // a date, only rows whose MODDATE is strictly later are returned.
                var where = modDate.HasValue ? " WHERE MODDATE > @modDate" : "";
                var sql = $"SELECT PLNAME, PLITEMNO, PLITEM, PLDESCR, MODDATE FROM PICKLISTS{where}";
                sql = applicationContext.ConnectionInfo.IsOracle ? sql.ConvertToOracle() : sql;
                connection.Open();
                return await connection.QueryAsync<PickListSyncModel>(sql, new {
                    modDate
                });
            }
        }

        /// <summary>
        /// Заголовки пиклистов содержимое которых фактически содержатся в результатах
        /// </summary>
        private class PickListItemIntermediateModel : PickListItemModel
        {
            /// <summary>
            /// Carries the grouping key of GetPicklistsForAnalyses; it is left unset by the
            /// location query.
            /// </summary>
            public string AnalysisCode { get; set; }

            /// <summary>
            /// Carries the grouping key of GetPicklistsForLocations; it is left unset by the
            /// analysis query.
            /// </summary>
            public string LocationCode { get; set; }
        }

        /// <summary>
        /// Пиклисты для аналитических линий
        /// </summary>
        /// <param name="analysesCodes">Коды аналитических линий</param>
        public async Task<Dictionary<string, IEnumerable<PickListItemModel>>> GetPicklistsForAnalyses(
            IEnumerable<string> analysesCodes,
            Priletor.Online.Common.Enums.PickListField field) {
            // An empty code list returns an empty dictionary without opening a connection.
            if (!analysesCodes.Any()) {
                return new Dictionary<string, IEnumerable<PickListItemModel>>();
            }
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                var parameters = new DynamicParameters();
                // QueryUtils.SplitInExpression builds the text that replaces each "a.ACODE IN"
                // placeholder and adds the matching values to parameters. The last argument tells
                // it whether the target is Oracle.
                var sql = applicationContext.ConnectionInfo.IsOracle
                    ? getPicklistsForAnalysesRequestOracle.Replace("a.ACODE IN :analysesCodes", QueryUtils.SplitInExpression("a.ACODE", "analysesCodes", analysesCodes,
                        parameters, true))
                    : getPicklistsForAnalysesRequestMsSql.Replace("a.ACODE IN @analysesCodes", QueryUtils.SplitInExpression("a.ACODE", "analysesCodes", analysesCodes, parameters, false));

				// The replacement is made in the finished SQL so that both dialects switch columns
				// the same way. Result leaves RLT_TYPE unchanged.
				if (field == Priletor.Online.Common.Enums.PickListField.Qualifier) {
					sql = sql.Replace("RLT_TYPE", "QUAL_TYPE");
				}

				if (field == Priletor.Online.Common.Enums.PickListField.SecondaryResult) {
					sql = sql.Replace("RLT_TYPE", "RLT2_TYPE");
				}

				// Rows are mapped to the intermediate model so that AnalysisCode is available for
				// grouping.
				var results = (await connection.QueryAsync<PickListItemIntermediateModel>(sql, parameters)).ToList();
                // Dictionary keys are the analysis codes that produced at least one row, so codes
                // with no values are absent rather than mapped to empty lists.
                return results
                    .GroupBy(x => x.AnalysisCode)
                    .ToDictionary(
                        x => x.Key,
                        y => y.ToList().Cast<PickListItemModel>());
            }
        }

        /// <summary>
        /// Пиклисты для локаций.
        /// </summary>
        /// <param name="locationCodes">Коды локаций.</param>
        public async Task<Dictionary<string, IEnumerable<PickListItemModel>>> GetPicklistsForLocations(
            IEnumerable<string> locationCodes) {
            // No locations gives an empty dictionary without a database call.
            if (!locationCodes.Any()) {
                return new Dictionary<string, IEnumerable<PickListItemModel>>();
            }

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                // The SQL Server text is converted for Oracle, and the location list is bound as
                // one enumerable parameter.
                var sql = applicationContext.ConnectionInfo.IsOracle ? getPicklistsForLocationsRequest.ConvertToOracle() : getPicklistsForLocationsRequest;
                // Each row keeps its LocationCode so that it can be grouped by location.
                var results = (await connection.QueryAsync<PickListItemIntermediateModel>(sql, new { locationCodes })).ToList();
                return results
                    .GroupBy(x => x.LocationCode)
                    .ToDictionary(
                        x => x.Key,
                        y => y.ToList().Cast<PickListItemModel>());
            }
        }

        /// <summary>
        /// Пиклисты со ссылками на методики.
        /// </summary>
        /// <param name="forNarrative">True если для приложения нарратив.</param>
        public async Task<IEnumerable<string>> GetPicklistsForMethodReference(bool forNarrative = false) {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                // The flag chooses the table: NTRLTS when true, RESULT otherwise. The distinct
                // AREF values are returned in order.
                var sql = $"SELECT DISTINCT AREF FROM {(forNarrative ? "NTRLTS" : "RESULT")} ORDER BY AREF";
                return await connection.QueryAsync<string>(applicationContext.ConnectionInfo.IsOracle ? sql.ConvertToOracle() : sql);
            }
        }

        /// <summary>
        /// Пиклисты для интерфейса журнала пакетов
        /// </summary>
        /// <param name="plName">Название пиклиста.</param>
        /// <param name="plItem">Содержимое пиклиста..</param>
        /// <returns></returns>
        public async Task<IEnumerable<PickListBatchModel>> GetLogBatchPickLists(string plName, string plItem)
        {
            var emptyResult = new List<PickListBatchModel>();
            // A null or empty list name gives an empty list without a query.
            if (string.IsNullOrEmpty(plName))
                return emptyResult;

            string sql = sqlLogBatchPickLists;
            // The {likeQuery} placeholder becomes a substring match on PLITEM when plItem is given
            // and is removed otherwise. The nested two-argument CONCAT builds '%' + plItem + '%'.
            if (!string.IsNullOrEmpty(plItem))
                sql = sql.Replace("{likeQuery}", "AND PLITEM LIKE CONCAT('%', CONCAT(@plItem, '%'))" );
            else
                sql = sql.Replace("{likeQuery}", "");

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)){
                var query = applicationContext.ConnectionInfo.IsOracle ? sql.ConvertToOracle() : sql;
                // plItem is always passed, even when the text no longer refers to it. Rows come
                // back ordered by list name and item number.
                return await connection.QueryAsync<PickListBatchModel>(query, new { plName, plItem });
            }
        }

        /// <summary>
        /// Все пиклисты
        /// </summary>
        public async Task<IEnumerable<string>> GetAllPickListsNames() {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo)) {
                // Returns each distinct PLNAME in PICKLISTS, including lists that have only a
                // PLITEMNO 0 row.
                return await connection.QueryAsync<string>(applicationContext.ConnectionInfo.IsOracle 
                    ? sqlAllPickLists.ConvertToOracle() 
                    : sqlAllPickLists);
            }
        }
    }
}
