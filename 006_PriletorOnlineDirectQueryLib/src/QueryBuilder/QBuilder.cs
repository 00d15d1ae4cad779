/*
 * Assembles the text of a SQL SELECT statement from selected expressions, sources with joins, an
 * optional filter, sort and group-by fields. Sources added through AddSource report each new field
 * back to this builder, which records it and subscribes to the field's select, sort and group
 * events so those land in this builder's own lists. The filter is created lazily and rejects
 * fields that no source of this builder reported. ToString renders the clauses and then applies
 * total-only, total or paging wrappers from QueryUtils according to flags set beforehand by the
 * fluent methods.
 */
using Dapper;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.Exceptions;
using Priletor.Online.DirectQueryLib.Utils;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    [DebuggerDisplay("Name = {Name}")]
    public class QBuilder
    {
        virtual public string Name { get => GetType().Name; }

        private readonly QSelect Select = new QSelect();
        private readonly QSource Source = new QSource();
        /// <summary>
        /// Null until GetFilter is first called; ToString tolerates null and then emits no WHERE.
        /// </summary>
        private QFilter Filter;
        private readonly QOrder Sort = new QOrder();
        public bool HasTotal { get; private set; }
        public bool HasTotalOnly { get; private set; }
        public bool HasPaging { get; private set; }
        public bool Distinct { get; private set; }
        /// <summary>
        /// Handed to every filter this builder creates, so filter parameters are added to the
        /// caller's collection.
        /// </summary>
        protected readonly DynamicParameters DynamicParameters;
        /// <summary>
        /// Every field reported by this builder's sources; it is used only to validate fields used
        /// in the filter.
        /// </summary>
        private readonly List<QField> AllFields = new List<QField>();
        private readonly List<QField> GroupByFields = new List<QField>();
        /// <summary>
        /// Passed to filters and to the paging wrapper so they can emit dialect-specific SQL.
        /// </summary>
        protected readonly bool IsOracle;
        public QBuilder(DynamicParameters dynamicParameters, bool isOracle)
        {
            DynamicParameters = dynamicParameters;
            IsOracle = isOracle;
        }
        public override string ToString()
        {

            string newLine = Environment.NewLine;
            string distinct = Distinct ? " DISTINCT" : "";
            string query = $"SELECT{distinct}{newLine}{Select}{newLine}FROM{newLine}{Source}";
            // WHERE is added only when the filter renders non-blank text, so a filter with nothing
            // in it emits no clause.
            string filter = Filter?.ToString();
            if (!string.IsNullOrWhiteSpace(filter))
            {
                query += $"{newLine}WHERE{newLine}{filter}";
            }
            if (GroupByFields.Count > 0)
            {
                string groupBy = string.Join(", ", GroupByFields.Select(gbf => gbf.GetExpression(false, false)));
                query += $"{newLine}GROUP BY{newLine}{groupBy}";
            }
            // Total-only mode wraps before any ORDER BY and returns early, so the sort, total and
            // paging flags are ignored in that mode.
            if (HasTotalOnly)
            {
                query = QueryUtils.WrapTotalOnly(query);
                return query;
            }

            // When paging is on, the inline ORDER BY is skipped and ordering is left to the paging
            // wrapper.
            if (Sort.Any && !HasPaging)
            {
                query = $"{query}{newLine}ORDER BY{newLine}{Sort}";
            }

            if (HasTotal)
            {
                query = QueryUtils.WrapTotal(query);
            }

            // Paging wraps outside the total wrapper; if paging is set but PagingSortFields is
            // empty, neither ORDER BY nor paging is emitted.
            if (Sort.PagingSortFields.Any() && HasPaging)
            {
                query = QueryUtils.WrapPaging(query, Sort.PagingSortFields, IsOracle, true);
            }
            return query;
        }

        /// <summary>
        /// Each overload adds the source to the root source and subscribes to the returned one, so
        /// its fields register with this builder.
        /// </summary>
        public QSource AddSource(string source, string alias)
        {
            QSource ret = Source.Add(source, alias);
            ret.OnFieldAdded += OnFieldAdded;
            return ret;
        }
        public QSource AddSource(QBuilder source, string alias)
        {
            QSource ret = Source.Add(source, alias);
            ret.OnFieldAdded += OnFieldAdded;
            return ret;
        }
        public QSource AddSource(QJoin join, string source, string alias, string joinExpression)
        {
            QSource ret = Source.Add(join, source, alias, joinExpression);
            ret.OnFieldAdded += OnFieldAdded;
            return ret;
        }
        public QSource AddSource(QJoin join, QBuilder source, string alias, string joinExpression)
        {
            QSource ret = Source.Add(join, source, alias, joinExpression);
            ret.OnFieldAdded += OnFieldAdded;
            return ret;
        }
        public void AddSelect(string expression)
        {
            Select.Add(expression);
        }
        public void AddSort(string expression)
        {
            Sort.Add(expression);
        }

        public bool HasSort()
        {
            return Sort.Any;
        }

        /// <summary>
        /// Subclasses can override this to supply another filter; the default uses AND with this
        /// builder's parameters and dialect flag.
        /// </summary>
        virtual protected QFilter CreateFilter()
        {
            return new QFilter(DynamicParameters, IsOracle, QJumper.And);
        }
        /// <summary>
        /// The filter is created and its field event hooked only on the first call; later calls
        /// return the same instance.
        /// </summary>
        public QFilter GetFilter()
        {
            if (Filter == null)
            {
                Filter = CreateFilter();
                Filter.OnFieldFilter += OnFieldFilter;
            }
            return Filter;
        }

        /// <summary>
        /// These fluent setters only record flags that ToString reads; nothing here clears them
        /// once set.
        /// </summary>
        public QBuilder WrapTotal()
        {
            HasTotal = true;
            return this;
        }
        public QBuilder WrapTotalOnly()
        {
            HasTotalOnly = true;
            return this;
        }
        public QBuilder WrapPaging()
        {
            HasPaging = true;
            return this;
        }

        public QBuilder UseDistinct()
        {
            Distinct = true;
            return this;
        }
        /// <summary>
        /// Records the field and routes its select, sort and group events into this builder's
        /// select, sort and group-by lists.
        /// </summary>
        private void OnFieldAdded(QField field)
        {
            AllFields.Add(field);
            field.OnSelect += (QField f) => Select.Add(f);
            field.OnSort += (QField f) => Sort.Add(f);
            field.OnGroup += (QField f) => GroupByFields.Add(f);
        }

        /// <summary>
        /// Throws if the filtered field was never reported by one of this builder's sources.
        /// </summary>
        private void OnFieldFilter(QField field)
        {
            if (!AllFields.Any(f => f == field))
            {
                throw new QueryBuilderException("The field do not belong to this instance of QBuilder.");
            }

        }
    }
}
