/*
 * Validates analysis-details samples: DoValidation walks every analysis in the sample and records
 * an error for each false flag among analyst, instrument and method reference. Each error is
 * tagged with EntityType.Analysis, the analysis code and the sample id. The errors from the base
 * SampleValidator, which receives the analysis validator and application config, are appended
 * afterwards, so the sample-specific errors come first.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    public class AnalysisDetailsValidator : SampleValidator<AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
        public AnalysisDetailsValidator(IAnalysisValidator<AnalysisDetailsResultModel, AnalysisDetailsSpecModel> analysisValidator, IApplicationConfig applicationConfig)
            : base(analysisValidator, applicationConfig)
        {
        }

        /// <summary>
        /// Implement abstract method for performing any specific validations to a concrete Sample type. 
        /// </summary>
        public override IEnumerable<EntityValidationModel> DoValidation(TotalSampleModel<AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel> entity, bool isOracle)
        {
            var errors = new List<EntityValidationModel>();
            // Each analysis can add zero to three errors; for example, two analyses, the first
            // with a wrong analyst and instrument and the second all correct, give two errors
            // here.
            foreach (AnalysisDetailsAnalysisModel analysis in entity.Analyses)
            {
                if (!analysis.IsAnalystCorrect)
                {
                    errors.Add(new EntityValidationModel(EntityType.Analysis, "Selected analyst is not valid for assignment.", analysis.AnalysisCode, entity.SampleId));
                }
                if (!analysis.IsInstrumentCorrect)
                {
                    errors.Add(new EntityValidationModel(EntityType.Analysis, "Selected instrument is not valid for assignment.", analysis.AnalysisCode, entity.SampleId));
                }
                if (!analysis.IsMethodRefCorrect)
                {
                    errors.Add(new EntityValidationModel(EntityType.Analysis, "Entered method reference is not from picklist.", analysis.AnalysisCode, entity.SampleId));
                }
            }

            // isOracle is only passed on to the base checks.
            errors.AddRange(base.DoValidation(entity, isOracle));

            return errors;
        }
    }
}
