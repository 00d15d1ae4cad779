/*
 * Builds the validation messages for a result-entry sample by adding per-analysis checks to the
 * shared sample checks inherited from SampleValidator. Failures are collected as
 * EntityValidationModel entries rather than thrown, so the caller receives every problem at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Utils;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    public class ResultEntryValidator : SampleValidator<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        public ResultEntryValidator(IAnalysisValidator<ResultEntryResultModel, ResultEntrySpecificationModel> analysisValidator, IApplicationConfig applicationConfig)
            : base(analysisValidator, applicationConfig)
        {
        }

        /// <summary>
        /// Each analysis can add up to three entries, one per false flag, each carrying the
        /// analysis code and sample id as arguments; isOracle is used only by the base checks.
        /// </summary>
        public override IEnumerable<EntityValidationModel> DoValidation(TotalSampleModel<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> entity, bool isOracle)
        {
            var validationModels = new List<EntityValidationModel>();

            foreach (var analysis in entity.Analyses)
            {
                if (!analysis.IsAnalystCorrect)
                {
                    validationModels.Add(new EntityValidationModel(EntityType.Analysis, "Selected analyst is not valid for assignment.", new object[] { analysis.AnalysisCode, entity.SampleId }));
                }

                if (!analysis.IsInstrumentCorrect)
                {
                    validationModels.Add(new EntityValidationModel(EntityType.Analysis, "Selected instrument is not valid for assignment.", new object[] { analysis.AnalysisCode, entity.SampleId }));
                }

                if (!analysis.IsMethodRefCorrect)
                {
                    validationModels.Add(new EntityValidationModel(EntityType.Analysis, "Entered method reference is not from picklist.", new object[] { analysis.AnalysisCode, entity.SampleId }));
                }
            }

            // Base checks run after the analysis loop, so analysis messages come first in the
            // returned list.
            validationModels.AddRange(base.DoValidation(entity, isOracle));

            return validationModels;
        }
    }
}
