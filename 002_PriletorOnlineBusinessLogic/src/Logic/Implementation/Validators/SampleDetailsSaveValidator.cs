/*
 * Validates a sample when sample details are saved. The base class's user-field and sample-date
 * checks run first. Next, each analysis's analyst, instrument and method flags are checked,
 * followed by a picklist check on the primary result of every result in every analysis.
 * DoValidation returns all of these errors, but Validate passes on only the sample-field and
 * sample-user-field errors to the converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;


namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    public class SampleDetailsSaveValidator : SampleValidator<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>
    {
        public SampleDetailsSaveValidator(IAnalysisValidator<SampleDetailsResultModel, SampleDetailsSpecModel> analysisValidator, IApplicationConfig applicationConfig) : base(analysisValidator, applicationConfig) { }

        /// <summary>
        /// Results are walked in a separate loop after all analysis flags, so analysis errors come
        /// first in the returned list.
        /// </summary>
        public override IEnumerable<EntityValidationModel> DoValidation(TotalSampleModel<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> entity, bool isOracle)
        {
            var result = new List<EntityValidationModel>();
            result.AddRange(UserFieldsValidation(entity));
            result.AddRange(SampleDatesValidation(entity));

            foreach (var analysis in entity.Analyses)
            {
                if (!analysis.IsAnalystCorrect)
                {
                    // Analysis problems are plain Sample-type models carrying the analysis code
                    // and sample id, not field-specific models.
                    result.Add(new EntityValidationModel(EntityType.Sample, "Selected analyst is not valid for assignment.", new Object[]{analysis.AnalysisCode, entity.SampleId}));
                }

                if (!analysis.IsInstrumentCorrect)
                {
                    result.Add(new EntityValidationModel(EntityType.Sample, "Selected instrument is not valid for assignment.", new Object[]{analysis.AnalysisCode, entity.SampleId}));
                }

                if (!analysis.IsMethodRefCorrect)
                {
                    result.Add(new EntityValidationModel(EntityType.Sample, "Entered method reference is not from picklist.", new Object[] { analysis.AnalysisCode, entity.SampleId }));
                }
            }

            foreach (var analysis in entity.Analyses)
            {
                foreach (var resultItem in analysis.Results)
                {
                    // Repeats the result picklist rule without the
                    // automatically-added-from-default exemption and without the secondary-result
                    // or qualifier checks. The sample id comes from the sample rather than from
                    // the result.
                    if (resultItem.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias) &&
                        !string.IsNullOrEmpty((string)resultItem.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]) &&
                        resultItem.ResultPickList != null && !resultItem.ResultPickList.FreeInput &&
                        !resultItem.ResultPickList.Items.Contains(resultItem.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]))
                    {
                        result.Add(new ResultFieldValidationModel(ResultField.Result, "Value must be from picklist.", new object[]{resultItem.Analyte, resultItem.AnalysisCode, entity.SampleId}));
                    }
                }
            }
            return result;
        }

        public override IEnumerable<Tuple<string, string>> Validate(TotalSampleModel<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> entity, bool isOracle)
        {
            // The runtime-type filter drops the plain EntityValidationModel errors added for
            // analyses, so only sample-field and user-field errors are turned into tuples.
            return SampleDetailsSaveConverter.ToTuple(DoValidation(entity, isOracle).Where(x => x is SampleFieldValidationModel || x is SampleUserFieldValidationModel));
        }
    }
}
