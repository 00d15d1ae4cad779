using Dapper;
using Newtonsoft.Json.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Result entry templates are DATASTORE rows of their own KEY1, named by KEY3 (the template
    /// key of CIM_ResultEntryTplExt and of the user, group and department tables that make a
    /// template available). The grid data is read from SAMPLE, ANALYSIS, ANL_LIST and the tables
    /// its header items name, under the aliases of ResultEntrySourceTables.
    /// </summary>
    public class ResultEntryQueries : IResultEntryQueries
    {
        private const string TEMPLATE_KEY = "RESULTTEMPLATE";

        /// <summary>
        /// A template is available to the user it is given to, to the members of its groups and
        /// to the members of the groups of its departments.
        /// </summary>
        private const string sqlAvailableToUser = @"(EXISTS (SELECT 1 FROM CIM_UserResultEntryTemplates ut WHERE ut.TemplateKey = d.KEY3 AND ut.UserId = @userId)
  OR EXISTS (SELECT 1 FROM CIM_GroupResultEntryTemplates gt JOIN CIM_UserGroups ug ON ug.GroupName = gt.GroupName WHERE gt.TemplateKey = d.KEY3 AND ug.UserId = @userId)
  OR EXISTS (SELECT 1 FROM CIM_DeptResultEntryTpl dt JOIN CIM_DepartmentGroups dg ON dg.DepartmentId = dt.DepartmentId JOIN CIM_UserGroups ug ON ug.GroupName = dg.GroupName WHERE dt.TemplateKey = d.KEY3 AND ug.UserId = @userId))";

        /// <summary>
        /// Joins of the tables that header items may name, in the order they may depend on each
        /// other; SAMPLE, ANALYSIS and ANL_LIST are always read.
        /// </summary>
        private static readonly (ResultEntrySourceTables Table, string Join)[] Joins =
        {
            (ResultEntrySourceTables.BatSamps, "LEFT JOIN BATSAMPS btsmps ON btsmps.BSAMPNO = samp.SAMPNO"),
            (ResultEntrySourceTables.Result, "LEFT JOIN RESULT rlt ON rlt.SAMPNO = anl.SAMPNO AND rlt.ACODE = anl.ACODE AND rlt.REPLNUM = 0 AND rlt.RESULTPART = 'MEAN_AVG'"),
            (ResultEntrySourceTables.Analytes, "LEFT JOIN ANALYTES anlsts ON anlsts.ACODE = anl.ACODE AND anlsts.ANLNAME = rlt.ANALYTE"),
            (ResultEntrySourceTables.SUserFields, "LEFT JOIN SUSERFLDS suf ON suf.SAMPNO = samp.SAMPNO"),
            (ResultEntrySourceTables.RlSmpAnl, "LEFT JOIN RLSMPANL rsa ON rsa.SAMPNO = anl.SAMPNO AND rsa.ACODE = anl.ACODE"),
            (ResultEntrySourceTables.NtRlts, "LEFT JOIN NTRLTS ntrlt ON ntrlt.SAMPNO = anl.SAMPNO AND ntrlt.ACODE = anl.ACODE"),
            (ResultEntrySourceTables.LabObjComments, @"LEFT JOIN LABOBJCOMMENTS loc ON loc.OBJTYPE = 'SAMP_ANALYSIS' AND loc.OBJID LIKE CONCAT(CONCAT(samp.SAMPNO, '\_|\_'), anl.ACODE) ESCAPE '\'"),
            (ResultEntrySourceTables.NtText, "LEFT JOIN NTTEXT ntt ON ntt.ACODE = anl.ACODE")
        };

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private readonly IAnalysisQueries _analysisQueries;

        public ResultEntryQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory, IAnalysisQueries analysisQueries)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
            _analysisQueries = analysisQueries;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        private string Sql(string sql) => IsOracle ? sql.ConvertToOracle() : sql;

        private async Task<IEnumerable<T>> QueryAsync<T>(string sql, object parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<T>(Sql(sql), parameters);
            }
        }

        public async Task<ResultEntryTemplateModel> GetTemplateConfigurationByCode(string code)
        {
            var sql = $@"SELECT d.KEY3 AS Name, d.CREATED_BY AS CreatedBy, d.DATETIME_CREATED AS CreatedDate, d.MODIFIED_BY AS ModifiedBy, d.DATETIME_MODIFIED AS ModifiedDate,
  d.CURRENT_STATE AS CurrentState, {QueryUtils.ToInt("d.VERSION")} AS Version, d.DATA AS RawConfigurationXml, CASE WHEN ext.IsDefault = 1 THEN 1 ELSE 0 END AS IsDefault
FROM DATASTORE d LEFT JOIN CIM_ResultEntryTplExt ext ON ext.TemplateKey = d.KEY3
WHERE d.KEY1 = @key AND d.KEY3 = @code";

            return (await QueryAsync<ResultEntryTemplateModel>(sql, new { key = TEMPLATE_KEY, code })).FirstOrDefault();
        }

        public Task<IEnumerable<string>> GetAllTemplateConfigurationCodes()
        {
            return QueryAsync<string>("SELECT KEY3 FROM DATASTORE WHERE KEY1 = @key ORDER BY KEY3", new { key = TEMPLATE_KEY });
        }

        /// <summary>
        /// The user's templates by name, or with ShowLastViewed only those the user opened from
        /// this referer, latest first; the name filter matches anywhere without regard to case.
        /// </summary>
        public Task<IEnumerable<ResultEntryTemplateMetadataModel>> GetAvailableTemplateConfigurationCodes(ResultEntryTemplateFilter filter, ResultEntryTemplateReferers referers)
        {
            var lastViewed = filter?.ShowLastViewed == true;
            var sql = $@"SELECT d.KEY3 AS Name, CASE WHEN ext.IsDefault = 1 THEN 1 ELSE 0 END AS IsDefault
FROM DATASTORE d LEFT JOIN CIM_ResultEntryTplExt ext ON ext.TemplateKey = d.KEY3
{(lastViewed ? "JOIN" : "LEFT JOIN")} CIM_LastViewedObjects lvo ON lvo.ObjectStringId = d.KEY3 AND lvo.UserId = @userId AND lvo.ObjectType = @objectType
WHERE d.KEY1 = @key AND {sqlAvailableToUser}{(string.IsNullOrEmpty(filter?.Name) ? "" : " AND UPPER(d.KEY3) LIKE UPPER(CONCAT('%', CONCAT(@name, '%')))")}
ORDER BY {(lastViewed ? "lvo.ViewedOn DESC" : "d.KEY3")}";

            return QueryAsync<ResultEntryTemplateMetadataModel>(sql, new { key = TEMPLATE_KEY, userId = _applicationContext.UserId, objectType = referers.GetTitle(), name = filter?.Name });
        }

        public async Task<bool> GetAvailabilityForTemplate(string code)
        {
            var sql = $"SELECT COUNT(*) FROM DATASTORE d WHERE d.KEY1 = @key AND d.KEY3 = @code AND {sqlAvailableToUser}";
            return (await QueryAsync<int>(sql, new { key = TEMPLATE_KEY, code, userId = _applicationContext.UserId })).FirstOrDefault() > 0;
        }

        public Task<IEnumerable<UserModel>> GetUsersForTemplate(string code)
        {
            var sql = $@"SELECT uh.UNUMBER AS Id, uh.INITIALS AS Initials, LTRIM(RTRIM({QueryUtils.Concat(IsOracle, "uh.FIRSTNAME", "' '", "uh.LASTNAME")})) AS Name, ue.DefaultPhoto AS DefaultPhoto, up.Path AS Path, uh.CURRENT_STATE AS CurrentState
FROM CIM_UserResultEntryTemplates t
JOIN USERHEAD uh ON uh.UNUMBER = t.UserId
LEFT JOIN CIM_UserExtensions ue ON uh.UNUMBER = ue.Id
LEFT JOIN CIM_Uploads up ON ue.UploadId = up.Id
WHERE t.TemplateKey = @code";

            return QueryAsync<UserModel>(sql, new { code });
        }

        public Task<IEnumerable<string>> GetGroupsForTemplate(string code)
        {
            return QueryAsync<string>("SELECT GroupName FROM CIM_GroupResultEntryTemplates WHERE TemplateKey = @code ORDER BY GroupName", new { code });
        }

        public Task<IEnumerable<DepartmentModel>> GetDepartmentsForTemplate(string code)
        {
            return QueryAsync<DepartmentModel>("SELECT d.Id, d.Department AS Name FROM CIM_DeptResultEntryTpl t JOIN CIM_Departments d ON d.Id = t.DepartmentId WHERE t.TemplateKey = @code ORDER BY d.Department", new { code });
        }

        /// <summary>
        /// The rights on each asked analysis that the samples hold, as the analysis permissions of
        /// one sample read them.
        /// </summary>
        public async Task<IEnumerable<AnalysisPermissionsModel>> GetAnalysesWithPermissionsForTemplate(IEnumerable<string> analysisIds, IEnumerable<string> sampleIds)
        {
            var codes = analysisIds.Distinct().ToArray();
            var result = new List<AnalysisPermissionsModel>();
            foreach (var sampleId in codes.Any() ? sampleIds.Distinct() : Enumerable.Empty<string>())
            {
                result.AddRange((await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, codes)).Where(x => x.AnalysisExists));
            }
            return result;
        }

        /// <summary>
        /// One row per analysis code: the analyses of the samples, narrowed to the template's
        /// analyses when it lists any; with AddAnalysesForSamples the listed analyses come whether
        /// the samples hold them or not. Built-in (CALCDEFS) and workbook (XLPARAMS) calculations
        /// are flagged by their code.
        /// </summary>
        public async Task<IEnumerable<AnalysisCalcFlagModel>> GetAnalysesForTemplate(ResultEntryTemplateModel template, IEnumerable<string> sampleIds)
        {
            var parameters = new DynamicParameters();
            var onSamples = $"EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.ACODE = al.ACODE AND {QueryUtils.SplitInExpression("a.SAMPNO", "sampleId", sampleIds.Distinct(), parameters, false)})";
            var codes = template.ExtraAnalysesItems.Select(x => x.Code).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            var inTemplate = codes.Any() ? QueryUtils.SplitInExpression("al.ACODE", "analysisId", codes, parameters, false) : null;
            var where = inTemplate == null ? onSamples : template.AddAnalysesForSamples ? inTemplate : $"{inTemplate} AND {onSamples}";
            var sql = $@"SELECT al.ACODE AS AnalysisCode, al.ANAME AS AnalysisName, al.APRICE AS AnalysisAprice, cd.ACODE AS BuiltInAcode, xl.ACODE AS XlAcode
FROM ANL_LIST al
LEFT JOIN (SELECT DISTINCT ACODE FROM CALCDEFS) cd ON cd.ACODE = al.ACODE
LEFT JOIN (SELECT DISTINCT ACODE FROM XLPARAMS) xl ON xl.ACODE = al.ACODE
WHERE {where}";

            var analyses = (await QueryAsync<AnalysisCalcFlagModel>(sql, parameters)).ToList();
            analyses.ForEach(x => x.AnalysisType = x.AnalysisCode.ToAnalysisType());
            return analyses;
        }

        /// <summary>
        /// One row per analysis of the samples, each header under its code: a plain header reads
        /// its column from its table's alias, a custom one is taken as written.
        /// </summary>
        public async Task<IEnumerable<JObject>> GetResultEntryHeadersData(IEnumerable<ResultEntryHeaderItem> headers, IEnumerable<ResultEntryHeaderItem> sortHeaders,
            IEnumerable<string> sampleIds, IEnumerable<string> analysisIds, bool isAscSorting)
        {
            if (!sampleIds.Any() || !analysisIds.Any())
            {
                return Enumerable.Empty<JObject>();
            }

            string Expression(ResultEntryHeaderItem h) => h.IsCustomSelectExpression ? h.SelectExpression : $"{h.SourceTable.GetTitle2()}.{h.SelectExpression}";
            var columns = headers.GroupBy(h => h.Code).Select(g => g.First()).ToList();
            var sorts = sortHeaders?.ToList() ?? new List<ResultEntryHeaderItem>();
            var tables = new HashSet<ResultEntrySourceTables>(columns.Concat(sorts).Select(h => h.SourceTable));
            if (tables.Contains(ResultEntrySourceTables.Analytes)) tables.Add(ResultEntrySourceTables.Result);

            var parameters = new DynamicParameters();
            var select = columns.Select(h => $"{Expression(h)} AS {h.Code}")
                .Concat(new[] { AnlListField.Aunit, AnlListField.Amdl, AnlListField.Aref, AnlListField.Sigfigs, AnlListField.Aprice }
                    .Select(f => $"anllst.{AnlListMapping.Map[f].ColumnName} AS {AnlListMapping.Map[f].WebName}"));
            var sql = $@"SELECT {string.Join(", ", select)}
FROM SAMPLE samp
JOIN ANALYSIS anl ON anl.SAMPNO = samp.SAMPNO
JOIN ANL_LIST anllst ON anllst.ACODE = anl.ACODE
{string.Join(System.Environment.NewLine, Joins.Where(j => tables.Contains(j.Table)).Select(j => j.Join))}
WHERE {QueryUtils.SplitInExpression("samp.SAMPNO", "sampleId", sampleIds.Distinct(), parameters, false)} AND {QueryUtils.SplitInExpression("anl.ACODE", "analysisId", analysisIds.Distinct(), parameters, false)}
{(sorts.Any() ? "ORDER BY " + string.Join(", ", sorts.Select(h => $"{Expression(h)} {(isAscSorting ? "ASC" : "DESC")}")) : "")}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var rows = await connection.QueryAsync(Sql(sql), parameters);
                return rows.Select(row => new JObject(((IDictionary<string, object>)row).Select(p => new JProperty(p.Key, p.Value)))).ToList();
            }
        }

        /// <summary>
        /// The user fields of samples (CIM_Fields rows of SUSERFLDS), each under its column name.
        /// </summary>
        public IEnumerable<ResultEntryHeaderItem> GetUserFieldHeaders()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return connection.Query<FieldModel>("SELECT ColumnName, FieldName FROM CIM_Fields WHERE TableName = 'SUSERFLDS' AND IsUserField = 1 ORDER BY ColumnId")
                    .Select(f => new ResultEntryHeaderItem(f.ColumnName.ToUpperInvariant(), DisplayMode.Plain, f.FieldName, ResultEntrySourceTables.SUserFields, f.ColumnName))
                    .ToList();
            }
        }
    }
}
