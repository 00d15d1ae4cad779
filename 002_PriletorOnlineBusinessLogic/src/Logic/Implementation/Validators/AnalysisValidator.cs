/*
 * Validates an edited analysis before it is saved and returns the problems found as a list of
 * validation models, one per problem. DoValidation runs analysis-level checks in a fixed order:
 * access rights, analysis type and result count, component changes for multicomponent analyses,
 * the start/end date pair, per-field rules from the field descriptions, and raw-result entry. It
 * then appends whatever the injected result validator reports for each result. Validate reruns the
 * same checks and reduces each problem to a name/message pair. No state is kept between calls
 * beyond the three injected dependencies.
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
    /// Generic over the result and specification model types so that one validator serves any
    /// analysis model built on them; result-level rules are delegated to the injected
    /// IResultValidator for the same specification type.
    /// </summary>
    public class AnalysisValidator<TRes, TSpec> : IAnalysisValidator<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        /// <summary>
        /// Read only for IsMobile, which switches off the raw-result entry check.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IResultValidator<TSpec> _resultValidator;
        /// <summary>
        /// Supplies the character set that string fields flagged for charset checking must fit, and
        /// picks the wording of that error.
        /// </summary>
        private readonly IApplicationConfig _applicationConfig;

        public AnalysisValidator(IApplicationContext applicationContext, IResultValidator<TSpec> resultValidator, IApplicationConfig applicationConfig)
        {
            _applicationContext = applicationContext;
            _resultValidator = resultValidator;
            _applicationConfig = applicationConfig;
        }

        /// <summary>
        /// Nothing is returned early: every check that fails adds its own entry, so one call can
        /// report several problems, and result-level problems come after all analysis-level ones.
        /// </summary>
        public IEnumerable<EntityValidationModel> DoValidation(TotalAnalysisModel<TRes, TSpec> entity, bool isOracle)
        {
            List<EntityValidationModel> res = new List<EntityValidationModel>();
            // AnalysisExists selects edit rights for an existing analysis or add rights for a new
            // one, so at most one of these two checks can fire; a null AccessRights skips both.
            if (entity.AccessRights != null && entity.AccessRightsAndPermissions.AnalysisExists && !entity.AccessRights.AccessEdit)
            {
                res.Add(new EntityValidationModel(EntityType.Analysis, "Operation is not allowed.", entity.AnalysisCode, entity.SampleId));
            }
            if (entity.AccessRights != null && !entity.AccessRightsAndPermissions.AnalysisExists && !entity.AccessRights.AccessAdd)
            {
                res.Add(new EntityValidationModel(EntityType.Analysis, "Operation is not allowed.", entity.AnalysisCode, entity.SampleId));
            }

            AnalysisType analysisType = entity.AnalysisCode.ToAnalysisType();
            if (analysisType == AnalysisType.Groups)
            {
                res.Add(new EntityValidationModel(EntityType.Analysis, "Analysis of Group type can't be edited directly.", entity.AnalysisCode, entity.SampleId));
            }

            // Outside multicomponent analyses a single result is the limit, and sending results
            // while also deleting some is treated as a rename and rejected.
            if (analysisType != AnalysisType.MultiComponent)
            {
                if (entity.Results.Count() > 1)
                {
                    res.Add(new EntityValidationModel(EntityType.Analysis, "Only multicomponent analyses can store multiple results.", entity.AnalysisCode, entity.SampleId));
                }

                if (entity.Results.Any() && entity.DeletedResults.Any())
                {
                    res.Add(new EntityValidationModel(EntityType.Analysis, "Only multicomponent analyses allow to rename components.", entity.AnalysisCode, entity.SampleId));
                }
            }

            if (analysisType == AnalysisType.MultiComponent)
            {
                // Only when results are being sent or deleted does the ADDCOMPS permission matter;
                // with it granted, none of these component checks run.
                if (entity.Results.Any() || entity.DeletedResults.Any())
                {
                    if (!entity.AccessRightsAndPermissions.AddComps)
                    {
                        if (entity.DeletedResults.Any())
                        {
                            res.Add(new EntityValidationModel(EntityType.Analysis, "Results can only be removed when ADDCOMPS parameter is true.", entity.AnalysisCode,
                                entity.SampleId));
                        }

                        // A result counts as new when no specification has the same analyte,
                        // compared case-insensitively through ToLower. A null Specifications list
                        // makes every result new, and each unmatched result adds its own entry, so
                        // the same message can appear several times.
                        foreach (TRes result in entity.Results)
                        {
                            if (entity.Specifications?.FirstOrDefault(x => x.Analyte?.ToLower() == result.Analyte?.ToLower()) == null)
                            {
                                res.Add(new EntityValidationModel(EntityType.Analysis, "New results can only be created when ADDCOMPS parameter is true.", entity.AnalysisCode,
                                entity.SampleId));
                            }
                        }
                    }
                }
            }

            // The date rule runs only when the edit touches at least one of the two dates. A date
            // missing from the edit falls back to the origin's stored value, and only when that
            // stored value is not null.
            if (entity.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias) ||
                entity.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias))
            {
                DateTime? startDate = null;
                DateTime? endDate = null;
                if (entity.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias))
                {
                    startDate = TypeUtils.Cast<DateTime?>(entity.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias]);
                }
                else if (entity.Origin != null && entity.Origin.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias) && entity.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias] != null)
                {
                    startDate = TypeUtils.Cast<DateTime?>(entity.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias]);
                }

                if (entity.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias))
                {
                    endDate = TypeUtils.Cast<DateTime?>(entity.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias]);
                }
                else if (entity.Origin != null && entity.Origin.AnalysisFields.Keys.Contains(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias) && entity.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias] != null)
                {
                    endDate = TypeUtils.Cast<DateTime?>(entity.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias]);
                }

                // Three cases fail: a start later than the end; with no origin, a start in the
                // future and no end; and with no origin, an end in the past and no start. For
                // example, an edit that sets only the start to tomorrow fails when there is no
                // origin, but passes when the origin holds an end date later than that start.
                if ((startDate.HasValue && endDate.HasValue && startDate > endDate) ||
                    (entity.Origin == null && startDate.HasValue && endDate == null && startDate > DateTime.UtcNow) ||
                    (entity.Origin == null && startDate == null && endDate != null && endDate < DateTime.UtcNow))
                {
                    // The problem is always attached to EndDate, whichever date is at fault;
                    // RelatedFieldValue carries the resolved start, which may be null.
                    res.Add(new AnalysisFieldValidationModel(AnalysisField.EndDate, "End date should be equal or later than start date", entity.AnalysisCode, entity.SampleId)
                    {
                        RelatedFieldValue = startDate
                    });
                }
            }

            res.AddRange(AnalysisFieldsValidation(entity, isOracle));

            // Skipped for mobile contexts. Otherwise it adds a single entry, however many results
            // carry the raw-result key.
            if (!_applicationContext.IsMobile && entity.Results.Any() && !entity.AccessRightsAndPermissions.AllowRawResultManualEntry)
            {
                if (entity.Results.Any(x => x.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.RawResult].QueryAlias)))
                {
                    res.Add(new EntityValidationModel(EntityType.Analysis, "The Raw Result can only be modified when ALLOW_RAW_RESULT_MANUAL_ENTRY is turned on.",
                        entity.AnalysisCode, entity.SampleId));
                }
            }

            foreach (TRes result in entity.Results)
            {
                res.AddRange(_resultValidator.DoValidation(result, isOracle));
            }

            return res;
        }

        /// <summary>
        /// Calls DoValidation again, so every check runs anew; only each problem's Name and Message
        /// survive.
        /// </summary>
        public IEnumerable<System.Tuple<string, string>> Validate(TotalAnalysisModel<TRes, TSpec> entity, bool isOracle)
        {
            return DoValidation(entity, isOracle).Select(x =>
                new System.Tuple<string, string>(x.Name, x.Message));
        }

        /// <summary>
        /// Checks every submitted analysis field against its field description. Keys that the
        /// query-alias map does not recognise give a null field and are skipped without any error.
        /// </summary>
        private IEnumerable<EntityValidationModel> AnalysisFieldsValidation(TotalAnalysisModel<TRes, TSpec> analysis, bool isOracle)
        {
            List<EntityValidationModel> res = new List<EntityValidationModel>();
            FieldMapping<AnalysisField> map = new FieldMapping<AnalysisField>(FieldMapType.QueryAlias, AnalysisMapping.Map);
            foreach (KeyValuePair<string, object> analysisField in analysis.AnalysisFields)
            {
                AnalysisField? field = map[analysisField.Key];
                if (field != null)
                {
                    FieldDescriptionRecord description = AnalysisFieldDescription.Description[field.Value];
                    if (!description.IsNullable)
                    {
                        // A null value, or a blank or whitespace-only string, in a non-nullable
                        // field gives "Field is required." The continue then skips the length,
                        // charset, type and range checks for that field, so it gets only that one
                        // error.
                        if (analysisField.Value == null || (description.Type == FieldType.String && string.IsNullOrWhiteSpace((string)analysisField.Value)))
                        {
                            res.Add(new AnalysisFieldValidationModel(field.Value, "Field is required.", analysis.AnalysisCode, analysis.SampleId));
                            continue;
                        }
                    }

                    // Length is compared in characters against the description's Length, so a
                    // 51-character value in a field described with length 50 fails.
                    if (description.Type == FieldType.String && analysisField.Value != null && ((string)analysisField.Value).Length > description.Length)
                    {
                        res.Add(new AnalysisFieldValidationModel(field.Value, $"The {analysisField.Key} field must be a string with a maximum length of '{description.Length}'.",
                            analysis.AnalysisCode, analysis.SampleId));
                    }

                    if (description.Type == FieldType.String && analysisField.Value != null && description.CheckCharSet && !((string)analysisField.Value).CheckCharSet(this._applicationConfig.CharSetType))
                    {
                        res.Add(new AnalysisFieldValidationModel(field.Value, this._applicationConfig.CharSetType == CharSetType.ASCII ? "Only ASCII characters are allowed." : "Only Latin1 characters are allowed.", analysis.AnalysisCode, analysis.SampleId));
                    }

                    // Null values skip the type check. A value that cannot be cast to its declared
                    // Bool, Date, Float or Int type gets a generic "not valid" entry.
                    if (analysisField.Value != null && ((description.Type == FieldType.Bool && !TypeUtils.TryCast<bool>(analysisField.Value)) ||
                        (description.Type == FieldType.Date && !TypeUtils.TryCast<DateTime>(analysisField.Value)) ||
                        (description.Type == FieldType.Float && !TypeUtils.TryCast<float>(analysisField.Value)) ||
                        (description.Type == FieldType.Int && !TypeUtils.TryCast<int>(analysisField.Value))))
                    {
                        res.Add(new AnalysisFieldValidationModel(field.Value, $"Not valid value for {analysisField.Key}", analysis.AnalysisCode, analysis.SampleId));
                    }

                    // Range checks run only on values that cast to int, so a value already
                    // reported as not valid gets no range entry as well. A small-int flag takes
                    // precedence over any IntRange in the description.
                    if (analysisField.Value != null && description.Type == FieldType.Int && TypeUtils.TryCast<int>(analysisField.Value, out int intValue))
                    {
                        if (description.IsSmallInt)
                        {
                            // The bounds depend on isOracle: ±9999 for Oracle, otherwise the
                            // 16-bit range. For example, 10000 fails only under Oracle, while
                            // 40000 fails under both.
                            if (isOracle)
                            {
                                if (intValue > 9999 || intValue < -9999)
                                {
                                    res.Add(new AnalysisFieldValidationModel(field.Value, $"Value for {analysisField.Key} must be in diapason [-9999, 9999]", analysis.SampleId));
                                }
                            }
                            else
                            {
                                if (intValue > 32767 || intValue < -32768)
                                {
                                    // The shifts print as -32768 and 32767, matching the bounds
                                    // tested just above.
                                    res.Add(new AnalysisFieldValidationModel(field.Value, $"Value for {analysisField.Key} must be in diapason [{-(1 << 15)}, {(1 << 15) - 1}]", analysis.SampleId));
                                }
                            }
                        }
                        else if (description.IntRange != null)
                        {
                            // Both ends of IntRange are inclusive: with From 1 and To 10, 1 and 10
                            // pass and 0 and 11 fail.
                            if (intValue < description.IntRange.From || intValue > description.IntRange.To)
                            {
                                res.Add(new AnalysisFieldValidationModel(field.Value, $"Value for {analysisField.Key} must be in diapason [{description.IntRange.From}, {description.IntRange.To}]", analysis.SampleId));
                            }
                        }
                    }
                }
            }

            return res;
        }
    }
}
