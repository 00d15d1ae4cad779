/*
 * Turns filter choices into SQL conditions by extending QFilter, handing the shared
 * DynamicParameters and the isOracle flag to the base. The two root filters read log-batch and
 * QA/QC-batch choices from an ISamplePageEngine and add their conditions only when ToString
 * renders them. BaseExplorerFilter converts one column's filter value, given as parsed JSON, by
 * its shape: arrays become an IN list with an optional null test or an owner-groups filter,
 * objects become ranges or value-or-null matches, and scalars become LIKE or equality tests.
 * Nested conditions go into child filters joined by Or or And.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters
{
    /// <summary>
    /// The Or jumper means that with both options set, a row matches if its log batch is empty or
    /// equals the chosen one.
    /// </summary>
    public class RootLogBatchFilter : QFilter
    {
        private readonly QField LogBatchField;
        private readonly ISamplePageEngine ParamObject;
        private readonly string mainTableAlias;
        
        /// <summary>
        /// The alias is written into the SQL as text, so it must match the alias the enclosing
        /// query gives the main table.
        /// </summary>
        public RootLogBatchFilter(QField logBatchField, ISamplePageEngine paramObject, DynamicParameters dynamicParameters, bool isOracle, string alias = "main") : base(dynamicParameters, isOracle, QJumper.Or)
        {
            LogBatchField = logBatchField;
            ParamObject = paramObject;
            mainTableAlias = alias; 
        }

        public override string ToString()
        {
            // Conditions are added each time this runs, so they reflect the engine's values at
            // render time.
            PrepareFilter();

            return base.ToString();
        }

        void PrepareFilter()
        {
            if (ParamObject.SelectLogBatchNull)
            {
                // NULLIF maps an empty string to NULL, so both '' and NULL count as no log batch.
                AddExpression($"NULLIF({this.mainTableAlias}.logBatch, '') IS NULL");
            }
            if (!string.IsNullOrEmpty(ParamObject.LogBatch))
            {
                AddEqual(LogBatchField, ParamObject.LogBatch);
            }
        }
    }
    
    public class RootQaqcBatchFilter : QFilter
    {
        private readonly ISamplePageEngine ParamObject;
        private readonly string mainTableAlias;
        
        public RootQaqcBatchFilter(ISamplePageEngine paramObject, DynamicParameters dynamicParameters, bool isOracle, string alias = "main") : base(dynamicParameters, isOracle, QJumper.Or)
        {
            ParamObject = paramObject;
            mainTableAlias = alias; 
        }

        public override string ToString()
        {
            PrepareFilter();

            return base.ToString();
        }

        void PrepareFilter()
        {
            if (ParamObject.SelectQaqcBatchNull)
            {
                // True when the sample has no BATSAMPS row joined to a BATHEAD row, i.e. it sits
                // in no batch.
                AddExpression(
                    $"NOT EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO)");
            }

            if (!string.IsNullOrEmpty(ParamObject.QaqcBatch))
            {
                // Registers the batch name in the shared DynamicParameters under the QaqcBatch
                // title; the returned string goes into the SQL where BATNAME is compared.
                var param = QueryUtils.Param(DynamicParameters, Priletor.Online.Enums.ExplorerCustomField.QaqcBatch.GetTitle(), ParamObject.QaqcBatch, IsOracle, true);

                AddExpression(
                    $"EXISTS(SELECT 1 FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {mainTableAlias}.SAMPNO AND bs.BATNAME = {param})");
            }
        }
    }

    public class BaseExplorerFilter : QFilter
    {
        public BaseExplorerFilter(DynamicParameters dynamicParameters, bool isOracle, QJumper jumper) : base(dynamicParameters, isOracle, jumper)
        {
        }

        /// <summary>
        /// Appends a ready-made filter, such as the owner-groups filter, to the child list.
        /// </summary>
        public void AddFilter(QFilter filter)
        {
            this.Filters.Add(filter);
        }

        public void AddFilter(QField field, Online.Common.Enums.DisplayMode displayMode, Priletor.Online.Enums.ColumnType columnType, object filterValue)
        {
            if (filterValue is Newtonsoft.Json.Linq.JArray)
            {
                // Unwraps each token to its raw value; elements that are not JValue, such as
                // nested arrays, fail the cast.
                IEnumerable<object> jArray = ((Newtonsoft.Json.Linq.JArray)filterValue).Select(x => ((Newtonsoft.Json.Linq.JValue)x).Value);

                if (displayMode == Online.Common.Enums.DisplayMode.Group)
                {
                    // Group mode needs every element to be a string or null; any other type fails
                    // the cast once the sequence is enumerated.
                    OwnerGroupsFilter ownerGroupsFilter = new OwnerGroupsFilter(field,
                        jArray.Select(x => (string)x),
                        this.DynamicParameters, this.IsOracle);

                    AddFilter(ownerGroupsFilter);
                }
                else
                {
                    // Example: ["A", null] gives field IN ('A') OR field IS NULL; the Smallint
                    // flag goes through to the null test.
                    var filterOR = base.AddFilter(QJumper.Or);

                    // Skipping the IN clause when no value is non-null avoids an empty IN list.
                    if (jArray.Any(x => x != null))
                    {
                        filterOR.AddIn(field, jArray.Where(x => x != null));
                    }

                    if (jArray.Any(x => x == null))
                    {
                        filterOR.AddIsNull(field, columnType == Priletor.Online.Enums.ColumnType.Smallint);
                    }
                }
            }
            else if (filterValue is Newtonsoft.Json.Linq.JObject)
            {
                // Date, Range and DueDate objects are read as From/To bounds; any other object as
                // a value with an IsNull flag.
                if (displayMode == Online.Common.Enums.DisplayMode.Date ||
                           displayMode == Online.Common.Enums.DisplayMode.Range ||
                           displayMode == Online.Common.Enums.DisplayMode.DueDate)
                {
                    AddFilterByRange(field, (Newtonsoft.Json.Linq.JObject)filterValue);
                }
                else
                {
                    AddFilterByNullable(field, columnType, (Newtonsoft.Json.Linq.JObject)filterValue);

                }
            }
            else
            {
                AddSimpleFilter(this, field, filterValue);
            }
        }

        private void AddFilterByRange(QField field, Newtonsoft.Json.Linq.JObject jObject)
        {
            Priletor.Online.Common.Utils.Range<object> range = Newtonsoft.Json.JsonConvert.DeserializeObject<Priletor.Online.Common.Utils.Range<object>>(jObject.ToString());
            // Example: {"From":5,"To":9} gives BETWEEN 5 AND 9 and {"From":5} only a lower bound;
            // with neither bound nothing is added.
            if (range.From != null && range.To != null)
            {
                this.AddBetween(field, range.From, range.To);
            }
            else if (range.From != null)
            {
                this.AddLarger(field, range.From, false);
            }
            else if (range.To != null)
            {
                this.AddLess(field, range.To, false);
            }
        }

        void AddFilterByNullable(QField field, Priletor.Online.Enums.ColumnType columnType, Newtonsoft.Json.Linq.JObject jObject)
        {
            NullFilterable<object> nullFilterable = Newtonsoft.Json.JsonConvert.DeserializeObject<NullFilterable<object>>(jObject.ToString());
                                // With IsNull set, the child ORs the value match with IS NULL;
                                // otherwise it ANDs it with IS NOT NULL, so
                                // {"Value":"ab","IsNull":false} means LIKE "ab" and not null.
                                var filterOR = this.AddFilter(nullFilterable.IsNull ? QJumper.Or : QJumper.And);

                                if (nullFilterable.Value != null)
                                {
                                    AddSimpleFilter(filterOR, field, nullFilterable.Value);
                                }

                                if (nullFilterable.IsNull)
                                {
                                    filterOR.AddIsNull(field, columnType == Priletor.Online.Enums.ColumnType.Smallint);
                                }
                                else
                                {
                                    filterOR.AddIsNotNull(field, columnType == Online.Enums.ColumnType.Smallint);
                                }
        }
        void AddSimpleFilter(QFilter filter, QField field, object value)
        {
            // Strings match by LIKE; booleans treat the column as a 0/nonzero flag, true meaning
            // <> 0 and false = 0; anything else becomes an equality test.
            if (value is string)
            {
                filter.AddLike(field, (string)value);
            }
            else if (value is bool) {

                if ((bool)value)
                {
                    filter.AddNotEqual(field, 0);
                }
                else
                {
                    filter.AddEqual(field, 0);
                }
            }
            else
            {
                filter.AddEqual(field, value);
            }
        }
    }
}
