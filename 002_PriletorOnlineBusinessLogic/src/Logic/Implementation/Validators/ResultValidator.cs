/*
 * Validates one result entity and collects every problem instead of stopping at the first. It
 * checks, in order, that picklist-bound values (result, secondary result, qualifier) come from
 * their picklists, that each mapped field meets its description (required, length, character set,
 * type, integer range), that start and end dates are in order, and that the method reference is
 * correct. DoValidation returns the full error models. Validate reduces them to name/message
 * pairs. The isOracle flag only changes the small-integer range, and the injected config only sets
 * the character-set rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldDescriptions;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    /// <summary>
    /// Generic over the spec type only so that it can accept TotalResultModel&lt;TSpec&gt;; the
    /// spec itself is not read by any check here.
    /// </summary>
    public class ResultValidator<TSpec> : IResultValidator<TSpec> where TSpec : TotalSpecModel
    {
        /// <summary>
        /// Supplies CharSetType, which picks both the character-set test and the wording of its
        /// error message.
        /// </summary>
        private readonly IApplicationConfig _applicationConfig;

        public ResultValidator(IApplicationConfig applicationConfig)
        {
            _applicationConfig = applicationConfig;
        }

        /// <summary>
        /// The checks run in a fixed order and all append to one list, so one field can produce
        /// several errors (for example a picklist error and a length error).
        /// </summary>
        public IEnumerable<EntityValidationModel> DoValidation(TotalResultModel<TSpec> entity, bool isOracle)
        {
            var result = new List<EntityValidationModel>();

            // The check is skipped when the value is absent or empty, when there is no picklist,
            // when the picklist allows free input, or when the entity was filled in automatically
            // from a default. Only the primary result has this default exemption. Contains
            // compares the raw stored object against the picklist items.
            if (entity.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias) &&
                !string.IsNullOrEmpty((string) entity.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]) &&
                entity.ResultPickList != null && !entity.ResultPickList.FreeInput &&
                !entity.ResultPickList.Items.Contains(entity.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]) &&
                !entity.AutomaticallyAddedFromDefault)
            {
                result.Add(new ResultFieldValidationModel(ResultField.Result, "Value must be from picklist.", new object[]{entity.Analyte, entity.AnalysisCode, entity.SampleId}));
            }

            // Same rule as for the primary result, but without the
            // automatically-added-from-default exemption.
            if (entity.ResultFields.ContainsKey(ResultMapping.Map[ResultField.SecondaryResult].QueryAlias) &&
                !string.IsNullOrEmpty((string)entity.ResultFields[ResultMapping.Map[ResultField.SecondaryResult].QueryAlias]) &&
                entity.SecondaryResultPickList != null && !entity.SecondaryResultPickList.FreeInput &&
                !entity.SecondaryResultPickList.Items.Contains(entity.ResultFields[ResultMapping.Map[ResultField.SecondaryResult].QueryAlias]))
            {
                result.Add(new ResultFieldValidationModel(ResultField.SecondaryResult, "Value must be from picklist.", new object[] { entity.Analyte, entity.AnalysisCode, entity.SampleId }));
            }

            if (entity.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Qualifier].QueryAlias) &&
                !string.IsNullOrEmpty((string)entity.ResultFields[ResultMapping.Map[ResultField.Qualifier].QueryAlias]) &&
                entity.QualifierPickList != null && !entity.QualifierPickList.FreeInput &&
                !entity.QualifierPickList.Items.Contains(entity.ResultFields[ResultMapping.Map[ResultField.Qualifier].QueryAlias]))
            {
                result.Add(new ResultFieldValidationModel(ResultField.Qualifier, "Value must be from picklist.", new object[] { entity.Analyte, entity.AnalysisCode, entity.SampleId }));
            }

            result.AddRange(ResultFieldsValidation(entity, isOracle));
            result.AddRange(ResultDatesValidation(entity));

            // A false flag adds a single Method picklist error. The method value itself is not
            // examined here.
            if (!entity.IsMethodRefCorrect)
            {
                result.Add(new ResultFieldValidationModel(ResultField.Method, "Value must be from picklist.", new object[]{entity.Analyte, entity.AnalysisCode, entity.SampleId}));
            }

            return result;
        }

        public IEnumerable<Tuple<string, string>> Validate(TotalResultModel<TSpec> entity, bool isOracle)
        {
            // Projects each error model to its Name and Message, so the field enum and the context
            // objects are dropped.
            return DoValidation(entity, isOracle).Select(x => new Tuple<string, string>(x.Name, x.Message));
        }

        private IEnumerable<EntityValidationModel> ResultFieldsValidation(TotalResultModel<TSpec> result, bool isOracle)
        {
            var errors = new List<EntityValidationModel>();
            // Builds a mapping keyed by query alias, so the alias keys in ResultFields can be
            // turned back into ResultField values.
            var resMap = new FieldMapping<ResultField>(FieldMapType.QueryAlias, ResultMapping.Map);

            foreach (var resultField in result.ResultFields)
            {
                var field = resMap[resultField.Key];
                // Aliases with no mapping entry are skipped silently rather than reported.
                if (field == null)
                {
                    continue;
                }

                FieldDescriptionRecord resFieldDesc = ResultFieldDescription.Description[field.Value];

                // ReplNum is exempt from the required check even when its description is not
                // nullable.
                if (field.Value != ResultField.ReplNum && !resFieldDesc.IsNullable)
                {
                    // A null value fails for any type, and a whitespace-only string also fails.
                    // The continue skips the rest of the checks for this field, so a missing
                    // required value yields exactly one error.
                    if (resultField.Value == null || resFieldDesc.Type == FieldType.String && string.IsNullOrWhiteSpace((string)resultField.Value))
                    {
                        errors.Add(new ResultFieldValidationModel(field.Value, "Field is required.", new object[]{result.Analyte, result.AnalysisCode, result.SampleId}));
                        continue;
                    }
                }

                // Example: with a description Length of 10, an 11-character string fails, while 10
                // characters pass. This check and the character-set check below can both fire for
                // the same value.
                if (resFieldDesc.Type == FieldType.String && resultField.Value != null && ((string)resultField.Value).Length > resFieldDesc.Length)
                {
                    errors.Add(new ResultFieldValidationModel(field.Value, string.Format("The {0} field must be a string with a maximum length of '{1}'.", resultField.Key,
                                                                        resFieldDesc.Length), new object[]{result.Analyte, result.AnalysisCode, result.SampleId}));
                }

                // Runs only when the description asks for it. The application-wide CharSetType
                // decides which characters are accepted.
                if (resFieldDesc.Type == FieldType.String && (resultField.Value != null && resFieldDesc.CheckCharSet) &&
                    !((string)resultField.Value).CheckCharSet(_applicationConfig.CharSetType))
                {
                    errors.Add(new ResultFieldValidationModel(field.Value,
                        _applicationConfig.CharSetType == CharSetType.ASCII
                            ? "Only ASCII characters are allowed."
                            : "Only Latin1 characters are allowed.", new object[]{result.Analyte, result.AnalysisCode, result.SampleId}));
                }

                if (resultField.Value != null)
                {
                    // && binds tighter than ||, so each pair reads as "declared as this type and
                    // the value cannot be cast to it". String values are never rejected here.
                    if (resFieldDesc.Type == FieldType.Bool &&
                        !resultField.Value.TryCast<bool>() ||
                        resFieldDesc.Type == FieldType.Date &&
                        !resultField.Value.TryCast<DateTime>() ||
                        resFieldDesc.Type == FieldType.Float &&
                        !resultField.Value.TryCast<float>() ||
                        resFieldDesc.Type == FieldType.Int &&
                        !resultField.Value.TryCast<int>())
                    {
                        errors.Add(new ResultFieldValidationModel(field.Value, "Not valid value for " + resultField.Key, new object[]{result.Analyte, result.AnalysisCode, result.SampleId}));
                    }
                }

                int intValue;
                // Range checks run only after a successful int cast, because a failed cast has
                // already been reported above.
                if (resultField.Value != null && resFieldDesc.Type == FieldType.Int && resultField.Value.TryCast<int>(out intValue))
                {
                    if (resFieldDesc.IsSmallInt)
                    {
                        // On Oracle a small int is limited to [-9999, 9999]. Otherwise the 16-bit
                        // signed range [-32768, 32767] applies. For example, 10000 fails on Oracle
                        // but passes elsewhere. These errors carry only the sample id as context.
                        if (isOracle)
                        {
                            if (intValue > 9999 || intValue < -9999)
                            {
                                errors.Add(new ResultFieldValidationModel(field.Value,
                                    "Value for " + resultField.Key +
                                    " must be in diapason [-9999, 9999]", new object[]{result.SampleId}));
                            }
                        }
                        else if (intValue > 32767 || intValue < -32768)
                        {
                            errors.Add(new ResultFieldValidationModel(field.Value,
                                "Value for " + resultField.Key +
                                " must be in diapason [-32768, 32767]", new object[]{result.SampleId}));
                        }
                    }
                    else if (resFieldDesc.IntRange != null)
                    {
                        // IntRange is used only for non-small-int fields, and both bounds are
                        // inclusive. For example, with From 1 and To 5, the values 1 and 5 pass
                        // while 0 and 6 fail.
                        if (intValue < resFieldDesc.IntRange.From || intValue > resFieldDesc.IntRange.To)
                        {
                            errors.Add(new ResultFieldValidationModel(field.Value,
                                string.Format("Value for {0} must be in diapason [{1}, {2}]", resultField.Key,
                                    resFieldDesc.IntRange.From, resFieldDesc.IntRange.To), new object[]{result.SampleId}));
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Runs only when the entity itself carries a start or end date. A side that is missing is
        /// taken from Origin, so changing one date is still compared with the stored other date.
        /// </summary>
        private IEnumerable<EntityValidationModel> ResultDatesValidation(TotalResultModel<TSpec> result)
        {
            var errors = new List<EntityValidationModel>();

            var containsStart = result.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.StartDate].QueryAlias);
            var containsEnd = result.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.EndDate].QueryAlias);

            if (containsStart || containsEnd)
            {
                DateTime? start = null;
                DateTime? end = null;
                if (containsStart)
                {
                    start = TypeUtils.Cast<DateTime?>(result.ResultFields[ResultMapping.Map[ResultField.StartDate].QueryAlias]);
                }
                else if (result.Origin != null && result.Origin.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.StartDate].QueryAlias))
                {
                    var origin = result.Origin.ResultFields[ResultMapping.Map[ResultField.StartDate].QueryAlias];
                    if (origin != null)
                    {
                        start = TypeUtils.Cast<DateTime?>(origin);
                    }
                }

                if (containsEnd)
                {
                    end = TypeUtils.Cast<DateTime?>(result.ResultFields[ResultMapping.Map[ResultField.EndDate].QueryAlias]);
                }
                else if (result.Origin != null && result.Origin.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.EndDate].QueryAlias))
                {
                    var origin = result.Origin.ResultFields[ResultMapping.Map[ResultField.EndDate].QueryAlias];
                    if (origin != null)
                    {
                        end = TypeUtils.Cast<DateTime?>(origin);
                    }
                }

                // A lifted comparison with a null operand is false, so no error is raised when
                // either date is unknown. When both dates are present, this branch reports only
                // against StartDate and returns, which avoids a duplicate EndDate error for the
                // same conflict. RelatedFieldValue carries the other date.
                if (containsStart && start > end)
                {
                    var error = new ResultFieldValidationModel(ResultField.StartDate, "Start date should be less than or equal to the end date.", new object[]{result.Analyte, result.AnalysisCode, result.SampleId});
                    error.RelatedFieldValue = end;
                    errors.Add(error);
                    return errors;
                }

                // Reached when the start date was not edited, or when it is not later than the
                // end. The conflict is then reported on EndDate. For example, an edited end of the
                // 1st against a stored start of the 3rd fails.
                if (containsEnd && end < start)
                {
                    var error = new ResultFieldValidationModel(ResultField.EndDate, "End date should be equal or later than start date", new object[]{result.Analyte, result.AnalysisCode, result.SampleId});
                    error.RelatedFieldValue = start;
                    errors.Add(error);
                }
            }

            return errors;
        }
    }
}
