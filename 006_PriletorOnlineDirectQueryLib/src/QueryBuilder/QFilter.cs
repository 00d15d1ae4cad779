/*
 * Builds a condition tree for WHERE-style filtering. Each Add call turns a field and value into a
 * parenthesised SQL predicate, registers values in the shared DynamicParameters through
 * QueryUtils, and stores the text. Child filters made by AddFilter share the same parameter
 * collection and dialect flag, so parameters from every level land in one set. ToString joins this
 * node's own predicates and then its children's text with the title of its Jumper, wrapping OR
 * groups in parentheses. OnFieldFilter lets the owning code learn which fields take part in
 * filtering.
 */
using Dapper;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    public class QFilter
    {
        /// <summary>
        /// Copied into each child at AddFilter time, so it has to be assigned before children are
        /// created for them to report their fields.
        /// </summary>
        internal Action<QField> OnFieldFilter;
        protected readonly DynamicParameters DynamicParameters;
        protected readonly bool IsOracle;
        protected readonly QJumper Jumper;
        /// <summary>
        /// Predicates of this node, already parenthesised by AddExpression; Filters holds nested
        /// groups that are rendered after them.
        /// </summary>
        protected readonly List<string> Expressions = new List<string>();
        protected readonly List<QFilter> Filters = new List<QFilter>();

        protected internal QFilter(Dapper.DynamicParameters dynamicParameters, bool isOracle, Priletor.Online.DirectQueryLib.Enums.QJumper jumper)
        {
            this.DynamicParameters = dynamicParameters;
            this.IsOracle = isOracle;
            this.Jumper=jumper;
        }

        public override string ToString()
        {
            return CompileFilter();
        }

        public QFilter AddFilter(QJumper jumper)
        {
            QFilter filter = new QFilter(DynamicParameters, IsOracle, jumper);
            // The child gets the handler value current at this moment; later changes to this
            // node's OnFieldFilter do not reach it.
            filter.OnFieldFilter = OnFieldFilter;
            Filters.Add(filter);
            return filter;
        }

        public void AddExpression(string expression)
        {
            // The parentheses keep multi-part predicates such as 'x IS NULL OR x IN ...' intact
            // when they are joined with AND or OR.
            Expressions.Add("(" + expression + ")");
        }

        public string AddParameterValue(string paramName, object value)
        {
            return QueryUtils.Param(DynamicParameters, paramName, value, IsOracle, true);
        }

        public void AddEqual(QField field, object value)
        {
            OnFieldFilter?.Invoke(field);
            // The column text is built from SourceAlias and FieldName directly, so the field's own
            // NULLIF setting used by GetExpression is not applied in filters; the parameter name
            // is based on FieldAlias.
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, value, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " = " + param);
        }

        public void AddEqualExpression(QField field, string expression)
        {
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " = " + expression);
        }

        public void AddNotEqual(QField field, object value)
        {
            OnFieldFilter?.Invoke(field);
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, value, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " <> " + param);
        }

        public void AddFilterEntry(QField field, FilterEntry filter)
        {
            // Unlisted filter types add nothing. Larger maps to an inclusive >=, DateLessThen to a
            // strict <, and StartContains to a starts-only LIKE.
            switch (filter.FilterType)
            {
                case FilterType.Equal:
                    AddEqual(field, filter.EqualOrLikeFilterValue);
                    return;
                case FilterType.Like:
                    AddLike(field, filter.EqualOrLikeFilterValue.ToString());
                    return;
                case FilterType.Range:
                    // The range value is cast to Range<object>; any other runtime type throws
                    // InvalidCastException.
                    AddBetween(field, ((Range<object>)filter.RangeFilterValue).From, ((Range<object>)filter.RangeFilterValue).To);
                    return;
                case FilterType.In:
                    AddIn(field, (IEnumerable<object>)filter.InOrNotInFilterValue);
                    return;
                case FilterType.NotIn:
                    AddNotIn(field, (IEnumerable<object>)filter.InOrNotInFilterValue);
                    return;
                case FilterType.Larger:
                    AddLarger(field, filter.EqualOrLikeFilterValue, false);
                    return;
                case FilterType.DateLessThen:
                    AddLess(field, filter.EqualOrLikeFilterValue, true);
                    return;
                case FilterType.StartContains:
                    AddLike(field, filter.EqualOrLikeFilterValue.ToString(), true);
                    return;
                default:
                    return;
            }
        }

        public void AddBetween(QField field, object valueFrom, object valueTo)
        {
            OnFieldFilter?.Invoke(field);
            // The bounds get names derived from FieldAlias with From and To suffixes; for example,
            // alias Price passes PriceFrom and PriceTo to QueryUtils.Param.
            string paramFrom = QueryUtils.Param(DynamicParameters, field.FieldAlias + "From", valueFrom, IsOracle, true);
            string paramTo = QueryUtils.Param(DynamicParameters, field.FieldAlias + "To", valueTo, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " BETWEEN " + paramFrom + " AND " + paramTo);
        }

        public void AddLarger(QField field, object value, bool strictly = false)
        {
            OnFieldFilter?.Invoke(field);
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, value, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " " + (strictly ? ">" : ">=") + " " + param);
        }

        public void AddLess(QField field, object value, bool strictly = false)
        {
            OnFieldFilter?.Invoke(field);
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, value, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(column + " " + (strictly ? "<" : "<=") + " " + param);
        }

        public void AddIn(QField field, IEnumerable<object> values)
        {
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            // A null or empty list yields IN (NULL), which matches no row because a comparison
            // with NULL is never true.
            if (values == null || !values.Any())
            {
                AddExpression(column + " IN (NULL)");
                return;
            }
            // Duplicates are removed before the null check so each value is handled once.
            values = values.Distinct();
            // null and the empty string both mean 'no value' here and become a NULLIF(..., '') IS
            // NULL test instead of list members. Example: {"a", "", "a"} becomes {"a"} plus the
            // null test, giving NULLIF(c, '') IS NULL OR the IN text for "a".
            if (values.Contains(null) || values.Contains(string.Empty))
            {
                values = values.Except(new string[] { null, string.Empty });
                if (values.Count() > 0)
                {
                    AddExpression("NULLIF(" + column + ", '') IS NULL OR " + QueryUtils.SplitInExpression(column, field.FieldAlias, values, DynamicParameters, IsOracle));
                    return;
                }
                AddExpression("NULLIF(" + column + ", '') IS NULL");
                return;
            }
            AddExpression(QueryUtils.SplitInExpression(column, field.FieldAlias, values, DynamicParameters, IsOracle));
        }

        public void AddIn(QField field, IEnumerable<int> values)
        {
            // The int overload has no null or empty handling; the list goes straight to
            // SplitInExpression.
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            AddExpression(QueryUtils.SplitInExpression(column, field.FieldAlias, values, DynamicParameters, IsOracle));
        }

        public void AddNotIn(QField field, IEnumerable<object> values)
        {
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            // Unlike AddIn, the list is passed as a single parameter value to QueryUtils.Param
            // rather than split.
            if (values.Contains(null) || values.Contains(string.Empty))
            {
                values = values.Except(new string[] { null, string.Empty });
                if (values.Count() > 0)
                {
                    string listParam = QueryUtils.Param(DynamicParameters, field.FieldAlias, values, IsOracle, true);
                    // When null or empty is among the excluded values, rows whose column is null
                    // or empty are excluded too, and the remaining values go to NOT IN.
                    AddExpression("NULLIF(" + column + ", '') IS NOT NULL AND " + column + " NOT IN " + listParam);
                    return;
                }
                AddExpression("NULLIF(" + column + ", '') IS NOT NULL");
                return;
            }
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, values, IsOracle, true);
            // When the list holds no null or empty value, rows with a null or empty column pass
            // through the first branch of the OR.
            AddExpression("NULLIF(" + column + ", '') IS NULL OR " + column + " NOT IN " + param);
        }

        public void AddNotIn(QField field, IEnumerable<int> values)
        {
            OnFieldFilter?.Invoke(field);
            string param = QueryUtils.Param(DynamicParameters, field.FieldAlias, values, IsOracle, true);
            string column = field.SourceAlias + "." + field.FieldName;
            // In the int overload only a true NULL passes the first branch, since no empty-string
            // test applies.
            AddExpression(column + " IS NULL OR " + column + " NOT IN " + param);
        }

        public void AddLike(QField field, string pattern, bool startsOnly = false)
        {
            OnFieldFilter?.Invoke(field);
            // The parameter name is chosen first and then handed to QueryUtils.Like, which builds
            // the LIKE text from the column, pattern and dialect flag; startsOnly is forwarded as
            // its last argument.
            string paramName = QueryUtils.GetVacantParamName(DynamicParameters, field.FieldAlias, pattern, IsOracle);
            string column = field.SourceAlias + "." + field.FieldName;
            string expression = QueryUtils.Like(DynamicParameters, paramName, column, pattern, IsOracle, true, true, startsOnly);
            AddExpression(expression);
        }

        /// <summary>
        /// The pattern is written straight into the SQL text rather than passed as a parameter;
        /// left and right choose which sides get wildcards, and not negates the match.
        /// </summary>
        public void AddLikeInline(QField field, string pattern, bool left = true, bool right = true, bool not = false)
        {
            OnFieldFilter?.Invoke(field);
            // No value is added to DynamicParameters here, unlike AddLike.
            string expression = QueryUtils.Like(field.SourceAlias + "." + field.FieldName, pattern, IsOracle, true, true, left, right);
            AddExpression(not ? "NOT " + expression : expression);
        }

        public void AddIsNull(QField field, bool nullIfEmpty = false)
        {
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            // With nullIfEmpty, an empty string also counts as missing.
            if (nullIfEmpty)
            {
                AddExpression("NULLIF(" + column + ", '') IS NULL");
                return;
            }
            AddExpression(column + " IS NULL");
        }

        public void AddIsNotNull(QField field, bool nullIfEmpty = false)
        {
            OnFieldFilter?.Invoke(field);
            string column = field.SourceAlias + "." + field.FieldName;
            if (nullIfEmpty)
            {
                AddExpression("NULLIF(" + column + ", '') IS NOT NULL");
                return;
            }
            AddExpression(column + " IS NOT NULL");
        }

        private string CompileFilter()
        {
            // Own predicates come first, then child groups; blank entries are dropped, and Union
            // also removes exact duplicate texts. The separator is a newline, the Jumper's title
            // and a space.
            string result = string.Join(Environment.NewLine + EnumExtensions.GetTitle(Jumper) + " ",
                Expressions.Where(ex => !string.IsNullOrWhiteSpace(ex))
                    .Union(Filters.Select(f => f.ToString()))
                    .Where(f => !string.IsNullOrWhiteSpace(f)));
            // Only OR groups are wrapped, so a nested OR group keeps its meaning under its
            // parent's connector; an empty result stays empty, so the parent filters out a blank
            // child.
            if (!string.IsNullOrWhiteSpace(result) && Jumper == QJumper.Or)
            {
                return "(" + result + ")";
            }
            return result;
        }
    }
}
