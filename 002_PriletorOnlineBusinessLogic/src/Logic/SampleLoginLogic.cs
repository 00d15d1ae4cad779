/*
 * Serves sample login: it reads and writes pre-login group configurations stored as SIMC XML,
 * lists analyses and locations with their special-information fields and calculations, fills a
 * login model with location defaults, and saves it through the TotalSaveLogic hooks. Reading a
 * group deserializes the XML, expands group analyses into member analyses and containers, and
 * converts each sample to SampleModel; saving goes the other way through ToSimc and XmlSerializer.
 * Location details are built by FillLocations, which runs several queries per location. SaveAsync
 * reserves sample numbers first, because the overridden script hooks read NewSampleId, and
 * afterwards runs manual state transitions for verified samples.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.ProcessScheduler;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Models.SampleModels;
using Priletor.Online.Models.Enums;
using Priletor.Online.SIMC.Models;
using Priletor.Online.SIMC.Models.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Transactions;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Specializes TotalSaveLogic to the login model types and overrides its save hooks. The base
    /// class owns the overall save flow and calls ValidateModel, AddSaveAllScript,
    /// AddSaveSampleScript, AddInsertNewSampleScript, AddSaveAnalysisScript,
    /// AddUpdateAnalysisSpecialFieldsScript and AnalysisStatusTransition from it.
    /// </summary>
    public sealed class SampleLoginLogic : TotalSaveLogic<LoginModel, LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel>, ISampleLoginLogic
    {
        private readonly ISampleLoginQueries _sampleLoginQueries;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly ILocationListQueries _locationQueries;
        private readonly IAttachmentQueries _attachmentQueries;
        private readonly IApplicationContext _applicationContext;
        private readonly IAnalyteQueries _analyteQueries;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly IUserFieldsQueries _userFieldsQueries;
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly ISampleQueries _sampleQueries;
        private readonly IMailLogic _mailLogic;
        private readonly ILastViewedRepository _lastViewedRepository;
        private readonly ISampleLogic _sampleLogic;
        private readonly IFileQueries _fileQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IReplicateQueries _replicateQueries;
        private readonly ICollectionGroupLogic _collectionGroupLogic;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IResultQueries _resultQueries;
        private readonly IPickListQueries _pickListQueries;
        private readonly IBatchLogic _batchLogic;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly IFieldQueries _fieldQueries;
        private readonly ICalculationLogic _calculationLogic;
        private readonly ISampleLoginConfigTemplateLogic _sampleLoginConfigTemplateLogic;
        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        private readonly IQueryExecutor _queryExecutor;
        /// <summary>
        /// Sets each analysis's status into the per-sample bulk script in AddSaveSampleScript; the
        /// same instance is also handed to the base class.
        /// </summary>
        private readonly IStatusTransitionsTotalAnalysisManager<LoginAnalysisModel, LoginResultModel, LoginSpecModel> _analysisStatusTransitionsManager;
        private readonly IPermissionLogic _permissionLogic;
        private readonly IPSScheduleLogic _psScheduleLogic;
        private readonly IReplicateLogic _replicateLogic;
        private readonly ISystemManagerQueries _systemManagerQueries;

        /// <summary>
        /// Caches the add-analyses permission check for this instance. Null means not yet checked;
        /// the first AddSaveSampleScript call fills it and later calls reuse the stored value.
        /// </summary>
        private bool? _hasAddAnalysesPermission = null;

        /// <summary>
        /// Most dependencies go to the base constructor. configurationLogic, pricingLogic,
        /// collectionGroupQueries, labObjCommentsQueries, dateCalculationManager, sampleValidator,
        /// checksumGenerator and enrichSampleLoginManager are used only by the base; the rest are
        /// also kept in fields here.
        /// </summary>
        public SampleLoginLogic(
            ISampleLoginQueries sampleLoginQueries,
            IAnalysisQueries analysisQueries,
            ILocationListQueries locationListQueries,
            IAttachmentQueries attachmentQueries,
            IApplicationContext applicationContext,
            IAnalyteQueries analyteQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            IUserFieldsQueries userFieldsQueries,
            ILastViewedRepository lastViewedRepository,
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
            ISampleLogic sampleLogic,
            ICalculationLogic calculationLogic,
            IConfigurationLogic configurationLogic,
            IAccessRightLogic accessRightLogic,
            IAuditTrailLogic auditTrailLogic,
            IPricingLogic pricingLogic,
            ISampleQueries sampleQueries,
            IMailLogic mailLogic,
            IResultQueries resultQueries,
            ISpecialFieldsQueries specialFieldsQueries,
            IPickListQueries pickListQueries,
            ICollectionGroupQueries collectionGroupQueries,
            ILabObjCommentsQueries labObjCommentsQueries,
            ISystemManagerQueries systemManagerQueries,
            IAuditTrailQueries auditTrailQueries,
            IQueryExecutor queryExecutor,
            IDateCalculationManager<LoginModel, LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel> dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<LoginAnalysisModel, LoginResultModel, LoginSpecModel> analysisStatusTransitionsManager,
            ISampleLoginValidator sampleValidator,
            IChecksumGenerator checksumGenerator,
            IFileQueries fileQueries,
            ICollectionGroupLogic collectionGroupLogic,
            IReplicateQueries replicateQueries,
            IBatchLogic batchLogic,
            IUserProfileRepository userProfileRepository,
            IFieldQueries fieldQueries,
            IEnrichSampleLoginManager enrichSampleLoginManager,
            ISampleLoginConfigTemplateLogic sampleLoginConfigTemplateLogic,
            IPermissionLogic permissionLogic,
            IPSScheduleLogic psScheduleLogic,
            IReplicateLogic replicateLogic) :
            base(
                applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic, accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries,
                analysisQueries, resultQueries, specialFieldsQueries, resultSpecificationQueries, pickListQueries, collectionGroupQueries,
                labObjCommentsQueries, systemManagerQueries, auditTrailQueries, queryExecutor, dateCalculationManager, analysisStatusTransitionsManager, sampleValidator, checksumGenerator, enrichSampleLoginManager
                )
        {
            _sampleLoginQueries = sampleLoginQueries;
            _analysisQueries = analysisQueries;
            _locationQueries = locationListQueries;
            _attachmentQueries = attachmentQueries;
            _applicationContext = applicationContext;
            _analyteQueries = analyteQueries;
            _resultSpecificationQueries = resultSpecificationQueries;
            _userFieldsQueries = userFieldsQueries;
            _specialFieldsQueries = specialFieldsQueries;
            _sampleQueries = sampleQueries;
            _mailLogic = mailLogic;
            _lastViewedRepository = lastViewedRepository;
            _sampleLogic = sampleLogic;
            _fileQueries = fileQueries;
            _auditTrailQueries = auditTrailQueries;
            _collectionGroupLogic = collectionGroupLogic;
            _replicateQueries = replicateQueries;
            _auditTrailLogic = auditTrailLogic;
            _resultQueries = resultQueries;
            _pickListQueries = pickListQueries;
            _batchLogic = batchLogic;
            _userProfileRepository = userProfileRepository;
            _accessRightLogic = accessRightLogic;
            _fieldQueries = fieldQueries;
            _calculationLogic = calculationLogic;
            _sampleLoginConfigTemplateLogic = sampleLoginConfigTemplateLogic;
            _auditTrailLogBoxFactory = auditTrailLogBoxFactory;
            _queryExecutor = queryExecutor;
            _analysisStatusTransitionsManager = analysisStatusTransitionsManager;
            _permissionLogic = permissionLogic;
            _psScheduleLogic = psScheduleLogic;
            _replicateLogic = replicateLogic;
            _systemManagerQueries = systemManagerQueries;
        }

        public async Task<bool> CheckPreloginGroupExists(string preloginGroupName)
        {
            // A group counts as existing only if its stored configuration string is neither null
            // nor empty, so a group saved with no samples (see SavePreLoginGroupConfiguration)
            // reports false.
            return !string.IsNullOrEmpty(await _sampleLoginQueries.GetPreLoginGroupConfiguration(preloginGroupName));
        }

        public async Task<IEnumerable<SampleModel>> GetPreLoginGroupConfiguration(string preloginGroupName)
        {
            var preloginGroupXml = await _sampleLoginQueries.GetPreLoginGroupConfiguration(preloginGroupName);

            // Null rather than an empty list when nothing is stored; DeletePreLoginGroupAsync
            // passes this null back to its caller.
            if (string.IsNullOrEmpty(preloginGroupXml)) return null;

            // The root type of the stored XML is SIMC.Models.SIMC, the same type
            // SavePreLoginGroupConfiguration serializes.
            var xmlSerializer = new XmlSerializer(typeof(SIMC.Models.SIMC));

            using (TextReader reader = new StringReader(preloginGroupXml))
            {
                var preloginGroup = (SIMC.Models.SIMC)xmlSerializer.Deserialize(reader);

                // Each sample is mutated in place: group codes are expanded into member analyses
                // and containers, the group entries removed, dates defaulted and location
                // attachments appended. Only then are the samples converted.
                foreach(var sample in preloginGroup.SampleGroup.Samples)
                {
                    // Collects the items of every AssignedStudyGroups entry that has a non-null
                    // Items array.
                    var StudyGroupCodes = sample.Analyses.Where(x => x is AssignedStudyGroups).Cast<AssignedStudyGroups>().Where(x => x.Items != null).SelectMany(x => x.Items).ToArray();
                    // Picks the assigned analyses whose code ToAnalysisType classifies as a group;
                    // these are replaced by their members below.
                    var AnalysisCodes = sample.Analyses.Where(x => x is AssignedAnalysis).Cast<AssignedAnalysis>().Where(x => x.AnalysisCode.ToAnalysisType() == AnalysisType.Groups).ToArray();

                    // Union plus Distinct means each group code is expanded once per sample even
                    // when it appears both as a study group item and as an assigned group
                    // analysis. For example study group G1 and group analyses G1 and G2 give two
                    // iterations, G1 and G2.
                    foreach (var anCode in StudyGroupCodes.Select(x => x.StudyGroupCode).Union(AnalysisCodes.Select(x => x.AnalysisCode)).Distinct())
                    {
                        // Returns the group's member analyses with their special-information
                        // fields and calculations filled; this is one query per group code per
                        // sample.
                        var analysesResult = await GetAvailableGroupAnalysesList(anCode);
                        var analysisMapping = new FieldMapping<AnalysisField>(AnalysisMapping.DetailsMap, FieldMapType.WebName, AnalysisMapping.Map);
                        // The int, double and bool casts are unboxing casts, so the stored values
                        // must be boxed exactly as those types or an InvalidCastException is
                        // thrown. Invoicable and Reportable are negated into the IsNonInvoiceable
                        // and IsNonReportable flags.
                        var analysesResultObjects = analysesResult.Select(x => new AssignedAnalysis
                        {
                            AnalysisCode = x.AnalysisFields[analysisMapping[AnalysisField.Acode]].ToString(),
                            Dept = x.AnalysisFields[analysisMapping[AnalysisField.Adept]].ToString(),
                            TheComments = new Comment[] { },
                            NumberOfReplicates = (int)x.AnalysisFields[analysisMapping[AnalysisField.Noofreplicates]],
                            Price = (double)x.AnalysisFields[analysisMapping[AnalysisField.Price]],
                            ReplicateMethod = x.AnalysisFields[analysisMapping[AnalysisField.Replicatemethod]].ToString(),
                            SelectReplicateFrom = x.AnalysisFields[analysisMapping[AnalysisField.Repselection]].ToString(),
                            SIForm = x.AnalysisFields[analysisMapping[AnalysisField.Siform]].ToString(),
                            IsNonInvoiceable = !(bool)x.AnalysisFields[AnalysesFields.Invoicable.GetTitle()],
                            IsNonReportable = !(bool)x.AnalysisFields[AnalysesFields.Reportable.GetTitle()],
                            AnlSIForms = x.SpecialInfoFields.Any() ? new SIForm[] { new SIForm
                            {
                                // Only the first special-information field supplies the form name
                                // and number; all of the analysis's fields are placed into that
                                // single SIForm. Without special fields the analysis gets an empty
                                // SIForm array.
                                SIFormName = x.SpecialInfoFields.First().FormName,
                                SIFormNo = x.SpecialInfoFields.First().FormNo,
                                TheSIFields = x.SpecialInfoFields.Select(y => new SIField()
                                    {
                                        FieldNo =  y.FieldNumber,
                                        Label = y.FieldPrompt,
                                        Name =  y.FieldName,
                                        CurrentValue = y.FieldValue,
                                }).ToArray()
                            } } : new SIForm[] { },
                        }).ToList();

                        // Members whose code is already assigned to the sample are dropped, so
                        // explicitly assigned analyses keep their own settings.
                        analysesResultObjects = analysesResultObjects.Where(x => !sample.Analyses.Where(y => y is AssignedAnalysis).Cast<AssignedAnalysis>().Any(y => y.AnalysisCode == x.AnalysisCode)).ToList();

                        if (analysesResultObjects.Any())
                        {
                            var sampleAnalyses = sample.Analyses.ToList();
                            analysesResultObjects = analysesResultObjects.Where(x => !sampleAnalyses.Where(y => y is AssignedAnalysis).Cast<AssignedAnalysis>().Any(y => y.AnalysisCode == x.AnalysisCode)).ToList();
                            // New members go to the end of the sample's analyses; the array is
                            // rebuilt because the SIMC model holds a fixed-size array.
                            sampleAnalyses.AddRange(analysesResultObjects);

                            sample.Analyses = sampleAnalyses.ToArray();
                        }

                        // Members whose code classifies as a bottle container also become
                        // Container entries. The query is deferred, so it is re-evaluated by Any
                        // and again by each later enumeration; an unset price-set flag stays null
                        // through the null-conditional.
                        var availableContainers = analysesResult.Where(x => x.AnalysisFields[analysisMapping[AnalysisField.Acode]].ToString().ToAnalysisType() == AnalysisType.BottleContainer).Select(x => new Container
                        {
                            ContainerCode = x.AnalysisFields[analysisMapping[AnalysisField.Acode]].ToString(),
                            ContainerDescription = x.AnalysisFields[AnalysesFields.Description.GetTitle()].ToString(),
                            ContainerPrice = (double)x.AnalysisFields[analysisMapping[AnalysisField.Price]],
                            XContainerPriceIsSet = x.AnalysisFields[analysisMapping[AnalysisField.Apriceset]]?.ToString()
                        });

                        if (availableContainers.Any())
                        {
                            var sampleAnalyses = sample.Analyses.ToList();

                            // Without a Containers entry one is added with every available
                            // container. Otherwise the existing entry is extended in place with
                            // containers whose code it does not already hold, and a null Items
                            // array is treated as empty.
                            if (!sample.Analyses.Any(x => x is Containers))
                            {
                                sampleAnalyses.Add(new Containers { Items = availableContainers.ToArray() });
                            }
                            else
                            {
                                var containers = sample.Analyses.FirstOrDefault(x => x is Containers) as Containers;
                                var containerAnalyses = containers.Items != null ? containers.Items.ToList() : (new Container[] { }).ToList();

                                availableContainers = availableContainers.Where(x => !containerAnalyses.Any(y => y.ContainerCode == x.ContainerCode));
                                // The Containers object is the same reference held in
                                // sampleAnalyses, so updating its Items here survives the
                                // reassignment of sample.Analyses below.
                                containers.Items = containerAnalyses.Concat(availableContainers).ToArray();
                            }

                            sample.Analyses = sampleAnalyses.ToArray();
                        }
                    }

                    // After expansion the group analyses themselves are removed while every other
                    // entry is kept, including study groups and containers. For example [G1, A1,
                    // Containers] expanded with members M1 and M2 ends as [A1, Containers, M1,
                    // M2].
                    sample.Analyses = sample.Analyses.Where(x => !(x is AssignedAnalysis) || x is AssignedAnalysis && ((AssignedAnalysis)x).AnalysisCode.ToAnalysisType() != AnalysisType.Groups).ToArray();

                    foreach (var analysis in sample.Analyses.Where(x => x != null && x is AssignedAnalysis).Select(x => x as AssignedAnalysis))
                    {
                        // Each of the five analysis dates goes through the Default extension with
                        // ConfigurationConstants.LegacyDefaultDate as its fallback value.
                        analysis.DueDate = analysis.DueDate.Default(ConfigurationConstants.LegacyDefaultDate);
                        analysis.ValDate = analysis.ValDate.Default(ConfigurationConstants.LegacyDefaultDate);
                        analysis.RDueDate = analysis.RDueDate.Default(ConfigurationConstants.LegacyDefaultDate);
                        analysis.ASDate = analysis.ASDate.Default(ConfigurationConstants.LegacyDefaultDate);
                        analysis.AEDate = analysis.AEDate.Default(ConfigurationConstants.LegacyDefaultDate);
                    }

                    var locationCode = sample.LocCode;

                    // Attachments of the sample's location are queried for each sample; the
                    // null-conditional allows a null result. Copy attachments become Spec
                    // associations and all others URL associations, and the serialized attachment
                    // is kept as the original file specification.
                    var attachments = (await _attachmentQueries.GetBasicAttachments("LOCATION", locationCode))?.Select(x => new DocumentObject
                    {
                        ObjectType = x.ObjType,
                        DocumentDescription = x.Description,
                        DocumentNumber = x.ObjNumb,
                        OriginalFileSpecification = x.Serialize(),
                        DocObjectAssociationType = x.AttachmentType == AttachmentType.Copy
                            ? DocumentObjectAssociationType.Spec
                            : DocumentObjectAssociationType.URL,
                        SampleNo = x.ObjId
                    });

                    if (attachments != null && attachments.Any())
                    {
                        // Appending requires sample.DocObjects to be non-null, because ToList is
                        // called on it directly.
                        var docObjects = sample.DocObjects.ToList();
                        docObjects.AddRange(attachments);
                        sample.DocObjects = docObjects.ToArray();
                    }
                }

                // User field descriptions and the full user list are loaded once for all samples
                // and passed to each ToModel call.
                var userFields = await _fieldQueries.GetCurrentUserFieldDescriptions();
                var users = await _userProfileRepository.GetAllAsync();

                // Select is deferred, so ToModel runs each time the caller enumerates the result,
                // not inside this method.
                return preloginGroup.SampleGroup.Samples.Select(s => s.ToModel(userFields, users));
            }
        }

        public async Task<PageResponse<SamplePreLoginGroupHeaderModel>> GetPreLoginGroups(PageRequest<SamplePreLoginGroupHeaderFilter, SamplePreLoginGroupHeaderFields> request)
        {
            // The total is read from the first row's Total value; an empty page, including one
            // skipped past the end, reports zero.
            var headers = (await _sampleLoginQueries.GetPreLoginGroups(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder)).ToArray();

            return new PageResponse<SamplePreLoginGroupHeaderModel>(request)
            {
                TotalCount = headers.Length > 0 ? headers[0].Total : 0,
                PageItems = headers.ToArray()
            };
        }

        public async Task<SampleLoginConfigTemplateModel> GetSampleLoginConfiguration(string templateName, SampleLoginTemplateReferers? referer)
        {
            // The template is returned even when the lookup finds nothing. Only when a referer is
            // given is a last-viewed entry recorded, keyed by the entity title and the referer,
            // for example "<title>-Login".
            var result = await _sampleLoginConfigTemplateLogic.GetTemplateByName(templateName);
            if (referer != null)
            {
                await _lastViewedRepository.LastViewedObjectUpdate(null, templateName, $"{EntityType.SampleLoginTemplate.GetTitle()}-{referer}");
            }
            return result;
        }

        public async Task<IEnumerable<SampleLoginConfigurationModel>> GetUserFieldConfigs()
        {
            var fields = await _fieldQueries.GetCurrentUserFieldDescriptions();
            // Only descriptions flagged IsUserField are returned, each with its field name, title
            // and its data length, type and nullability.
            return fields.Where(x => x.IsUserField).Select(x => new SampleLoginConfigurationModel()
            {
                MappingFieldName = x.FieldName,
                FriendlyFieldName = x.Title,
                UserFieldConfig = new UserFieldConfig
                {
                    DataLength = x.DataLength,
                    DataType = x.DataType,
                    IsNullable = x.IsNullable
                }
            }).ToList();
        }

        public async Task<IEnumerable<SampleLoginTemplateModel>> GetTemplateNames(SampleLoginTemplateFilter filter)
        {
            return await _sampleLoginQueries.GetTemplateNames(filter);
        }

        public async Task SavePreLoginGroupConfiguration(string preloginGroupName, SamplePreLoginGroupHeaderModel header, LoginModel model)
        {
            // The pipeline builds analyte specifications per analysis, result specifications per
            // location, analysis and analyte, special-information form definitions, named mail
            // lists and the container option, then converts to SIMC. model.Samples must be
            // non-null here, since it is enumerated before the null check further down.
            var fields = await _fieldQueries.GetCurrentUserFieldDescriptions();
            var anlSpec = new Dictionary<string, IEnumerable<AnalyteSpecificationModel>>();
            // Distinct is required because Dictionary.Add throws on a duplicate key when two
            // samples share an analysis code. Each code costs one specification query.
            foreach (var analysis in model.Samples.SelectMany(s => s.Analyses).Select(a => a.AnalysisCode).Distinct())
                anlSpec.Add(analysis, await _analyteQueries.GetSpecificationAsync(analysis));

            //create result specifications for each analyte on each analysis on each location
            var resultSpec = new Dictionary<string, Dictionary<string, Dictionary<string, ResultSpecificationModel>>>();
            // Pairs each analysis with the sample's location code read by the Loccode query alias,
            // using "" when the key is missing, then with each analyte of that analysis. For
            // location L1 and analysis A with analytes X and Y this yields (L1, A, X) and (L1, A,
            // Y); Distinct merges samples with identical triples.
            foreach (var l in model.Samples.SelectMany(s => s.Analyses, (s, a) => new { LocationCode =
            s.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Loccode].QueryAlias) ? (string)s.SampleFields[SampleMapping.Map[SampleField.Loccode].QueryAlias] : "", Analysis = a })
                .SelectMany(s => anlSpec[s.Analysis.AnalysisCode], (s, sp) => new
                {
                    s.LocationCode,
                    s.Analysis.AnalysisCode,
                    Analyte = sp.AnlName
                }).Distinct())
            {
                // The location code is null when the field exists with a null value; such triples
                // are skipped, while "" is kept as an ordinary key.
                if (l.LocationCode != null)
                {
                    if (!resultSpec.ContainsKey(l.LocationCode)) resultSpec[l.LocationCode] = new Dictionary<string, Dictionary<string, ResultSpecificationModel>>();
                    if (!resultSpec[l.LocationCode].ContainsKey(l.AnalysisCode)) resultSpec[l.LocationCode][l.AnalysisCode] = new Dictionary<string, ResultSpecificationModel>();
                    // One result-specification query runs per distinct triple; the innermost key
                    // is the analyte name.
                    resultSpec[l.LocationCode][l.AnalysisCode][l.Analyte] = await _resultSpecificationQueries.GetResultSpecificationAsync(l.LocationCode, l.AnalysisCode, l.Analyte);
                }
            }

            // Despite its name, this sequence holds the form name of the first special field of
            // each sample that has any; the next line does the same for analyses.
            var locationCodes = model.Samples.Where(x => x.SpecialFields.Any()).Select(s => s.SpecialFields.FirstOrDefault()?.FormName);
            var analysisCodes = model.Samples.SelectMany(x => x.Analyses).Where(a => a.SpecialFields.Any()).Select(s => s.SpecialFields.FirstOrDefault()?.FormName);

            // Union removes duplicate form names before the definitions are fetched in one call.
            var siFormsDef = await _specialFieldsQueries.GetFullDefinedSpecFields(locationCodes.Union(analysisCodes));

            // Named mail lists are fetched as one page of up to 100000 items with object type
            // NAMED_LIST.
            var mailsPageResponse = await _mailLogic.GetMailsAsync(new PageRequest<MailRequestModel> { Take = 100000, Filter = new MailRequestModel { ObjectType = "NAMED_LIST" } });

            // A missing USE_CONTAINER option or a null boolean value both count as false.
            var useContainers = (await _systemManagerQueries.GetOptionValueAsync("USE_CONTAINER"))?.SYSMGRBVAL ?? false;
            var simcModel = model.ToSimc(_applicationContext.UserName, anlSpec, resultSpec, fields, siFormsDef, mailsPageResponse.PageItems, _applicationContext.ConnectionInfo.TimeZoneInMinutes, useContainers);

            // With no samples the XML stays string.Empty and is still saved, so the group then
            // reads back as null.
            var xml = string.Empty;

            if (model.Samples != null && model.Samples.Any())
            {
                var xmlSerializer = new XmlSerializer(typeof(SIMC.Models.SIMC));
                using (var stream = new StringWriter())
                {
                    // Output is indented and has no XML declaration.
                    XmlWriterSettings setting = new XmlWriterSettings
                    {
                        Indent = true,
                        OmitXmlDeclaration = true
                    };
                    using (var writer = XmlWriter.Create(stream, setting))
                    {
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                        // adding its default xsi and xsd namespace declarations to the root
                        // element.
                        ns.Add(string.Empty, string.Empty);
                        xmlSerializer.Serialize(writer, simcModel, ns);
                        xml = stream.ToString();
                    }
                }
            }

            // Renaming happens before the save so that the save below writes to the row under the
            // new name.
            if (preloginGroupName != header.Name)
            {
                await _sampleLoginQueries.RenamePreLoginGroupAsync(preloginGroupName, header.Name);
            }

            // The header's name, description and category are stored together with the XML.
            await _sampleLoginQueries.SavePreLoginGroupConfiguration(header.Name, xml, header.Description, header.Category);
        }

        public async Task<IEnumerable<SampleModel>> DeletePreLoginGroupAsync(string preloginGroupName)
        {
            // The configuration is read before deletion so it can be returned; it is null when
            // nothing or an empty string was stored.
            var original = await GetPreLoginGroupConfiguration(preloginGroupName);

            await _sampleLoginQueries.DeletePreLoginGroupAsync(preloginGroupName);

            return original;
        }

        public async Task<PageResponse<SampleLoginAnalysisModel>> GetAvailableAnalysesList(PageRequest<AnalysesFilter> request, bool includeCalculations = true)
        {
            // Each row dictionary is wrapped as the AnalysisFields of a model without copying, so
            // later changes to either affect both.
            var analyses = await _analysisQueries.GetAvailableAnalysesList(request);
            var analysesData = analyses.Select(x => new SampleLoginAnalysisModel
            {
                AnalysisFields = x,
                SpecialInfoFields = new List<SpecFieldModel>()
            }).ToList();

            PageResponse<SampleLoginAnalysisModel> result = new PageResponse<SampleLoginAnalysisModel>(request)
            {
                PageItems = analysesData
            };

            // Distinct special-information form names of the page, excluding null and empty names.
            var siFieldValues = analyses.Select(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString())
                .Distinct().Except(new string[] { null, string.Empty }).ToArray();
            {
                // For each form, every analysis using it gets its own special-fields query; First
                // assigns the fields to the first model with that code, which exists because the
                // codes come from the same rows.
                foreach (var siFieldValue in siFieldValues)
                {
                    foreach (var aCode in analyses.Where(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString() == siFieldValue).Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()))
                    {
                        var specFiels = await _specialFieldsQueries.GetSpecFieldsAsync(aCode, "ANALYSIS", siFieldValue);
                        analysesData.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == aCode).SpecialInfoFields = specFiels;
                    }
                }
            }

            // Calculations are attached to the first analysis with the matching code. First throws
            // if the calculation logic returns a code that is not on this page.
            if (includeCalculations)
            {
                foreach (var calculation in await _calculationLogic.GetCalculationsByAnalysisCodesAsync(analyses.Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()).ToArray()))
                {
                    analysesData.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == calculation.AnalysisCode).Calculation = calculation;
                }
            }

            // The Total column is converted from the first row and then removed from every row;
            // because AnalysisFields is the row dictionary itself, the raw rows lose it too.
            if (request.IncludeTotal && analyses.Any())
            {
                result.TotalCount = Convert.ToInt32(analyses.FirstOrDefault()["Total"]);
            
                foreach (var item in result.PageItems)
                {
                    item.AnalysisFields.Remove("Total");
                }
            }

            return result;
        }

        public async Task<IEnumerable<string>> GetMatricesList()
        {
            return await _analysisQueries.GetMatricesList();
        }

        /// <summary>
        /// The list is materialized here so the query result is enumerated only once.
        /// </summary>
        public async Task<IEnumerable<AnalysesGroupModel>> GetAvailableGroupAnalysesList()
        {
            return (await _analysisQueries.GetAvailableGroupAnalysesList()).ToList();
        }

        public async Task<IEnumerable<SampleLoginAnalysisModel>> GetAvailableGroupAnalysesList(string groupAnalysisCode)
        {
            // Unpaged members of one group analysis, enriched the same way as
            // GetAvailableAnalysesList except that calculations are always attached and no Total
            // column is handled.
            var analyses = (await _analysisQueries.GetAvailableGroupAnalysesList(groupAnalysisCode)).ToList();
            var result = analyses.Select(x => new SampleLoginAnalysisModel 
            { 
                AnalysisFields = x,
                SpecialInfoFields = new List<SpecFieldModel>()
            }).ToList();

            var siFieldValues = analyses.Select(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString())
                .Distinct().Except(new string[] { null, string.Empty }).ToArray();
            {
                foreach(var siFieldValue in siFieldValues)
                {
                    foreach (var aCode in analyses.Where(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString() == siFieldValue).Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()))
                    {
                        var specFiels = await _specialFieldsQueries.GetSpecFieldsAsync(aCode, "ANALYSIS", siFieldValue);
                        result.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == aCode).SpecialInfoFields = specFiels;
                    }
                }
            }

            // First throws if a returned calculation's code is not among this group's members.
            foreach (var calculation in await _calculationLogic.GetCalculationsByAnalysisCodesAsync(analyses.Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()).ToArray()))
            {
                result.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == calculation.AnalysisCode).Calculation = calculation;
            }

            return result;
        }

        public async Task<PageResponse<SampleLoginLocationModel>> GetAvailableLocationsList(PageRequest<LocationsFilter> request)
        {
            var items = new List<SampleLoginLocationModel>();

            // Only the code, description and current state columns are requested for the paged
            // location list.
            var rawLocationModels = await _locationQueries.GetAvailableLocationsList(new List<LocationFields>
            {
                LocationFields.Code,
                LocationFields.Description,
                LocationFields.CurrentState,
            }, request);

            foreach (var locationData in rawLocationModels)
            {
                // Fields is a copy of the row, adjusted by Normalize with the connection's time
                // zone offset in minutes.
                var locationModel = new SampleLoginLocationModel
                {
                    LocationCode = locationData[LocationMapping.Map[LocationFields.Code].WebName].ToString(),
                    Fields = locationData.ToDictionary(x => x.Key, y => y.Value).Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                };
                items.Add(locationModel);
            }

            var result = new PageResponse<SampleLoginLocationModel>(request)
            {
                PageItems = items.ToList()
            };

            if (request.IncludeTotal && items.Any())
            {
                // The total comes from the first item's normalized fields and is then removed from
                // every item.
                result.TotalCount = Convert.ToInt32(items.FirstOrDefault().Fields["Total"]);

                foreach (var item in result.PageItems)
                {
                    item.Fields.Remove("Total");
                }
            }

            return result;
        }

        public async Task<IEnumerable<SyncLocationDataModel>> GetAllLocationData(PageRequest<LocationsFilter> request)
        {
            var result = new List<SyncLocationDataModel>();
            // This overload fetches each lookup in bulk once, then filters in memory per location,
            // instead of querying per location as FillLocations does.
            var locationFieldsForGetAllLocationData = GetLocationFieldsForGetAllLocationData();

            var locations = await _locationQueries.GetAvailableLocationsList(locationFieldsForGetAllLocationData, request);

            var userFields = await _userFieldsQueries.GetUserFieldNames();
            var locationSpecFields = await _specialFieldsQueries.GetSpecFieldsAsync("LOCATION");
            var aCodesForLocCodes = await _analysisQueries.GetAnalysisLocations();
            // The Select is deferred, so each location's Where below re-enumerates all location
            // attachments and converts them again.
            var attachments = (await _attachmentQueries.GetBasicAttachments("LOCATION", null)).Select(a => a.ToAttachmentWithUserModel());
            // Group definitions are used below to replace a group code with its member codes.
            var groupAnalysesCodes = await _analysisQueries.GetAvailableGroupAnalysesList();
            foreach (var locationData in locations)
            {
                var locationCode = locationData[LocationMapping.Map[LocationFields.Code].WebName].ToString();

                var normalizedLocationDataItems = new Dictionary<string, object>();

                // User-field columns are moved out of the location row into a separate dictionary.
                // Removing keys is safe here because the Where enumerates userFields, not
                // locationData.
                foreach (var usF in userFields.Where(x => locationData.Keys.Contains(x.FieldName)))
                {
                    var key = usF.FieldName;
                    var value = locationData[key];
                    if (usF.DataType == "datetime" && value != null)
                    {
                        if (value is DateTime || value is DateTime?)
                        {
                            // A datetime earlier than ConfigurationConstants.MinValidDate is
                            // replaced by null; other values pass through unchanged.
                            if ((DateTime)value < ConfigurationConstants.MinValidDate)
                            {
                                value = null;
                            }
                        }
                    }
                    normalizedLocationDataItems.Add(key, value);
                    locationData.Remove(key);
                }

                // Fields receives the columns left after the user fields were removed, and only
                // the user fields are normalized for the time zone.
                var locationModel = new SyncLocationDataModel
                {
                    LocationCode = locationCode,
                    Fields = locationData.ToDictionary(x => x.Key, y => y.Value),
                    UserFields = normalizedLocationDataItems.Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                };

                // Special fields of every location were fetched together; this keeps the ones
                // whose ObjectId is this location code.
                locationModel.SpecFields = locationSpecFields.Where(sf => sf.ObjectId == locationCode).ToList();

                var analysesCodesForLocation = aCodesForLocCodes.Where(al => al.LocationCode == locationCode).Select(al => al.AnalysisCode).ToList();

                locationModel.Analyses = Enumerable.Empty<string>();
                if (analysesCodesForLocation.Any())
                {
                    // Non-group codes are kept and group codes are replaced by their members;
                    // Distinct removes repeats. Codes A1 and G1 with G1 = {A1, A2} give [A1, A2].
                    // A group code missing from the group definitions contributes nothing.
                    var analysesForLocationData = analysesCodesForLocation.SelectMany(c => c.ToAnalysisType() != AnalysisType.Groups ? new[] { c } : groupAnalysesCodes.Where(g => g.ACode == c).SelectMany(x => x.Group))
                        .Distinct()
                        .ToList();

                    locationModel.Analyses = analysesForLocationData;
                }

                locationModel.Attachments = attachments.Where(a => a.ObjId == locationCode);

                result.Add(locationModel);
            }

            return result;
        }

        public async Task<IEnumerable<SampleLoginLocationModel>> GetLocationData(IEnumerable<string> locationCodes, FieldMapType mapDirection = FieldMapType.WebName)
        {
            var result = new List<SampleLoginLocationModel>();
            // Null or empty input returns an empty list without querying.
            if (locationCodes == null || !locationCodes.Any())
                return result;

            // Take equals the number of requested codes so that one page holds them when each code
            // matches one row; mapDirection chooses the key naming used in the rows and again in
            // FillLocations.
            var rawLocationModels = await _locationQueries.GetAvailableLocationsList(new List<LocationFields>
            {
                LocationFields.Repname,
                LocationFields.Repadd1,
                LocationFields.Repadd2,
                LocationFields.Repadd3,
                LocationFields.Repadd4,
                LocationFields.Repadd5,
                LocationFields.Code,
                LocationFields.Description,
                LocationFields.Moddate,
                LocationFields.Moduser,
                LocationFields.Project,
            }, new PageRequest<LocationsFilter>
            {
                Take = locationCodes.Count(),
                IncludeTotal = false,
                Skip = 0,
                Filter = new LocationsFilter
                {
                    IncludeCodes = locationCodes
                },
            }, mapDirection: mapDirection);

            if (rawLocationModels != null && rawLocationModels.Any())
                result = await FillLocations(rawLocationModels, mapDirection: mapDirection);

            return result;
        }

        public async Task<IEnumerable<SampleLoginLocationModel>> GetAllLocationData(string sortField, SortOrder sortOrder, int take = 1000000, int skip = 0)
        {
            // This overload lists every location, sorted by the given field or by description
            // title, and builds full models with useSpec set to true.
            var rawLocationModels = await _locationQueries.GetAvailableLocationsList(new List<LocationFields>
            {
                LocationFields.Repname,
                LocationFields.Repadd1,
                LocationFields.Repadd2,
                LocationFields.Repadd3,
                LocationFields.Repadd4,
                LocationFields.Repadd5,
                LocationFields.Code,
                LocationFields.Description,
                LocationFields.Moddate,
                LocationFields.Moduser,
                LocationFields.Project,
            }, new PageRequest<LocationsFilter>
            {
                Take = take,
                IncludeTotal = false,
                Skip = skip,
                Filter = null,
                SortField = sortField ?? LocationFields.Description.GetTitle(),
                SortOrder = sortOrder
            });

            return await FillLocations(rawLocationModels, true);
        }

        /// <summary>
        /// Builds a full login model for each location: user fields split out, special fields,
        /// analyses as JSON objects in test order with group codes expanded, special-information
        /// fields, attachments and calculations. It runs several queries per location and per
        /// group, and it removes user-field keys from the passed row dictionaries.
        /// </summary>
        private async Task<List<SampleLoginLocationModel>> FillLocations(IEnumerable<IDictionary<string, object>> locations, bool useSpec = false, FieldMapType mapDirection = FieldMapType.WebName, IEnumerable<string> additionalAnalyses = null)
        {
            var userFields = (await _userFieldsQueries.GetUserFieldNames()).ToList();
            var result = new List<SampleLoginLocationModel>();

            // Specifications are fetched once and reused for every location's analysis query.
            var specifications = await _analysisQueries.GetSpecTask();

            foreach (var locationData in locations)
            {
                // The code column's key depends on mapDirection, so rows must have been fetched
                // with the same direction.
                var locationCode = locationData[LocationMapping.Map[LocationFields.Code][mapDirection]].ToString();
                var normalizedLocationDataItems = new Dictionary<string, object>();

                // Same user-field split as in the other GetAllLocationData overload, but with an
                // exact runtime type check; a boxed DateTime? reports DateTime, so the first
                // comparison covers it.
                foreach (var kv in userFields.Where(x => locationData.Keys.Contains(x.FieldName)))
                {
                    var key = kv.FieldName;
                    var value = locationData[key];
                    if (kv.DataType == "datetime" && value != null)
                    {
                        if (value.GetType() == typeof(DateTime) || value.GetType() == typeof(DateTime?))
                        {
                            if ((DateTime)value < ConfigurationConstants.MinValidDate)
                            {
                                value = null;
                            }
                        }
                    }
                    normalizedLocationDataItems.Add(key, value);
                    locationData.Remove(key);
                }

                var locationModel = new SampleLoginLocationModel
                {
                    LocationCode = locationCode,
                    Fields = locationData.ToDictionary(x => x.Key, x => x.Value),
                    UserFields = normalizedLocationDataItems.Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes)
                };


                locationModel.SpecFields = await _specialFieldsQueries.GetSpecFieldsAsync(locationCode, "LOCATION", null);

                var analysesCodesForLocation = (await _analysisQueries.GetAnalysesCodesForLocation(locationCode)).ToList();
                analysesCodesForLocation = analysesCodesForLocation ?? new List<AnalysisByLocationSortingModel>();

                // Extra codes that are not yet present, compared case-insensitively, are appended
                // after the location's own ones. Max throws on an empty list, so at least one
                // location code must exist. With a maximum LTESTNUM of 5, the first added code
                // gets 6 and SGANUM 0 and the next gets 7, since Max is recomputed after each Add.
                if (additionalAnalyses != null && additionalAnalyses.Any())
                {
                    foreach (var acode in additionalAnalyses)
                    {
                        if (!analysesCodesForLocation.Any(x => x.ACODE.Equals(acode, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            var analysis = new AnalysisByLocationSortingModel
                            {
                                ACODE = acode,
                                LTESTNUM = analysesCodesForLocation.Max(x => x.LTESTNUM) + 1,
                                SGANUM = 0
                            };
                            analysesCodesForLocation.Add(analysis);
                        }
                    }
                }

                locationModel.Analyses = Enumerable.Empty<JObject>();

                if (analysesCodesForLocation.Any())
                {
                    var analysesForLocationData = new List<JObject>();
                    var groupCodes = new List<AnalysisByLocationSortingModel>();

                    // Members inherit the group's LTESTNUM and take their SGANUM from the row, so
                    // they sort at the group's position. The group entries stay in the list but
                    // are excluded from the analysis query by the type filter.
                    foreach (var groupAnalysisCode in analysesCodesForLocation.Where(x => x.ACODE.ToAnalysisType() == AnalysisType.Groups).ToList())
                    {
                        groupCodes.AddRange((await _analysisQueries.GetAvailableGroupAnalysesList(groupAnalysisCode.ACODE)).Select(x => new AnalysisByLocationSortingModel { ACODE = x["code"].ToString(), LTESTNUM = groupAnalysisCode.LTESTNUM, SGANUM = (int)x["SGANUM"] }));
                    }

                    analysesCodesForLocation.AddRange(groupCodes);

                    // The analysis query runs only when at least one non-group code exists;
                    // otherwise the location's analyses stay empty.
                    if (analysesCodesForLocation.Any(x => x.ACODE.ToAnalysisType() != AnalysisType.Groups))
                    {
                        // One query fetches all non-group codes of this location, restricted to
                        // the location and, when useSpec is set, to specifications, sorted by
                        // code.
                        var groupAvailableCodes = await _analysisQueries.GetAvailableAnalysesList(new PageRequest<AnalysesFilter>
                        {
                            Take = 10000000,
                            IncludeTotal = false,
                            SortField = AnalysisMapping.Map[AnalysisField.Acode].WebName,
                            SortOrder = SortOrder.Asc,
                            Skip = 0,
                            Filter = new AnalysesFilter
                            {
                                IncludeCodes = analysesCodesForLocation.Where(x => x.ACODE.ToAnalysisType() != AnalysisType.Groups).Select(x => x.ACODE),
                                UseSpecifications = useSpec,
                                LocCode = locationCode,
                            }
                        }, specifications);

                        // Ordering by LTESTNUM and then SGANUM fixes the display order, and the
                        // first occurrence of a code wins. A1 listed directly at 2-0 and through a
                        // group at 1-3 is kept once, tagged 1-3.
                        foreach (var analysis in analysesCodesForLocation.Where(x => x.ACODE.ToAnalysisType() != AnalysisType.Groups).OrderBy(x => x.LTESTNUM).ThenBy(x => x.SGANUM))
                        {
                            if (!analysesForLocationData.Any(x => x["code"].ToString().Equals(analysis.ACODE, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // A code the query does not return is skipped without an error.
                                var analysisForLocation = groupAvailableCodes.FirstOrDefault(x => x["code"].ToString().Equals(analysis.ACODE, StringComparison.InvariantCultureIgnoreCase));

                                if(analysisForLocation != null)
                                {
                                    // The tag has the form "LTESTNUM-SGANUM", for example "3-1";
                                    // JObject.Add throws on an existing key, which the code
                                    // de-duplication above prevents.
                                    analysisForLocation.Add("ltestnum-sganum", string.Format("{0}-{1}", analysis.LTESTNUM, analysis.SGANUM));

                                    // Internal ANALYSISCODE and sortValue columns are stripped
                                    // from the outgoing object.
                                    if (analysisForLocation.ContainsKey("ANALYSISCODE"))
                                        analysisForLocation.Remove("ANALYSISCODE");
                                    if (analysisForLocation.ContainsKey("sortValue"))
                                        analysisForLocation.Remove("sortValue");

                                    analysesForLocationData.Add(analysisForLocation);
                                }
                            }
                        }
                    }

                    var siFieldValues = analysesForLocationData.Select(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString())
                        .Distinct().Except(new string[] { null, string.Empty }).ToArray();
                    {
                        foreach (var siFieldValue in siFieldValues)
                        {
                            foreach (var aCode in analysesForLocationData.Where(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString() == siFieldValue).Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()))
                            {
                                var specFiels = await _specialFieldsQueries.GetSpecFieldsAsync(aCode, "ANALYSIS", siFieldValue);

                                // Special fields are stored as a camelCase array under
                                // "specFields". An empty prompt gives the label
                                // "<FieldName>_<FormNo>", for example PH and 2 give "PH_2".
                                analysesForLocationData.First(x => x[AnalysesFields.Code.GetTitle()]?.ToString() == aCode).Add("specFields", JArray.FromObject(specFiels.Select(x => new
                                {
                                    fieldName = x.FieldName,
                                    formNo = x.FormNo,
                                    formName = x.FormName,
                                    fieldLabel = string.IsNullOrEmpty(x.FieldPrompt) ? $"{x.FieldName}_{x.FormNo}" : x.FieldPrompt,
                                    currentValue = x.FieldValue,
                                    fieldPrompt = x.FieldPrompt,
                                    fieldNo = x.FieldNumber
                                })));
                            }
                        }
                    }

                    // Every analysis gets a "specFields" array, empty when there are none, so
                    // consumers see the same shape for all.
                    foreach (var analysisForLocation in analysesForLocationData)
                    {
                        if (!analysisForLocation.ContainsKey("specFields"))
                            analysisForLocation.Add("specFields", JArray.FromObject(Enumerable.Empty<object>()));
                    }

                    locationModel.Analyses = analysesForLocationData;
                }

                locationModel.Attachments = (await _attachmentQueries.GetBasicAttachments("LOCATION", locationCode)).Select(a => a.ToAttachmentWithUserModel());
                // Calculations are fetched for the final analysis codes; with no analyses an empty
                // code array is passed.
                locationModel.Calculations = await _calculationLogic.GetCalculationsByAnalysisCodesAsync(locationModel.Analyses.Select(a => a[AnalysesFields.Code.GetTitle()]?.ToString()).ToArray());

                result.Add(locationModel);
            }

            return result;
        }

        public async Task<IEnumerable<SampleLoginOutputModel>> GetSampleData(IEnumerable<string> ids)
        {
            IEnumerable<SampleLoginOutputModel> result = new List<SampleLoginOutputModel>();

            if (ids == null || !ids.Any())
                return result;

            // Each returned sample is then enriched with its analyses, permissions, attachments
            // and mail list, using four queries per sample.
            result = await _sampleQueries.GetSamplesAsync(ids);

            if (result != null && result.Any())
            {
                var intExt = result.ToArray();

                // One request is shared by every sample: the first 1000 attachments, sorted by
                // attachment type descending, with totals.
                var request = new PageRequest<AttachmentFilter, AttachmentSortFields>
                {
                    SortOrder = SortOrder.Desc,
                    SortField = AttachmentSortFields.AttachmentType,
                    Filter = null,
                    IncludeTotal = true,
                    Skip = 0,
                    Take = 1000,
                };

                foreach (var res in intExt)
                {
                    //analysis
                    res.Analyses = await _analysisQueries.GetAnalysisForSampnoAsync(res.SampNo);

                    //access
                    var access = await _accessRightLogic.GetSamplePermissionsAsync(res.SampNo);
                    res.AccessEdit = access.AccessEdit;
                    res.AccessRead = access.AccessRead;

                    //attachments
                    var queryUserAttachments = await _attachmentQueries.GetPageAsync(res.SampNo, EntityType.Sample, request.Skip, request.Take,
                        request.IncludeTotal, request.Filter, request.SortField.GetValueOrDefault(), request.SortOrder);
                    // The total is taken from the first attachment row or zero; PageItems is a
                    // deferred Select over the query result.
                    res.Attachments = new PageResponse<AttachmentWithUserModel>(request)
                    {
                        TotalCount = queryUserAttachments.FirstOrDefault()?.Total ?? 0,
                        PageItems = queryUserAttachments.Select(a => a.ToAttachmentWithUserModel())
                    };

                    //mails
                    res.MailList = await _mailLogic.GetAsync(res.SampNo, "SAMPLE");
                }
            }

            return result;
        }

        public async Task<DocReportSettingsModel> GetDocReportSettings(string reportName, CrystalReportTypes reportType)
        {
            var docReportSettingsXml = await _sampleLoginQueries.GetDocReportSettingXmlAsync(reportName, reportType);

            // A null setting XML gives null; otherwise it is deserialized as
            // DocReportSettingsModel.
            if (docReportSettingsXml == null)
            {
                return null;
            }

            var xmlSerializerReportSettings = new XmlSerializer(typeof(DocReportSettingsModel));

            DocReportSettingsModel res;
            using (TextReader reader = new StringReader(docReportSettingsXml))
            {
                res = (DocReportSettingsModel)xmlSerializerReportSettings.Deserialize(reader);
            }

            return res;
        }

        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByLocationsAsync(IEnumerable<string> sampleIds)
        {
            // This and the next two methods pass the grouping straight through to the query layer.
            return await _sampleLoginQueries.GetSampleNumbersGroupedByLocationsAsync(sampleIds);
        }

        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesDepartmentsAsync(IEnumerable<string> sampleIds)
        {
            return await _sampleLoginQueries.GetSampleNumbersGroupedByAnalysesDepartmentsAsync(sampleIds);
        }

        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesCodesAsync(IEnumerable<string> sampleIds)
        {
            return await _sampleLoginQueries.GetSampleNumbersGroupedByAnalysesCodesAsync(sampleIds);
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetSampleModDates(IEnumerable<string> sampleIds)
        {
            // Each raw key is resolved through the mapping's indexers twice, between query alias
            // and web name, before the row is normalized for the time zone; the Select is
            // deferred.
            var mapping = new FieldMapping<SampleField>(FieldMapType.QueryAlias, FieldMapType.WebName, SampleMapping.Map);
            return (await _sampleLoginQueries.GetSampleModDates(sampleIds))
                .Select(item => item.ToDictionary(x => mapping[mapping[x.Key]], x => x.Value).Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes));
        }

        public async Task<IDictionary<string, IEnumerable<SampleLoginAnalysisModel>>> GetAvailableGroupAnalysesDictionaryTask(IEnumerable<string> groupAnalysisCodes)
        {
            var resultDictionary = new Dictionary<string, IEnumerable<SampleLoginAnalysisModel>>();
            // One query returns members for all requested group codes; each key is then enriched
            // the same way as GetAvailableGroupAnalysesList, with per-analysis special-field
            // queries.
            var analyses = await _analysisQueries.GetAvailableGroupAnalyseDictionariesTask(groupAnalysisCodes);
            foreach (var analysesKey in analyses.Keys)
            {
                var result = analyses[analysesKey].Select(x => new SampleLoginAnalysisModel
                {
                    AnalysisFields = x,
                    SpecialInfoFields = new List<SpecFieldModel>()
                }).ToList();

                var siFieldValues = analyses[analysesKey].Select(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString())
                .Distinct().Except(new string[] { null, string.Empty }).ToArray();
                {
                    foreach (var siFieldValue in siFieldValues)
                    {
                        foreach (var aCode in analyses[analysesKey].Where(x => x[AnalysesFields.SpecialInformationForm.GetTitle()]?.ToString() == siFieldValue).Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()))
                        {
                            var specFiels = await _specialFieldsQueries.GetSpecFieldsAsync(aCode, "ANALYSIS", siFieldValue);
                            result.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == aCode).SpecialInfoFields = specFiels;
                        }
                    }
                }

                foreach (var calculation in await _calculationLogic.GetCalculationsByAnalysisCodesAsync(analyses[analysesKey].Select(x => x[AnalysesFields.Code.GetTitle()]?.ToString()).ToArray()))
                {
                    result.First(x => x.AnalysisFields[AnalysesFields.Code.GetTitle()]?.ToString() == calculation.AnalysisCode).Calculation = calculation;
                }

                resultDictionary.Add(analysesKey, result);
            }

            return resultDictionary;
        }

        public async Task<LoginModel> FillModelAsync(LoginModel model, IEnumerable<Tuple<string, IEnumerable<LoginAnalysisModel>>> analysis)
        {
            // Null input returns null. Samples whose location is not found are dropped from the
            // returned model, which is the same instance as the input.
            if (model == null)
                return null;

            var locationCodes = model.Samples.Select(s => s.LocationCode);
            var resultModels = new List<LoginSampleModel>();
            // One location query covers all samples; it returns full models, including analyses,
            // via FillLocations.
            var locationsData = await GetLocationData(locationCodes, mapDirection: FieldMapType.WebName);

            foreach (var sample in model.Samples)
            {
                // Codes starting with "#" are expanded through the group query into member
                // analyses and then removed themselves; the result is null when the sample has no
                // analyses.
                var samplesAnalyses = sample.Analyses?.Where(x => x.AnalysisCode.StartsWith("#"))?.ToArray();
                if (samplesAnalyses != null && samplesAnalyses.Any()) // pack/calculation
                {
                    var sampleAnalyses = sample.Analyses.Where(x => !x.AnalysisCode.StartsWith("#")).ToList();

                    // analysis from pack/calculation
                    foreach (var packedAnalysis in samplesAnalyses)
                    {
                        var packedAnalysises = await _analysisQueries.GetAvailableGroupAnalysesList(packedAnalysis.AnalysisCode);
                        if (packedAnalysises != null && packedAnalysises.Any())
                        {
                            foreach (var analysisObject in packedAnalysises)
                            {
                                // Duplicates are detected by exact, case-sensitive comparison,
                                // unlike the case-insensitive matching used elsewhere; members
                                // added by one expanded code also block repeats from later ones.
                                if (!sampleAnalyses.Any(x => x.AnalysisCode.Equals(analysisObject["code"].ToString())))
                                {
                                    var loginAnalysisModel = new LoginAnalysisModel
                                    {
                                        AnalysisCode = analysisObject["code"].ToString(),
                                        AnalysisFields = new Dictionary<string, object>()
                                    };

                                    // Only the listed JSON properties are copied, converted to
                                    // strings, under the analysis field keys the save code reads.
                                    if (analysisObject.ContainsKey("department"))
                                        loginAnalysisModel.AnalysisFields.Add("analysisDepartment", analysisObject["department"].Value<string>());
                                    if (analysisObject.ContainsKey("methodReference"))
                                        loginAnalysisModel.AnalysisFields.Add("analysis_aref", analysisObject["methodReference"].Value<string>());
                                    if (analysisObject.ContainsKey("price"))
                                        loginAnalysisModel.AnalysisFields.Add("analysis_aprice", analysisObject["price"].Value<string>());
                                    if (analysisObject.ContainsKey("replicatesMethod"))
                                        loginAnalysisModel.AnalysisFields.Add("analysis_replicatemethod", analysisObject["replicatesMethod"].Value<string>());
                                    if (analysisObject.ContainsKey("replicatesNumber"))
                                        loginAnalysisModel.AnalysisFields.Add("analysis_noofrepilcates", analysisObject["replicatesNumber"].Value<string>());

                                    sampleAnalyses.Add(loginAnalysisModel);
                                }
                            }
                        }
                    }

                    sample.Analyses = sampleAnalyses.ToArray();
                }

                // Matching is case-insensitive; without a match the sample is never added to
                // resultModels and so is dropped.
                var locationData = locationsData.FirstOrDefault(x => x.LocationCode.Equals(sample.LocationCode, StringComparison.InvariantCultureIgnoreCase));
                if (locationData != null)
                {
                    // With SkipDefaultAnalyses set, only attachments, special fields and field
                    // defaults are merged, and the caller-supplied analyses are ignored.
                    if (sample.SkipDefaultAnalyses)
                    {
                        FillWithMerge(locationData, sample);
                    }
                    else
                    {
                        FillWithMerge(locationData, sample, analysis);
                    }

                    if (sample != null)
                    {
                        // A missing department becomes the first schedule department, queried
                        // again for each such sample.
                        sample.Department = sample.Department ?? (await _psScheduleLogic.GetPSScheduleDepartments(new PSDeparmentsFilterModel())).FirstOrDefault();
                        // An empty status becomes the text of SampleStatus.NotReady's hash code;
                        // SampleId is set to "0" for every filled sample.
                        sample.InitialStatus = string.IsNullOrEmpty(sample.InitialStatus) ? Online.Enums.SampleStatus.NotReady.GetHashCode().ToString() : sample.InitialStatus;
                        sample.SampleId = "0";

                        // Create and collected dates default to the current UTC time only when
                        // their keys are absent; a present key, even with a null value, is kept.
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.CreateDate].QueryAlias))
                            sample.SampleFields[SampleMapping.Map[SampleField.CreateDate].QueryAlias] = DateTime.UtcNow;
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Collected].QueryAlias))
                            sample.SampleFields[SampleMapping.Map[SampleField.Collected].QueryAlias] = DateTime.UtcNow;
                        resultModels.Add(sample);
                    }
                }
            }

            model.Samples = resultModels.ToArray();

            return model;
        }
        private void FillWithMerge(SampleLoginLocationModel locationModel, LoginSampleModel sample, IEnumerable<Tuple<string, IEnumerable<LoginAnalysisModel>>> analysis = null)
        {
            if (locationModel == null || sample == null)
            {
                sample = null;
                return;
            }

            // Location attachments are added as edit models; Union skips items equal under the
            // type's equality, as it does for the special fields below.
            var attachments = locationModel.Attachments.Select(x => new EditAttachmentModel
            {
                Id = x.ObjId,
                Type = x.ObjType,
                Description = x.Description,
                AttachmentSourceType = x.SourceType
            });

            sample.AttachmentsAdded = sample.AttachmentsAdded.Union(attachments);
            sample.SpecialFields = sample.SpecialFields.Union(locationModel.SpecFields);

            // Caller analyses are looked up by exact location code. They are not copied, so
            // samples with the same location share these objects and each sample's field values
            // are written into them.
            var analysesToAdd = analysis?.FirstOrDefault(a => a.Item1.Equals(sample.LocationCode))?.Item2.ToArray() ?? Enumerable.Empty<LoginAnalysisModel>();
            foreach (var analysisToAdd in analysesToAdd)
            {
                var locAn = sample.Analyses.FirstOrDefault(x => x.AnalysisCode.Equals(analysisToAdd.AnalysisCode, StringComparison.InvariantCultureIgnoreCase));
                // Field values from the sample's own analysis with the same code, matched
                // case-insensitively, overwrite the caller analysis's values, so sample input
                // wins.
                if (locAn != null && locAn.AnalysisFields != null && locAn.AnalysisFields.Any())
                {
                    foreach (var kv in locAn.AnalysisFields)
                    {
                        analysisToAdd.AnalysisFields[kv.Key] = kv.Value;
                    }
                }
            }

            // Sample analyses that share a code with a caller analysis are replaced by it. For
            // sample [A1, B2] and caller [A1, C3] the result is [B2, A1, C3], where A1 carries the
            // sample's A1 fields.
            var unionAnalyses = sample.Analyses.Where(an => !analysesToAdd.Any(analysisLoc => analysisLoc.AnalysisCode.Equals(an.AnalysisCode)));
            sample.Analyses = unionAnalyses.Union(analysesToAdd).ToArray();

            foreach (var key in locationModel.Fields.Keys)
            {
                // A location value fills a sample field only when the sample lacks the key or its
                // value is null or empty text; location "Lake" replaces "" but not "River". The
                // same rule applies to user fields below.
                sample.SampleFields[key] = sample.SampleFields.ContainsKey(key) && !string.IsNullOrEmpty(sample.SampleFields[key]?.ToString())
                    ? sample.SampleFields[key]
                    : locationModel.Fields[key];
            }
            foreach (var key in locationModel.UserFields.Keys)
            {
                sample.UserFields[key] = sample.UserFields.ContainsKey(key) && !string.IsNullOrEmpty(sample.UserFields[key]?.ToString())
                    ? sample.UserFields[key]
                    : locationModel.UserFields[key];
            }
        }

        /// <summary>
        /// The same list as the one used in GetAllLocationData.
        /// </summary>
        private IEnumerable<LocationFields> GetLocationFieldsForGetAllLocationData()
        {
            // These columns also match the literal lists in GetLocationData and in the other
            // GetAllLocationData overload.
            return new List<LocationFields>
                    {
                        LocationFields.Repname,
                        LocationFields.Repadd1,
                        LocationFields.Repadd2,
                        LocationFields.Repadd3,
                        LocationFields.Repadd4,
                        LocationFields.Repadd5,
                        LocationFields.Code,
                        LocationFields.Description,
                        LocationFields.Moddate,
                        LocationFields.Moduser,
                        LocationFields.Project,
                    };
        }

        public override async Task<LoginModel> SaveAsync(LoginModel model, bool performStateTransition = true)
        {
            // Numbers are reserved in their own scope, which completes before the base save, so
            // the reservation is committed even if the later save fails. Oracle uses Serializable
            // isolation and other databases ReadCommitted.
            using (TransactionScope scope = GetTransactionScope(_applicationContext.ConnectionInfo.IsOracle ? System.Transactions.IsolationLevel.Serializable : System.Transactions.IsolationLevel.ReadCommitted))
            {
                await ReserveNewSampleIds(model);
                scope.Complete();
            }

            // The base save drives the overridden script hooks below, which rely on NewSampleId
            // being set for new samples.
            var result = await base.SaveAsync(model, performStateTransition);

            // after all samples are saved to the database
            // state transition for all verified samples must happen.
            if (performStateTransition)
            {
                // For each verified sample whose current state field is SAMP_READY_TO_COLLECT,
                // SAMP_NOT_COLLECTED or SAMP_COLLECTED, a manual transition to that state runs;
                // SAMPNO is SampleId, which AddInsertNewSampleScript set to the reserved number.
                foreach (var sample in model.Samples)
                {
                    if (sample.PassedVerification)
                    {
                        var keys = new Dictionary<string, object>
                        {
                            { "SAMPNO", sample.SampleId }
                        };

                        // The map is checked for CurrentState before its query alias is looked up.
                        if (sample.SampleFields != null && SampleMapping.Map.ContainsKey(SampleField.CurrentState))
                        {
                            if (sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.CurrentState].QueryAlias) &&
                                new[] { "SAMP_READY_TO_COLLECT", "SAMP_NOT_COLLECTED", "SAMP_COLLECTED" }
                                .Contains(sample.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias]
                                ?.ToString()))
                            {
                                // Any exception from the transition is discarded, so the remaining
                                // samples are still processed and the saved result is still
                                // returned.
                                try
                                {
                                    CalroTec.StateManager.PerformManualTransition(_applicationContext.ConnectionInfo.RawConnectionString,
                                                                                    _applicationContext.ConnectionInfo.IsOracle,
                                                                                    "Sample",
                                                                                    keys,
                                                                                    null,
                                                                                    sample.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias].ToString(),
                                                                                    _applicationContext.UserId.Value,
                                                                                    _applicationContext.Hsec,
                                                                                    _applicationContext.ConnectionInfo.ChecksumVersion,
                                                                                    _applicationContext.ConnectionInfo.TimeZoneInMinutes,
                                                                                    string.Empty);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected override void ValidateModel(LoginModel model)
        {
            // A collection group without an Id is new, and a new group whose name already exists
            // adds a field error before the base validation runs.
            if (model?.CollectionGroup?.Id == null
                && _collectionGroupLogic.CheckCollectionNameExists(model?.CollectionGroup?.CollectionGroupName))
            {
                // LINQ Append returns a new sequence, so it has to be assigned back to Errors.
                model.Errors = model.Errors.Append(new FieldValidationModel<CollectionGroupFields>(
                   EntityType.CollectionGroup,
                   CollectionGroupFields.Name,
                   "Collection group name already exist.",
                   model?.CollectionGroup?.CollectionGroupName));
            }

            base.ValidateModel(model);
        }

        protected override async Task<IEnumerable<LoginResultModel>> AddSaveAllScript(QBulk qBulk, LoginModel model)
        {
            // A new collection group is created and awaited here, before the base scripts run, so
            // every sample can receive its Id.
            if (model.CollectionGroup != null)
            {
                if (model.CollectionGroup.Id == null)
                {
                    var createdColl = await _collectionGroupLogic.CreateAsync(model.CollectionGroup);

                    model.CollectionGroup.Id = createdColl.Id;
                }

                foreach (var sample in model.Samples)
                {
                    sample.CollectionGroupId = model.CollectionGroup.Id;
                }
            }

            // Samples in a collection group get Sstatus "B" and initial status
            // SAMP_READY_TO_COLLECT; FillDefaultPSFields later turns that status into Oktocollect
            // 1 and a collection due date of now.
            foreach (var sample in model.Samples)
            {
                if (sample.CollectionGroupId != null)
                {
                    sample.SampleFields[SampleMapping.Map[SampleField.Sstatus].QueryAlias] = "B";
                    sample.InitialStatus = "SAMP_READY_TO_COLLECT";
                }
            }

            // A requested log batch is created first and its group id is given to the model and to
            // every sample; a null result aborts the save with a LogicValidationException.
            if (model.LogBatchToCreateModel != null)
            {
                var createdBatch = await _batchLogic.CreateAsync(model.LogBatchToCreateModel);
                if (createdBatch == null)
                {
                    throw new Exceptions.LogicValidationException("Log batch parameters are not valid.");
                }
                model.PromptsReduced = createdBatch.PromptsReduced;
                model.LogBatchToCreateModel.GroupId = createdBatch.GroupId;

                foreach (var sample in model.Samples)
                {
                    sample.LogBatchGroupId = createdBatch.GroupId;
                }
            }
            else
            {
                // Without a new batch, only the first sample's batch group id decides whether the
                // batch update script joins the bulk.
                var logBatchGroupId = model.Samples?.FirstOrDefault()?.LogBatchGroupId;
                if (!string.IsNullOrEmpty(logBatchGroupId))
                {
                    await _batchLogic.ApplyUpdateScryptAsync(logBatchGroupId, qBulk);
                }
            }

            // Batch files are stored under the batch group id; with no batch model both arguments
            // are null and nothing is saved.
            await SaveAddedAttachments(model?.LogBatchToCreateModel?.FilesToSave, model.LogBatchToCreateModel?.GroupId);

            return await base.AddSaveAllScript(qBulk, model);
        }

        protected override async Task<IEnumerable<LoginResultModel>> AddSaveSampleScript(QBulk qBulk, LoginSampleModel sample, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            // Only verified samples are written. Each gets its own bulk built from its analysis
            // statuses and the base sample script and executed immediately, instead of joining the
            // qBulk argument; unverified samples return no results.
            IEnumerable<LoginResultModel> updatedResults = new List<LoginResultModel>();

            if (_hasAddAnalysesPermission == null)
            {
                // UserId must have a value, because .Value throws otherwise.
                var hasPermission = await _permissionLogic.CheckPermissionsAsync(new[] { UserInterfaceItems.AddAnalyses.GetTitle() }, _applicationContext.UserId.Value, AccessType.Enabled);
                _hasAddAnalysesPermission = hasPermission;
            }

            if (sample.PassedVerification)
            {
                var qBulkSample = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                // The audit log entry for the sample is built from the sample's audit trail
                // configuration.
                var atLogSample = auditTrailLogBox.Add(Converters.AuditTrailConverter.ToFullAnalysisConfiguration(sample.AuditTrailConfigurationModel), true);

                // The analysis sample id must be set before SetAnalysisStatus runs, because the
                // status scripts are keyed on it: the reserved number of a new sample, else its own.
                foreach (var analysis in sample.Analyses)
                {
                    analysis.SampleId = sample.IsNew ? sample.NewSampleId : sample.SampleId;
                    _analysisStatusTransitionsManager.SetAnalysisStatus(qBulkSample, analysis, atLogSample);
                }

                updatedResults = await base.AddSaveSampleScript(qBulkSample, sample, dateTimeNow, auditTrailLogBox, reason);
                // Each verified sample is executed separately, one bulk per sample, in the order
                // the base save supplies them.
                await _queryExecutor.ExecuteAsync(qBulkSample);
            }

            return updatedResults;
        }

        protected override async Task AddInsertNewSampleScript(QBulk qBulk, LoginSampleModel sample, IAuditTrailLog atLogSample)
        {
            // The reserved number becomes the sample id and its Sampno field. This has to happen
            // before attachments and mail lists, whose object ids are built from SampleId.
            sample.SampleId = sample.NewSampleId;
            sample.SampleFields[SampleMapping.Map[SampleField.Sampno].QueryAlias] = sample.SampleId;
            // Sstatus defaults to "B" only when the key is absent, so a value set earlier, as for
            // collection groups, is kept.
            if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Sstatus].QueryAlias))
                sample.SampleFields[SampleMapping.Map[SampleField.Sstatus].QueryAlias] = "B";

            // Attachments are saved by awaited calls right away, outside the bulk script.
            await SaveAttachmentsOfSample(sample);

            _mailLogic.ApplyMailListInsertScript(qBulk, sample.SampleId, EntityType.Sample.GetTitle(), new MailListsDiffModel
            {
                Added = sample.MaillistRef
            }, sample.NamedMailList, atLogSample, "Report recipient added");

            // Scheduling defaults must be filled before the insert script copies the sample
            // fields.
            FillDefaultPSFields(sample);

            _sampleLogic.ApplyInsertScript(qBulk, qBulk.DynamicParameters, sample, atLogSample, _applicationContext.ConnectionInfo.IsOracle);
        }

        protected override IEnumerable<LoginResultModel> AddSaveAnalysisScript(QBulk qBulk, LoginSampleModel sample, LoginAnalysisModel analysis, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            // For new samples the analysis and each of its results take the reserved number, since
            // SampleId was only set to it in the insert hook.
            if (sample.IsNew)
            {
                analysis.SampleId = sample.NewSampleId;
                foreach (var result in analysis.Results)
                    result.SampleId = sample.NewSampleId;
            }

            // The replicate script is added before the base analysis script, using the sample's
            // location code.
            _replicateLogic.AddReplicatesSaveScript(qBulk, analysis, sample.LocationCode);
            return base.AddSaveAnalysisScript(qBulk, sample, analysis, dateTimeNow, auditTrailLogBox, reason);
        }

        protected override void AddUpdateAnalysisSpecialFieldsScript(QBulk qBulk, LoginAnalysisModel analysis, bool isNewAnalysis, IAuditTrailLog atLogAnalysis)
        {
            // Special fields are inserted only for new analyses, keyed
            // "<SampleId>_|_<AnalysisCode>" under SAMP_ANALYSIS; sample S1 with analysis PH gives
            // "S1_|_PH". Existing analyses' special fields are left unchanged.
            if (isNewAnalysis && analysis.SpecialFields != null && analysis.SpecialFields.Any())
            {
                _specialFieldsQueries.ApplyInsertScript(qBulk, qBulk.DynamicParameters, $"{analysis.SampleId}_|_{analysis.AnalysisCode}", "SAMP_ANALYSIS", analysis.SpecialFields);
            }
        }
        /// <summary>
        /// Empty on purpose for this flow: analysis statuses are already set by SetAnalysisStatus
        /// in AddSaveSampleScript, so the base per-analysis transition adds nothing.
        /// </summary>
        protected override void AnalysisStatusTransition(QBulk qBulk, LoginAnalysisModel analysis, IAuditTrailLog auditTrailLog)
        {
        }

        private async Task SaveAttachmentsOfSample(LoginSampleModel sample)
        {
            // Sample files are stored under the sample id and each analysis's files under
            // "<SampleId>_|_<AnalysisCode>", the same key the special fields use.
            await SaveAddedAttachments(sample.FilesToSave, sample.SampleId);

            foreach (var analysis in sample.Analyses)
            {
                await SaveAddedAttachments(analysis.FilesToSave, $"{sample.SampleId}_|_{analysis.AnalysisCode}");
            }
        }

        private async Task SaveAddedAttachments(List<FileDataModel> files, string objid)
        {
            // Nothing is saved for null or empty lists or an empty object id. Each file's ObjId is
            // set in place before it is stored with one awaited call.
            if (files != null && files.Any() && !string.IsNullOrEmpty(objid))
            {
                foreach (var addedAttachment in files.ToArray())
                {
                    addedAttachment.ObjId = objid;
                    await _fileQueries.AddFileQueryAsync(addedAttachment);
                }
            }
        }

        /// <summary>
        /// This fills the scheduling columns that a new sample row needs. Values the caller already
        /// supplied for priority and registration date are kept. The remaining columns are always
        /// overwritten.
        /// </summary>
        private void FillDefaultPSFields(LoginSampleModel model)
        {
            // Priority falls back to the create options only when the sample has no priority key.
            if (!model.SampleFields.ContainsKey(SampleMapping.Map[SampleField.SPriority].QueryAlias))
            {
                model.SampleFields[SampleMapping.Map[SampleField.SPriority].QueryAlias] = model.PsSheduleCreateOptions.LoginPriority;
            }
            var department = model?.Department;
            if (string.IsNullOrEmpty(department))
            {
                // Department order: the sample's Department; otherwise the options' login
                // department, replaced by a non-blank value from the configured field. A column
                // name found in SampleMapping is read from the sample fields, any other from the
                // user fields, for example "DEPT1" gives "suserflds_dept1".
                department = model.PsSheduleCreateOptions.LoginDepartment;
                if (!string.IsNullOrEmpty(model.PsSheduleCreateOptions.ElimsLoginDepartmentField))
                {
                    var departmentField = SampleMapping.Map.FirstOrDefault(x => x.Value.ColumnName.Equals(model.PsSheduleCreateOptions.ElimsLoginDepartmentField, StringComparison.InvariantCultureIgnoreCase));
                    // FirstOrDefault on a dictionary returns a default pair whose Value is null
                    // when no column matches, which selects the user-field branch.
                    var fieldDepartment = departmentField.Value != null
                        ? DictionaryExt.TryGetValue<string>(model.SampleFields, SampleMapping.Map[departmentField.Key].QueryAlias)
                        : DictionaryExt.TryGetValue<string>(model.UserFields, "suserflds_" + model.PsSheduleCreateOptions.ElimsLoginDepartmentField.ToLower());

                    if (!string.IsNullOrWhiteSpace(fieldDepartment))
                    {
                        department = fieldDepartment;
                    }
                }
            }

            // If no department is resolved, put ALL into the department field. We need
            // to always set the value in the department field since this column has a default
            // value PROMPT which we do not want it to keep.
            if (string.IsNullOrEmpty(department) || department.ToUpper() == "PROMPT")
            {
                department = "ALL";
            }

            // Longer departments are cut to their first 24 characters.
            if (!string.IsNullOrEmpty(department) && department.Length > 24)
            {
                department = department.Substring(0, 24);
            }

            model.SampleFields[SampleMapping.Map[SampleField.Department].QueryAlias] = department;

            // An empty status falls back to the options' login initial status, and the result is
            // always written to the initial state field.
            var initialStatus = model?.InitialStatus;
            if (string.IsNullOrEmpty(initialStatus))
            {
                initialStatus = model.PsSheduleCreateOptions.LoginInitialStatus;
            }

            model.SampleFields[SampleMapping.Map[SampleField.InitialState].QueryAlias] = initialStatus;

            if (!model.SampleFields.ContainsKey(SampleMapping.Map[SampleField.CreateDate].QueryAlias))
            {
                model.SampleFields[SampleMapping.Map[SampleField.CreateDate].QueryAlias] = DateTime.UtcNow;
            }

            // SAMP_NOT_READY clears the collection due date; any other status sets it to now. Only
            // SAMP_READY_TO_COLLECT sets Oktocollect to 1, and every other status sets 0.
            if (initialStatus == "SAMP_NOT_READY")
            {
                model.SampleFields[SampleMapping.Map[SampleField.ColDueDate].QueryAlias] = null;
            }
            else
            {
                model.SampleFields[SampleMapping.Map[SampleField.ColDueDate].QueryAlias] = DateTime.UtcNow;
            }

            if (initialStatus == "SAMP_READY_TO_COLLECT")
            {
                model.SampleFields[SampleMapping.Map[SampleField.Oktocollect].QueryAlias] = 1;
            }
            else
            {
                model.SampleFields[SampleMapping.Map[SampleField.Oktocollect].QueryAlias] = 0;
            }

            // Parentid is always cleared for a new sample.
            model.SampleFields[SampleMapping.Map[SampleField.Parentid].QueryAlias] = null;
        }
        private async Task ReserveNewSampleIds(LoginModel model)
        {
            if (model.Samples == null || !model.Samples.Any())
                return;

            // The filter is deferred and is evaluated by Any, Count and the loop; all three see
            // the same samples.
            var newSamples = model.Samples.Where(x => x.IsNew);
            if (!newSamples.Any())
                return;

            // Numbers are handed out in sample order. If fewer come back than requested,
            // IndexOutOfRangeException is thrown before the scope in SaveAsync completes, so the
            // reservation is not committed.
            var enumerator = (await _sampleLogic.ReserveSampleNumber(newSamples.Count())).GetEnumerator();
            foreach (var sample in newSamples)
            {
                if (enumerator.MoveNext())
                    sample.NewSampleId = enumerator.Current;
                else
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
