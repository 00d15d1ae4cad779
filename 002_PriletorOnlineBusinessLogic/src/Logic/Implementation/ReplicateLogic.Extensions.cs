/*
 * Writes a replicate configuration's output row into the stored analysis result. It builds a
 * payload holding one sample, one analysis and one result, and hands it to the analysis-details
 * save logic. Field values are first gathered in two dictionaries keyed by editable-field titles,
 * then adjusted by the user's privileges. They are re-keyed through field mappings just before the
 * save. Recalculation is skipped here, and privilege outcomes come back to the caller as warning
 * flags in the response.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class ReplicateLogic
    {
        /// <summary>
        /// Called by SaveReplicateDataAsync inside its transaction, after the result inserts. The
        /// returned response becomes that method's result.
        /// </summary>
        private async Task<ReplicatesSaveResponseModel> SaveChangesForAnalysisResult(ReplicateDataModel modelData,
            ReplicateDataModel originData, AuditTrailReasonModel reason)
        {
            var activeData = modelData.Configuration.Output.Replicate;
            var originActiveData = originData?.Configuration?.Output?.Replicate;

            var response = new ReplicatesSaveResponseModel();
            var resultModel = new Dictionary<string, object>();
            var analysisModel = new Dictionary<string, object>();

            // Keys are GetTitle strings, which the field mappers translate into the keys the save
            // logic receives.
            resultModel.Add(ResultEditableField.Analyte.GetTitle(), modelData.Analyte);
            resultModel[ResultEditableField.Result.GetTitle()] = activeData.Result;
            resultModel[ResultEditableField.Mdl.GetTitle()] = activeData.MDL;
            resultModel[ResultEditableField.DilutionFactor.GetTitle()] = activeData.DilutionFactor;
            resultModel[ResultEditableField.Analyst.GetTitle()] = activeData.Analyst;
            // The multi-component type is excluded from updating the analysis entry user.
            if (modelData.AnalysisCode.ToAnalysisType() != AnalysisType.MultiComponent)
            {
                // Only the analysis-level analyst is skipped for multi-component analyses; the
                // result-level analyst is still written.
                analysisModel[AnalysisEditableField.Analyst.GetTitle()] = activeData.Analyst;
            }

            resultModel[ResultEditableField.ViolationType.GetTitle()] = (int)activeData.ViolationType;
            // With no violation, the user, value and date fields are all cleared. Otherwise the
            // violation is stamped with the current user and the UTC save time, so an existing
            // violation is re-stamped on every save.
            resultModel[ResultEditableField.ViolationUser.GetTitle()] = activeData.ViolationType == ResultViolationType.NoViolation ? null : _applicationContext.UserName;
            resultModel[ResultEditableField.ViolationValue.GetTitle()] = activeData.ViolationType == ResultViolationType.NoViolation ? null : activeData.ViolationValue;
            resultModel[ResultEditableField.ViolationDate.GetTitle()] = activeData.ViolationType == ResultViolationType.NoViolation ? null : (System.DateTime?)System.DateTime.UtcNow;

            // Start and end date both take the single output date.
            resultModel[ResultEditableField.StartDate.GetTitle()] = activeData.Date;
            resultModel[ResultEditableField.EndDate.GetTitle()] = activeData.Date;

            // Only privileges whose value is true count as held.
            var userProfilePrivileges = await _privilegeQueries.GetPrivileges(_applicationContext.UserId.Value);
            var privileges = userProfilePrivileges.Where(x => x.Value);
            // Without the POST_REPL_VIOL privilege, a violating output still saves its details
            // but the value is blanked and a warning is returned.
            if (!privileges.Any(x => x.Name == Privilege.POST_REPL_VIOL.ToString()) 
                && activeData.ViolationType != ResultViolationType.NoViolation)
            {
                response.ViolationReplicatesWarning = true;
                resultModel[ResultEditableField.Result.GetTitle()] = null;
            }

            // Both checks can fire on one save. Either one blanks the Result entry, and the two
            // flags tell the caller which reason applied.
            if (!privileges.Any(x => x.Name == Privilege.NULL_REPL_VALUE.ToString()))
            {
                // Any empty replicate result blanks the output value, unless the method is the
                // custom-result policy. Users holding NULL_REPL_VALUE bypass this check.
                if (modelData.Configuration.Replicates.Any(x => string.IsNullOrEmpty(x.Result)) && modelData.Configuration.Output.Method != CUSTOM_RESULT_POLICY)
                {
                    response.NullReplicatesWarning = true;
                    resultModel[ResultEditableField.Result.GetTitle()] = null;
                }
            }

            var mapper = new FieldMapping<AnalysisField>(AnalysisMapping.DetailsMap, FieldMapType.WebName, FieldMapType.QueryAlias,
                AnalysisMapping.Map);
            // The result mapping drops the Acode field before the mapper is built.
            var resultMapper = new FieldMapping<ResultField>(ResultMapping.DetailsMap, FieldMapType.WebName, FieldMapType.QueryAlias,
                ResultMapping.Map
                .Where(x => x.Key != ResultField.Acode)
                .ToDictionary(x => x.Key, x => x.Value));

            // The payload carries exactly one result, with ForceUpdate set at both result and
            // analysis level. SkipCalculation is set because SaveReplicateDataAsync runs the
            // calculation itself after its transaction commits.
            var data = new AnalysisDetailsModel
            {
                Samples = new[]
                {
                    new AnalysisDetailsSampleModel{
                        SampleId = modelData.SampleId,
                        Analyses = new[]
                        {
                            new AnalysisDetailsAnalysisModel
                            {
                                AnalysisCode = modelData.AnalysisCode,
                                Results = new List<AnalysisDetailsResultModel>
                                {
                                    new AnalysisDetailsResultModel
                                    {
                                        SampleId = modelData.SampleId,
                                        AnalysisCode = modelData.AnalysisCode,
                                        Analyte = modelData.Analyte,
                                        ResultFields =
                                            resultModel.ToDictionary(x => resultMapper[resultMapper[x.Key]], x => x.Value),
                                        ForceUpdate = true
                                    }
                                },
                                AnalysisFields =
                                    analysisModel.ToDictionary(x => mapper[mapper[x.Key]], x => x.Value),
                                ForceUpdate = true
                            }
                        }
                    }
                },
                Reason = reason,
                SkipCalculation = true
            };

            // Awaited before returning, so the caller continues only after the analysis result has
            // been written.
            await _analysisDetailsSaveLogic.SaveAsync(data, false);

            return response;
        }
    }
}
