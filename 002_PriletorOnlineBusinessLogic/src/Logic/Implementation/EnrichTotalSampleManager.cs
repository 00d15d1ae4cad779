/*
 * Loads stored data and attaches it to incoming sample models so they can be shown or saved:
 * stored origin samples, analyses and results, access rights, collection groups, specifications,
 * default results, prices, pick lists and flags that say whether the method reference, analyst and
 * instrument are valid. The model overload of EnrichTotalSampleModels caches analyte component
 * names in RichesBag and reads the SaveSampSpecs option, then calls the sample-list overload. That
 * overload runs its bulk queries once for all samples, adds default results to analyses that are
 * not stored yet, and then walks each sample. For each analysis it calls EnrichTotalAnalysisModel,
 * which in turn uses FillAnalysisPrice and PopulatePickList. RichesBag and _saveSampSpecs are
 * instance state that persists between calls, so the sample-list overload sees whatever the model
 * overload last stored. MatchEachOriginalAnalysis needs sample.Origin, which the sample-list
 * overload sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Resources;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// TAnl and TRes need new() because the code creates TRes default results and TAnl models for
    /// stored analyses that the incoming sample lacks.
    /// </summary>
    public class EnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec> : IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec>
        where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>, new()
        where TRes : TotalResultModel<TSpec>, new()
        where TSpec : TotalSpecModel

    {
        /// <summary>
        /// Injected query and logic services, assigned only in the constructor; every enrichment
        /// step reads from them.
        /// </summary>
        protected readonly IApplicationContext _applicationContext;
        protected readonly ICollectionGroupQueries _collectionGroupQueries;
        protected readonly IAccessRightLogic _accessRightLogic;
        protected readonly ISystemManagerQueries _systemManagerQueries;
        protected readonly IResultSpecificationQueries _resultSpecificationQueries;
        protected readonly ISampleQueries _sampleQueries;
        protected readonly IAnalysisQueries _analysisQueries;
        protected readonly IPickListQueries _pickListQueries;
        protected readonly IResultQueries _resultQueries;
        protected readonly IAnalystLogic _analystLogic;
        protected readonly IInstrumentLogic _instrumentLogic;
        protected readonly IPrivilegeLogic _privilegeLogic;
        protected readonly IPricingQueries _pricingQueries;
        protected readonly IAnalyteQueries _analyteQueries;

        protected readonly IAnalysesListQueries _analysesListQueries;

        /// <summary>
        /// Supplies DateTimeNow and corrects analysis start and end dates as the last step of each
        /// sample's enrichment.
        /// </summary>
        private readonly IStartEndDateCorrector<TAnl, TRes, TSpec> _startEndDateCorrector;

        /// <summary>
        /// Per-instance cache read by the per-sample and per-analysis steps: analyte component
        /// names keyed by analysis code (filled by the model overload) and special information form
        /// names (replaced on each sample-list call).
        /// </summary>
        protected readonly TotalSampleRichesBagModel RichesBag;
        /// <summary>
        /// Set only by the model overload of EnrichTotalSampleModels; it stays false until that
        /// runs and then keeps the last value read across later calls.
        /// </summary>
        private bool _saveSampSpecs;

        public EnrichTotalSampleManager(
            IApplicationContext applicationContext,
            ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic,
            ISystemManagerQueries systemManagerQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries,
            IPickListQueries pickListQueries,
            IResultQueries resultQueries,
            IAnalystLogic analystLogic,
            IInstrumentLogic instrumentLogic,
            IPrivilegeLogic privilegeLogic,
            IPricingQueries pricingQueries,
            IAnalyteQueries analyteQueries,
            IAnalysesListQueries analysesListQueries,
            IStartEndDateCorrector<TAnl, TRes, TSpec> startEndDateCorrector)
        {
            _applicationContext = applicationContext;
            _collectionGroupQueries = collectionGroupQueries;
            _accessRightLogic = accessRightLogic;
            _systemManagerQueries = systemManagerQueries;
            _resultSpecificationQueries = resultSpecificationQueries;
            _sampleQueries = sampleQueries;
            _analysisQueries = analysisQueries;
            _pickListQueries = pickListQueries;
            _resultQueries = resultQueries;
            _analystLogic = analystLogic;
            _instrumentLogic = instrumentLogic;
            _privilegeLogic = privilegeLogic;
            _pricingQueries = pricingQueries;
            _analyteQueries = analyteQueries;
            _startEndDateCorrector = startEndDateCorrector;
            _analysesListQueries = analysesListQueries;

            // Created once, so entries cached under one analysis code carry over to later calls on
            // the same instance.
            RichesBag = new TotalSampleRichesBagModel();
        }

        /// <summary>
        /// Passes through the corrector's clock, so callers share the time source used for date
        /// correction.
        /// </summary>
        public DateTime DateTimeNow => _startEndDateCorrector.DateTimeNow;

        public virtual async Task EnrichTotalSampleModels(TMod model, bool skipCheckRoles = false)
        {
            // Picks analyses that have no analyte or whose code resolves to a multicomponent type;
            // these need the full list of component names. For example, an analysis with an empty
            // Analyte qualifies even if it is a single analysis.
            var groupedInfo = model.Samples?.SelectMany(x => x.Analyses).Where(x => string.IsNullOrEmpty(x.Analyte) || x.AnalysisCode.ToAnalysisType() == AnalysisType.MultiComponent);
            // Distinct keeps to one component-name query per code; a null Samples gives an empty
            // sequence and no queries.
            var finalAnalysesWithAnalytes = groupedInfo?.Select(x => x.AnalysisCode).Distinct() ?? Enumerable.Empty<string>();

            foreach (var analysisCode in finalAnalysesWithAnalytes)
            {
                // Indexer assignment overwrites a code cached by an earlier call instead of
                // throwing on the duplicate key.
                RichesBag.Analytes[analysisCode] = await _analyteQueries.GetComponentNames(string.Empty, analysisCode);
            }

            var sampleSettings = await _systemManagerQueries.GetOptionValueAsync(SettingsType.SaveSampSpecs.GetTitle());
            // A missing option row or a null value both count as false, which turns the
            // default-specification step off.
            _saveSampSpecs = sampleSettings?.SYSMGRBVAL ?? false;

            await EnrichTotalSampleModels(model.Samples, false);
        }

        public virtual async Task EnrichTotalSampleModels(IEnumerable<TSmp> samples, bool skipCheckRoles = false)
        {
            // A null or empty sequence returns at once and runs no queries.
            if (samples != null && samples.Any())
            {
                var sampleIds = samples.Select(x => x.SampleId);

                var cg = await _collectionGroupQueries.GetAvailableCollectionGroupsAsync();
                // Collection groups without an owner are offered as public groups and groups with
                // an owner as the user's own; every sample gets the same two sequences.
                var possibleSampleGroups = cg.Where(cg => !cg.OwnerId.HasValue);
                var available = cg.Where(cg => cg.OwnerId.HasValue);

                // One bulk rights query covers all samples and every analysis code; the array is
                // then filtered per sample below without querying again.
                var accessRights = await _accessRightLogic.GetSamplesAnalysesAccessRights(sampleIds, samples.SelectMany(x => x.Analyses.Select(y => y.AnalysisCode)));
                var accessRightsNoNulls = accessRights.ToArray();


                var desktopAliases = await _systemManagerQueries.GetDesktopAliases();

                // The field list feeds both the origin conversion and the sample user-field
                // descriptions.
                var fields = await _sampleQueries.GetSampleFields(false);

                // Stored samples with their nested analyses and results, keyed by query-alias
                // field names, used to tell stored analyses from new ones.
                var tuple = await GetOriginSamplesAndAllNestedEntities(sampleIds, fields);

                var samplesOrigins = tuple;

                // Single and narrative analyses that arrive with no results are the only
                // candidates for an automatic default result.
                var analysesFromSamples = samples.SelectMany(x => x.Analyses).Where(x =>
                    (x.AnalysisCode.ToAnalysisType() == AnalysisType.SingleAnalysis ||
                    x.AnalysisCode.ToAnalysisType() == AnalysisType.Narrative) &&
                    (x.Results == null || !x.Results.Any())).ToList();
                var analysesCodes = analysesFromSamples.Select(x => x.AnalysisCode).Distinct();

                // Maps each analysis code to its default result and analyte name. ToDictionary
                // throws if the returned rows repeat a code.
                var analysesListData = (await _analysesListQueries.GetAnalysisListDataByCodesAsync(analysesCodes,
                    new[] { AnlListField.Aname, AnlListField.Defaultresult })).ToDictionary(
                    y => y[AnlListMapping.Map[AnlListField.Acode].QueryAlias].ToString(),
                    z => new
                    {
                        Result = z[AnlListMapping.Map[AnlListField.Defaultresult].QueryAlias]?.ToString(),
                        Analyte = z[AnlListMapping.Map[AnlListField.Aname].QueryAlias]?.ToString()
                    });

                // Narrative text rows for the same codes; a narrative analysis takes its default
                // from the Ntresult of the row whose code matches.
                var referenceResults = await _resultQueries.GetNarrativeText(analysesCodes);

                foreach (var sample in samples)
                {
                    // The stored sample is matched on sample id, ignoring case.
                    var origin = samplesOrigins.FirstOrDefault(s =>
                        s.GetSampleId(FieldMapType.QueryAlias)?.ToLower() == sample.SampleId.ToLower());

                    foreach (var analysis in sample.Analyses)
                    {
                        // Defaults are added only when the analysis is not stored, that is, when
                        // there is no origin sample or no origin analysis with the same code
                        // ignoring case; stored analyses keep their stored results.
                        if (origin == null ||
                            origin.Analyses.FirstOrDefault(a => a.GetAnalysisId(FieldMapType.QueryAlias)?.ToLower() ==
                            analysis.AnalysisCode.ToLower()) == null)
                        {
                            var analysisType = analysis.AnalysisCode.ToAnalysisType();

                            if (analysisType == AnalysisType.SingleAnalysis ||
                                analysisType == AnalysisType.Narrative)
                            {
                                if (analysis.Results == null || !analysis.Results.Any())
                                {
                                    // A single analysis takes the analysis-list default; a
                                    // narrative takes the Ntresult of the first row whose code
                                    // matches exactly with case, or null when no row matches.
                                    var autoResult = analysisType == AnalysisType.SingleAnalysis
                                        ? analysesListData[analysis.AnalysisCode].Result
                                        : (string)referenceResults
                                            .FirstOrDefault(x => (string)x[ResultMapping.Map[ResultField.Acode].QueryAlias] == analysis.AnalysisCode)?[ResultMapping.Map[ResultField.Ntresult].QueryAlias];

                                    // A null or empty default leaves the analysis without results.
                                    if (!string.IsNullOrEmpty(autoResult))
                                    {
                                        // Marks the analysis status as Predefined so the added
                                        // result can be told apart from one the user entered.
                                        analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = AnalysisStatus.Predefined;
                                        analysis.Results = new List<TRes>
                                        {
                                            new TRes
                                            {
                                                // Uses the analysis's own analyte when present,
                                                // otherwise the analyte name from the analysis list.
                                                AnalysisCode = analysis.AnalysisCode, Analyte = analysis.Analyte ?? analysesListData[analysis.AnalysisCode].Analyte,
                                                SampleId = sample.SampleId,
                                                AutomaticallyAddedFromDefault = true,
                                                ResultFields = new Dictionary<string, object>
                                                {
                                                    { (analysisType == AnalysisType.Narrative ?
                                                        ResultMapping.Map[ResultField.Ntresult] :
                                                        ResultMapping.Map[ResultField.Result]).QueryAlias, autoResult }
                                                }
                                            }
                                        };
                                    }
                                }
                            }
                        }
                    }
                }

                // Get all possible sample + analysis + result keys
                var resultKeys =
                    samples
                    .SelectMany(x =>
                        x.Analyses
                        .SelectMany(y =>
                            y.Results
                            .Select(z =>
                                new ResultKeyModel
                                {
                                    SampleId = x.SampleId,
                                    AnalysisCode = y.AnalysisCode,
                                    Analyte = z.Analyte,
                                    ReplNum = 0,
                                    ResultPart = ResultValueParts.MEAN_AVG
                                })))
                    .ToArray();

                // Run query to get all matching specifications
                var specification = await _resultSpecificationQueries.GetSpecificationsAsync<TSpec>(resultKeys);
                // Specifications are looked up only after the defaults are added, so the result
                // keys also cover the new default results; every key asks for replicate 0 and the
                // mean part. The array is filtered per sample below.
                var specs = specification.ToArray();

                // Get only unique analysis codes from model
                var analysisCodes = samples.SelectMany(x => x.Analyses.Select(y => y.AnalysisCode)).Distinct();

                // Get labels from DB
                RichesBag.SpecialInformationFormNames = await _analysisQueries.GetSpecialInformationFormNames(analysisCodes);

                // User-field descriptions are the sample-field rows whose table name is the sample
                // table.
                var userFieldDescriptions = fields.Where(f => f.TableName == ExplorerTable.Sample.GetTitle());

                foreach (var sample in samples)
                {
                    // The flag is set before the id check, so samples without an id still carry
                    // it.
                    sample.SkipCheckRoles = skipCheckRoles;

                    // A sample without an id gets no origin, rights, specifications, analysis
                    // enrichment or date correction.
                    if (string.IsNullOrEmpty(sample.SampleId))
                    {
                        continue;
                    }

                    // The stored sample is found again here through its Sampno field, ignoring
                    // case.
                    sample.Origin = samplesOrigins.FirstOrDefault(x =>
                       ((string)x.SampleFields[SampleMapping.Map[SampleField.Sampno].QueryAlias])?.ToLower() == sample.SampleId.ToLower());

                    // Keeps the rights rows for this sample, ignoring case; the rows are per
                    // analysis and are used again in EnrichTotalAnalysisModel.
                    sample.AccessRightsAndPermissions = accessRightsNoNulls.Where(x => x.SampleId?.ToLower() == sample.SampleId.ToLower()).ToArray();

                    // The first rights row supplies the sample-level settings: the fallback
                    // location, the due-date option and the audit-trail configuration. Which row
                    // comes first depends on the order the query returns.
                    var first = sample.AccessRightsAndPermissions.FirstOrDefault();
                    if (string.IsNullOrEmpty(sample.LocationCode))
                    {
                        // A location already on the sample is kept; only an empty one is filled.
                        sample.LocationCode = first.LocationCode;
                    }

                    sample.DueDateOptionModel = new DueDateOptionModel
                    {
                        DueDateOption = first.DueDateOption,
                        ContractualHoldMinutes = first.ContractualHoldMinutes,
                        RegulatoryHoldMinutes = first.RegulatoryHoldMinutes
                    };
                    // The same rights row object also serves as the sample's audit-trail
                    // configuration.
                    sample.AuditTrailConfigurationModel = first;
                    sample.PublicCollectionGroups = possibleSampleGroups;
                    sample.OwnCollectionGroups = available;
                    sample.UserFieldDescriptions = userFieldDescriptions;
                    sample.DesktopAliases = desktopAliases;
                    // Specifications are matched on sample id exactly, with case, unlike the other
                    // id matches here.
                    sample.Specifications = specs.Where(x => x.SampleId == sample.SampleId).Select(x => x).ToArray();

                    foreach (var analysis in sample.Analyses)
                    {

                        // Origin analyses are matched on the analysis code field, ignoring case.
                        var originAnalysis = sample.Origin?.Analyses.FirstOrDefault(x => ((string)x.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias])?.ToLower() == analysis.AnalysisCode.ToLower());
                        // Must run after Specifications, AccessRightsAndPermissions and Origin are
                        // set, because EnrichTotalAnalysisModel reads all three; the analyses are
                        // processed one at a time.
                        await EnrichTotalAnalysisModel(sample, analysis, originAnalysis);
                    }

                    if (_saveSampSpecs == true)
                    {
                        // Each new analysis with one named analyte and a non-multicomponent type
                        // adds one code and analyte pair.
                        var analysesData = sample.Analyses.Where(x => x.IsNew &&
                        !string.IsNullOrEmpty(x.Analyte) &&
                             x.AnalysisType != AnalysisType.MultiComponent)
                            .Select(x => new AnalysisBaseModel
                            {
                                AnalysisCode = x.AnalysisCode,
                                AnalysisName = x.Analyte
                            })
                            .ToList();

                        // New multicomponent or analyte-less analyses add one pair per cached
                        // component name; a code missing from RichesBag adds nothing, for example
                        // when only the sample-list overload was called.
                        foreach (var x in sample.Analyses.Where(x => x.IsNew && (x.AnalysisType == AnalysisType.MultiComponent || string.IsNullOrEmpty(x.Analyte))))
                        {
                            if (RichesBag.Analytes.ContainsKey(x.AnalysisCode))
                                foreach (var analyte in RichesBag.Analytes[x.AnalysisCode])
                                {
                                    analysesData.Add(new AnalysisBaseModel
                                    {
                                        AnalysisCode = x.AnalysisCode,
                                        AnalysisName = analyte
                                    });
                                }
                        }
                        if (analysesData != null)
                        {
                            foreach (var analysis in analysesData)
                            {
                                // Runs one specification query per pair using the sample's
                                // location; a null reply means nothing is stored, and the pair is
                                // skipped.
                                var sampleSpec = await _resultSpecificationQueries.GetResultSpecificationAsync(sample.SampleId, sample.LocationCode, analysis.AnalysisCode, analysis.AnalysisName);

                                if (sampleSpec != null)
                                {
                                    // Built as the base TotalSpecModel rather than TSpec, and
                                    // stamped with the sample id, analysis code and analyte it was
                                    // looked up for.
                                    var spec = new TotalSpecModel(sampleSpec)
                                    {
                                        SampleId = sample.SampleId,
                                        AnalysisCode = analysis.AnalysisCode,
                                        Analyte = analysis.AnalysisName
                                    };
                                    sample.DefaultSpecifications.Add(spec);
                                }
                            }
                        }
                    }

                    // Clean UserField null values for mandatory fields
                    SetDefaultValueUserFields(sample);

                    // Runs last, after every analysis of the sample is enriched.
                    _startEndDateCorrector.CorrectAnalysesStartEndDates(sample.Analyses);
                }
            }
        }

        /// <summary>
        /// Replaces null values of non-nullable user fields with the type default for the field's
        /// data type; nullable and unknown fields are left unchanged.
        /// </summary>
        private void SetDefaultValueUserFields(TSmp sample)
        {
            if (sample.UserFields == null)
            {
                return;
            }

            // Copying the keys first lets the loop assign values without enumerating the
            // collection it is changing.
            foreach (var key in sample.UserFields.Keys.ToList())
            {
                var value = sample.UserFields[key];
                // Descriptions are matched on exact field name; a key without a description is
                // left as it is.
                var fieldDescription = sample.UserFieldDescriptions.FirstOrDefault(x => x.FieldName == key);
                if (fieldDescription != null && !fieldDescription.IsNullable && value == null)
                {
                    var defaultValue = DataTypeUtils.GetDefaultValue(fieldDescription.DataType);

                    // Oracle stores an empty string as NULL, so a single space is written instead
                    // to keep the non-null field filled.
                    if (_applicationContext.ConnectionInfo.IsOracle && defaultValue == "")
                    {
                        defaultValue = " ";
                    }

                    sample.UserFields[key] = defaultValue;
                }
            }
        }
        /// <summary>
        /// Adds the stored analyses that the incoming sample lacks, matching on analysis code without
        /// case, so the sample shows its full stored set. Expects sample.Origin to be set.
        /// </summary>
        public virtual async Task MatchEachOriginalAnalysis(TSmp sample)
        {
            // Stored analyses whose code matches no incoming analysis, ignoring case. The query is
            // lazy and is evaluated again by each use below, all before sample.Analyses is
            // replaced.
            var analysesSync = sample.Origin.Analyses.Where(o => !sample.Analyses.Any(a =>
            ((string)o.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias])?.ToLower() == a.AnalysisCode.ToLower()));

            if (analysesSync.Any())
            {
                var analysisIds = analysesSync.Select(a => (string)a.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias]);
                // Fetches rights only for the missing codes and merges them by set union, so rows
                // that compare equal are not added twice.
                var accesses = await _accessRightLogic.GetSamplesAnalysesAccessRights(new[] { sample.SampleId }, analysisIds);

                var accessArr = accesses.ToArray();

                sample.AccessRightsAndPermissions = sample.AccessRightsAndPermissions.Union(accessArr);
            }

            var analyses = new List<TAnl>();

            foreach (var analysisSync in analysesSync)
            {
                // The new model carries only the stored code; everything else comes from
                // enrichment against the stored analysis.
                var missedAnalysis = new TAnl
                {
                    AnalysisCode = (string)analysisSync.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias]
                };

                // Relies on the rights merged above, since EnrichTotalAnalysisModel looks up this
                // code's rights on the sample.
                await EnrichTotalAnalysisModel(sample, missedAnalysis, analysisSync);

                analyses.Add(missedAnalysis);
            }

            // Union appends the added analyses and drops any that compare equal to existing ones.
            sample.Analyses = sample.Analyses.Union(analyses).ToArray();
        }

        /// <summary>
        /// Fills one analysis from its sample and stored counterpart: price, rights,
        /// specifications, special information form, result origins and pick lists, and the
        /// validity flags for the method reference, analyst and instrument.
        /// checkAnalysisMethodReferencePicklistEntrance switches off only the analysis-level method
        /// reference check.
        /// </summary>
        protected virtual async Task EnrichTotalAnalysisModel(TSmp sample, TAnl analysis, AnalysisSyncModel originAnalysis,
            bool checkAnalysisMethodReferencePicklistEntrance = true)
        {
            analysis.IsNewSample = sample.IsNew;
            analysis.Origin = originAnalysis;

            // Keep only results
            if (analysis.Origin != null)
            {
                // Replaces the origin's result list with only its IsResult entries; this changes
                // the shared origin object, and later matching sees only these entries.
                analysis.Origin.Results = analysis.Origin.Results.Where(r => r.IsResult).ToArray();
            }

            // Runs after Origin is set, so a price already stored on the origin stops the price
            // lookup.
            await FillAnalysisPrice(sample, analysis);

            analysis.SampleId = sample.SampleId;

            // The first rights row with this code, ignoring case; it is null when none exists, and
            // that null is passed on for conversion.
            analysis.AccessRightsAndPermissions = sample.AccessRightsAndPermissions.FirstOrDefault(x => x.AnalysisCode?.ToLower() == analysis.AnalysisCode.ToLower());

            analysis.AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(
                analysis.AccessRightsAndPermissions, true, sample.SkipCheckRoles);

            var analysisSpecs = sample.Specifications
               .Where(x => x.AnalysisCode?.ToLower() == analysis.AnalysisCode.ToLower()).ToArray();

            // Sample-level specifications for this code are appended to any already present;
            // running this again for the same analysis appends them again.
            var specList = analysis.Specifications.ToList();
            specList.AddRange(analysisSpecs);
            analysis.Specifications = specList;

            // The form comes from the first specification, otherwise from the cached form name for
            // the code, otherwise it is null.
            var sampleDesktopSIForm = specList?.FirstOrDefault()?.SIForm ??
                (RichesBag.SpecialInformationFormNames.ContainsKey(analysis.AnalysisCode) ? RichesBag.SpecialInformationFormNames[analysis.AnalysisCode] : null);

            if (!String.IsNullOrEmpty(sampleDesktopSIForm))
            {
                // Only new analyses get SpecialFields, and the whole dictionary is replaced with
                // the single form entry.
                if (analysis.IsNew)
                    analysis.SpecialFields = new Dictionary<string, string>() { { "SINFOFRM", sampleDesktopSIForm } };
            }

            foreach (var result in analysis.Results)
            {
                    result.SampleId = sample.SampleId;
                    result.AnalysisCode = analysis.AnalysisCode;

                    // A result without an analyte on a non-multicomponent analysis is matched to a
                    // stored result by analysis code; its analyte then comes from that stored
                    // result, or from the first specification when none is stored.
                    if (string.IsNullOrEmpty(result.Analyte)
               && analysis.AnalysisType != AnalysisType.MultiComponent)
                    {
                        result.Origin = analysis.Origin?.Results.FirstOrDefault(x =>
                            ((string)x.ResultFields[ResultMapping.Map[ResultField.Acode].QueryAlias])?.ToLower() ==
                            analysis.AnalysisCode.ToLower());

                        if (result.Origin == null)
                        {
                            result.Analyte = analysis.Specifications.FirstOrDefault()?.Analyte;
                        }
                        else
                        {
                            result.Analyte = (string)result.Origin.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias];
                        }
                    }
                    else
                    {
                        // Otherwise the stored result is matched on analyte, ignoring case.
                        result.Origin = analysis.Origin?.Results.FirstOrDefault(x =>
                            ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower() == result.Analyte?.ToLower());
                    }

                    // The specification is matched on analyte ignoring case; a null analyte
                    // matches a specification with a null analyte.
                    result.Specification = analysis.Specifications.FirstOrDefault(x =>
                        x.Analyte?.ToLower() == result.Analyte?.ToLower());

                if (result.AnalysisCode.ToAnalysisType() == AnalysisType.SingleAnalysis)
                {
                    // Pick-list types are queried once per result of a single analysis, with no
                    // caching between results.
                    var rltOrQualType = await _analysisQueries.GetRltOrQualTypeAsync(result.AnalysisCode);

                    // A missing type falls back to an empty model, so each pick list is built from
                    // a null type string.
                    var qualType = rltOrQualType ?? new PickListTypeModel();

                    result.ResultPickList = await PopulatePickList(qualType.Result);
                    result.SecondaryResultPickList = await PopulatePickList(qualType.SecondaryResult);
                    result.QualifierPickList = await PopulatePickList(qualType.Qualifier);
                }

            }

            // The METHOD_REFERENCE list is fetched on every call and serves both the
            // analysis-level and the result-level checks.
            var methodRefPicklist = await _pickListQueries.GetSpecifiedPickListAsync("METHOD_REFERENCE");

            // Privileges are loaded at most once per call and only when a check needs them.
            IEnumerable<PrivilegeModel> currentUserPrivileges = null;

            var hasMethodReference =
                analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.ResultMethod].QueryAlias);

            var methodReference = hasMethodReference ? analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.ResultMethod].QueryAlias]?.ToString() : null;

            // IsMethodRefCorrect is set only when a non-empty method reference is missing from the
            // list; it is then true only if the user holds METHODREFEDIT with Value true.
            // Otherwise it is left unchanged.
            if (checkAnalysisMethodReferencePicklistEntrance &&
                hasMethodReference && !methodRefPicklist.Contains(methodReference) &&
                !string.IsNullOrEmpty(methodReference))
            {
                currentUserPrivileges = await _privilegeLogic.GetPrivilegesForCurrentUser();

                analysis.IsMethodRefCorrect = currentUserPrivileges.Any(x => x.Value && x.Name == Privilege.METHODREFEDIT.ToString());
            }

            foreach (var result in analysis.Results)
            {
                // The same check runs per result on its method field; the stored value is passed
                // to Contains as it is.
                if (result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Method].QueryAlias) &&
                    !methodRefPicklist.Contains(
                        result.ResultFields[ResultMapping.Map[ResultField.Method].QueryAlias]))
                {
                    var resultMethodReference = result.ResultFields[ResultMapping.Map[ResultField.Method].QueryAlias]?.ToString();
                    if (!String.IsNullOrEmpty(resultMethodReference))
                    {
                        // Reuses privileges already loaded by the analysis-level check.
                        currentUserPrivileges ??= await _privilegeLogic.GetPrivilegesForCurrentUser();

                        result.IsMethodRefCorrect = currentUserPrivileges.Any(x => x.Value && x.Name == Privilege.METHODREFEDIT.ToString());
                    }
                }
            }

            var hasAnalyst = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias);

            // An analyst key on the analysis wins even when its value is null; the origin's
            // analyst is used only when the key is absent.
            var analyst = hasAnalyst
                ? analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias]?.ToString()
                : originAnalysis?.AnalysisFields[AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias]?.ToString();

            var hasInstrument = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias);

            // Instrument follows the same rule: the analysis's own key first, then the origin.
            var instrument = hasInstrument
                ? analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias]?.ToString()
                : originAnalysis?.AnalysisFields[AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias]?.ToString();


            // Validates a non-empty analyst against training rules for the method reference for
            // this sample and analysis; Take 1 is enough, since the flag only asks whether any
            // match exists.
            if ((hasMethodReference || hasAnalyst) && !string.IsNullOrEmpty(analyst))
            {
                var analysts = await _analystLogic.GetAsync(new PageRequest<PersonnelTrainingRulesAnalystFilter>
                {
                    Take = 1,
                    Filter = new PersonnelTrainingRulesAnalystFilter
                    {
                        IncludeUsers = new[]
                        {
                            analyst
                        },
                        MethodReference = methodReference
                    }
                },
                    new (string SampleId, string AnalysisCode)[]
                    {
                        (sample.SampleId, analysis.AnalysisCode)
                    });

                analysis.IsAnalystCorrect = analysts.PageItems.Any();
            }

            // The instrument check mirrors the analyst check, with the instrument code in place of
            // the user.
            if ((hasMethodReference || hasInstrument) && !string.IsNullOrEmpty(instrument))
            {
                var instruments = await _instrumentLogic.GetAsync(new PageRequest<PersonnelTrainingRulesInstrumentsFilter>
                {
                    Take = 1,
                    Filter = new PersonnelTrainingRulesInstrumentsFilter
                    {
                        IncludeCodes = new[]
                        {
                            instrument
                        },
                        MethodReference = methodReference
                    }
                },
                    new (string SampleId, string AnalysisCode)[]
                    {
                        (sample.SampleId, analysis.AnalysisCode)
                    });

                analysis.IsInstrumentCorrect = instruments.PageItems.Any();
            }
        }

        /// <summary>
        /// Gives the analysis a price when neither it nor its origin has a non-null one: a matching
        /// price-list entry first, otherwise the analysis base price, and 0 when neither exists.
        /// </summary>
        protected virtual async Task FillAnalysisPrice(TSmp sample, TAnl analysis)
        {
            if (sample == null || analysis == null)
                return;

            // A non-null price on the incoming analysis or on its origin counts as already priced,
            // and nothing is queried.
            if ((analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Price].QueryAlias) &&
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias] != null) ||
                ((analysis.Origin?.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Price].QueryAlias) ?? false)
                    ? analysis.Origin?.AnalysisFields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias]
                    : null) != null)
            {
                return;
            }

            double apriceValue;
            var priceLists = await _pricingQueries.GetPriceListsBySampleAsync(new[] { sample.SampleId });
            // Price lists for the sample are matched on analysis code exactly, with case.
            var priceFromPriceList = priceLists?.FirstOrDefault(price => ((SpecialPriceListModel)price)?.ACode?.Equals(analysis.AnalysisCode) == true);

            if (priceFromPriceList != null)
            {
                // The price-list entry computes its own price, which is used in place of the base
                // price.
                apriceValue = priceFromPriceList.CalcPrice();
            }
            else
            {
                var apriceFromAnalysis = await _analysisQueries.GetBasesByIds(new List<string> { analysis.AnalysisCode });
                apriceValue = apriceFromAnalysis.FirstOrDefault()?.AnalysisAprice ?? 0;
            }

            // The price written is always a double, including the 0 fallback.
            analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias] = apriceValue;
        }

        /// <summary>
        /// Parses the pick-list type string and loads items by name only when the list is not free
        /// input, has a name and the parse produced no items.
        /// </summary>
        private async Task<SpecifiedPickListModel> PopulatePickList(string pickListType)
        {
            var specifiedPickList = PickListConverter.ToSpecifiedPickListModel(pickListType);

            if (!specifiedPickList.FreeInput && !specifiedPickList.Items.Any()
                && !string.IsNullOrEmpty(specifiedPickList.Name))
            {
                specifiedPickList.Items = await _pickListQueries.GetSpecifiedPickListAsync(specifiedPickList.Name);
            }

            return specifiedPickList;
        }

        /// <summary>
        /// Loads stored samples and their analyses with sample-group checks and result
        /// specifications skipped, since specifications are queried separately, then joins them
        /// into sync models keyed by query alias.
        /// </summary>
        private async Task<IEnumerable<SampleSyncModel>> GetOriginSamplesAndAllNestedEntities(IEnumerable<string> sampleIds, IEnumerable<FieldModel> fields)
        {
            var filter = new SampleSyncFilter
            {
                SkipSampleGroupsCheck = true,
                SkipResultSpecifications = true
            };

            var samplesOriginsRaw = await _sampleQueries.GetSampleSyncInfoAsync(sampleIds, filter);
            var analysesOriginRaw = await _analysisQueries.GetAnalysesSyncInfoAsync(sampleIds, filter);

            // Sample fields are read again here, separately from the list fetched by the caller.
            var sampleFields = await _sampleQueries.GetSampleFields(false);

            return Converters.SampleConverter.ToSampleSyncModel(samplesOriginsRaw, analysesOriginRaw, sampleFields, FieldMapType.QueryAlias);
        }
    }
}
