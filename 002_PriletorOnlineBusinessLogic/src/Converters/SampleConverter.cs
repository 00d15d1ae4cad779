/*
 * Turns flat query rows, each a column-to-value dictionary, into a nested sample, analysis and
 * result model. Sample rows and analysis rows are each grouped by sample number. The analysis rows
 * of a sample are split by analysis code, and the rows of each analysis are split again by result
 * number. The first row of each group gives the record's own fields, read by query alias through
 * the mapping tables, converted by the field description's type and stored under the name that
 * mappingDirection selects; all rows of a group are scanned for spec fields. ToResultType
 * separately maps a field type to a result data type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldDescriptions;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Tuple = System.Tuple;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class SampleConverter
    {
        public static IEnumerable<SampleSyncModel> ToSampleSyncModel(
            this IEnumerable<IDictionary<string, object>> samplesData,
            IEnumerable<FieldModel> fields,
            FieldMapType mappingDirection = FieldMapType.WebName
        )
        {
            // With no analysis rows, every sample gets empty Analyses, and every sample with
            // access right 2 is dropped by the check below.
            var analysesData = Enumerable.Empty<IDictionary<string, object>>();

            return ToSampleSyncModel(samplesData, analysesData, fields, mappingDirection);
        }

        public static IEnumerable<SampleSyncModel> ToSampleSyncModel(
            this IEnumerable<IDictionary<string, object>> samplesData,
            IEnumerable<IDictionary<string, object>> analysesData,
            IEnumerable<FieldModel> fields,
            FieldMapType mappingDirection = FieldMapType.WebName
        )
        {
            var model = new List<SampleSyncModel>();
            // Rows are grouped by the column the mapping names as the sample number's QueryAlias.
            // A sample may span several rows; beyond the first, those rows are used only for its
            // spec fields.
            var samplesDataGropedBySampleId = samplesData.GroupBy(s => s[SampleMapping.Map[SampleField.Sampno].QueryAlias]);
            var analysesDataGropedBySampleId = analysesData.GroupBy(a => a[AnalysisMapping.Map[AnalysisField.Sampno].QueryAlias]);

            foreach (var sample in samplesDataGropedBySampleId)
            {
                // The first row of the group is copied into a case-insensitive dictionary, so the
                // fixed column names read below match whatever casing the row uses. Later rows do
                // not feed the sample's own fields.
                var sampleData = new Dictionary<string, object>(sample.First(), StringComparer.InvariantCultureIgnoreCase);
                // Group keys are cast to string before comparing, so the sample number column must
                // hold strings or null. The matching analysis rows are then split by analysis
                // code, one group per analysis.
                var analysisData =
                    analysesDataGropedBySampleId.FirstOrDefault(ag => (string) ag.Key == (string) sample.Key)
                        ?.GroupBy(x => x[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias]);

                // A sample with access right 2 is kept only for the analyses it brings; with no
                // analysis group of its own it is dropped.
                if (TypeUtils.Cast<int>(sampleData["AccessRight"]) == 2
                    && (analysisData == null || !analysisData.Any()))
                {
                    continue;
                }

                var sampleSyncModel = new SampleSyncModel {
                    SampleFields = new Dictionary<string, object>()
                };

                // Only mapped columns present in the row are copied. An absent column leaves no
                // key at all, rather than a null entry.
                foreach (var mappingRecord in SampleMapping.Map)
                {
                    if (sampleData.ContainsKey(mappingRecord.Value.QueryAlias))
                    {
                        var description = SampleFieldDescription.Description[mappingRecord.Key];
                        if (description.Type == FieldType.Bool)
                        {
                            // Bool columns are true only when the value's text is "-1": -1 gives
                            // true, while 0, 1 or null give false.
                            sampleSyncModel.SampleFields[mappingRecord.Value[mappingDirection]] =
                                sampleData[mappingRecord.Value.QueryAlias]?.ToString() == "-1";
                        }
                        else if (description.Type == FieldType.Date)
                        {
                            sampleSyncModel.SampleFields[mappingRecord.Value[mappingDirection]] =
                                TypeUtils.Cast<DateTime?>(sampleData[mappingRecord.Value.QueryAlias]);
                        }
                        else if (description.Type == FieldType.Int)
                        {
                            // Only Int fields marked nullable keep null as a possible value; the
                            // others are cast to int.
                            sampleSyncModel.SampleFields[mappingRecord.Value[mappingDirection]] =
                                description.IsNullable
                                    ? TypeUtils.Cast<int?>(sampleData[mappingRecord.Value.QueryAlias])
                                    : TypeUtils.Cast<int>(sampleData[mappingRecord.Value.QueryAlias]);
                        }
                        else {
                            sampleSyncModel.SampleFields[mappingRecord.Value[mappingDirection]] =
                                sampleData[mappingRecord.Value.QueryAlias];
                        }
                    }
                }

                // Any value other than "0", null included, makes the sample read-only. The fixed
                // columns read here must exist in the row, since the dictionary indexer throws on
                // a missing key.
                sampleSyncModel.IsReadonly = sampleData["ISREADONLY"]?.ToString() != "0";
                sampleSyncModel.CollectionGroupId = TypeUtils.Cast<long?>(sampleData["CollectionGroupId"]);
                // SpecifyKind labels the value as UTC without shifting it, so 10:00 stays 10:00.
                sampleSyncModel.CollectionGroupSampleCreatedOn =
                    DateTime.SpecifyKind(TypeUtils.Cast<DateTime>(sampleData["CollectionGroupSampleCreatedOn"]), DateTimeKind.Utc);
                sampleSyncModel.CollectionGroupSampleSampOrder = TypeUtils.Cast<int>(sampleData["CollectionGroupSampleSampOrder"]);
                sampleSyncModel.CollectionGroupOwnerId = TypeUtils.Cast<int?>(sampleData["CollectionGroupOwnerId"]);

                // This is a deferred query. It joins the sample's columns with the user fields by
                // lower-cased name and runs again each time UserFields is enumerated, so it holds
                // on to sampleData and fields.
                sampleSyncModel.UserFields =
                    from kv in sampleData
                    join f in fields.Where(ff => ff.IsUserField) on kv.Key.ToLower() equals f.FieldName.ToLower()
                    select new SampleUserFieldModel {
                        // The user field's Id is its column name, even though the join matched on
                        // FieldName.
                        Id = f.ColumnName,
                        Value = UserFieldConverter.CastUserFieldValue(kv.Value),
                        Type = DirectQuery.Converters.SampleConverter.GetJointType(f).GetTitle(),
                        DataLength = f.DataLength,
                        IsNullable = f.IsNullable
                    };

                // All rows of the sample are regrouped by spec field name, and the first row of
                // each name gives one spec field.
                var sampleSpecFieldsGroupedBySifldName = sample.GroupBy(x => x["SIFLDNAME"]);
                var sampleSpecFields = new List<SpecFieldModel>();

                foreach (var flds in sampleSpecFieldsGroupedBySifldName)
                {
                    var specFieldData = flds.First();
                    var fldn = specFieldData["SIFLDNAME"];
                    // The group with a null name is skipped. FIELDNUM and FORMNO are unboxed
                    // directly, so they must hold boxed ints.
                    if (fldn != null)
                    {
                        sampleSpecFields.Add(new SpecFieldModel
                        {
                            FieldName = (string)fldn,
                            FieldValue = (string)specFieldData["FLDVALUE"],
                            FieldPrompt = (string)specFieldData["FLDPROMPT"],
                            FieldNumber = (int)specFieldData["FIELDNUM"],
                            FormNo = (int)specFieldData["FORMNO"]
                        });
                    }
                }

                sampleSyncModel.SpecFields = sampleSpecFields;

                // A sample with no analysis rows gets an empty sequence rather than null.
                sampleSyncModel.Analyses = analysisData?.ToAnalysisSyncModel(mappingDirection) ?? Enumerable.Empty<AnalysisSyncModel>();

                model.Add(sampleSyncModel);
            }

            return model;
        }


        /// <summary>
        /// Builds one analysis per group, where each group holds every row of one analysis code; a
        /// null argument yields an empty list.
        /// </summary>
        public static IEnumerable<AnalysisSyncModel> ToAnalysisSyncModel(
            this IEnumerable<IGrouping<object, IDictionary<string, object>>> analyses,
            FieldMapType mappingDirection = FieldMapType.WebName
        )
        {
            var model = new List<AnalysisSyncModel>();

            if (analyses != null)
            {
                foreach (var analysisGrouping in analyses)
                {
                    var analysisSyncModel = new AnalysisSyncModel {
                        AnalysisFields = new Dictionary<string, object>()
                    };
                    // The first row supplies the analysis fields, and all rows of the group are
                    // reused below for spec fields and results.
                    var analysis = analysisGrouping.First();

                    foreach (var mappingRecord in AnalysisMapping.Map)
                    {
                        // EditLevels is kept out of this path because it is read from a
                        // differently named column in the branch below.
                        if (mappingRecord.Key != AnalysisField.EditLevels && analysis.ContainsKey(mappingRecord.Value.QueryAlias))
                        {
                            var fieldType = AnalysisFieldDescription.Description[mappingRecord.Key].Type;
                            if (fieldType == FieldType.Bool)
                            {
                                analysisSyncModel.AnalysisFields[mappingRecord.Value[mappingDirection]] =
                                    analysis[mappingRecord.Value.QueryAlias]?.ToString() == "-1";
                            }
                            else if (fieldType == FieldType.Date)
                            {
                                analysisSyncModel.AnalysisFields[mappingRecord.Value[mappingDirection]] =
                                    TypeUtils.Cast<DateTime?>(analysis[mappingRecord.Value.QueryAlias]);
                            }
                            else if (fieldType == FieldType.Int)
                            {
                                // Unlike samples, Int analysis fields are always cast to int?,
                                // whatever the description's IsNullable says.
                                analysisSyncModel.AnalysisFields[mappingRecord.Value[mappingDirection]] =
                                    TypeUtils.Cast<int?>(analysis[mappingRecord.Value.QueryAlias]);
                            }
                            else
                            {
                                analysisSyncModel.AnalysisFields[mappingRecord.Value[mappingDirection]] =
                                    analysis[mappingRecord.Value.QueryAlias];
                            }
                        } else if (mappingRecord.Key == AnalysisField.EditLevels && analysis.ContainsKey("analysis_" + mappingRecord.Value.QueryAlias)) {
                            // EditLevels comes only from the column named "analysis_" plus its
                            // alias, and it is stored unconverted.
                            analysisSyncModel.AnalysisFields[mappingRecord.Value[mappingDirection]] =
                                analysis["analysis_" + mappingRecord.Value.QueryAlias];
                        }
                    }

                    // Here only "1" means read-only, and null or any other value leaves the
                    // analysis editable, the reverse of the sample's default.
                    analysisSyncModel.IsReadonly = analysis["ANALYSISISREADONLY"]?.ToString() == "1";

                    // Spec fields follow the sample logic with the SA-named columns, and they also
                    // take the form name.
                    var analysisSpecFieldsGroupedBySifldName = analysisGrouping.GroupBy(x => x["SASIFLDNAME"]);
                    var analysisSpecFields = new List<SpecFieldModel>();

                    foreach (var flds in analysisSpecFieldsGroupedBySifldName)
                    {
                        var specFieldData = flds.First();
                        var fldn = specFieldData["SASIFLDNAME"];
                        if (fldn != null)
                        {
                            analysisSpecFields.Add(new SpecFieldModel
                            {
                                FieldName = (string)fldn,
                                FieldValue = (string)specFieldData["SAFLDVALUE"],
                                FieldPrompt = (string)specFieldData["SAFLDPROMPT"],
                                FieldNumber = (int)specFieldData["SAFIELDNUM"],
                                FormNo = (int)specFieldData["SAFORMNO"],
                                FormName = (string)specFieldData["SASIFORMNAME"]
                            });
                        }
                    }

                    analysisSyncModel.SpecFields = analysisSpecFields;

                    // Rows of the analysis are regrouped by result number, and each group becomes
                    // one result built from its first row.
                    var resultsGroupedByLine = analysisGrouping.GroupBy(x => x[ResultMapping.Map[ResultField.RltNum].QueryAlias]);
                    var results = new List<ResultSyncModel>();

                    foreach (var resultGrouping in resultsGroupedByLine)
                    {
                        var resultSyncModel = new ResultSyncModel {
                            ResultFields = new Dictionary<string, object>()
                        };
                        var result = resultGrouping.First();

                        // A row whose ResultPart is null is skipped, so an analysis whose rows all
                        // lack it gets an empty Results list.
                        if (result[ResultMapping.Map[ResultField.ResultPart].QueryAlias] != null)
                        {
                            foreach (var mappingRecord in ResultMapping.Map)
                            {
                                if (result.ContainsKey(mappingRecord.Value.QueryAlias))
                                {
                                    var fieldType = ResultFieldDescription.Description[mappingRecord.Key].Type;
                                    if (fieldType == FieldType.Bool)
                                    {
                                        resultSyncModel.ResultFields[mappingRecord.Value[mappingDirection]] =
                                            result[mappingRecord.Value.QueryAlias]?.ToString() == "-1";
                                    }
                                    else if (fieldType == FieldType.Date)
                                    {
                                        resultSyncModel.ResultFields[mappingRecord.Value[mappingDirection]] =
                                            TypeUtils.Cast<DateTime?>(result[mappingRecord.Value.QueryAlias]);
                                    }
                                    else if (fieldType == FieldType.Int)
                                    {
                                        // As for analyses, Int result fields are always cast to
                                        // int?.
                                        resultSyncModel.ResultFields[mappingRecord.Value[mappingDirection]] =
                                            TypeUtils.Cast<int?>(result[mappingRecord.Value.QueryAlias]);
                                    }
                                    else
                                    {
                                        resultSyncModel.ResultFields[mappingRecord.Value[mappingDirection]] =
                                            result[mappingRecord.Value.QueryAlias];
                                    }
                                }
                            }

                            // The specification limits are copied only when their columns exist,
                            // and the casts require string or null values.
                            if (result.ContainsKey("LowerSpecification"))
                            {
                                resultSyncModel.LowerSpecification = (string) result["LowerSpecification"];
                            }

                            if (result.ContainsKey("LowerWarning"))
                            {
                                resultSyncModel.LowerWarning = (string) result["LowerWarning"];
                            }

                            if (result.ContainsKey("Target"))
                            {
                                resultSyncModel.Target = (string) result["Target"];
                            }

                            if (result.ContainsKey("UpperWarning"))
                            {
                                resultSyncModel.UpperWarning = (string) result["UpperWarning"];
                            }

                            if (result.ContainsKey("UpperSpecification"))
                            {
                                resultSyncModel.UpperSpecification = (string) result["UpperSpecification"];
                            }
							
                            if (result.ContainsKey("HasValidResult"))
                            {
                                // HasValidResult goes into ResultFields under its literal key, not
                                // a mapped name, and is true only for "1". IsResult below uses the
                                // same rule but is set on a property.
                                resultSyncModel.ResultFields["HasValidResult"] = result["HasValidResult"]?.ToString() == "1";
                            }
							
							if(result.ContainsKey("IsResult"))
                            {
                                resultSyncModel.IsResult = result["IsResult"]?.ToString() == "1";
                            }						

                            results.Add(resultSyncModel);
                        }
                    }

                    analysisSyncModel.Results = results;
                    model.Add(analysisSyncModel);
                }
            }

            return model;
        }

        /// <summary>
        /// Boolean and float columns are recorded as strings; any other field type throws.
        /// </summary>
        public static ResultDataType ToResultType(this FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.Date:
                    return ResultDataType.Date;
                case FieldType.Int:
                    return ResultDataType.Int;
                case FieldType.String:                
                    return ResultDataType.Text;
                case FieldType.Bool:
                case FieldType.Float:
                    return ResultDataType.String;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fieldType));
            }
        }
    }
}
