/*
 * Checks a logged-in sample against its template and returns a list of validation errors instead
 * of throwing. The public entry points combine the base sample checks with three sources of
 * errors. The template's SAMPLE rows are checked against the sample's mapped fields, and its
 * SUSERFLDS rows against the user fields. Each analysis is checked through its flags for analyst,
 * instrument and method reference. Both field passes first apply each template row's required,
 * uppercase, length and picklist rules, then flag as readonly any supplied field that no template
 * row covers. Without a template, neither field pass reports anything.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Linq;
    using Common.FieldDescriptions;
    using Common.FieldMaps;
    using Common.Utils;
    using Common.Enums;
    using Online.Enums;
    using Online.Models.PageModels;
    using Online.Models.PickListModels;
    using Abstract.Validators;
    using Online.Models;
    using SIMC.Models;
    using DirectQuery.Converters;

    /// <summary>
    /// Simple validator to validate models
    /// </summary>
    public class SampleLoginValidator : SampleValidator<LoginAnalysisModel, LoginResultModel, LoginSpecModel>, ISampleLoginValidator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleLoginValidator" /> class.
        /// </summary>
        /// <param name="analysisValidator">The analysis validator.</param>
        /// <param name="applicationConfig">The application config.</param>
        public SampleLoginValidator(
            IAnalysisValidator<LoginResultModel, LoginSpecModel> analysisValidator,
            IApplicationConfig applicationConfig) : base(analysisValidator, applicationConfig)
        {
        }

        /// <summary>
        /// Does the validation.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public override IEnumerable<EntityValidationModel> DoValidation(TotalSampleModel<LoginAnalysisModel, LoginResultModel, LoginSpecModel> entity, bool isOracle)
        {
            // The cast assumes that the total sample passed in is a LoginSampleModel, and any
            // other subtype throws InvalidCastException here. Base errors come first in the
            // returned list, followed by the login-specific ones.
            var result = new List<EntityValidationModel>(base.DoValidation(entity, isOracle));
            result.AddRange(this.DoValidation((LoginSampleModel)entity, isOracle));
            return result;
        }

        /// <summary>
        /// Does the validation.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public IEnumerable<EntityValidationModel> DoValidation(LoginSampleModel entity, bool isOracle)
        {
            // Errors are collected in a fixed order: sample fields, then user fields, then
            // analyses in their list order.
            var result = new List<EntityValidationModel>();
            result.AddRange(this.SampleFieldsValidate(entity));
            result.AddRange(this.UserFieldsValidate(entity));
            // Each analysis is checked on its own against three precomputed flags, so one analysis
            // can add up to three errors, each keyed by its analysis code and the sample id.
            foreach (var analysis in entity.Analyses)
            {
                if (!analysis.IsAnalystCorrect)
                {
                    result.Add(new EntityValidationModel(
                        EntityType.Analysis,
                        "Selected analyst is not valid for assignment.",
                        analysis.AnalysisCode,
                        entity.SampleId));
                }
                if (!analysis.IsInstrumentCorrect)
                {
                    result.Add(new EntityValidationModel(
                        EntityType.Analysis,
                        "Selected instrument is not valid for assignment.",
                        analysis.AnalysisCode,
                        entity.SampleId));
                }
                if (!analysis.IsMethodRefCorrect)
                {
                    result.Add(new EntityValidationModel(
                        EntityType.Analysis,
                        "Entered method reference is not from picklist.",
                        analysis.AnalysisCode,
                        entity.SampleId));
                }
            }

            return result;
        }

        /// <summary>
        ///   Validates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public IEnumerable<Tuple<string, string>> Validate(LoginSampleModel entity, bool isOracle) =>
            this.DoValidation(entity, isOracle).Select(x => new Tuple<string, string>(x.Name, x.Message));

        /// <summary>
        /// Works in two passes that use the mapping table in opposite directions, because template
        /// rows name database columns while SampleFields is keyed by query alias.
        /// </summary>
        private IEnumerable<EntityValidationModel> SampleFieldsValidate(LoginSampleModel sample)
        {
            var result = new List<EntityValidationModel>();

            if (sample.Template != null)
            {
                // This mapper turns a template column name into a SampleField, and a SampleField
                // into its query alias, which is the key used in SampleFields.
                var sampleMapper = new FieldMapping<SampleField>(
                    FieldMapType.ColumnName,
                    FieldMapType.QueryAlias,
                    SampleMapping.Map);

                foreach (var templateFieldConfiguration in sample.Template.SampleLoginConfiguration
                    .Where(x => x.TableName == "SAMPLE"))
                {
                    // The template's column name becomes a SampleField, and that field becomes its
                    // alias. Rows whose column has no mapping or no alias are skipped without an
                    // error.
                    var sampleField = sampleMapper[templateFieldConfiguration.FieldName];
                    var fieldName = sampleMapper[sampleField];
                    if (sampleField.HasValue && !string.IsNullOrEmpty(fieldName))
                    {
                        var fieldDescription = SampleFieldDescription.Description[sampleField.Value];
                        var containsField = sample.SampleFields.ContainsKey(fieldName);
                        // A field absent from the dictionary is treated as null, so for a new
                        // sample a missing mandatory field and an explicit null both fail the
                        // required check.
                        var value = containsField ? sample.SampleFields[fieldName] : null;

                        // check if the Mandatory flag was set
                        if (templateFieldConfiguration.Mandatory && (sample.IsNew || containsField))
                        {
                            // For an existing sample, only fields it actually sends are required,
                            // so an update that leaves a mandatory field out passes. An empty
                            // string counts as missing only for String-typed fields.
                            if (
                                value == null ||
                                fieldDescription.Type == FieldType.String && string.IsNullOrEmpty((string)value))
                            {
                                result.Add(new SampleFieldValidationModel(
                                    sampleField.Value,
                                    "Field is required.",
                                    sample.SampleId));
                                // Because of the continue, a field reports at most one of the
                                // required, uppercase and length errors, and a required error also
                                // skips the picklist check.
                                continue;
                            }
                        }

                        // проверка по типу
                        if (fieldDescription.Type == FieldType.String && !string.IsNullOrEmpty((string)value))
                        {
                            // The pattern matches any ASCII lowercase letter anywhere in the
                            // value, so "ABc" fails while "AB1" and "ABä" pass.
                            var regLower = new Regex("[a-z]");
                            if (templateFieldConfiguration.PropUpper && regLower.IsMatch((string)value))
                            {
                                result.Add(new SampleFieldValidationModel(
                                    sampleField.Value,
                                    "The value must be uppercase.",
                                    sample.SampleId));
                                continue;
                            }
                            // A FieldSize of zero or less turns the length limit off. With
                            // FieldSize 10, an 11-character value fails and a 10-character one
                            // passes.
                            if (templateFieldConfiguration.FieldSize > 0 &&
                                ((string)value).Length > templateFieldConfiguration.FieldSize)
                            {
                                result.Add(new SampleFieldValidationModel(
                                    sampleField.Value,
                                    "String length exceeded.",
                                    sample.SampleId));
                                continue;
                            }
                        }

                        // check value by picklist
                        if (!string.IsNullOrEmpty(templateFieldConfiguration.SelectPickListValue) &&
                            templateFieldConfiguration.Mandatory)
                        {
                            // Picklist checks run only for mandatory rows that name a picklist. If
                            // the sample carries no picklists, or none with that name, the value
                            // is accepted. Values are compared as strings through ToString.
                            var specPicklist = sample.TemplatePickLists?.FirstOrDefault(
                                pl => pl.Name == templateFieldConfiguration.SelectPickListValue);
                            if (specPicklist != null)
                            {
                                // A null value fails this check as well.
                                if (value == null || !specPicklist.Items.Contains(value.ToString()))
                                {
                                    result.Add(new SampleFieldValidationModel(
                                        sampleField.Value,
                                        "Value must be from picklist.",
                                        sample.SampleId));
                                }
                            }
                        }
                    }
                }

                // The reversed mapper turns a query alias into a SampleField and that field into
                // its column name, so SampleFields keys can be joined to template FieldName
                // values.
                sampleMapper = new FieldMapping<SampleField>(
                    FieldMapType.QueryAlias,
                    FieldMapType.ColumnName,
                    SampleMapping.Map);

                // проверка на readonly sample fields. Keys that name no sample field are skipped,
                // as the insert script skips them.
                foreach (var readonlyField in sample.SampleFields
                    .GroupJoin(
                        sample.Template.SampleLoginConfiguration.Where(x => x.TableName == "SAMPLE"),
                        sf => sampleMapper[sampleMapper[sf.Key]],
                        tsf => tsf.FieldName,
                        (sf, tsf) => new
                        {
                            SampleField = sf,
                            TemplateSampleField = tsf
                        })
                    .Where(x => !x.TemplateSampleField.Any() && sampleMapper[x.SampleField.Key].HasValue))
                {
                    // Only keys with no SAMPLE template row reach this point, so this error never
                    // duplicates one from the first pass over template rows.
                    result.Add(new SampleFieldValidationModel(
                        sampleMapper[readonlyField.SampleField.Key].Value,
                        "Field is readonly.",
                        sample.SampleId));
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors the sample-field checks for user fields. Here the fields are keyed directly by
        /// the template's field name, and each field's type comes from its matching user field
        /// description rather than from a fixed description table. Without a template the result is
        /// empty.
        /// </summary>
        private IEnumerable<EntityValidationModel> UserFieldsValidate(LoginSampleModel sample)
        {
            var result = new List<EntityValidationModel>();

            if (sample.Template != null)
            {
                foreach (var templateFieldConfiguration in sample.Template.SampleLoginConfiguration
                    .Where(x => x.TableName == "SUSERFLDS"))
                {
                    // Template rows that have no matching user field description are skipped
                    // entirely, even if the sample supplies a value for them.
                    var userFieldDescription = sample.UserFieldDescriptions.FirstOrDefault(
                        ufd => ufd.FieldName == templateFieldConfiguration.FieldName);
                    if (userFieldDescription != null)
                    {
                        var containsField =
                            sample.UserFields.ContainsKey(templateFieldConfiguration.FieldName);
                        var value = containsField ? sample.UserFields[templateFieldConfiguration.FieldName] : null;
                            
                        // The string checks below run only when DataType resolves through its
                        // title to a column type of the text kind.
                        var valType = default(ColumnType);
                        EnumUtils.TryGetByTitle(userFieldDescription.DataType, out valType);

                        // check if template User Field is readOnly, and it was in userfield (overrided in wizard (login))
                        if (templateFieldConfiguration.PropReadOnly & containsField)
                        {
                            // A readonly row that the sample supplies reports only this error,
                            // since the else branch keeps the required, type and picklist checks
                            // from running for it. A readonly row that the sample omits goes
                            // through the normal checks instead.
                            result.Add(new SampleUserFieldValidationModel(
                                templateFieldConfiguration.FieldName,
                                "Field is readonly.",
                                sample.SampleId));
                        }
                        else
                        {
                            // check if the Mandatory flag was set
                            if (templateFieldConfiguration.Mandatory && (sample.IsNew || containsField))
                            {
                                // As with sample fields, an empty string counts as missing only
                                // when the column type resolved to a text type.
                                if (
                                    value == null ||
                                    valType != ColumnType.Undefined && valType.ToJointType() == JointType.Text && string.IsNullOrEmpty((string)value))
                                {
                                    result.Add(new SampleUserFieldValidationModel(
                                        templateFieldConfiguration.FieldName,
                                        "Field is required.",
                                        sample.SampleId));
                                    // As with sample fields, the continue stops the uppercase,
                                    // length and picklist checks once a field is reported as
                                    // required.
                                    continue;
                                }
                            }

                            // проверка по типу
                            if (valType != ColumnType.Undefined && valType.ToJointType() == JointType.Text && !string.IsNullOrEmpty((string)value))
                            {
                                // This is the same uppercase rule as for sample fields: any ASCII
                                // lowercase letter fails.
                                var regLower = new Regex("[a-z]");
                                if (templateFieldConfiguration.PropUpper && regLower.IsMatch((string)value))
                                {
                                    result.Add(new SampleUserFieldValidationModel(
                                        templateFieldConfiguration.FieldName,
                                        "The value must be uppercase.",
                                        sample.SampleId));
                                    continue;
                                }
                                // A FieldSize of zero or less means no length limit. Otherwise a
                                // value longer than FieldSize characters fails.
                                if (templateFieldConfiguration.FieldSize > 0)
                                {
                                    if (((string)value).Length > templateFieldConfiguration.FieldSize)
                                    {
                                        result.Add(new SampleUserFieldValidationModel(
                                            templateFieldConfiguration.FieldName,
                                            "String length exceeded.",
                                            sample.SampleId));
                                        continue;
                                    }
                                }
                            }

                            // check value by picklist
                            if (!string.IsNullOrEmpty(templateFieldConfiguration.SelectPickListValue) &&
                                templateFieldConfiguration.Mandatory)
                            {
                                // The picklist is looked up by name among the sample's template
                                // picklists. A missing list accepts any value, and a null value
                                // fails against a list that exists.
                                var specPicklist = sample.TemplatePickLists?.FirstOrDefault(
                                    pl => pl.Name == templateFieldConfiguration.SelectPickListValue);
                                if (specPicklist != null)
                                {
                                    if (value == null || !specPicklist.Items.Contains(value.ToString()))
                                    {
                                        result.Add(new SampleUserFieldValidationModel(
                                            templateFieldConfiguration.FieldName,
                                            "Value must be from picklist.",
                                            sample.SampleId));
                                    }
                                }
                            }
                        }
                    }
                }

                // check if all user fields was loaded according template if it has them
                foreach (var uFields in sample.UserFields
                    .GroupJoin(
                        sample.Template.SampleLoginConfiguration.Where(x => x.TableName == "SUSERFLDS"),
                        uf => uf.Key, tuf => tuf.FieldName,
                        (uf, tuf) => new
                        {
                            UserField = uf,
                            TemplateUserField = tuf
                        })
                    .Where(x => !x.TemplateUserField.Any()))
                {
                    // Any supplied user field whose key has no SUSERFLDS template row is rejected
                    // as readonly. Keys are matched with default string equality, which is
                    // case-sensitive. Keys that do have a template row were handled above, so each
                    // key gets this error at most once.
                    result.Add(new SampleUserFieldValidationModel(
                        uFields.UserField.Key,
                        "Field is readonly.",
                        sample.SampleId));
                }
            }

            return result;
        }
    }
}
