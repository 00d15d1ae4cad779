/*
 * Builds the explorer's WHERE conditions from the user's context and additional filters, joined by
 * AND. Each field model outside the batches and sample tables is looked up on the main source by
 * its FieldName. A value found under that name in either filter dictionary becomes a condition.
 * Status values become equality or IN over state indexes, and other fields go through the base
 * class's typed AddFilter. The log-batch filter and the three QA/QC batch filters are then nested
 * after the field conditions.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;

using System.Collections.Generic;
using System.Linq;

using Dapper;

using Newtonsoft.Json.Linq;

using ColumnType = Priletor.Online.Enums.ColumnType;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters
{
    public class ExplorerFieldsFilter : BaseExplorerFilter
    {
        private readonly ISamplePageEngine ParamObject;
        private readonly QSource SourceMain;
        private readonly IEnumerable<FieldModel> Fields;

        public ExplorerFieldsFilter(ISamplePageEngine paramObject, QSource sourceMain, IEnumerable<FieldModel> fields, DynamicParameters dynamicParameters, bool isOracle) : base(dynamicParameters, isOracle, QJumper.And)
        {
            ParamObject = paramObject;
            SourceMain = sourceMain;
            Fields = fields;
        }

        public override string ToString()
        {
            PrepareFilter();

            return base.ToString();
        }

        private void PrepareFilter()
        {
            AddFieldsFilter();

            // Only the log-batch filter uses a field of SourceMain. The QA/QC batch filters
            // correlate on their default alias "main" instead.
            QField logBatchField = SourceMain.GetField("logBatch");
            AddFilter(new RootLogBatchFilter(logBatchField, ParamObject, DynamicParameters, IsOracle));
            AddFilter(new RootQaqcBatchFilter(ParamObject, DynamicParameters, IsOracle));
            AddFilter(new ContextQaqcBatchFilter(ParamObject, DynamicParameters, IsOracle));
            AddFilter(new AdditionalQaqcBatchFilter(ParamObject, DynamicParameters, IsOracle));
        }

        private void AddFieldsFilter()
        {
            DisplayMode displayMode;
            ColumnType columnType;
            foreach (FieldModel model in Fields.Where(f => f.TableName != ExplorerTable.Batches.GetTitle()
                                                           && f.TableName != ExplorerTable.Sample.GetTitle()))
            {
                // The display mode and data type titles decide how the base AddFilter turns a
                // value into a condition.
                EnumUtils.TryGetByTitle(model.DisplayMode, out displayMode);
                EnumUtils.TryGetByTitle(model.DataType, out columnType);
                QField field = SourceMain.GetField(model.FieldName);
                // Context and additional values are checked separately. A field named in both
                // dictionaries gets two conditions, joined by AND.
                if (ParamObject.ContextFilter != null && ParamObject.ContextFilter.ContainsKey(model.FieldName))
                {
                    AddFilterValue(field, displayMode, columnType, ParamObject.ContextFilter[model.FieldName]);
                }

                if (ParamObject.AdditionalFilter != null && ParamObject.AdditionalFilter.ContainsKey(model.FieldName))
                {
                    AddFilterValue(field, displayMode, columnType, ParamObject.AdditionalFilter[model.FieldName]);
                }
            }
        }

        private void AddFilterValue(QField field, DisplayMode displayMode, ColumnType columnType, object filterValue)
        {
            // Custom handling is tried first, and the generic typed filter runs only when it
            // returns false.
            if (!AddedCustomFilter(field, filterValue))
                AddFilter(field, displayMode, columnType, filterValue);
        }

        private bool AddedCustomFilter(QField field, object filterValue)
        {
            ExplorerCustomField customField;
            // An alias that is not a known custom field gets the enum default; the check is only
            // for Status.
            EnumUtils.TryGetByTitle(field.FieldAlias, out customField);
            if (customField == ExplorerCustomField.Status)
            {
                if (filterValue is JArray)
                {
                    // A JSON array such as [1, 3] becomes IN (1, 3) on the field. Any other value
                    // is converted to one int for equality, so 2 or "2" gives = 2.
                    int[] stateIndexes = ((JArray) filterValue).Select(x => (int) x).ToArray();
                    AddIn(field, stateIndexes);
                }
                else
                {
                    AddEqual(field, System.Convert.ToInt32(filterValue));
                }

                return true;
            }

            return false;
        }
    }
}
