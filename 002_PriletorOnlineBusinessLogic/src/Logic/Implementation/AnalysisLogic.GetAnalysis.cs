/*
 * Loads one analysis of a sample and fills in what is needed to display and edit it: access rights
 * from its permission record, operation flags from a validate-check query, optional pick lists for
 * result entry, and its calculations. Null is returned when the id is null or starts with "#", or
 * when no analysis is found. Every enrichment step runs only on a found model.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.PickListModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Provides methods to manipulate analyses.
    /// </summary>
    public partial class AnalysisLogic : IAnalysisLogic
    {
        public async Task<AnalysisModel> GetAnalysis(string analysisId, string sampleId, bool includeResultEntryFields)
        {
            // Ids starting with "#" are never queried; they fall through to the final null return.
            if (analysisId != null && !analysisId.StartsWith("#"))
            {
                var model = await _analysisQueries.GetById(sampleId, analysisId);
                if (model != null)
                {
                    // Only the first permission record returned for the single requested id is
                    // used.
                    var permission =
                        (await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, new[] { analysisId })).FirstOrDefault();
                    model.AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(permission);
                    var validateCheckModel =
                        await _analysisQueries.OperationValidateCheckConditionsAsync(sampleId, analysisId);

                    // When the check query returns null, OperationsPermissions keeps whatever
                    // value the loaded model already had.
                    if (validateCheckModel != null)
                    {
                        // CanValidate needs all five conditions at once. For example, a non-zero,
                        // unscratched analysis with validate privilege on an unlocked sample still
                        // cannot be validated if AnalysisValDateIsCorrect is true; that flag
                        // enables CanInvalidate instead.
                        model.OperationsPermissions = new AnalysisOperationsPermissionsModel()
                        {
                            CanValidate =
                                validateCheckModel.AnalysisStatusIsNotZero &&
                                !validateCheckModel.AnalysisValDateIsCorrect &&
                                validateCheckModel.AnalysisValidatePriv && validateCheckModel.SampleIsNotLocked &&
                                !validateCheckModel.AnalysisStatusIsScratched,
                            CanInvalidate = validateCheckModel.AnalysisValDateIsCorrect,
                            CanReorder = validateCheckModel.AnalysisStatusIsNotZero,
                            CanScratch = !validateCheckModel.AnalysisStatusIsScratched,
                            HasValidatePriv = validateCheckModel.AnalysisValidatePriv
                        };
                    }

                    // Pick lists are skipped for VAR analyses and when result-entry fields are not
                    // requested.
                    if (includeResultEntryFields && model.Code.ToAnalysisType() != AnalysisType.VAR)
                    {
                        // Each of the three lists is read as a single page from index 0 with size
                        // 1000000, filtered by field. A null page or null item list leaves the
                        // property null.
                        model.PickListResult = (await _pickListQueries.GetPageAsync(sampleId,
                                model.Code, 0, 1000000, new PickListItemFilter()
                                {
                                    PickListField = PickListField.Result
                                })
                            )?.PageItems?.ToArray();
                        model.PickListSecondary = (await _pickListQueries.GetPageAsync(sampleId, model.Code,
                                0, 1000000, new PickListItemFilter()
                                {
                                    PickListField = PickListField.Secondary
                                })
                            )?.PageItems?.ToArray();
                        model.PickListQualifier = (await _pickListQueries.GetPageAsync(sampleId,
                                model.Code, 0, 1000000, new PickListItemFilter()
                                {
                                    PickListField = PickListField.Qualifier
                                })
                            )?.PageItems?.ToArray();
                    }

                    // Calculations are loaded whether or not result-entry fields were requested.
                    model.Calculation =
                        await _calculationLogic.GetCalculationsBySampleAndAnalysisAsync(sampleId, analysisId);
                }

                return model;
            }

            return null;
        }
    }
}
