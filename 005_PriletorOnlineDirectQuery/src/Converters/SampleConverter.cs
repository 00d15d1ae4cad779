/*
 * Prepares sample queries and shapes their results. ToRequestParams builds a query-parameter
 * object of type T, either as a new instance or by deserialising the tile's JSON parameter. It
 * then validates that object's data annotations and copies the filter, paging and sorting values
 * onto it. ToDatamartOutputModel drops excluded columns, renames keys to the field definitions'
 * casing and converts each value according to the field's display mode. The remaining methods map
 * a ColumnType to a JointType or ResultDataType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class SampleConverter
    {
        public static T ToRequestParams<T>(this PageRequest<SampleFilter> request) where T : class, ISamplePageEngine, new()
        {
            T reqObj;

            // Without a filter, a tile or its Param, a fresh default instance is used.
            if (request.Filter?.Tile?.Param == null)
            {
                reqObj = (T) Activator.CreateInstance(typeof(T));
            }
            else
            {
                reqObj = JsonConvert.DeserializeObject<T>(request.Filter.Tile.Param);
            }

            try
            {
                // Passing true validates every annotation, not only Required. Only values from the
                // tile JSON are checked: the filter values copied below are assigned after
                // validation and are never validated.
                Validator.ValidateObject(reqObj, new ValidationContext(reqObj), true);
            }
            catch (ValidationException exp)
            {
                // Failures are rethrown as JsonReaderException, the type Newtonsoft uses for
                // unreadable JSON, so callers get one exception type for bad JSON or invalid
                // values.
                throw new JsonReaderException(exp.Message);
            }

            ISamplePageEngine samplePageEngine = reqObj;
            // With no filter, nullable values stay null and the flags default to false.
            samplePageEngine.LogBatch = request.Filter?.LogBatch?.Value;
            samplePageEngine.SelectLogBatchNull = request.Filter?.LogBatch?.IsNull ?? false;
            samplePageEngine.QaqcBatch = request.Filter?.QaqcBatch?.Value;
            samplePageEngine.SelectQaqcBatchNull = request.Filter?.QaqcBatch?.IsNull ?? false;
            samplePageEngine.CollectedFrom = request.Filter?.Collected?.From;
            samplePageEngine.CollectedTo = request.Filter?.Collected?.To;
            samplePageEngine.LoginUser = request.Filter?.LoginUser;
            samplePageEngine.SampleCollector = request.Filter?.SampleCollector;
            samplePageEngine.LocCode = request.Filter?.LocCode;
            samplePageEngine.ModifiedFrom = request.Filter?.Modified?.From;
            samplePageEngine.ModifiedTo = request.Filter?.Modified?.To;
            samplePageEngine.SampleId = request.Filter?.SampleId;
            samplePageEngine.Status = request.Filter?.Status;
            samplePageEngine.SubmittedFrom = request.Filter?.Submitted?.From;
            samplePageEngine.SubmittedTo = request.Filter?.Submitted?.To;
            samplePageEngine.ShowTopViewed = request.Filter?.ShowTopViewed ?? false;
            samplePageEngine.ShowLastViewed = request.Filter?.ShowLastViewed ?? false;
            samplePageEngine.AdditionalFilter = request.Filter?.AdditionalFilter;
            samplePageEngine.ContextFilter = request.Filter?.ContextFilter;
            samplePageEngine.CheckedSamples = request.Filter?.CheckedSamples;
            samplePageEngine.CheckedGroups = request.Filter?.CheckedGroups;
            samplePageEngine.IncludeTotal = request.IncludeTotal;
            samplePageEngine.GroupFilterField = request.Filter?.GroupFilter?.FieldName;
            samplePageEngine.GroupFilterValue = request.Filter?.GroupFilter?.FieldValue;
            samplePageEngine.Fullness = request.Fullness;
            // Take maps to Limit and Skip to Offset.
            samplePageEngine.Limit = request.Take;
            samplePageEngine.Offset = request.Skip;
            samplePageEngine.SortField = request.SortField;
            samplePageEngine.SortDirection = request.SortOrder.GetTitle();

            // reqObj and samplePageEngine are the same instance, so this cast back never yields
            // null.
            reqObj = samplePageEngine as T;

            return reqObj;
        }

        public static IEnumerable<IDictionary<string, object>> ToDatamartOutputModel(this IEnumerable<IDictionary<string, object>> data, IEnumerable<FieldModel> fields, IEnumerable<string> excludedProperties, bool isOracle)
        {
            // Lower-cased titles of three display modes; the lambda below tests index 0 for user,
            // 1 for boolean and 2 for date.
            var displayModes = new[] {DisplayMode.User.GetTitle().ToLower(), DisplayMode.Boolean.GetTitle().ToLower(), DisplayMode.Date.GetTitle().ToLower()};

            // Each kept key takes the casing of its matching field name, or is lower-cased when no
            // field matches. If two source keys map to one target, ToDictionary throws
            // ArgumentException: keys "LocCode" and "LOCCODE" with a field "LocCode" would do
            // this. The result compares keys without case, and the Select is lazy, so each
            // enumeration converts again.
            return data.Select(dic => new Dictionary<string, object>(dic.Where(kv => !excludedProperties.Any(p => p.Equals(kv.Key, StringComparison.InvariantCultureIgnoreCase)))
                .ToDictionary(pair => fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.InvariantCultureIgnoreCase))?.FieldName ?? pair.Key?.ToLower(),
                    (pair) =>
                    {
                        // The field is matched without case and its display mode lower-cased, so
                        // "User" and "USER" both select the user branch.
                        var displayMode = fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.InvariantCultureIgnoreCase))?.DisplayMode?.ToLower();

                        if (displayMode == displayModes[0])
                        {
                            // User values come with companion columns named by suffix. The
                            // upper-case suffix is read first; the mixed-case one is used only
                            // when that value is null.
                            return new SampleUser
                            {
                                Initials = pair.Value?.ToString(),
                                DefaultPhoto = (string)((dic[pair.Key + "PHOTO"]) ?? (dic[pair.Key + "Photo"])),
                                ImageLink = (string)((dic[pair.Key + "LINK"]) ?? (dic[pair.Key + "Link"])),
                                CurrentState = (string)((dic[pair.Key + "CURRENTSTATE"]) ?? (dic[pair.Key + "CurrentState"]))
                            };
                        }

                        if (displayMode == displayModes[1])
                        {
                            // A bool passes through; otherwise an integer string maps 0 to false
                            // and any other number to true. "1" gives true, while "Y" or null
                            // gives null.
                            if (pair.Value is bool)
                            {
                                return pair.Value;
                            }

                            return int.TryParse(pair.Value?.ToString(), out var intVal)
                                ? Convert.ToBoolean(intVal)
                                : (object)null;
                        }

                        if (displayMode == displayModes[2])
                        {
                            // Dates before MinValidDate become null; later dates keep their clock
                            // value and are only tagged UTC, without a shift.
                            return DateTime.TryParse(pair.Value?.ToString(), out var dateTimeVal)
                                ? dateTimeVal < ConfigurationConstants.MinValidDate ? (object)null : DateTime.SpecifyKind(dateTimeVal, DateTimeKind.Utc)
                                : (object)null;
                        }

                        // Fields with any other display mode, or with no matching field, keep
                        // their value unchanged.
                        return pair.Value;
                    }),
                StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Every type outside the listed ones, Undefined included, falls back to Text.
        /// </summary>
        public static JointType ToJointType(this ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Datetime:
                case ColumnType.Date:
                    return JointType.Date;
                case ColumnType.Smallint:
                case ColumnType.Bit:
                    return JointType.Boolean;
                case ColumnType.Int:
                case ColumnType.Number:
                case ColumnType.Float:
                    return JointType.Real;
                default:
                    return JointType.Text;
            }
        }

        public static JointType GetJointType(this FieldModel model)
        {
            if (model == null)
            {
                return JointType.Text;
            }

            // An unknown or missing DataType title becomes Undefined, which ToJointType maps to
            // Text.
            if (!EnumUtils.TryGetByTitle(model.DataType, out ColumnType columnType))
            {
                columnType = ColumnType.Undefined;
            }

            return columnType.ToJointType();
        }

        /// <summary>
        /// Numeric types map to Unknown. Unlike ToJointType, any unlisted type, Undefined included,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static ResultDataType ToResultType(this ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Datetime:
                case ColumnType.Date:
                    return ResultDataType.Date;
                case ColumnType.Smallint:
                case ColumnType.Bit:
                    return ResultDataType.Boolean;
                case ColumnType.Int:
                case ColumnType.Number:
                case ColumnType.Float:
                    return ResultDataType.Unknown;
                case ColumnType.Varchar:
                case ColumnType.NVarchar:
                case ColumnType.Text:
                case ColumnType.Char:
                    return ResultDataType.String;
                case ColumnType.Image:
                    return ResultDataType.Image;
                default:
                    throw new ArgumentOutOfRangeException(nameof(columnType));
            }
        }
    }
}
