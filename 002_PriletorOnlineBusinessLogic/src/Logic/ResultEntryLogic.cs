/*
 * Builds the result-entry grid for a set of samples from a stored template, and adapts the shared
 * save pipeline of TotalSaveLogic to result entry. GetTemplateConfigurationByCode loads a template
 * and re-binds each stored column to the in-code catalogs (SampleHeaderItems, AnalysesHeaderItems,
 * ResultHeaderItems), dropping codes those catalogs lack. GetResultEntryData then forces a few
 * required columns and loads analyses, access rights, pick lists, prices and specifications. It
 * runs one results query per analysis type through GetResultsData and assembles a JObject holding
 * "samples" and "analyses" arrays. The sample catalog is built once per instance and cached, while
 * the other two catalogs are rebuilt on every read, with SQL date syntax chosen by whether the
 * connection is Oracle. On the save side, all samples are enriched and validated before one
 * exception carries every error, and inserting new samples is not supported.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultEntry;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.BusinessLogic.Exceptions;
using Newtonsoft.Json.Linq;
using Priletor.Online.DirectQuery.Converters;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Besides the read side, the class overrides four hooks of TotalSaveLogic. The new-sample
    /// insert throws. Special fields are written only for new analyses. The add-analyses permission
    /// is looked up once before a sample save. Analysis saves go straight to the base.
    /// </summary>
    public sealed class ResultEntryLogic : TotalSaveLogic<ResultEntryUpdateModel, ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>, IResultEntryLogic
    {
        private readonly IResultEntryQueries _resultEntryQueries;
        private readonly IPickListQueries _pickListQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly ILastViewedRepository _lastViewedRepository;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly IApplicationContext _applicationContext;
        private readonly ISampleValidator<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> _sampleValidator;
        private readonly IQueryExecutor _queryExecutor;
        private readonly IDbInfoQueries _dbInfoQueries;
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly IEnrichResultEntryManager _enrichSampleManager;
        private readonly IPermissionLogic _permissionLogic;
        private readonly IPricingQueries _pricingQueries;

        /// <summary>
        /// Tri-state cache for the add-analyses permission: null means not yet asked.
        /// AddSaveSampleScript fills it on its first call for this instance, and later calls reuse
        /// the stored value, so a permission change during the instance's life is not seen.
        /// </summary>
        private bool? _hasAddAnalysesPermission;

        /// <summary>
        /// Name of the template that GetAvailableTemplateConfigurationCodes flags as default when
        /// no returned template is already flagged; matched with ==, so the comparison is exact and
        /// case-sensitive.
        /// </summary>
        private const string DEFAULT_TEMPLATE_NAME = "Sample_Down";

        /// <summary>
        /// Header codes double as keys of the rows returned by the headers-data queries: rows are
        /// read as row[SAMPLE_ID_HEADER_CODE], row[ANALYSIS_ID_HEADER_CODE] and so on. Changing a
        /// code here changes which column is read back.
        /// </summary>
        private const string SAMPLE_ID_HEADER_CODE = "SIDN";
        private const string ANALYSIS_ID_HEADER_CODE = "ACOD";
        private const string ANALYSIS_NAME_HEADER_CODE = "ANAM";
        private const string SAMPLE_LOCATION_HEADER_CODE = "LCOD";
        /// <summary>
        /// Values under this code have some escaped characters turned back into plain text when
        /// they are copied into a sample object.
        /// </summary>
        private const string QBAT_HEADER_CODE = "QBAT";
        /// <summary>
        /// The violation and replicate codes are only used by extra headers built inside
        /// GetResultsData; they are not part of any of the public catalogs.
        /// </summary>
        private const string VIOL_TYPE_HEADER_CODE = "VIOL";
        private const string VIOL_VALUE_HEADER_CODE = "VVAL";
        private const string HAS_REPLICATES_HEADER_CODE = "REPL";

        /// <summary>
        /// Backing store for SampleHeaderItems; null until the getter first runs, then the same
        /// list for the rest of the instance's life. Items added to template lists from it are
        /// these shared objects, so changing such an item changes what later readers see.
        /// </summary>
        private List<ResultEntryHeaderItem> _sampleHeaderItems;

        /// <summary>
        /// Written into each specification row that found specification data, as its
        /// dilutionFactor; rows without specification data get no dilutionFactor key at all.
        /// </summary>
        private const int DEFAULT_DILUTION_FACTOR = 1;

        public List<ResultEntryHeaderItem> SampleHeaderItems
        {
            get
            {
                // Built once per instance: the alias lookups and the user-field query below run
                // only on the first read.
                if (_sampleHeaderItems != null)
                {
                    return _sampleHeaderItems;
                }

                // Keyed by header code within this one build; GetWebAliasByFieldName is called for
                // a code only when that code has not yet been seen here.
                var descriptiveNameDictionary = new Dictionary<string, string>();

                // Fixed sample columns: code, display mode, field name, source table and column.
                // Several codes read one column in different display modes, e.g. CDAT, CTIM and
                // CDT all read COLDATE as date-only, time-only and full date.
                var result = new List<ResultEntryHeaderItem>
                             {
                                     new ResultEntryHeaderItem(SAMPLE_ID_HEADER_CODE, DisplayMode.Plain, "sampleId", ResultEntrySourceTables.Sample, "SAMPNO"),
                                     new ResultEntryHeaderItem(SAMPLE_LOCATION_HEADER_CODE, DisplayMode.Plain, "locationCode", ResultEntrySourceTables.Sample, "LOCCODE"),
                                     new ResultEntryHeaderItem("SCOL", DisplayMode.Plain, "sampleCollector", ResultEntrySourceTables.Sample, "SAMPCOL"),
                                     new ResultEntryHeaderItem("LBAT", DisplayMode.Plain, "logBatch", ResultEntrySourceTables.Sample, "LOGBATCH"),
                                     new ResultEntryHeaderItem(QBAT_HEADER_CODE, DisplayMode.Plain, "qaqcBatch", ResultEntrySourceTables.BatSamps, "BATNAME"),
                                     new ResultEntryHeaderItem("CDAT", DisplayMode.DateWithoutTime, "collectedDate", ResultEntrySourceTables.Sample, "COLDATE"),
                                     new ResultEntryHeaderItem("CTIM", DisplayMode.Time, "collectedTime", ResultEntrySourceTables.Sample, "COLDATE"),
                                     new ResultEntryHeaderItem("CDT", DisplayMode.Date, "collected", ResultEntrySourceTables.Sample, "COLDATE"),
                                     new ResultEntryHeaderItem("SDAT", DisplayMode.Date, "submitted", ResultEntrySourceTables.Sample, "SUBDATE"),
                                     new ResultEntryHeaderItem("STIM", DisplayMode.Time, "submittedTime", ResultEntrySourceTables.Sample, "SUBDATE"),
                                     new ResultEntryHeaderItem("SDT", DisplayMode.DateWithoutTime, "submittedDate", ResultEntrySourceTables.Sample, "SUBDATE"),
                                     new ResultEntryHeaderItem("PORD", DisplayMode.Plain, "poNumber", ResultEntrySourceTables.Sample, "PONUMBER"),
                                     new ResultEntryHeaderItem("PROJ", DisplayMode.Plain, "project", ResultEntrySourceTables.Sample, "PROJECT"),
                                     new ResultEntryHeaderItem("DSCR", DisplayMode.Plain, "sample_locdescr", ResultEntrySourceTables.Sample, "LOCDESCR")
                             };

                foreach (var item in result)
                {
                    if (!descriptiveNameDictionary.ContainsKey(item.Code))
                    {
                        // When the web alias lookup returns null, the name is rebuilt with the
                        // false flag instead of with alias text; a found alias is passed to the
                        // string constructor.
                        var descriptiveName = _auditTrailQueries.GetWebAliasByFieldName(item.Name.FieldName);
                        descriptiveNameDictionary[item.Code] = descriptiveName;
                        item.Name = descriptiveName == null
                                ? new AliasItemNameModel(item.Name.FieldName, false)
                                : new AliasItemNameModel(item.Name.FieldName, descriptiveName);
                    }
                    else
                    {
                        item.Name = descriptiveNameDictionary[item.Code] == null
                                ? new AliasItemNameModel(item.Name.FieldName, false)
                                : new AliasItemNameModel(item.Name.FieldName, descriptiveNameDictionary[item.Code]);
                    }
                }

                // Desktop aliases are applied second, so they override the web pass. Only the
                // first item with a matching field name whose name is not IsParsed is changed; it
                // gets the desktop display name and IsDesktopFieldName = true.
                var desktopDescriptiveNames = _auditTrailQueries.GetDesktopAliases();
                foreach (var desktopAlias in desktopDescriptiveNames)
                {
                    var correspondingItems = result.FirstOrDefault(x => x.Name.FieldName == desktopAlias.FieldName && !x.Name.IsParsed);
                    if (correspondingItems != null)
                    {
                        correspondingItems.Name.DisplayName = desktopAlias.DisplayName;
                        correspondingItems.Name.IsDesktopFieldName = true;
                    }
                }

                // Added after both alias passes, so this audit column keeps the display text given
                // here. Its select expression is a correlated EXISTS over AUDITTRAIL, matched with
                // LIKE against the sample number, that yields 'Yes' or 'No' per sample.
                result.Add(new ResultEntryHeaderItem("AUDT", DisplayMode.Boolean, "auditTrailIndicator", "Audit entry indicator",
                        ResultEntrySourceTables.Sample, $"CASE WHEN EXISTS (SELECT 1 FROM AUDITTRAIL aut WHERE aut.OBJECTID LIKE {ResultEntrySourceTables.Sample.GetTitle2()}.SAMPNO) THEN 'Yes' ELSE 'No' END", true));

                // User-defined field headers come last and skip the alias passes. They are cached
                // along with the rest, so a user field added later is not seen by this instance.
                result.AddRange(_resultEntryQueries.GetUserFieldHeaders());

                _sampleHeaderItems = result;

                return result;
            }
        }

        /// <summary>
        /// Analysis-level column catalog. As an expression-bodied property it builds a fresh list
        /// on every read, so callers may add to or alter the returned items without affecting other
        /// readers. Each First(...) lookup on it in GetResultEntryData builds a new list.
        /// </summary>
        public List<ResultEntryHeaderItem> AnalysesHeaderItems => new List<ResultEntryHeaderItem>
                                                                  {
                    new ResultEntryHeaderItem(ANALYSIS_ID_HEADER_CODE, DisplayMode.Plain, "code", ResultEntrySourceTables.AnlList, "ACODE"),
                    new ResultEntryHeaderItem(ANALYSIS_NAME_HEADER_CODE, DisplayMode.Plain, "name", ResultEntrySourceTables.AnlList, "ANAME"),
                    new ResultEntryHeaderItem("ADEP", DisplayMode.Plain, "department", ResultEntrySourceTables.AnlList, "ADEPT"),
           new ResultEntryHeaderItem("ACAS", DisplayMode.Plain, "casNumber", ResultEntrySourceTables.Analytes, "CASNUMB"),
           new ResultEntryHeaderItem("AREF", DisplayMode.Plain, "analysis_aref", ResultEntrySourceTables.AnlList, "AREF"),
           new ResultEntryHeaderItem("AUNT", DisplayMode.Plain, "unit", ResultEntrySourceTables.AnlList, "AUNIT"),
           new ResultEntryHeaderItem("TMDL", DisplayMode.Plain, "mdl", ResultEntrySourceTables.AnlList, "AMDL")
                                                                  };

        /// <summary>
        /// Result-level column catalog, rebuilt on every read. Both branches list the same codes in
        /// the same order. They differ only in SQL dialect for the date expressions: TO_DATE and
        /// NVL on Oracle, string literals and ISNULL elsewhere.
        /// </summary>
        public List<ResultEntryHeaderItem> ResultHeaderItems
        {
            get
            {
                var result = new List<ResultEntryHeaderItem>();

                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    result.Add(new ResultEntryHeaderItem("ARLT", DisplayMode.Plain, "result", ResultEntrySourceTables.Result, "RESULT"));
                    result.Add(new ResultEntryHeaderItem("ADUE", DisplayMode.Date, "dueDate", ResultEntrySourceTables.Analysis, "ADUEDATE", false, true));
                    // Start and end dates below the cutoff literal become NULL in SQL, so the C#
                    // side sees an empty value. The time and date-only headers of one column share
                    // an expression and differ only in display mode.
                    result.Add(new ResultEntryHeaderItem("AETIME", DisplayMode.Time, "endTime", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE END", true));
                    result.Add(new ResultEntryHeaderItem("AEDATE", DisplayMode.DateWithoutTime, "endDate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASTIME", DisplayMode.Time, "startTime", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASDATE", DisplayMode.DateWithoutTime, "startDate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASSIGNA", DisplayMode.Plain, "analysis_assign_anl", ResultEntrySourceTables.Analysis, "ASSIGN_ANL", false, true));
                    result.Add(new ResultEntryHeaderItem("ANL", DisplayMode.Plain, "analystInitials", ResultEntrySourceTables.Analysis, "ANALYST"));
                    result.Add(new ResultEntryHeaderItem("ACASNUMBER", DisplayMode.Plain, "casNumber", ResultEntrySourceTables.Analytes, "CASNUMB", false, true));
                    result.Add(new ResultEntryHeaderItem("ADILFACT", DisplayMode.Plain, "dilutionFactor", ResultEntrySourceTables.Result, "DILFACTOR"));
                    result.Add(new ResultEntryHeaderItem("ASSIGNI", DisplayMode.Plain, "analysis_assign_inst", ResultEntrySourceTables.Analysis, "ASSIGN_INST", false, true));
                    result.Add(new ResultEntryHeaderItem("APQL", DisplayMode.Plain, "pql", ResultEntrySourceTables.Result, "PQL"));
                    result.Add(new ResultEntryHeaderItem("PAMDF", DisplayMode.Plain, "pamDilutionFactor", ResultEntrySourceTables.RlSmpAnl, "DILFACTOR", false, true));
                    result.Add(new ResultEntryHeaderItem("PAMRL", DisplayMode.Plain, "pamReportingLimit", ResultEntrySourceTables.RlSmpAnl, "REPLIMIT", false, true));
                    result.Add(new ResultEntryHeaderItem("AQUAL", DisplayMode.Plain, "qualifier", ResultEntrySourceTables.Result, "QUALIFY"));
                    result.Add(new ResultEntryHeaderItem("RRAW", DisplayMode.Plain, "rawResult", ResultEntrySourceTables.Result, "RAWRESULT"));
                    result.Add(new ResultEntryHeaderItem("RREF", DisplayMode.Plain, "method", ResultEntrySourceTables.Result, "AREF"));
                    result.Add(new ResultEntryHeaderItem("ARLT2", DisplayMode.Plain, "secondaryResult", ResultEntrySourceTables.Result, "RESULT2"));
                    // Validated indicator: a null validation date is first replaced by an earlier
                    // placeholder, so it falls below the cutoff and gives 'No'. Any validation
                    // date at or after the cutoff gives 'Yes'.
                    result.Add(new ResultEntryHeaderItem("ANLVAL", DisplayMode.Plain, "validatedIndicator", ResultEntrySourceTables.Analysis, $"CASE WHEN NVL({ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE, TO_DATE('1/1/1899 00:00:00', 'MM/DD/YYYY HH24:MI:SS')) < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN 'No' ELSE 'Yes' END", true, true));
                    result.Add(new ResultEntryHeaderItem("AMDL", DisplayMode.Plain, "mdl", ResultEntrySourceTables.Result, "MDL"));
                    // AUNIT and AUNT both read RLTUNIT under the field name unit, so a template
                    // may use either code for the result unit.
                    result.Add(new ResultEntryHeaderItem("AUNIT", DisplayMode.Plain, "unit", ResultEntrySourceTables.Result, "RLTUNIT"));
                    result.Add(new ResultEntryHeaderItem("AUNT", DisplayMode.Plain, "unit", ResultEntrySourceTables.Result, "RLTUNIT"));
                    result.Add(new ResultEntryHeaderItem("INSTRUMENT", DisplayMode.Plain, "analysis_instrument", ResultEntrySourceTables.Analysis, "INSTRUMENT", false, false));
                    result.Add(new ResultEntryHeaderItem("APRD", DisplayMode.DateWithoutTime, "analysis_prepdate", ResultEntrySourceTables.Analysis, "PREPDATE", false, false));
                    result.Add(new ResultEntryHeaderItem("APRT", DisplayMode.Date, "analysis_preptime", ResultEntrySourceTables.Analysis, "PREPDATE", false, false));
                    result.Add(new ResultEntryHeaderItem("VALDATE", DisplayMode.Plain, "analysis_avaldate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE < TO_DATE('1/1/1970 00:00:00', 'MM/DD/YYYY HH24:MI:SS') THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE END", true, true));
                    result.Add(new ResultEntryHeaderItem("VALUSER", DisplayMode.Plain, "analysis_avaluser", ResultEntrySourceTables.Analysis, "AVALUSER", false, true));
                }
                else
                {
                    result.Add(new ResultEntryHeaderItem("ARLT", DisplayMode.Plain, "result", ResultEntrySourceTables.Result, "RESULT"));
                    result.Add(new ResultEntryHeaderItem("ADUE", DisplayMode.Date, "dueDate", ResultEntrySourceTables.Analysis, "ADUEDATE", false, true));
                    result.Add(new ResultEntryHeaderItem("AETIME", DisplayMode.Time, "endTime", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE < '1/1/1970 00:00:00' THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE END", true));
                    result.Add(new ResultEntryHeaderItem("AEDATE", DisplayMode.DateWithoutTime, "endDate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE < '1/1/1970 00:00:00' THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AEDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASTIME", DisplayMode.Time, "startTime", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE < '1/1/1970 00:00:00' THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASDATE", DisplayMode.DateWithoutTime, "startDate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE < '1/1/1970 00:00:00' THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.ASDATE END", true));
                    result.Add(new ResultEntryHeaderItem("ASSIGNA", DisplayMode.Plain, "analysis_assign_anl", ResultEntrySourceTables.Analysis, "ASSIGN_ANL", false, true));
                    result.Add(new ResultEntryHeaderItem("ANL", DisplayMode.Plain, "analystInitials", ResultEntrySourceTables.Analysis, "ANALYST"));
                    result.Add(new ResultEntryHeaderItem("ACASNUMBER", DisplayMode.Plain, "casNumber", ResultEntrySourceTables.Analytes, "CASNUMB", false, true));
                    result.Add(new ResultEntryHeaderItem("ADILFACT", DisplayMode.Plain, "dilutionFactor", ResultEntrySourceTables.Result, "DILFACTOR"));
                    result.Add(new ResultEntryHeaderItem("ASSIGNI", DisplayMode.Plain, "analysis_assign_inst", ResultEntrySourceTables.Analysis, "ASSIGN_INST", false, true));
                    result.Add(new ResultEntryHeaderItem("APQL", DisplayMode.Plain, "pql", ResultEntrySourceTables.Result, "PQL"));
                    result.Add(new ResultEntryHeaderItem("PAMDF", DisplayMode.Plain, "pamDilutionFactor", ResultEntrySourceTables.RlSmpAnl, "DILFACTOR", false, true));
                    result.Add(new ResultEntryHeaderItem("PAMRL", DisplayMode.Plain, "pamReportingLimit", ResultEntrySourceTables.RlSmpAnl, "REPLIMIT", false, true));
                    result.Add(new ResultEntryHeaderItem("AQUAL", DisplayMode.Plain, "qualifier", ResultEntrySourceTables.Result, "QUALIFY"));
                    result.Add(new ResultEntryHeaderItem("RRAW", DisplayMode.Plain, "rawResult", ResultEntrySourceTables.Result, "RAWRESULT"));
                    result.Add(new ResultEntryHeaderItem("RREF", DisplayMode.Plain, "method", ResultEntrySourceTables.Result, "AREF"));
                    result.Add(new ResultEntryHeaderItem("ARLT2", DisplayMode.Plain, "secondaryResult", ResultEntrySourceTables.Result, "RESULT2"));
                    // Same validated rule as the Oracle branch, with ISNULL and string date
                    // literals that the server converts for the comparison.
                    result.Add(new ResultEntryHeaderItem("ANLVAL", DisplayMode.Plain, "validatedIndicator", ResultEntrySourceTables.Analysis, $"CASE WHEN ISNULL({ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE, '1/1/1899 00:00:00') < '1/1/1970 00:00:00' THEN 'No' ELSE 'Yes' END", true, true));
                    result.Add(new ResultEntryHeaderItem("AMDL", DisplayMode.Plain, "mdl", ResultEntrySourceTables.Result, "MDL"));
                    result.Add(new ResultEntryHeaderItem("AUNIT", DisplayMode.Plain, "unit", ResultEntrySourceTables.Result, "RLTUNIT"));
                    result.Add(new ResultEntryHeaderItem("AUNT", DisplayMode.Plain, "unit", ResultEntrySourceTables.Result, "RLTUNIT"));
                    result.Add(new ResultEntryHeaderItem("INSTRUMENT", DisplayMode.Plain, "analysis_instrument", ResultEntrySourceTables.Analysis, "INSTRUMENT", false, false));
                    result.Add(new ResultEntryHeaderItem("APRD", DisplayMode.DateWithoutTime, "analysis_prepdate", ResultEntrySourceTables.Analysis, "PREPDATE", false, false));
                    result.Add(new ResultEntryHeaderItem("APRT", DisplayMode.Date, "analysis_preptime", ResultEntrySourceTables.Analysis, "PREPDATE", false, false));
                    result.Add(new ResultEntryHeaderItem("VALDATE", DisplayMode.Plain, "analysis_avaldate", ResultEntrySourceTables.Analysis, $"CASE WHEN {ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE < '1/1/1970 00:00:00' THEN NULL ELSE {ResultEntrySourceTables.Analysis.GetTitle2()}.AVALDATE END", true, true));
                    result.Add(new ResultEntryHeaderItem("VALUSER", DisplayMode.Plain, "analysis_avaluser", ResultEntrySourceTables.Analysis, "AVALUSER", false, true));
                }

                return result;
            }
        }

        /// <summary>
        /// The sort key for analyses is single, then multi-component, then narrative, then
        /// bottle/container. Types not in this list
        /// get IndexOf = -1 and sort before single analyses.
        /// </summary>
        private readonly List<AnalysisType> analysesOrder = new List<AnalysisType>
                                                 {
                                                         AnalysisType.SingleAnalysis,
                                                         AnalysisType.MultiComponent,
                                                         AnalysisType.Narrative,
                                                         AnalysisType.BottleContainer
                                                 };

        /// <summary>
        /// The constructor hands most dependencies to the TotalSaveLogic base, which runs the
        /// shared save pipeline.
        /// </summary>
        public ResultEntryLogic(
                IResultEntryQueries resultEntryQueries,
                IResultQueries resultQueries,
                IPickListQueries pickListQueries,
                IAuditTrailQueries auditTrailQueries,
                ILastViewedRepository lastViewedRepository,
                IAnalysisQueries analysisQueries,
                IAccessRightLogic accessRightLogic,
                IPricingLogic pricingLogic,
                IApplicationContext applicationContext,
                ISampleQueries sampleQueries,
                ISampleValidator<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> sampleValidator,
                IResultSpecificationQueries resultSpecificationQueries,
                IChecksumGenerator checksumGenerator,
                IQueryExecutor queryExecutor,
                ILabObjCommentsQueries labObjCommentsQueries,
                IDbInfoQueries dbInfoQueries,
                ISampleLogic sampleLogic,
                IAuditTrailLogic auditTrailLogic,
                ISpecialFieldsQueries specialFieldsQueries,
                IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
                IStatusTransitionsTotalAnalysisManager<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> analysisStatusTransitionsManager,
                IDateCalculationManager<ResultEntryUpdateModel, ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> dateCalculationManager,
                ISystemManagerQueries systemManagerQueries,
                ICollectionGroupQueries collectionGroupQueries,
                ICalculationLogic calculationLogic,
                IConfigurationLogic configurationLogic,
                IEnrichResultEntryManager enrichSampleManager,
                IPermissionLogic permissionLogic,
                IPricingQueries pricingQueries)
                : base(applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic, accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries, analysisQueries: analysisQueries, resultQueries: resultQueries, specialFieldsQueries: specialFieldsQueries, resultSpecificationQueries: resultSpecificationQueries, pickListQueries: pickListQueries, collectionGroupQueries: collectionGroupQueries, labObjCommentsQueries: labObjCommentsQueries, systemManagerQueries: systemManagerQueries, auditTrailQueries: auditTrailQueries, queryExecutor: queryExecutor, dateCalculationManager: dateCalculationManager, analysisStatusTransitionsManager: analysisStatusTransitionsManager, sampleValidator: sampleValidator, checksumGenerator: checksumGenerator, enrichSampleManager: enrichSampleManager)
        {
            // Only the dependencies this class reads directly are kept in fields. The others, such
            // as the checksum generator, sample logic and date calculation manager, are handed
            // only to the base constructor.
            _resultEntryQueries = resultEntryQueries;
            _pickListQueries = pickListQueries;
            _auditTrailQueries = auditTrailQueries;
            _lastViewedRepository = lastViewedRepository;
            _analysisQueries = analysisQueries;
            _accessRightLogic = accessRightLogic;
            _applicationContext = applicationContext;
            _sampleValidator = sampleValidator;
            _resultSpecificationQueries = resultSpecificationQueries;
            _queryExecutor = queryExecutor;
            _dbInfoQueries = dbInfoQueries;
            _specialFieldsQueries = specialFieldsQueries;
            _enrichSampleManager = enrichSampleManager;
            _permissionLogic = permissionLogic;
            _pricingQueries = pricingQueries;
        }

        /// <summary>
        /// The four start/end date and time headers, taken from a fresh ResultHeaderItems list each
        /// time the property is read. GetResultEntryData treats them as a set: if a template shows
        /// any one of them, all four are added.
        /// </summary>
        private List<ResultEntryHeaderItem> NecessaryDateTimeHeaders => ResultHeaderItems
                .Where(x => x.Code == "AETIME" || x.Code == "AEDATE" || x.Code == "ASTIME" || x.Code == "ASDATE").ToList();

        /// <summary>
        /// Gets specific template configuration by code
        /// </summary>
        /// <param name="code">Result Entry template configuration code</param>
        /// <returns>Result Entry template configuration</returns>
        public async Task<ResultEntryTemplateModel> GetTemplateConfigurationByCode(string code, ResultEntryTemplateReferers? referers = null)
        {
            // An unknown code gives null; all enrichment below is skipped and the null is returned
            // unchanged.
            var result = await _resultEntryQueries.GetTemplateConfigurationByCode(code);

            if (result != null)
            {
                // The converter runs on the loaded model before any of its item lists are read
                // below.
                ResultEntryConfigurationConverter.UpdateCollectionsFromXml(result);

                // Extra analysis codes are resolved against the analysis table, and codes with no
                // match are kept apart. Example: extra items X and Y with only X found gives
                // ExtraAnalyses holding the base for X, and NotExistingAnalyses ["Y"].
                result.ExtraAnalyses = (await _analysisQueries.GetBasesByIds(result.ExtraAnalysesItems.Select(x => x.Code))).ToList();
                result.NotExistingAnalyses = result.ExtraAnalysesItems.Where(x => !result.ExtraAnalyses.Exists(y => y.AnalysisCode == x.Code)).Select(x => x.Code).ToList();

                result.Departments = (await _resultEntryQueries.GetDepartmentsForTemplate(code)).ToList();
                result.Groups = (await _resultEntryQueries.GetGroupsForTemplate(code)).ToList();
                result.Users = (await _resultEntryQueries.GetUsersForTemplate(code)).ToList();

                // Collects codes of stored columns that no longer match the in-code catalogs;
                // reused by the three passes below and cleared between them.
                var fieldsToRemove = new List<string>();

                // Stored result columns keep only their code and order. Name, data type, select
                // expression and source table are overwritten from ResultHeaderItems, so a stored
                // template cannot change how a known column is selected.
                foreach (var item in result.SingleComponentResultItems.Union(result.MultipleComponentResultItems))
                {
                    var templateItem = ResultHeaderItems.FirstOrDefault(x => x.Code == item.Code);

                    if (templateItem != null)
                    {
                        item.Name = templateItem.Name;
                        item.DataType = templateItem.DataType;
                        item.IsCustomSelectExpression = templateItem.IsCustomSelectExpression;
                        item.SelectExpression = templateItem.SelectExpression;
                        item.SourceTable = templateItem.SourceTable;

                        // RRAW is editable only when the template allows manual raw-result entry;
                        // every other column takes its read-only flag from the catalog.
                        item.IsReadOnly = item.Code == "RRAW" ? !result.AllowRawResultManualEntry : templateItem.IsReadOnly;
                    }
                    else
                    {
                        fieldsToRemove.Add(item.Code);
                    }
                }

                // Unknown result codes are dropped from the single-component list, keeping the
                // order of the rest.
                result.SingleComponentResultItems = result.SingleComponentResultItems.Where(x => !fieldsToRemove.Contains(x.Code)).ToList();

                fieldsToRemove.Clear();

                // Same re-binding for analysis columns, against AnalysesHeaderItems.
                foreach (var item in result.AnalysesHeaderItems)
                {
                    var templateItem = AnalysesHeaderItems.FirstOrDefault(x => x.Code == item.Code);

                    if (templateItem != null)
                    {
                        item.Name = templateItem.Name;
                        item.DataType = templateItem.DataType;
                        item.IsCustomSelectExpression = templateItem.IsCustomSelectExpression;
                        item.SelectExpression = templateItem.SelectExpression;
                        item.SourceTable = templateItem.SourceTable;

                        item.IsReadOnly = item.Code == "RRAW" ? !result.AllowRawResultManualEntry : templateItem.IsReadOnly;
                    }
                    else
                    {
                        fieldsToRemove.Add(item.Code);
                    }
                }

                result.AnalysesHeaderItems = result.AnalysesHeaderItems.Where(x => !fieldsToRemove.Contains(x.Code)).ToList();

                fieldsToRemove.Clear();

                // Sample display columns and sample sort columns are checked together against
                // SampleHeaderItems, which includes the user-field headers; this may be the read
                // that first builds and caches that catalog.
                foreach (var item in result.SampleHeaderItems.Union(result.SampleSortItems))
                {
                    var templateItem = SampleHeaderItems.FirstOrDefault(x => x.Code == item.Code);

                    if (templateItem != null)
                    {
                        item.Name = templateItem.Name;
                        item.DataType = templateItem.DataType;
                        item.IsCustomSelectExpression = templateItem.IsCustomSelectExpression;
                        item.SelectExpression = templateItem.SelectExpression;
                        item.SourceTable = templateItem.SourceTable;

                        item.IsReadOnly = item.Code == "RRAW" ? !result.AllowRawResultManualEntry : templateItem.IsReadOnly;
                    }
                    else
                    {
                        fieldsToRemove.Add(item.Code);
                    }
                }

                // Every sample or sort code not found is listed in NotExistingUserFields before
                // being removed from both lists. This gives the caller the configured fields that
                // are gone.
                result.NotExistingUserFields = fieldsToRemove.ToList();

                result.SampleHeaderItems = result.SampleHeaderItems.Where(x => !fieldsToRemove.Contains(x.Code)).ToList();

                result.SampleSortItems = result.SampleSortItems.Where(x => !fieldsToRemove.Contains(x.Code)).ToList();

                // Without a referer, loading a template has no side effect. With one, the template
                // name is recorded as last viewed under the referer's title.
                if (referers != null)
                {
                    await _lastViewedRepository.LastViewedObjectUpdate(null, result.Name, referers.GetTitle());
                }
            }

            return result;
        }

        /// <summary>
        /// Pass-through to the query layer; no default flagging is applied here, unlike the method
        /// below.
        /// </summary>
        public async Task<IEnumerable<string>> GetAllTemplateConfigurationCodes()
        {
            return await _resultEntryQueries.GetAllTemplateConfigurationCodes();
        }

        public async Task<IEnumerable<ResultEntryTemplateMetadataModel>> GetAvailableTemplateConfigurationCodes(ResultEntryTemplateFilter filter, ResultEntryTemplateReferers referers)
        {
            var result = await _resultEntryQueries.GetAvailableTemplateConfigurationCodes(filter, referers);

            // If the query already flagged any template as default, the list is returned as is.
            // Otherwise the first one named DEFAULT_TEMPLATE_NAME is flagged; with no such name,
            // no template is default.
            if (!result.Any(x => x.IsDefault))
            {
                var template = result.FirstOrDefault(x => x.Name == DEFAULT_TEMPLATE_NAME);

                if (template != null)
                {
                    template.IsDefault = true;
                }
            }

            return result;
        }


        /// <summary>
        /// Gets Result Entry data for specific template 
        /// </summary>
        /// <param name="code">template code</param>
        /// <param name="sampleIds">samples ids</param>
        /// <returns>Result Entry data for specific template</returns>
        public async Task<JObject> GetResultEntryData(string code, IEnumerable<string> sampleIds, ResultEntryTemplateReferers referers)
        {
            // An empty id list short-circuits to null before any template or database work.
            if (!sampleIds.Any())
            {
                return null;
            }

            // Duplicates are removed so each sample is queried and emitted once. Distinct is
            // deferred, so each later enumeration re-runs it over the caller's sequence.
            sampleIds = sampleIds.Distinct();

            // Passing the referer records the template as last viewed as a side effect of loading
            // it.
            var template = await GetTemplateConfigurationByCode(code, referers);

            if (template != null)
            {
                // LCOD must be selected because location codes are read from every data row below
                // to fetch location pick lists; it is appended if the template omits it.
                if (template.SampleHeaderItems.All(x => x.Code != SAMPLE_LOCATION_HEADER_CODE))
                {
                    template.SampleHeaderItems.Add(SampleHeaderItems.First(x => x.Code == SAMPLE_LOCATION_HEADER_CODE));
                }

                // The assignment columns are forced into both result column lists when the
                // template omits them. Each added item comes from a fresh ResultHeaderItems list.
                if (template.SingleComponentResultItems.All(x => x.Code != "ASSIGNA"))
                {
                    template.SingleComponentResultItems.Add(ResultHeaderItems.First(x => x.Code == "ASSIGNA"));
                }

                if (template.SingleComponentResultItems.All(x => x.Code != "ASSIGNI"))
                {
                    template.SingleComponentResultItems.Add(ResultHeaderItems.First(x => x.Code == "ASSIGNI"));
                }

                if (template.MultipleComponentResultItems.All(x => x.Code != "ASSIGNA"))
                {
                    template.MultipleComponentResultItems.Add(ResultHeaderItems.First(x => x.Code == "ASSIGNA"));
                }

                if (template.MultipleComponentResultItems.All(x => x.Code != "ASSIGNI"))
                {
                    template.MultipleComponentResultItems.Add(ResultHeaderItems.First(x => x.Code == "ASSIGNI"));
                }

                // Date/time headers are completed as a group. Example: a template showing only
                // AEDATE gets AETIME, ASTIME and ASDATE appended, in catalog order.
                if (template.SingleComponentResultItems.Any(x => NecessaryDateTimeHeaders.Any(y => y.Code == x.Code)))
                {
                    foreach (var item in NecessaryDateTimeHeaders)
                    {
                        if (!template.SingleComponentResultItems.Any(x => item.Code == x.Code))
                        {
                            template.SingleComponentResultItems.Add(item);
                        }
                    }
                }

                // Analyses for the template and samples, minus any code that maps to the Groups
                // type, sorted by analysesOrder and then by code. Example: B (multi-component) and
                // A (single) sort as A, B, since IndexOf gives 0 for single and 1 for
                // multi-component.
                var allAnalyses = (await _resultEntryQueries.GetAnalysesForTemplate(template, sampleIds))
                        .Where(x => x.AnalysisCode.ToAnalysisType() != AnalysisType.Groups)
                        .OrderBy(x => analysesOrder.IndexOf(x.AnalysisType))
                        .ThenBy(x => x.AnalysisCode).ToList();
                // Sample/analysis pairs with their access rights, limited to the codes above and
                // sorted the same way; the same code can appear once for each sample that has it.
                var analyses = (await GetAnalysesWithAccessRightsForTemplate(sampleIds, allAnalyses.Select(x => x.AnalysisCode)))
                        .OrderBy(x => analysesOrder.IndexOf(x.AnalysisType))
                        .ThenBy(x => x.AnalysisCode).ToList();
                // Per sample/analysis price and method reference, copied onto each object in a
                // sample's analyses array.
                var extraAnalyses = (await _analysisQueries.GetAnalysesAdditionalDataForResultEntry(sampleIds, allAnalyses.Select(x => x.AnalysisCode))).ToList();
                // Personnel training rules looked up by analysis code; there must be an entry for
                // every code that appears in the data rows.
                var personnelRules = await _accessRightLogic.GetAnalysesPersonnelTrainingRulesAccessRightsAsync(allAnalyses.Select(x => x.AnalysisCode));

                // Analysis bases supply the fallback price when no sample price list matches.
                // Sample rights supply accessRead, which is false for a sample missing from the
                // rights dictionary.
                var analysisBases = await _analysisQueries.GetBasesByIds(allAnalyses.Select(x => x.AnalysisCode));
                var samplesRights = await _accessRightLogic.GetSamplesPermissionsAsync(sampleIds);

                // Names from the permission query are replaced by those from allAnalyses; a code
                // missing there leaves the name null.
                foreach (var currentAnalysis in analyses)
                {
                    currentAnalysis.AnalysisName = allAnalyses.FirstOrDefault(x => x.AnalysisCode == currentAnalysis.AnalysisCode)?.AnalysisName;
                }

                var result = new JObject();

                var samples = new List<JObject>();
                var analysesModels = new List<JObject>();

                // With no analyses, the result holds one object per requested sample carrying only
                // its id under the SIDN field name, plus an empty analyses array. Example: ids
                // ["S1", "S1", "S2"] give two sample objects after Distinct.
                if (allAnalyses.Count == 0)
                {
                    foreach (var sample in sampleIds)
                    {
                        JObject sampleObject = new JObject
                        {
                                { SampleHeaderItems.First(x => x.Code == SAMPLE_ID_HEADER_CODE).Name.FieldName, sample }
                        };

                        samples.Add(sampleObject);
                    }

                    result["samples"] = new JArray(samples);
                    result["analyses"] = new JArray(analysesModels);

                    return result;
                }

                // The AnlList AREF column is added when the template lacks it, so it is selected
                // with the headers query and copied onto each analysis object.
                if (template.AnalysesHeaderItems.FirstOrDefault(x => x.Code == "AREF" && x.SourceTable == ResultEntrySourceTables.AnlList) == null)
                {
                    template.AnalysesHeaderItems.Add(AnalysesHeaderItems.First(x => x.Code == "AREF" && x.SourceTable == ResultEntrySourceTables.AnlList));
                }

                // One query returns rows for the sample and analysis columns together, sorted by
                // the template's sample sort items. Each row is keyed by header code, and SIDN,
                // LCOD and ACOD are read from it below.
                var resultEntryData = await _resultEntryQueries.GetResultEntryHeadersData(
                        template.SampleHeaderItems.Union(template.AnalysesHeaderItems),
                        template.SampleSortItems,
                        sampleIds,
                        allAnalyses.Select(x => x.AnalysisCode),
                        true);

                // Result rows are fetched per analysis type, only for codes that have a
                // sample/analysis pair from the permissions query.
                var analysesResultsData = await GetResultsData(sampleIds, analyses.Select(x => x.AnalysisCode), template);

                // Sample ids are taken from the returned rows, not from the request. A requested
                // id with no rows gets no sample object unless no sample object is produced at
                // all.
                var dataSampleIds = resultEntryData.Select(x => x[SAMPLE_ID_HEADER_CODE].ToString()).Distinct();
                var locationCodes = resultEntryData.Select(x => x[SAMPLE_LOCATION_HEADER_CODE].ToString()).Distinct();

                // Pick lists are loaded once for all locations and analyses, then looked up per
                // key by ExtractPicklist.
                var locationPickLists = await _pickListQueries.GetPicklistsForLocations(locationCodes);
                var resultPicklist = await _pickListQueries.GetPicklistsForAnalyses(allAnalyses.Select(x => x.AnalysisCode), PickListField.Result);
                var secondaryResultPicklist = await _pickListQueries.GetPicklistsForAnalyses(allAnalyses.Select(x => x.AnalysisCode), PickListField.SecondaryResult);
                var qualifierPicklist = await _pickListQueries.GetPicklistsForAnalyses(allAnalyses.Select(x => x.AnalysisCode), PickListField.Qualifier);

                // Top-level analysis order: codes seen in the rows, sorted like allAnalyses.
                // First(...) needs every row code to be in allAnalyses, and the rows were queried
                // with allAnalyses' codes.
                var analysisCodes = resultEntryData.Select(x => x[ANALYSIS_ID_HEADER_CODE].ToString()).Distinct()
                        .OrderBy(x => analysesOrder.IndexOf(allAnalyses.First(y => y.AnalysisCode == x).AnalysisType))
                        .ThenBy(x => x).ToList();

                foreach (var analysisCode in analysisCodes)
                {
                    var analysis = allAnalyses.First(x => x.AnalysisCode == analysisCode);
                    // Each top-level analysis object gets formula flags, true when XlAcode or
                    // BuiltInAcode is non-empty, and accessEdit from the personnel training rules.
                    var analysisObject = new JObject
                                         {
                                                 { AnalysesHeaderItems.First(x => x.Code == ANALYSIS_ID_HEADER_CODE).Name.FieldName, analysisCode },
                                                 { AnalysesHeaderItems.First(x => x.Code == ANALYSIS_NAME_HEADER_CODE).Name.FieldName, allAnalyses.First(x => x.AnalysisCode == analysisCode).AnalysisName },
                                                 { "analysisType", allAnalyses.First(x => x.AnalysisCode == analysisCode).AnalysisType.GetTitle() },
                                                 { "excelFormula", !string.IsNullOrEmpty(analysis.XlAcode) },
                                                 { "builtInFormula", !string.IsNullOrEmpty(analysis.BuiltInAcode) },
                                                 { "accessEdit", personnelRules[analysisCode].AccessEdit }
                                         };

                    // The first row with this code supplies the analysis column values; each
                    // template analysis column is copied under its field name, using its code as
                    // the row key.
                    var analysisRow = resultEntryData.FirstOrDefault(x => x[ANALYSIS_ID_HEADER_CODE].ToString() == analysisCode);

                    foreach (var header in template.AnalysesHeaderItems)
                    {
                        analysisObject[header.Name.FieldName] = analysisRow[header.Code];
                    }

                    // Five analysis-list fields are always copied under their web names. On Oracle
                    // the row key is the upper-cased web name, elsewhere the web name itself;
                    // example: a web name "x" is read from key "X" on Oracle.
                    foreach (var field in new[] { AnlListField.Aunit, AnlListField.Amdl, AnlListField.Aref, AnlListField.Sigfigs, AnlListField.Aprice })
                    {
                        var webName = AnlListMapping.Map[field].WebName;
                        analysisObject[webName] = analysisRow[_applicationContext.ConnectionInfo.IsOracle ? webName.ToUpperInvariant() : webName];
                    }

                    analysesModels.Add(analysisObject);
                }

                // Specifications load in one call for all samples unless the Oracle server is at
                // or below the version cutoff. In that case each sample is queried separately
                // inside the sample loop.
                var useFullSpecifications = true;
                Dictionary<string, List<Dictionary<string, object>>> analysesSpecificationsData;

                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    var dbVersion = new Version((await _dbInfoQueries.GetDbVersion()).Split('.').Take(4).Aggregate((x, y) => x + "." + y));
                    useFullSpecifications = dbVersion > new Version("12.1");

                    // Multi-component and narrative analyses get no specification data in either
                    // branch.
                    analysesSpecificationsData = useFullSpecifications
                            ? await _resultSpecificationQueries.GetAnalysesSpecificationsFullAsync(sampleIds, allAnalyses.Where(x => x.AnalysisType != AnalysisType.MultiComponent && x.AnalysisType != AnalysisType.Narrative))
                            : new Dictionary<string, List<Dictionary<string, object>>>();
                }
                else
                {
                    analysesSpecificationsData = await _resultSpecificationQueries.GetAnalysesSpecificationsFullAsync(sampleIds, allAnalyses.Where(x => x.AnalysisType != AnalysisType.MultiComponent && x.AnalysisType != AnalysisType.Narrative));
                }

                // Price lists are fetched for the ids found in the data, and spec masters once for
                // the whole call.
                var samplePriceLists = await _pricingQueries.GetPriceListsBySampleAsync(dataSampleIds);
                var specMasters = await _analysisQueries.GetSpecTask();

                foreach (var sample in dataSampleIds)
                {
                    // This sample's accessible analyses drive its analyses array, while
                    // allAnalyses drives its specifications array.
                    var sampleAnalyses = analyses.Where(x => x.SampleId == sample).ToList();

                    var sampleRow = resultEntryData.Where(x => x[SAMPLE_ID_HEADER_CODE].ToString() == sample).ToList();
                    if (!sampleRow.Any())
                    {
                        continue;
                    }

                    // The location code from the sample's first row selects the location pick list
                    // and is passed to the per-sample specification query.
                    var locationCode = sampleRow.First()[SAMPLE_LOCATION_HEADER_CODE].ToString();
                    JObject sampleObject = new JObject
                                           {
                                                   { SampleHeaderItems.First(x => x.Code == SAMPLE_ID_HEADER_CODE).Name.FieldName, sample },
                                                   { "locationPicklist", ExtractPicklist(locationPickLists, locationCode) },
                                                   { "accessRead", samplesRights.ContainsKey(sample) && samplesRights[sample].AccessRead }
                                           };

                    // Sample column values are read from the sample's first row only.
                    foreach (var header in template.SampleHeaderItems)
                    {
                        // Date-like columns: an empty value gives null. A value parsed by
                        // DateTime.TryParse with current-culture rules gives null when earlier
                        // than ConfigurationConstants.MinValidDate; otherwise it keeps the same
                        // clock time labelled UTC, since SpecifyKind changes only the Kind. An
                        // unparseable value is passed through as its string.
                        if (header.DataType == DisplayMode.Date || header.DataType == DisplayMode.Time || header.DataType == DisplayMode.DateWithoutTime)
                        {
                            if (string.IsNullOrEmpty(sampleRow.First()[header.Code].ToString()))
                            {
                                sampleObject[header.Name.FieldName] = null;
                            }
                            else if (DateTime.TryParse(sampleRow.First()[header.Code].ToString(), out DateTime dateTime))
                            {
                                if (dateTime < ConfigurationConstants.MinValidDate)
                                {
                                    sampleObject[header.Name.FieldName] = null;
                                }
                                else
                                {
                                    sampleObject[header.Name.FieldName] = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                                }
                            }
                            else
                            {
                                sampleObject[header.Name.FieldName] = sampleRow.First()[header.Code].ToString();
                            }
                        }
                        else if (header.Code == QBAT_HEADER_CODE)
                        {
                            // Batch names have escapes turned back: "^&amp;" to "&", "&lt" to "<"
                            // and "&gt" to ">". Example: "A^&amp;B" becomes "A&B". When the row
                            // lacks the key, the ?. chain yields null.
                            sampleObject[header.Name.FieldName] = sampleRow.First()[header.Code]?.ToString()
                                .Replace("^&amp;", "&")
                                .Replace("&lt", "<")
                                .Replace("&gt", ">");
                        }
                        else
                        {
                            sampleObject[header.Name.FieldName] = sampleRow.First()[header.Code];
                        }
                    }

                    // Full mode reads this sample's list from the preloaded dictionary, null when
                    // absent; otherwise one query for this sample runs here with its location
                    // code.
                    IEnumerable<Dictionary<string, object>> sampleAnalysisDataForSpecs;

                    if (useFullSpecifications)
                    {
                        sampleAnalysisDataForSpecs = analysesSpecificationsData.ContainsKey(sample) ? analysesSpecificationsData[sample] : null;
                    }
                    else
                    {
                        sampleAnalysisDataForSpecs = await _resultSpecificationQueries.GetAnalysesSpecificationsSingleAsync(
                                sample,
                                locationCode,
                                allAnalyses.Where(x => x.AnalysisType != AnalysisType.MultiComponent && x.AnalysisType != AnalysisType.Narrative));
                    }

                    var analyseRows = new List<JObject>();
                    var singleAnalyseRows = new List<JObject>();
                    // Specification rows cover every analysis in allAnalyses, not only this
                    // sample's. A spec entry is matched on both code and name, using lower-case
                    // keys.
                    foreach (var analysis in allAnalyses)
                    {
                        var analysisAdditionalData = sampleAnalysisDataForSpecs?.FirstOrDefault(x => x["analysiscode"].ToString() == analysis.AnalysisCode
                                && x["analysisname"].ToString() == analysis.AnalysisName);
                        // Price is CalcPrice of the sample's price-list entry for this code, else
                        // the analysis base price, else null. Example: no price-list row and a
                        // base price of 5 gives 5.
                        var price = samplePriceLists.FirstOrDefault(z => z.Sampno == sample
                                && z.ACode == analysis.AnalysisCode)?.CalcPrice()
                                ?? analysisBases.FirstOrDefault(x => x.AnalysisCode == analysis.AnalysisCode)?.AnalysisAprice;
                        var row = new JObject
                                  {
                                          { AnalysesHeaderItems.First(x => x.Code == ANALYSIS_ID_HEADER_CODE).Name.FieldName, analysis.AnalysisCode },
                                          { AnalysesHeaderItems.First(x => x.Code == ANALYSIS_NAME_HEADER_CODE).Name.FieldName, analysis.AnalysisName },
                                          { "price", price },
                                          { "picklists", new JObject
                                                            {
                                                                    { "result", ExtractPicklist(resultPicklist, analysis.AnalysisCode) },
                                                                    { "secondaryResult", ExtractPicklist(secondaryResultPicklist, analysis.AnalysisCode) },
                                                                    { "qualifier", ExtractPicklist(qualifierPicklist, analysis.AnalysisCode) }
                                                            } }
                                  };
                        // Spec values are moved into named row properties, and each key is removed
                        // once read, so the spec master loop below copies only the keys left over.
                        // These keys must exist in the matched dictionary; its indexer throws
                        // KeyNotFoundException for a missing key.
                        if (analysisAdditionalData != null)
                        {
                            row["analysis_siform"] = analysisAdditionalData["specialinformationform"]?.ToString();
                            analysisAdditionalData.Remove("specialinformationform");
                            row["mdl"] = analysisAdditionalData["mdl"]?.ToString();
                            analysisAdditionalData.Remove("mdl");
                            row["pql"] = analysisAdditionalData["pql"]?.ToString();
                            analysisAdditionalData.Remove("pql");
                            row["unit"] = analysisAdditionalData["unit"]?.ToString();
                            analysisAdditionalData.Remove("unit");
                            row["method"] = analysisAdditionalData["methodreference"]?.ToString();
                            analysisAdditionalData.Remove("methodreference");
                            // Free-input flags are true only for the exact string "1"; null or any
                            // other value gives false.
                            row["freeInput"] = new JObject
                            {
                                { "result", analysisAdditionalData["freeinputresult"]?.ToString() == "1" },
                                { "secondaryResult", analysisAdditionalData["freeinputsecondaryresult"]?.ToString() == "1" },
                                { "qualifier", analysisAdditionalData["freeinputqualifier"]?.ToString() == "1" },
                            };
                            analysisAdditionalData.Remove("freeinputresult");
                            analysisAdditionalData.Remove("freeinputsecondaryresult");
                            analysisAdditionalData.Remove("freeinputqualifier");

                            // Remaining spec columns are published under each spec master's UI
                            // description, for masters whose field name is still a key.
                            foreach (var master in specMasters)
                            {
                                if (analysisAdditionalData.ContainsKey(master.FieldName))
                                {
                                    row[master.UiDescription] = analysisAdditionalData[master.FieldName]?.ToString();
                                }
                            }

                            row["dilutionFactor"] = DEFAULT_DILUTION_FACTOR;
                        }


                        singleAnalyseRows.Add(row);
                    }

                    // The sample's analyses array follows the permission pairs, so an analysis
                    // without a pair for this sample is left out here even though it has a
                    // specifications row.
                    foreach (var analysis in sampleAnalyses.Select(x => x.AnalysisCode))
                    {
                        sampleRow.First(x => x[ANALYSIS_ID_HEADER_CODE].ToString() == analysis);
                        // Rights and type come from the pair; price and method reference come from
                        // the extra data, null when none matches.
                        var analysisAccessRights = analyses.First(x => x.SampleId == sample && x.AnalysisCode == analysis);
                        var additionalData = extraAnalyses.FirstOrDefault(x => x.AnalysisCode == analysis && x.SampleId == sample);
                        var analysisObject = new JObject
                                             {
                                                     { AnalysesHeaderItems.First(x => x.Code == ANALYSIS_ID_HEADER_CODE).Name.FieldName, analysis },
                                                     { "accessRead", analysisAccessRights.AccessRights.AccessRead },
                                                     { "accessEdit", analysisAccessRights.AccessRights.AccessEdit },
                                                     { "analysisType", analysisAccessRights.AnalysisType.GetTitle() },
                                                     { "price", additionalData?.Price },
                                                     { "analysis_aref", additionalData?.MethodReference }
                                             };

                        // Result rows are looked up in the set for the analysis's type. A type
                        // with no entry in the dictionary, or no matching row, leaves the object
                        // without result fields.
                        var resultsRow = analysesResultsData.ContainsKey(analysis.ToAnalysisType())
                                ? analysesResultsData[analysis.ToAnalysisType()]?.FirstOrDefault(x => x[SAMPLE_ID_HEADER_CODE].ToString() == sample
                                        && x[ANALYSIS_ID_HEADER_CODE].ToString() == analysis)
                                : null;

                        if (resultsRow != null)
                        {
                            // ISRESULT and REPL are compared with the string "1"; a missing or
                            // different value gives false.
                            analysisObject["isResult"] = resultsRow["ISRESULT"] != null && resultsRow["ISRESULT"].ToString() == "1";
                            analysisObject["status"] = resultsRow["ASTATUS"];
                            analysisObject["comment"] = resultsRow["LABOBJCOMMENT"];
                            analysisObject["hasReplicates"] = resultsRow[HAS_REPLICATES_HEADER_CODE] != null && resultsRow[HAS_REPLICATES_HEADER_CODE].ToString() == "1";

                            // Copies each catalog result header whose code is a key of the row.
                            // Rows hold only the columns queried for their analysis type, so the
                            // copied set differs by type.
                            foreach (var header in ResultHeaderItems.Where(x => resultsRow.ContainsKey(x.Code)))
                            {
                                if (header.DataType == DisplayMode.Date || header.DataType == DisplayMode.Time || header.DataType == DisplayMode.DateWithoutTime)
                                {
                                    if (string.IsNullOrEmpty(resultsRow[header.Code].ToString()))
                                    {
                                        analysisObject[header.Name.FieldName] = null;
                                    }
                                    else if (DateTime.TryParse(resultsRow[header.Code].ToString(), out DateTime dateTime))
                                    {
                                        if (dateTime < ConfigurationConstants.MinValidDate)
                                        {
                                            analysisObject[header.Name.FieldName] = null;
                                        }
                                        else
                                        {
                                            analysisObject[header.Name.FieldName] = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                                        }
                                    }
                                    else
                                    {
                                        analysisObject[header.Name.FieldName] = resultsRow[header.Code].ToString();
                                    }
                                }
                                else
                                {
                                    analysisObject[header.Name.FieldName] = resultsRow[header.Code];
                                }
                            }

                            // Violation columns are queried only for single and bottle/container
                            // analyses. For other types the keys are absent and both values end up
                            // null.
                            analysisObject["violationType"] = resultsRow[VIOL_TYPE_HEADER_CODE]?.ToString();
                            analysisObject["violationValue"] = resultsRow[VIOL_VALUE_HEADER_CODE]?.ToString();
                        }

                        analyseRows.Add(analysisObject);
                    }

                    // specifications holds one row per analysis in allAnalyses, analyses one
                    // object per accessible sample/analysis pair.
                    sampleObject["analyses"] = new JArray(analyseRows);
                    sampleObject["specifications"] = new JArray(singleAnalyseRows);
                    samples.Add(sampleObject);
                }

                // If no sample produced an object, the requested ids are returned bare, as in the
                // no-analyses case, so the caller still receives one entry per requested sample.
                if (samples.Count == 0)
                {
                    foreach (var sample in sampleIds)
                    {
                        JObject sampleObject = new JObject
                        {
                                { SampleHeaderItems.First(x => x.Code == SAMPLE_ID_HEADER_CODE).Name.FieldName, sample }
                        };

                        samples.Add(sampleObject);
                    }
                }

                // Final shape: {samples: [...], analyses: [...]}, with the top-level analyses
                // ordered by type and then code.
                result["samples"] = new JArray(samples);
                result["analyses"] = new JArray(analysesModels);

                return result;
            }

            // Reached only when the template code is unknown.
            return null;
        }

        /// <summary>
        /// Returns null when there is no multi-component data. Rights come from the first
        /// permission record for the pair, with both flags false, and all three pick lists are set
        /// to empty arrays.
        /// </summary>
        public async Task<AnalysisModel> GetMulticomponentAnalysis(string sampleId, string analysisCode)
        {
            var analysis = await _resultSpecificationQueries.GetMulticomponentAnalysisDataAsync(sampleId, analysisCode);

            if (analysis == null)
            {
                return analysis;
            }

            var accessRights = (await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, new[] { analysisCode })).FirstOrDefault();

            analysis.AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(accessRights, false, false);
            analysis.PickListResult = new PickListItemModel[0];
            analysis.PickListSecondary = new PickListItemModel[0];
            analysis.PickListQualifier = new PickListItemModel[0];

            return analysis;
        }

        /// <summary>
        /// Wraps the permission query's rows into models whose type is derived from the code and
        /// whose rights use the flags true and false; note the query takes analysis ids before
        /// sample ids. The Select is deferred, so rights are computed on each enumeration; the
        /// caller sorts and materializes it once.
        /// </summary>
        private async Task<IEnumerable<AnalysisWithAccessRightsModel>> GetAnalysesWithAccessRightsForTemplate(IEnumerable<string> sampleIds, IEnumerable<string> analysisIds)
        {
            var model = await _resultEntryQueries.GetAnalysesWithPermissionsForTemplate(analysisIds, sampleIds);

            return model.Select(x => new AnalysisWithAccessRightsModel
                                     {
                                             SampleId = x.SampleId,
                                             AnalysisCode = x.AnalysisCode,
                                             AnalysisName = x.AnalysisName,
                                             AnalysisType = x.AnalysisCode.ToAnalysisType(),
                                             AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(x, true, false)
                                     });
        }

        /// <summary>
        /// Null or empty input does nothing. Enrichment runs before validation so the validator
        /// sees the enriched models. Errors from all samples are gathered and thrown together in
        /// one LogicValidationException; with none, the method returns normally.
        /// </summary>
        public async Task ValidateUpdateModelAsync(IEnumerable<ResultEntrySampleModel> samples)
        {
            if (samples == null || !samples.Any())
            {
                return;
            }

            var errors = new List<Tuple<string, string>>();
            await _enrichSampleManager.EnrichTotalSampleModels(samples, false);

            foreach (ResultEntrySampleModel sample in samples)
            {
                errors.AddRange(_sampleValidator.Validate(sample, _applicationContext.ConnectionInfo.IsOracle));
            }

            if (errors.Any())
            {
                throw new LogicValidationException(errors);
            }
        }

        /// <summary>
        /// Result entry never creates samples; a save that reaches the insert-sample hook fails
        /// with NotSupportedException.
        /// </summary>
        protected override Task AddInsertNewSampleScript(QBulk qBulk, ResultEntrySampleModel sample, IAuditTrailLog atLogSample)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Special fields are written only for analyses added in this save and only for the
        /// SINFOFRM key, compared ordinally. Other keys and existing analyses add no script.
        /// </summary>
        protected override void AddUpdateAnalysisSpecialFieldsScript(QBulk qBulk, ResultEntryAnalysisModel analysis, bool isNewAnalysis, IAuditTrailLog atLogAnalysis)
        {
            if (isNewAnalysis && analysis.SpecialFields != null)
            {
                if (analysis.SpecialFields.Any(x => x.Key.Equals("SINFOFRM")))
                {
                    _specialFieldsQueries.ApplyAddAnalysisWithValuesScript(qBulk, qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, analysis.SpecialFields["SINFOFRM"]);
                }
            }
        }

        protected override async Task<IEnumerable<ResultEntryResultModel>> AddSaveSampleScript(QBulk qBulk, ResultEntrySampleModel sample, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            // Checks the add-analyses UI permission with Enabled access for the current user
            // before delegating to the base save; UserId.Value throws InvalidOperationException
            // when there is no user id.
            if (!_hasAddAnalysesPermission.HasValue)
            {
                _hasAddAnalysesPermission = await _permissionLogic.CheckPermissionsAsync(
                        new[] { UserInterfaceItems.AddAnalyses.GetTitle() },
                        _applicationContext.UserId.Value,
                        AccessType.Enabled);
            }

            return await base.AddSaveSampleScript(qBulk, sample, dateTimeNow, auditTrailLogBox, reason);
        }

        /// <summary>
        /// Pass-through to the base implementation with the same arguments.
        /// </summary>
        protected override IEnumerable<ResultEntryResultModel> AddSaveAnalysisScript(QBulk qBulk, ResultEntrySampleModel sample, ResultEntryAnalysisModel analysis, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            return base.AddSaveAnalysisScript(qBulk, sample, analysis, dateTimeNow, auditTrailLogBox, reason);
        }

        /// <summary>
        /// Runs one headers-data query per analysis type (single, multi-component,
        /// bottle/container, narrative), each restricted to codes of that type, and returns the
        /// four row sets keyed by type. Every query adds the SIDN and ACOD columns so rows can be
        /// matched back to a sample and analysis.
        /// </summary>
        private async Task<Dictionary<AnalysisType, IEnumerable<JObject>>> GetResultsData(
                                     IEnumerable<string> sampleIds,
                                     IEnumerable<string> analysisIds,
                                     ResultEntryTemplateModel template)
        {
            var analysesResultsData = new Dictionary<AnalysisType, IEnumerable<JObject>>();

            // ISRESULT is 1 when the joined result row has a replicate number, 0 otherwise.
            var isResultHeader = new ResultEntryHeaderItem("ISRESULT", DisplayMode.Boolean, null, ResultEntrySourceTables.Result,
                        $@"
CASE WHEN {ResultEntrySourceTables.Result.GetTitle2()}.REPLNUM IS NOT NULL THEN 1 ELSE 0 END", true, true);

            var violationHeader = new ResultEntryHeaderItem(VIOL_TYPE_HEADER_CODE, DisplayMode.Plain, null, ResultEntrySourceTables.Result, "VIOLTYPE");
            var violationValueHeader = new ResultEntryHeaderItem(VIOL_VALUE_HEADER_CODE, DisplayMode.Plain, null, ResultEntrySourceTables.Result, "VIOLVALUE");
            // REPL is 1 when any result for the same sample and analysis has a positive replicate
            // number. It refers to the outer sample and analysis-list aliases, so those tables
            // must be part of the query it is used in.
            var hasReplicatesHeader = new ResultEntryHeaderItem(HAS_REPLICATES_HEADER_CODE, DisplayMode.Boolean, null, ResultEntrySourceTables.Result,
$@"CASE WHEN
EXISTS (SELECT 1 FROM {ResultEntrySourceTables.Result.GetTitle()} {ResultEntrySourceTables.Result.GetTitle2()}
    WHERE {ResultEntrySourceTables.Result.GetTitle2()}.ACODE = {ResultEntrySourceTables.AnlList.GetTitle2()}.ACODE
        AND {ResultEntrySourceTables.Result.GetTitle2()}.SAMPNO = {ResultEntrySourceTables.Sample.GetTitle2()}.SAMPNO
        AND {ResultEntrySourceTables.Result.GetTitle2()}.REPLNUM IS NOT NULL
        AND {ResultEntrySourceTables.Result.GetTitle2()}.REPLNUM > 0)
THEN 1 ELSE 0 END", true, true);
            // Status and lab comment are added to all four queries and read back as status and
            // comment on each analysis object.
            var analysisStatusHeader = new ResultEntryHeaderItem("ASTATUS", DisplayMode.Plain, "status", ResultEntrySourceTables.Analysis, "ASTATUS");
            var commentHeader = new ResultEntryHeaderItem("LABOBJCOMMENT", DisplayMode.Plain, null, ResultEntrySourceTables.LabObjComments, "COMMENTTEXT");

            // Single analyses use the template's result columns unchanged, plus the status,
            // comment, violation and replicate extras.
            analysesResultsData[AnalysisType.SingleAnalysis] = await _resultEntryQueries.GetResultEntryHeadersData(
                            template.SingleComponentResultItems.Union(SampleHeaderItems.Where(x => x.Code == SAMPLE_ID_HEADER_CODE)).Union(AnalysesHeaderItems.Where(x => x.Code == ANALYSIS_ID_HEADER_CODE))
                                    .Union(new List<ResultEntryHeaderItem>
                                           {
                                                   isResultHeader,
                                                   violationHeader,
                                                   violationValueHeader,
                                                   hasReplicatesHeader,
                                                   analysisStatusHeader,
                                                   commentHeader
                                           }),
                            Enumerable.Empty<ResultEntryHeaderItem>(),
                            sampleIds,
                            analysisIds.Where(x => x.ToAnalysisType() == AnalysisType.SingleAnalysis),
                            true);


            // These result-only columns are dropped for multi-component analyses because their
            // values are per component.
            var headersToAvoid =
                    new[]
                    {
                            "ARLT2",
                            "AQUAL",
                            "AMDL",
                            "ADILFACT",
                            "APQL",
                            "AUNIT",
                            "PAMDF",
                            "PAMRL",
                            "RRAW",
                            "RREF",
                            "ACASNUMBER"
                    };

            // Clones are taken so that re-pointing ARLT and ANL below does not change the template
            // items that the bottle and narrative queries also start from.
            var insBottleHeaders = template.SingleComponentResultItems.Where(x => !headersToAvoid.Contains(x.Code))
                    .Select(x => x.Clone() as ResultEntryHeaderItem).ToList();

            var resultHeaderItem = insBottleHeaders.FirstOrDefault(x => x.Code == "ARLT");
            if (resultHeaderItem != null)
            {
                // For multi-component analyses the shown result is the analysis status, read from
                // the analysis table.
                resultHeaderItem.SourceTable = ResultEntrySourceTables.Analysis;
                resultHeaderItem.SelectExpression = "ASTATUS";
                resultHeaderItem.IsCustomSelectExpression = false;
            }

            var analystHeaderItem = insBottleHeaders.FirstOrDefault(x => x.Code == "ANL");
            if (analystHeaderItem != null)
            {
                analystHeaderItem.SourceTable = ResultEntrySourceTables.Analysis;
            }

            // Multi-component rows get ISRESULT and REPL but no violation columns.
            analysesResultsData[AnalysisType.MultiComponent] = await _resultEntryQueries.GetResultEntryHeadersData(
                            insBottleHeaders.Union(new List<ResultEntryHeaderItem> { isResultHeader, hasReplicatesHeader })
                                    .Union(SampleHeaderItems.Where(x => x.Code == SAMPLE_ID_HEADER_CODE)).Union(AnalysesHeaderItems.Where(x => x.Code == ANALYSIS_ID_HEADER_CODE))
                                    .Union(new List<ResultEntryHeaderItem>
                                           {
                                                   analysisStatusHeader,
                                                   commentHeader
                                           }),
                            Enumerable.Empty<ResultEntryHeaderItem>(),
                            sampleIds,
                            analysisIds.Where(x => x.ToAnalysisType() == AnalysisType.MultiComponent),
                            true);

            // Bottle/container analyses keep every template column. The unsupported ones are selected as NULL
            // so that the row keys still exist.
            var bottleHeaders = template.SingleComponentResultItems.Select(x => x.Clone() as ResultEntryHeaderItem).ToList();

            // This narrower list omits RREF and ACASNUMBER compared with the multi-component one,
            // so bottle/container rows keep those columns with their normal source.
            headersToAvoid = new[]
                             {
                                     "ARLT2",
                                     "AQUAL",
                                     "AMDL",
                                     "ADILFACT",
                                     "APQL",
                                     "AUNIT",
                                     "PAMDF",
                                     "RRAW"
                             };

            // Each listed column still appears as a row key, selected as NULL from the sample
            // table.
            foreach (var item in bottleHeaders.Where(x => headersToAvoid.Contains(x.Code)))
            {
                item.SelectExpression = "NULL";
                item.SourceTable = ResultEntrySourceTables.Sample;
                item.IsCustomSelectExpression = true;
            }

            analysesResultsData[AnalysisType.BottleContainer] = await _resultEntryQueries.GetResultEntryHeadersData(
                            bottleHeaders
                                    .Union(SampleHeaderItems.Where(x => x.Code == SAMPLE_ID_HEADER_CODE)).Union(AnalysesHeaderItems.Where(x => x.Code == ANALYSIS_ID_HEADER_CODE))
                                    .Union(new List<ResultEntryHeaderItem>
                                           {
                                                   isResultHeader,
                                                   violationHeader,
                                                   violationValueHeader,
                                                   analysisStatusHeader,
                                                   commentHeader
                                           }),
                            Enumerable.Empty<ResultEntryHeaderItem>(),
                            sampleIds,
                            analysisIds.Where(x => x.ToAnalysisType() == AnalysisType.BottleContainer),
                            true);

            // Narrative results come from NTRLTS.NTRESULT, and ISRESULT for a narrative is based
            // on a matching NTRLTS row.
            var qcBottleHeaders = template.SingleComponentResultItems.Select(x => x.Clone() as ResultEntryHeaderItem).ToList();
            // Only ARLT gets a new select expression; RREF keeps its column but reads from NTRLTS,
            // and ANL reads from the analysis table.
            if (qcBottleHeaders.Any(x => x.Code == "ARLT"))
            {
                qcBottleHeaders.First(x => x.Code == "ARLT").SourceTable = ResultEntrySourceTables.NtRlts;
                qcBottleHeaders.First(x => x.Code == "ARLT").SelectExpression = "NTRESULT";
            }

            if (qcBottleHeaders.Any(x => x.Code == "RREF"))
            {
                qcBottleHeaders.First(x => x.Code == "RREF").SourceTable = ResultEntrySourceTables.NtRlts;
            }

            if (qcBottleHeaders.Any(x => x.Code == "ANL"))
            {
                qcBottleHeaders.First(x => x.Code == "ANL").SourceTable = ResultEntrySourceTables.Analysis;
            }

            // Narrative rows get this ISRESULT in place of the result-table one, plus status and
            // comment. They have no violation or replicate columns, so hasReplicates is false for
            // them.
            var qcIsResultHeader = new ResultEntryHeaderItem("ISRESULT", DisplayMode.Boolean, null, ResultEntrySourceTables.NtRlts,
                        $@"
CASE WHEN {ResultEntrySourceTables.NtRlts.GetTitle2()}.ACODE IS NOT NULL THEN 1 ELSE 0 END", true, true);

            analysesResultsData[AnalysisType.Narrative] = await _resultEntryQueries.GetResultEntryHeadersData(
                            qcBottleHeaders
                                    .Union(new List<ResultEntryHeaderItem> { qcIsResultHeader, analysisStatusHeader, commentHeader })
                                    .Union(SampleHeaderItems.Where(x => x.Code == SAMPLE_ID_HEADER_CODE)).Union(AnalysesHeaderItems.Where(x => x.Code == ANALYSIS_ID_HEADER_CODE)),
                            Enumerable.Empty<ResultEntryHeaderItem>(),
                            sampleIds,
                            analysisIds.Where(x => x.ToAnalysisType() == AnalysisType.Narrative),
                            true);

            return analysesResultsData;
        }

        /// <summary>
        /// A missing key gives an empty array. Entries with a null PickListItem are skipped, and
        /// each other entry becomes {item, type, value}, with the type written as the enum's
        /// integer value.
        /// </summary>
        private JArray ExtractPicklist(Dictionary<string, IEnumerable<PickListItemModel>> picklist, string key)
        {
            IEnumerable<object> result;

            if (!picklist.ContainsKey(key))
            {
                result = Enumerable.Empty<object>();
            }
            else
            {
                result = picklist[key].Where(x => x.PickListItem != null)
                        .Select(x => new JObject
                                     {
                                             { "item", x.PickListItem },
                                             { "type", (int)x.PickListType },
                                             { "value", (x.PickListValue) }
                                     });
            }

            return new JArray(result);
        }
    }
}
