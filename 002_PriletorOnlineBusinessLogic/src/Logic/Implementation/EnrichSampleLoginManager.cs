/*
 * Enriches a sample-login model in a fixed sequence. It first attaches the named configuration
 * template and its pick lists to every sample, then runs the base enrichment. It then marks each
 * analysis's method reference as correct or not, fills missing due-date options from the samples'
 * location codes, and clears replicate counts for users without the add permission. Last, it gives
 * each sample the shared replicate audit-trail configuration, analyte specifications,
 * schedule-creation options and named mail list. The pricing override recomputes prices for new
 * samples and passes existing samples to the base pricing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Models.SettingModels;
using Priletor.Online.SIMC.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichSampleLoginManager : EnrichTotalSampleManager<LoginModel, LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel>, IEnrichSampleLoginManager
    {
        private readonly ILocationListQueries _locationQueries;
        private readonly ISampleLogic _sampleLogic;
        private readonly ISampleLoginConfigTemplateLogic _sampleLoginConfigTemplateLogic;
        private readonly IPermissionLogic _permissionLogic;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IConfigurationLogic _configurationLogic;
        private readonly IMailQueries _mailQueries;
        private readonly IAnalyteLogic _analyteLogic;

        public EnrichSampleLoginManager(
            IApplicationContext applicationContext,
            ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic,
            ISystemManagerQueries systemManagerQueries,
            IResultSpecificationQueries resultSpecificationQueries, ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries,
            IPickListQueries pickListQueries,
            ILocationListQueries locationQueries,
            ISampleLogic sampleLogic,
            ISampleLoginConfigTemplateLogic sampleLoginConfigTemplateLogic,
            IPermissionLogic permissionLogic,
            IAuditTrailQueries auditTrailQueries,
            IAnalyteQueries analyteQueries,
            IConfigurationLogic configurationLogic,
            IMailQueries mailQueries,
            IResultQueries resultQueries,
            IPrivilegeLogic privilegeLogic,
            IAnalystLogic analystLogic,
            IInstrumentLogic instrumentLogic,
            IAnalyteLogic analyteLogic,
            IPricingQueries pricingQueries,
            IAnalysesListQueries analysesListQueries,
            IStartEndDateCorrector<LoginAnalysisModel, LoginResultModel, LoginSpecModel> startEndDateCorrector)
            : base(
                applicationContext, collectionGroupQueries, accessRightLogic, systemManagerQueries,
                resultSpecificationQueries, sampleQueries, analysisQueries, pickListQueries, resultQueries,
                analystLogic, instrumentLogic, privilegeLogic, pricingQueries, analyteQueries, analysesListQueries,
                startEndDateCorrector)

        {
            _locationQueries = locationQueries;
            _sampleLogic = sampleLogic;
            _sampleLoginConfigTemplateLogic = sampleLoginConfigTemplateLogic;
            _permissionLogic = permissionLogic;
            _auditTrailQueries = auditTrailQueries;
            _configurationLogic = configurationLogic;
            _mailQueries = mailQueries;
            _analyteLogic = analyteLogic;
        }

        /// <summary>
        /// The template step runs only when TemplateName is non-empty and the lookup returns a
        /// template; otherwise the samples' Template and TemplatePickLists are not touched. That
        /// step comes before the base call, and every later step comes after it.
        /// </summary>
        public override async Task EnrichTotalSampleModels(LoginModel model, bool skipCheckRoles = false)
        {
            if (!string.IsNullOrEmpty(model.TemplateName))
            {
                SampleLoginConfigTemplateModel template =
                    await _sampleLoginConfigTemplateLogic.GetTemplateByName(model.TemplateName);

                if (template != null)
                {
                    // Pick-list names are the distinct non-empty SelectPickListValue entries of
                    // the template configuration, so entries "A", "", "A", "B" lead to one query
                    // for A and B.
                    IEnumerable<string> pickListNames = template.SampleLoginConfiguration.Select(x => x.SelectPickListValue).Where(x => !string.IsNullOrEmpty(x)).Distinct();

                    IEnumerable<SpecifiedPickListModel> templatePickLists =
                        await _pickListQueries.GetSpecifiedPickListAsync(pickListNames);
                    // All samples receive the same template and pick-list objects, so a change
                    // made through one sample is seen by every sample.
                    foreach (LoginSampleModel sample in model.Samples)
                    {
                        sample.Template = template;
                        sample.TemplatePickLists = templatePickLists;
                    }
                }
            }

            // The base call receives the caller's skipCheckRoles value.
            await base.EnrichTotalSampleModels(model, skipCheckRoles);

            IEnumerable<PrivilegeModel> privileges = await _privilegeLogic.GetPrivilegesForCurrentUser();

            IEnumerable<string> methodReferences =
                await _pickListQueries.GetSpecifiedPickListAsync("METHOD_REFERENCE");

            IEnumerable<SampleLoginAnalysisModel> availableAnalyses = Enumerable.Empty<SampleLoginAnalysisModel>();

            // Only users without an enabled METHODREFEDIT privilege need the catalogue lookup.
            // Take is set to the number of distinct requested codes so that one page can hold them
            // all: codes X, X, Y give IncludeCodes {X, Y} and Take 2.
            if (!privileges.Any(x => x.Value && x.Name == Privilege.METHODREFEDIT.ToString()))
            {
                availableAnalyses = (await _analysisQueries.GetAvailableAnalysesList(new PageRequest<AnalysesFilter>
                {
                    Filter = new AnalysesFilter()
                    {
                        IncludeCodes = model.Samples.SelectMany(x => x.Analyses)
                                           .Select(x => x.AnalysisCode).Distinct(),
                    },
                    Take = model.Samples.SelectMany(x => x.Analyses)
                        .Select(x => x.AnalysisCode)
                        .Distinct().Count()
                }, null)).Select(
                    x => new SampleLoginAnalysisModel()
                    {
                        AnalysisFields = x,
                        SpecialInfoFields = new List<SpecFieldModel>()
                    });
            }

            foreach (LoginSampleModel sample in model.Samples)
            {
                foreach (LoginAnalysisModel analysis in sample.Analyses)
                {
                    // Holders of the privilege may enter any method reference, so their analyses
                    // are always marked correct.
                    if (privileges.Any(x => x.Value && x.Name == Privilege.METHODREFEDIT.ToString()))
                    {
                        analysis.IsMethodRefCorrect = true;
                    }
                    else if (analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.ResultMethod].WebName))
                    {
                        // Finds the catalogue entry for this analysis by comparing its Code field
                        // with AnalysisCode. The entry is null when the user holds the privilege
                        // or the code is not in the returned page.
                        SampleLoginAnalysisModel analysisFromDb = availableAnalyses.FirstOrDefault(x =>
                            x.AnalysisFields?[AnalysesFields.Code.GetTitle()]?.ToString() ==
                            analysis.AnalysisCode);
                        // The cast requires the stored result-method value to be a string or null.
                        string methodRef = (string)analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.ResultMethod].WebName];
                        // A reference is correct when it is empty, appears in the METHOD_REFERENCE
                        // pick list, or equals the catalogue's method reference for this code. For
                        // example, "M1" missing from the pick list but present in the catalogue
                        // entry is correct, and with no catalogue entry the comparison is null ==
                        // "M1", which is false.
                        analysis.IsMethodRefCorrect = string.IsNullOrEmpty(methodRef)
                                                      || methodReferences.Contains(methodRef)
                                                      || analysisFromDb?
                                                          .AnalysisFields?[AnalysesFields.MethodReference.GetTitle()]?.ToString() ==
                                                      methodRef;
                    }
                    else
                    {
                        // Analyses that carry no result-method field have nothing to check.
                        analysis.IsMethodRefCorrect = true;
                    }
                }
            }

            // Only samples that have a location code but no chosen due-date option are queried, so
            // options the user already picked are kept.
            IEnumerable<string> locationCodes = model.Samples
                .Where(x => !string.IsNullOrEmpty(x.LocationCode) && x.DueDateOptionModel?.DueDateOption == null)
                .Select(x => x.LocationCode);

            if (locationCodes.Any())
            {
                IEnumerable<DueDateOptionModel> options = await _locationQueries.GetDueDateOptionsByLocationCodes(locationCodes);
                foreach (LoginSampleModel sample in model.Samples)
                {
                    // The filter is repeated here so that samples excluded from the query are left
                    // as they are. A sample whose location has no returned option gets a null
                    // DueDateOptionModel.
                    if (!string.IsNullOrEmpty(sample.LocationCode) && sample.DueDateOptionModel?.DueDateOption == null)
                    {
                        sample.DueDateOptionModel =
                            options.FirstOrDefault(x => x.LocationCode == sample.LocationCode);
                    }
                }
            }

            // These steps follow the base enrichment and the method-reference check; each one
            // writes per-sample or per-analysis data from a single lookup.
            await LockCreateReplicates(model);
            await LoadAuditTrailConfigurationForReplicate(model);
            await _analyteLogic.LoadAnalyteSpecifications<LoginAnalysisModel, LoginResultModel, LoginSpecModel>(model.Samples);
            await FillPsSheduleCreateOptions(model);
            await FillNamedMailList(model);
        }

        /// <summary>
        /// Null arguments are ignored silently. Samples that are not new keep the base pricing
        /// rule, and only new samples use the recalculation below.
        /// </summary>
        protected override async Task FillAnalysisPrice(LoginSampleModel sample, LoginAnalysisModel analysis)
        {
            if (sample == null || analysis == null)
            {
                return;
            }

            if (!sample.IsNew)
            {
                // The base call is awaited, so this method returns after the base pricing
                // finishes.
                await base.FillAnalysisPrice(sample, analysis);
                return;
            }

            // Stays 0 unless a client price or the base price is chosen further down.
            double analysisPrice = default(double);

            // The base record is looked up by analysis code, and only the first match is used.
            IEnumerable<AnalysisBaseModel> analysisBases = await _analysisQueries.GetBasesByIds(new List<string> { analysis.AnalysisCode });

            AnalysisBaseModel analysisBaseModel = analysisBases.FirstOrDefault();

            // Without a base record or an entered price field, the analysis price is not changed.
            if (analysisBaseModel != null
                && analysis.AnalysisFields.ContainsKey(
                    AnalysisMapping.Map[AnalysisField.Price].QueryAlias))
            {
                double enteredPrice;
                // If the entered price cannot be parsed, it is left exactly as entered.
                if (!double.TryParse(
                        analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias].ToString(),
                        out enteredPrice))
                {
                    return;
                }

                // Recalculation happens only when the entered price exactly equals the base price.
                // Any other entered value counts as a deliberate override and is kept.
                if (analysisBaseModel.AnalysisAprice == enteredPrice)
                {
                    // Without a price-list field on the sample there is no client price to look
                    // up, so the entered price stays.
                    if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.PriceList].QueryAlias))
                    {
                        return;
                    }

                    // Fetches the price lists for the sample's price-list code and then takes the
                    // entry whose ACode equals this analysis code.
                    IEnumerable<SpecialPriceListModel> clientPrices = await _pricingQueries.GetPriceListsAsync(new[]
                    {sample.SampleFields[SampleMapping.Map[SampleField.PriceList].QueryAlias]?.ToString()});

                    SpecialPriceListModel clientPriceForAnalysis =
                        clientPrices?.FirstOrDefault(price =>
                            price?.ACode?.Equals(analysis.AnalysisCode) ?? false);

                    if (clientPriceForAnalysis != null)
                    {
                        // The Billrate field supplies the discount. If it is missing or cannot be
                        // parsed, the method returns without writing any price.
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Billrate].QueryAlias))
                        {
                            return;
                        }

                        double discount;
                        if (!double.TryParse(
                                sample.SampleFields[SampleMapping.Map[SampleField.Billrate].QueryAlias].ToString(),
                                out discount))
                        {
                            return;
                        }

                        var priceList = new PriceListModel(clientPriceForAnalysis, discount);

                        // The client price entry and the parsed discount together give the price
                        // through PriceListModel.CalcPrice.
                        analysisPrice = priceList.CalcPrice();
                    }
                    else
                    {
                        // With no client entry for this analysis, the base price is written, which
                        // equals the price already entered.
                        analysisPrice = analysisBaseModel?.AnalysisAprice ?? 0;
                    }

                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias] = analysisPrice;
                }
            }
        }

        private async Task LockCreateReplicates(LoginModel model)
        {
            // Reads the current user's permission values for "replicates_edit". The code uses
            // UserId.Value, so a user id must be set.
            IEnumerable<PermissionValueModel> values = await _permissionLogic.GetValuesAsync("replicates_edit", _applicationContext.UserId.Value);

            // Unless one value grants "replicates_add" with an Enabled access type, every analysis
            // in every sample gets a replicate count of 0.
            if (!values.Any(x => x.UIItemName == "replicates_add" && x.AccessTypeId == (int)AccessType.Enabled))
            {
                foreach (LoginSampleModel sample in model.Samples)
                {
                    foreach (LoginAnalysisModel analysis in sample.Analyses)
                    {
                        analysis.ReplicatesNumber = 0;
                    }
                }
            }
        }

        private async Task LoadAuditTrailConfigurationForReplicate(LoginModel model)
        {
            // The REPLICATE audit-trail configuration is loaded once, and every analysis receives
            // the same instance.
            AuditTrailFullObjectConfigurationModel configuration =
                await _auditTrailQueries.GetConfigurationForObjectType("REPLICATE");
            foreach (LoginSampleModel sample in model.Samples)
            {
                foreach (LoginAnalysisModel analysis in sample.Analyses)
                {
                    analysis.AuditTrailConfigurationForReplicate = configuration;
                }
            }
        }

        private async Task FillPsSheduleCreateOptions(LoginModel model)
        {
            // Reads four configuration options one after another. Each cast requires the stored
            // value to be of the target type or null.
            var psSheduleCreateOptions = new PsSheduleCreateOptionsModel
            {
                LoginPriority = (int?)await _configurationLogic.GetOptionValue("LOGIN_PRIORITY"),
                LoginInitialStatus = (string)await _configurationLogic.GetOptionValue("LOGIN_INITIAL_STATUS"),
                LoginDepartment = (string)await _configurationLogic.GetOptionValue(SettingsType.LoginDept),
                ElimsLoginDepartmentField = (string)await _configurationLogic.GetOptionValue(SettingsType.ElimsLoginDeptField)
            };

            foreach (LoginSampleModel sample in model.Samples)
            {
                // One options object is shared by all samples.
                sample.PsSheduleCreateOptions = psSheduleCreateOptions;
            }
        }

        private async Task FillNamedMailList(LoginModel model)
        {
            // The named mail list is fetched once, and every sample gets the same sequence.
            IEnumerable<Dictionary<string, object>> mailList = await _mailQueries.GetNamedMailList();

            foreach (LoginSampleModel sample in model.Samples)
            {
                sample.NamedMailList = mailList;
            }
        }
    }
}
