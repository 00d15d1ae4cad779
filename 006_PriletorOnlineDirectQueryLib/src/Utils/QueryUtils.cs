/*
 * Builds SQL text for both SQL Server and Oracle from fixed templates, string substitution and
 * Dapper parameter bags. Templates carry marker tokens that the public builders replace with table
 * names, column lists, key conditions or inner queries. LIKE, IN and clone builders also register
 * values in a shared DynamicParameters, so callers must run the returned SQL with that same
 * parameter bag. Queries are usually written in T-SQL form and turned into Oracle syntax with
 * ConvertToOracle. Helpers for casts, dates, null-safe equality and paging wrappers produce
 * fragments that are meant to be spliced into larger statements.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data;
using Priletor.Online.Common.Filters;
using System.Text;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Enums;
using System.Text.RegularExpressions;

namespace Priletor.Online.DirectQueryLib.Utils
{

    public static class QueryUtils
    {
        /// <summary>
        /// Joins string expressions in Concat: Oracle uses the || operator, SQL Server uses +.
        /// </summary>
        public const string CONCAT_SEPARATOR_ORACLE = " || ";
        public const string CONCAT_SEPARATOR_SQL = " + ";

        // T-SQL
        //
        // https://msdn.microsoft.com/en-us/library/ms176089.aspx
        public const ushort VARCHAR_TOP_SIZE = 4000;

        // https://msdn.microsoft.com/en-us/library/ms187931.aspx
        public const ushort VARCHAR_BOTTOM_SIZE = 1;

        // This default length avoids tricky cases of 'Warning: String or binary data would be truncated.'
        //   in case outcome strings are of different length.
        public const ushort VARCHAR_DEFAULT_SIZE = 255;

        #region Database-specific substitutions

        /// <summary>
        /// Prefixes put in front of generated parameter names. CleanParamName strips either one
        /// before a name is reused.
        /// </summary>
        public const string PARAMETER_PREFIX_MS_SQL = "@";
        public const string PARAMETER_PREFIX_ORACLE = ":";

        #endregion Database-specific substitutions

        #region Query-specific substitutions

        /// <summary>
        /// Marker tokens in the templates below. Each builder swaps them with string.Replace, which
        /// replaces every occurrence, so a marker used twice in one template gets the same text in
        /// both places.
        /// </summary>
        private const string INNER_SQL_SUBSTITUTION = "#InnerSql#";
        private const string SORT_EXPRESSION_SUBSTITUTION = "#SortExpression#";

        private const string TABLE_NAME_SUBSTITUTION = "#UpdateOrInsertTable#";
        private const string FILTER_CONDITION_SUBSTITUTION = "#UpdateOrInsertFilter#";
        private const string UPDATE_LIST_SUBSTITUTION = "#UpdateList#";
        private const string INSERT_COLUMNS_SUBSTITUTION = "#InsertColumns#";
        private const string INSERT_VALUES_SUBSTITUTION = "#InsertValues#";

        private const string MERGE_FROM_FIELDS_SUBSTITUTION = "#MergeFromFields#";
        private const string MERGE_CONDITION_SUBSTITUTION = "#MergeCondition#";

        private const string DELETE_CONDITION_SUBSTITUTION = "#DeleteCondition#";

        /// <summary>
        /// Only one of these two markers gets real text; the other is replaced with an empty
        /// string, depending on the database.
        /// </summary>
        private const string INSERTED_ID_SUBSTITUTION_MSSQL = "#InnerIdMSSSQL#";
        private const string INSERTED_ID_SUBSTITUTION_ORACLE = "#InnerIdOracle#";
        #endregion Query-specific substitutions

        /// <summary>
        /// Alias of the caller's query inside the paging wrappers. WrapPaging prefixes every sort
        /// column with it, so sort keys must be columns that the inner query returns.
        /// </summary>
        private const string INNER_SQL_ALIAS_1 = "inner1";
        /// <summary>
        /// Aliases for the target table and the DUAL-based source row in the Oracle MERGE template.
        /// UpdateOrInsert builds its match condition on them.
        /// </summary>
        private const string MERGE_TO_ALIAS = "t1";
        private const string MERGE_FROM_ALIAS = "t2";

        /// <summary>
        /// Name of the row-number column that both paging wrappers add to each returned row.
        /// </summary>
        public const string SORT_VALUE_FIELD_NAME = "sortValue";

        /// <summary>
        /// Sentinel literal that Equality puts in place of NULL on both sides, so that two NULLs
        /// compare as equal.
        /// </summary>
        public const string NVL_ISNULL_SECOND_ARG = "'!@#@!'";

        private static string WrapSqlPaging
        {
            get
            {
                return
                    @"
SELECT
    " + INNER_SQL_ALIAS_1 + @".*,
    ROW_NUMBER() OVER(ORDER BY " + SORT_EXPRESSION_SUBSTITUTION + @") AS " + SORT_VALUE_FIELD_NAME + @"
FROM
    (" + INNER_SQL_SUBSTITUTION + @"
    ) " + INNER_SQL_ALIAS_1 + @"
ORDER BY
    " + SORT_VALUE_FIELD_NAME + @" OFFSET @Offset ROWS FETCH NEXT @Limit ROWS ONLY
";
            }
        }

        /// <summary>
        /// Oracle paging: ROWNUM is assigned in the middle query after the innermost query has
        /// sorted the rows, so the numbers follow the sort order. The outer WHERE keeps numbers in
        /// (Offset, Offset + Limit], so Offset 20 and Limit 10 again give rows 21 to 30.
        /// </summary>
        private static string WrapOraclePaging
        {
            get
            {
                return
                    @"
SELECT
    numbered.*
FROM
    (SELECT
        ordered.*,
        ROWNUM " + SORT_VALUE_FIELD_NAME + @"
    FROM
        (SELECT
            " + INNER_SQL_ALIAS_1 + @".*
        FROM
            (" + INNER_SQL_SUBSTITUTION + @") " + INNER_SQL_ALIAS_1 + @"
        ORDER BY
            " + SORT_EXPRESSION_SUBSTITUTION + @"
        ) ordered
    ) numbered
WHERE
    numbered." + SORT_VALUE_FIELD_NAME + @" > :Offset
    AND numbered." + SORT_VALUE_FIELD_NAME + @" <= (:Offset + :Limit)
";
            }
        }

        /// <summary>
        /// Adds a Total column holding the inner query's row count to every row, using a window
        /// COUNT so there is no separate count query.
        /// </summary>
        private static string WrapTotalSql
        {
            get
            {
                return
@"
SELECT
    inner2.*, COUNT(*) OVER() AS Total
FROM
    (" + INNER_SQL_SUBSTITUTION + @") inner2
";
            }
        }

        /// <summary>
        /// DISTINCT collapses the repeated window count to a single row with the total. If the
        /// inner query returns no rows, the result has no rows.
        /// </summary>
        private static string WrapTotalOnlySql
        {
            get
            {
                return
@"
SELECT DISTINCT
    COUNT(*) OVER() AS Total
FROM
    (" + INNER_SQL_SUBSTITUTION + @") inner2
";
            }
        }

        /// <summary>
        /// T-SQL upsert: updates the rows that match the key filter if any exist, otherwise inserts
        /// one row. The filter marker appears twice and gets the same condition both times.
        /// </summary>
        private static string UpdateOrInsertSql
        {
            get
            {
                return
@"
IF EXISTS(SELECT * FROM " + TABLE_NAME_SUBSTITUTION + " WHERE " + FILTER_CONDITION_SUBSTITUTION + @")
    UPDATE " + TABLE_NAME_SUBSTITUTION + @" SET
        " + UPDATE_LIST_SUBSTITUTION + @"
    WHERE
        " + FILTER_CONDITION_SUBSTITUTION + @"
ELSE
    INSERT INTO " + TABLE_NAME_SUBSTITUTION + " (" + INSERT_COLUMNS_SUBSTITUTION + @")
    VALUES (" + INSERT_VALUES_SUBSTITUTION + @")
";
            }
        }

        private static string UpdateSql
        {
            get
            {
                return
@"
UPDATE " + TABLE_NAME_SUBSTITUTION + @" SET
    " + UPDATE_LIST_SUBSTITUTION + @"
WHERE
    " + FILTER_CONDITION_SUBSTITUTION + @"
";
            }
        }

        private static string InsertSql
        {
            get
            {
                return
@"
INSERT INTO " + TABLE_NAME_SUBSTITUTION + " (" + INSERT_COLUMNS_SUBSTITUTION + @")
VALUES (" + INSERT_VALUES_SUBSTITUTION + @")
";
            }
        }

        /// <summary>
        /// The OUTPUT clause for SQL Server has to sit between the column list and VALUES. The
        /// RETURNING clause for Oracle has to come after VALUES. That is why there are two markers
        /// in different places.
        /// </summary>
        private static string InsertAndReturnIdentitySql
        {
            get
            {
                return
@"
INSERT INTO " + TABLE_NAME_SUBSTITUTION + " (" + INSERT_COLUMNS_SUBSTITUTION + @")
" + INSERTED_ID_SUBSTITUTION_MSSQL + @"
VALUES (" + INSERT_VALUES_SUBSTITUTION + @")
" + INSERTED_ID_SUBSTITUTION_ORACLE + @"
";
            }
        }

        private static string DeleteSql
        {
            get
            {
                return
@"
DELETE FROM " + TABLE_NAME_SUBSTITUTION + @" WHERE " + DELETE_CONDITION_SUBSTITUTION + @"
";
            }
        }

        /// <summary>
        /// Oracle upsert: builds a single source row from DUAL that holds the key values under the
        /// key column names, then updates on a match or inserts otherwise.
        /// </summary>
        private static string UpdateOrInsertOracle
        {
            get
            {
                return
@"
MERGE INTO " + TABLE_NAME_SUBSTITUTION + " " + MERGE_TO_ALIAS + @"
  USING (SELECT " + MERGE_FROM_FIELDS_SUBSTITUTION + " FROM DUAL) " + MERGE_FROM_ALIAS + " ON (" + MERGE_CONDITION_SUBSTITUTION + @")
WHEN MATCHED THEN
  UPDATE SET " + UPDATE_LIST_SUBSTITUTION + @"
WHEN NOT MATCHED THEN
  INSERT (" + INSERT_COLUMNS_SUBSTITUTION + @")
  VALUES (" + INSERT_VALUES_SUBSTITUTION + @")
";
            }
        }

        #region Like 

        /// <summary>
        /// Gets a like expression with placeholder
        /// </summary>
        public static string Like<TSource>(this DynamicParameters container, TSource obj, Expression<Func<TSource, object>> property, string matchExp, bool isOracle, bool toUpper = true)
            where TSource : class
        {
            // Reads the string value of the property picked by the lambda and names the parameter
            // after the property, then hands off to the string-based overload.
            PropertyInfo pInfo = GetPropertyInfo(property);
            string paramName = (isOracle ? PARAMETER_PREFIX_ORACLE : PARAMETER_PREFIX_MS_SQL) + pInfo.Name;
            string patternValue = (string)pInfo.GetValue(obj);
            return Like(container, paramName, matchExp, patternValue, isOracle, toUpper);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example O'B
        /// becomes O''B. A null value is returned as it is.
        /// </summary>
        public static string EscapeSymbolsForVarchar(string value)
        {
            if (value == null)
            {
                return value;
            }
            else
            {
                return value.Replace("'", "''");
            }
        }

        public static string Like(this DynamicParameters container, string paramName, string matchExp, string pattern, bool isOracle, bool toUpper = true, bool checkCharSet = true, bool startsOnly = false)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return "1 = 0";
            }
            if (checkCharSet && !pattern.IsValidISO())
            {
                return "1 = 0";
            }

            // Uppercasing has to happen before escaping, and it pairs with UPPER() on the column
            // so the match ignores case.
            pattern = toUpper ? pattern.ToUpper() : pattern;

            bool escapeMade = EscapeSpecialCharacters(ref pattern, isOracle);

            container.Add(paramName, pattern);

            string escapeExpression = escapeMade ? "ESCAPE '!'" : "";

            // startsOnly drops the leading wildcard, so the value must match from the start.
            string leading = startsOnly ? "''" : "'%'";

            if (toUpper)
            {
                // The pattern is passed as a parameter and joined to the wildcard literals with
                // the database's concatenation operator, so the value itself is never put into the
                // SQL text.
                return Concat(isOracle, "UPPER(" + matchExp + ") LIKE " + leading, paramName, "'%' " + escapeExpression);
            }

            return Concat(isOracle, matchExp + " LIKE " + leading, paramName, "'%' " + escapeExpression);
        }

        /// <summary>
        /// Gets like expression and evaluates patternField to add wildcards.
        /// </summary>
        public static string Like<TSource>(this TSource obj, Expression<Func<TSource, object>> property, string matchExp, bool isOracle, bool toUpper = true)
            where TSource : class
        {
            // Unlike the overload that takes DynamicParameters, this writes the uppercased and
            // escaped value back into the object's property. The object itself then serves as the
            // parameter source. Each call escapes the current value again, so a second call on the
            // same object escapes text that is already escaped.
            PropertyInfo pInfo = GetPropertyInfo(property);
            string paramName = (isOracle ? PARAMETER_PREFIX_ORACLE : PARAMETER_PREFIX_MS_SQL) + pInfo.Name;
            string pValue = (string)pInfo.GetValue(obj);

            pValue = toUpper ? pValue.ToUpper() : pValue;

            bool escapeMade = EscapeSpecialCharacters(ref pValue, isOracle);

            pInfo.SetValue(obj, pValue);

            string escapeExpression = escapeMade ? "ESCAPE '!'" : "";

            if (toUpper)
            {
                return Concat(isOracle, "UPPER(" + matchExp + ") LIKE '%'", paramName, "'%' " + escapeExpression);
            }

            return Concat(isOracle, matchExp + " LIKE '%'", paramName, "'%' " + escapeExpression);
        }

        /// <summary>
        /// Copies rows of a table: the inner SELECT reads the unchanged columns of the rows that
        /// match the filter, and the outer SELECT puts parameter values for the changed columns in
        /// front of them.
        /// </summary>
        private static readonly string sampleAnalysesCloneTemplate =
                "INSERT INTO {tableName} ({changedFields}, {unchangedFields}) " +
                "SELECT {changedFieldsStatement} t.* FROM (SELECT {unchangedFields} FROM {tableName} WHERE {filtersStatement}) t";

        public static string GenerateCloneScript(
            DynamicParameters dynamicParameters,
            bool isOracle,
            string table,
            IDictionary<string, object> changedFields,
            IEnumerable<string> unchangedFields,
            IDictionary<string, FilterEntry> filters,
            int plusTicks = 1,
            IEnumerable<string> customFilterExpressions = null)
        {
            // The timestamp plus plusTicks forms parameter names that are unlikely to clash with
            // names already in the bag.
            long ticks = DateTime.UtcNow.Ticks;

            // Only equality filters with a value reach the WHERE clause, so without one there is
            // no script.
            if (changedFields == null || !changedFields.Any() || unchangedFields == null || !unchangedFields.Any() || filters == null
                || !filters.Values.Any(f => f.FilterType == FilterType.Equal && f.EqualOrLikeFilterValue != null))
            {
                return null;
            }

            // Uppercases the table name with ToUpperInvariant before putting it into the template.
            var cs = sampleAnalysesCloneTemplate.Replace("{tableName}", table.ToUpperInvariant());

            var cfs = changedFields.Keys.ToArray();
            // Same result as joining the keys with ", ". A single key is used as it is.
            var cfsStr = cfs.Length > 1 ? cfs.Aggregate((x, y) => x + ", " + y) : cfs[0];
            cs = cs.Replace("{changedFields}", cfsStr);

            var ucfsStr = unchangedFields.Count() > 1 ? unchangedFields.Aggregate((x, y) => x + ", " + y) : unchangedFields.First();
            cs = cs.Replace("{unchangedFields}", ucfsStr);

            var existingChangedFieldsStatement = string.Empty;
            foreach (string changedField in cfs)
            {
                // For a changed field named Code the first candidate name is CODE, then the ticks,
                // then plusTicks, all uppercased.
                string varName = (changedField + ticks.ToString() + plusTicks.ToString()).ToUpperInvariant();
                // Reuses an existing parameter only when its stored value is the same object
                // reference (object ==), so values that are equal but boxed separately get a new
                // parameter.
                if (dynamicParameters.ParameterNames.Any(x => dynamicParameters.Get<object>(x) == changedFields[changedField]))
                {
                    varName = dynamicParameters.ParameterNames.First(x => dynamicParameters.Get<object>(x) == changedFields[changedField]);
                }
                else
                {
                    // plusTicks keeps its higher value across later fields and filters, so each
                    // later name starts from the last suffix that was used.
                    while (dynamicParameters.ParameterNames.Any(x => x == varName))
                    {
                        plusTicks++;
                        varName = (changedField + ticks.ToString() + plusTicks.ToString()).ToUpperInvariant();
                    }
                    dynamicParameters.Add(varName, changedFields[changedField]);
                }
                // The trailing comma is needed because the template puts t.* straight after this
                // list.
                existingChangedFieldsStatement += "@" + varName + " AS " + changedField + ",";
            }
            cs = cs.Replace("{changedFieldsStatement}", existingChangedFieldsStatement);

            var filterStatements = new List<string>();
            foreach (string filteredFieldName in filters.Keys)
            {
                // Only equality filters with a non-null value become conditions; other filter
                // types are ignored here. The guard at the top makes sure there is at least one,
                // which First below relies on.
                if (filters[filteredFieldName].FilterType == FilterType.Equal && filters[filteredFieldName].EqualOrLikeFilterValue != null)
                {
                    // Filter parameters get an extra leading f, so they stay apart from the
                    // changed-field names built from the same ticks.
                    string filterVariableName = string.Format("f{0}{1}{2}", filteredFieldName, ticks, plusTicks).ToUpperInvariant();
                    if (dynamicParameters.ParameterNames.Any(x => dynamicParameters.Get<object>(x) == filters[filteredFieldName].EqualOrLikeFilterValue))
                    {
                        filterVariableName = dynamicParameters.ParameterNames.First(x => dynamicParameters.Get<object>(x) == filters[filteredFieldName].EqualOrLikeFilterValue);
                    }
                    else
                    {
                        while (dynamicParameters.ParameterNames.Any(x => x == filterVariableName))
                        {
                            plusTicks++;
                            filterVariableName = string.Format("f{0}{1}{2}", filteredFieldName, ticks, plusTicks).ToUpperInvariant();
                        }
                        dynamicParameters.Add(filterVariableName, filters[filteredFieldName].EqualOrLikeFilterValue);
                    }
                    filterStatements.Add(filteredFieldName + " = @" + filterVariableName);
                }
            }
            var filterStatement = filterStatements.Count > 1 ? filterStatements.Aggregate((x, y) => x + " AND " + y) : filterStatements.First();
            // Custom expressions are added as raw SQL with AND and get no parameters.
            if (customFilterExpressions != null)
            {
                foreach (var customFilterExpression in customFilterExpressions)
                {
                    filterStatement = filterStatement + " AND " + customFilterExpression;
                }
            }
            cs = cs.Replace("{filtersStatement}", filterStatement);

            // The template uses @ parameters; ConvertToOracle turns them into : for Oracle.
            if (isOracle)
                cs = ConvertToOracle(cs);
            return cs;
        }

        /// <summary>
        /// Gets like expression with input value
        /// </summary>
        public static string Like(string matchExp, string pattern, bool isOracle, bool toUpper = true, bool checkCharSet = true, bool left = true, bool right = true)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return "1 = 0";
            }
            if (checkCharSet && !pattern.IsValidISO())
            {
                return "1 = 0";
            }

            pattern = toUpper ? pattern.ToUpper() : pattern;

            string escapeExpression = EscapeSpecialCharacters(ref pattern, isOracle) ? "ESCAPE '!'" : "";
            // Quote doubling runs after wildcard escaping, because the literal is put straight
            // into the SQL.
            pattern = EscapeSymbolsForVarchar(pattern);

            if (toUpper)
            {
                return "UPPER(" + matchExp + ") LIKE '" + (left ? "%" : "") + pattern + (right ? "%" : "") + "' " + escapeExpression;
            }

            return matchExp + " LIKE '" + (left ? "%" : "") + pattern + (right ? "%" : "") + "' " + escapeExpression;
        }

        /// <summary>
        /// Escapes LIKE wildcards with ! as the escape character and reports whether anything
        /// changed, so callers know when to add ESCAPE '!'. The ! itself is doubled first so the
        /// escapes added next are not doubled. For example 5%_a! becomes 5!%!_a!!.
        /// </summary>
        public static bool EscapeSpecialCharacters(ref string pattern, bool isOracle)
        {
            bool escapeMade = false;
            if (pattern.Contains('%') || pattern.Contains('_'))
            {
                pattern = pattern
                    .Replace("!", "!!")
                    .Replace("%", "!%")
                    .Replace("_", "!_");
                escapeMade = true;
            }
            // Only T-SQL treats [ as the start of a character class, so Oracle patterns leave it
            // alone. If the % or _ branch already ran, ! is already doubled and doubling it again
            // would break the pattern; [x] alone becomes ![x].
            if (!isOracle && pattern.Contains('['))//Just a last chance to not make doubly '! because this should be fullfilled for sure.
            {
                if (!escapeMade)
                {
                    pattern = pattern.Replace("!", "!!");
                }
                pattern = pattern
                    .Replace("[", "![");
                escapeMade = true;
            }
            return escapeMade;
        }
        #endregion Like

        /// <summary>
        /// Generates a concatenation SQL expression
        /// </summary>
        public static string Concat(bool isOracle, params string[] stringExpressions)
        {
            return string.Join(isOracle ? CONCAT_SEPARATOR_ORACLE : CONCAT_SEPARATOR_SQL, stringExpressions);
        }

        /// <summary>
        /// Casts to VARCHAR with the length clamped to 1..4000, so a size of 0 becomes 1 and 8000
        /// becomes 4000.
        /// </summary>
        public static string ToString(string convertExp, ushort size = VARCHAR_DEFAULT_SIZE)
        {
            size = size.LimitToRange(VARCHAR_BOTTOM_SIZE, VARCHAR_TOP_SIZE);
            return string.Format("CAST({0} AS VARCHAR({1}))", convertExp, size);
        }

        public static string ToInt(string convertExp)
        {
            return "CAST(" + convertExp + " AS INT)";
        }

        public static string GetVacantParamName(this DynamicParameters dynamicParameters, string baseName, object value, bool isOracle)
        {
            baseName = CleanParamName(baseName).ToUpper();
            string paramName = baseName;
            int i = 1;
            // Existing names are compared in uppercase, so a name that differs only in letter case
            // counts as taken.
            var existingNames = dynamicParameters.ParameterNames.Select(x => new KeyValuePair<string, string>(x.ToUpper(), x)).ToList();
            while (existingNames.Any(pn => pn.Key == paramName && !CanUseTheSameName(value, dynamicParameters.Get<object>(pn.Value))))
            {
                // Limits the search so that a bag already crowded with this base name throws an
                // error and does not loop for a very long time.
                if (i > 100000)
                    throw new IndexOutOfRangeException(string.Format("Too many parameters.\nParam: {0} ({1}).", baseName, dynamicParameters.ParameterNames.Count(x => x.StartsWith(baseName, StringComparison.InvariantCultureIgnoreCase))));
                paramName = string.Format("{0}_{1}_", baseName, i++);
            }
            return (isOracle ? PARAMETER_PREFIX_ORACLE : PARAMETER_PREFIX_MS_SQL) + paramName;
        }

        /// <summary>
        /// Two nulls may share a name, as may two equal values. A null and a non-null never may.
        /// Non-string collections never share a name, because list parameters are always given
        /// their own name.
        /// </summary>
        private static bool CanUseTheSameName(object first, object second)
        {
            if(first == null || second == null)
            {
                if(first == second) { return true; }
                else { return false; }
            }
            else if((!(first is string) && first is System.Collections.IEnumerable))
            {
                return false;
            }
            else if (!(second is string) && second is System.Collections.IEnumerable)
            {
                return false;
            }
            else if(!first.Equals(second))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the value and returns the prefixed name, ready to be put into SQL. With ensureUniq
        /// off the raw base name is used, and a name already in the bag may be added again.
        /// </summary>
        public static string Param(this DynamicParameters dynamicParameters, string baseName, object value, bool isOracle, bool ensureUniq = true)
        {

            string paramName = ensureUniq ? GetVacantParamName(dynamicParameters, baseName, value, isOracle) : (isOracle ? PARAMETER_PREFIX_ORACLE : PARAMETER_PREFIX_MS_SQL) + baseName;
            dynamicParameters.Add(paramName, value);
            return paramName;
        }

        public static string Param<TSource>(this DynamicParameters container, TSource obj, Expression<Func<TSource, object>> property, bool isOracle, bool ensureUniq = false)
            where TSource : class
        {
            PropertyInfo pInfo = GetPropertyInfo(property);
            object pValue = pInfo.GetValue(obj);
            string paramName = ensureUniq ? GetVacantParamName(container, pInfo.Name, pValue, isOracle) : (isOracle ? PARAMETER_PREFIX_ORACLE : PARAMETER_PREFIX_MS_SQL) + pInfo.Name;
            container.Add(paramName, pValue);
            return paramName;
        }

        /// <summary>
        /// Formats a date column as month/day/year text in the target time zone. On Oracle the
        /// offset text is parsed after + is removed: +03:00 gives 180 minutes, added as 180/1440 of
        /// a day, and -05:00 gives -300. If parsing fails, the date is formatted without a shift.
        /// SQL Server uses SWITCHOFFSET with the offset as a quoted literal.
        /// </summary>
        public static string FromDate(string dateExp, bool isOracle, string timeZone, bool isMilitaryTime)
        {
            if (isOracle)
            {
                TimeSpan timeSpan;
                if (TimeSpan.TryParse(timeZone.Replace("+", ""), out timeSpan))
                {
                    return string.Format("TO_CHAR({0} + ({1}/1440), 'MM/DD/YYYY {2}')", dateExp, timeSpan.TotalMinutes, isMilitaryTime ? "HH24:MI:SS" : "HH:MI:SS AM");
                }
                return "TO_CHAR(" + dateExp + ", 'MM/DD/YYYY " + (isMilitaryTime ? "HH24:MI:SS" : "HH:MI:SS AM") + "')";
            }

            return "FORMAT(SWITCHOFFSET(CONVERT(datetimeoffset," + dateExp + "), '" + EscapeSymbolsForVarchar(timeZone) + "'), 'MM/dd/yyyy " + (isMilitaryTime ? "HH:mm:ss" : "hh:mm:ss tt") + "')";
        }

        /// <summary>
        /// Shifts the .NET value in memory, then formats it with the invariant culture so the
        /// digits and order do not depend on the server's locale. Oracle gets a TO_DATE call and
        /// SQL Server a plain string literal in the same format.
        /// </summary>
        public static string StringFromDate(DateTime time, bool isOracle, int timeZoneInMinutes)
        {
            time = time.AddMinutes(timeZoneInMinutes);
            var format = "MM/dd/yyyy HH:mm:ss";
            if (isOracle)
                return "TO_DATE('" + time.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "', 'MM/DD/YYYY HH24:MI:SS')";
            return "'" + time.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "'";
        }

        public static string Upper(string stringExp)
        {
            return "UPPER(" + stringExp + ")";
        }

        /// <summary>
        /// Clamps the value to the inclusive range; the minimum is checked first.
        /// </summary>
        public static ushort LimitToRange(this ushort value, ushort inclusiveMinimum, ushort inclusiveMaximum)
        {
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }

        /// <summary>
        /// Current UTC time moved by the given minutes, for example -60 moves it back one hour. The
        /// SQL Server form is exactly the text that ConvertToOracle's first regex looks for.
        /// </summary>
        public static string GetCurrentDateInTimezone(this int timeZoneInMinutes, bool isOracle = false)
        {
            if (isOracle)
            {
                return $"SYS_EXTRACT_UTC(SYSTIMESTAMP) + INTERVAL '{timeZoneInMinutes}' MINUTE ";
            }
            else
            {
                return $"DATEADD(MINUTE,{timeZoneInMinutes},GETUTCDATE()) ";
            }
        }

        /// <summary>
        /// Turns T-SQL text into Oracle text. The order of the steps matters.
        /// </summary>
        public static string ConvertToOracle(this string mssqlQuery)
        {
            if (string.IsNullOrEmpty(mssqlQuery))
            {
                return mssqlQuery;
            }
            // Has to run before GETUTCDATE() is replaced below, otherwise the DATEADD pattern
            // would no longer match. The offset argument is carried over unchanged.
            var reg = new Regex(@"\bDATEADD\(MINUTE,([^,;]+),GETUTCDATE\(\)\)", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, x => "SYS_EXTRACT_UTC(SYSTIMESTAMP) + INTERVAL '" + x.Groups[1].Value + "' MINUTE ");
            }
            // A quote followed by @ is swapped for a temporary marker, so that @ inside string
            // literals survives while every other @ becomes the : prefix. Square brackets and dbo.
            // are dropped, and ISNULL and LEN are mapped to NVL and LENGTH.
            mssqlQuery = mssqlQuery.Replace("'@", "{643571B5-8767-4B8E-8D84-F56BAF4B89EC}")
                .Replace("@", PARAMETER_PREFIX_ORACLE)
                .Replace("{643571B5-8767-4B8E-8D84-F56BAF4B89EC}", "'@")
                .Replace("ISNULL(", "NVL(")
                .Replace("LEN(", "LENGTH(")
                .Replace("[", "")
                .Replace("]", "")
                .Replace("GETUTCDATE()", "SYS_EXTRACT_UTC(SYSTIMESTAMP)")
                .Replace("dbo.", "");
            // NULLS FIRST is removed first so that the general ASC rewrite below does not produce
            // ASC NULLS FIRST NULLS FIRST. Every ASC then sorts nulls first, as it does on SQL
            // Server. DESC gets the same two steps with NULLS LAST.
            reg = new Regex(@"\bASC NULLS FIRST\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "ASC");
            }
            reg = new Regex(@"\bASC\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "ASC NULLS FIRST");
            }
            reg = new Regex(@"\bDESC NULLS LAST\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "DESC");
            }
            reg = new Regex(@"\bDESC\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "DESC NULLS LAST");
            }
            // Word boundaries stop SUBSTRING from being hit by the STR rewrite, because STR is not
            // a whole word inside it.
            reg = new Regex(@"\bSTR\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "TO_CHAR");
            }
            reg = new Regex(@"\bSUBSTRING\b", RegexOptions.Multiline);
            if (reg.IsMatch(mssqlQuery))
            {
                mssqlQuery = reg.Replace(mssqlQuery, "SUBSTR");
            }
            return mssqlQuery;
        }

        /// <summary>
        /// Each sort entry becomes inner1.&lt;key&gt; &lt;direction&gt;. On Oracle with
        /// invertNulls, a null ordering is added as well, for example DESC gives inner1.Name DESC
        /// NULLS LAST. Keys and directions go into the SQL as given. Entries follow the
        /// dictionary's enumeration order.
        /// </summary>
        public static string WrapPaging(string query, Dictionary<string, string> sortFields, bool isOracle, bool invertNulls = true)
        {
            var sortExpression = string.Join(", ", sortFields.Select(kv => INNER_SQL_ALIAS_1 + "." + kv.Key + " " + kv.Value + (isOracle & invertNulls ? " " + InvertNullDirect(kv.Value) : "")));
            return (isOracle ? WrapOraclePaging : WrapSqlPaging).Replace(INNER_SQL_SUBSTITUTION, query).Replace(SORT_EXPRESSION_SUBSTITUTION, sortExpression);
        }

        public static string WrapTotal(string query) => WrapTotalSql.Replace(INNER_SQL_SUBSTITUTION, query);

        public static string WrapTotalOnly(string query) => WrapTotalOnlySql.Replace(INNER_SQL_SUBSTITUTION, query);

        /// <summary>
        /// DESC, ignoring case and surrounding spaces, gives NULLS LAST; every other direction
        /// gives NULLS FIRST. This matches the convention that ConvertToOracle applies.
        /// </summary>
        public static string InvertNullDirect(string sortDirect)
        {
            return sortDirect.Trim().ToUpper() == "DESC" ? "NULLS LAST" : "NULLS FIRST";
        }

        public static string UpdateOrInsert(string tableName, IDictionary<string, string> changesParams,
            IDictionary<string, string> insertsParams, IDictionary<string, string> keyParams, bool isOracle)
        {
            string sql = isOracle ? UpdateOrInsertOracle : UpdateOrInsertSql;
            sql = sql.Replace(TABLE_NAME_SUBSTITUTION, tableName)
                .Replace(INSERT_COLUMNS_SUBSTITUTION, string.Join(", ", insertsParams.Keys))
                .Replace(INSERT_VALUES_SUBSTITUTION, string.Join(", ", insertsParams.Values))
                .Replace(UPDATE_LIST_SUBSTITUTION, string.Join(", ", changesParams.Where(kv => !keyParams.ContainsKey(kv.Key)).Select(kv => kv.Key + " = " + kv.Value)));
            var filterConditions = new List<string>();
            var mergeFromFields = new List<string>();
            var mergeCondition = new List<string>();

            foreach (var entry in keyParams)
            {
                filterConditions.Add(entry.Key + " = " + entry.Value);
                mergeFromFields.Add(entry.Value + " AS " + entry.Key);
                mergeCondition.Add(MERGE_TO_ALIAS + "." + entry.Key + " = " + MERGE_FROM_ALIAS + "." + entry.Key);
            }
            // Each template holds only some of these markers; replacing a marker that is absent
            // changes nothing, so the same code fills both the SQL Server and the Oracle form.
            sql = sql.Replace(FILTER_CONDITION_SUBSTITUTION, string.Join(" AND ", filterConditions))
                .Replace(MERGE_FROM_FIELDS_SUBSTITUTION, string.Join(", ", mergeFromFields))
                .Replace(MERGE_CONDITION_SUBSTITUTION, string.Join(" AND ", mergeCondition));
            return sql;
        }

        public static string Update(string tableName, IDictionary<string, string> columnParams,
            IDictionary<string, string> keyParams, bool isOracle)
        {
            string sql = UpdateSql;
            // Columns that are also keys are skipped in SET and appear only in the WHERE clause,
            // joined with AND.
            sql = sql.Replace(TABLE_NAME_SUBSTITUTION, tableName)
                .Replace(UPDATE_LIST_SUBSTITUTION, string.Join(", ", columnParams.Where(kv => !keyParams.ContainsKey(kv.Key)).Select(kv => kv.Key + " = " + kv.Value)));
            var filterConditions = new List<string>();

            foreach (var entry in keyParams)
            {
                filterConditions.Add(entry.Key + " = " + entry.Value);
            }
            sql = sql.Replace(FILTER_CONDITION_SUBSTITUTION, string.Join(" AND ", filterConditions));
            return sql;
        }

        public static string Insert(string tableName, IDictionary<string, string> columnParams)
        {
            return InsertSql.Replace(TABLE_NAME_SUBSTITUTION, tableName)
                .Replace(INSERT_COLUMNS_SUBSTITUTION, string.Join(", ", columnParams.Keys))
                .Replace(INSERT_VALUES_SUBSTITUTION, string.Join(", ", columnParams.Values));
        }

        /// <summary>
        /// Each field and its value are handed to QUpdater as a change, and the SQL it produces is
        /// returned. Values are passed as objects, not as SQL expressions.
        /// </summary>
        public static string Insert(string tableName, IDictionary<string, object> fieldValues, DynamicParameters dynamicParameters, bool isOracle)
        {
            var insert = new QUpdater(dynamicParameters, isOracle, tableName, MergeType.Insert, null);
            foreach (var field in fieldValues.Keys)
            {
                insert.AddChange(field, fieldValues[field], false, false);
            }
            return insert.ToString();
        }

        /// <summary>
        /// SQL Server returns the new key through OUTPUT INSERTED.[key]; Oracle writes it into a
        /// bind named after the key with RETURNING ... INTO. Only the active database's marker gets
        /// text, and the other is erased.
        /// </summary>
        public static string InsertAndReturnIdentity(string tableName, IDictionary<string, string> columnParams, string identityKey, bool isOracle)
        {
            string sql = InsertAndReturnIdentitySql;
            if (isOracle)
            {
                sql = sql.Replace(INSERTED_ID_SUBSTITUTION_MSSQL, string.Empty)
                    .Replace(INSERTED_ID_SUBSTITUTION_ORACLE, "RETURNING " + identityKey + " INTO :" + identityKey);
            }
            else
            {
                sql = sql.Replace(INSERTED_ID_SUBSTITUTION_MSSQL, "OUTPUT INSERTED.[" + identityKey + "]")
                    .Replace(INSERTED_ID_SUBSTITUTION_ORACLE, string.Empty);
            }
            sql = sql.Replace(TABLE_NAME_SUBSTITUTION, tableName)
                .Replace(INSERT_COLUMNS_SUBSTITUTION, string.Join(", ", columnParams.Keys))
                .Replace(INSERT_VALUES_SUBSTITUTION, string.Join(", ", columnParams.Values));
            return sql;
        }

        /// <summary>
        /// Key conditions come first, then each additional filter that is not blank, all joined
        /// with AND.
        /// </summary>
        public static string Delete(string tableName, IDictionary<string, string> keyParams, IList<string> additionalFilters, bool isOracle)
        {
            string sql = DeleteSql;
            sql = sql.Replace(TABLE_NAME_SUBSTITUTION, tableName);
            var filterConditions = new List<string>();

            foreach (var entry in keyParams)
            {
                filterConditions.Add(entry.Key + " = " + entry.Value);
            }
            foreach (var additionalFilter in additionalFilters)
            {
                if (!string.IsNullOrWhiteSpace(additionalFilter))
                {
                    filterConditions.Add(additionalFilter);
                }
            }
            sql = sql.Replace(DELETE_CONDITION_SUBSTITUTION, string.Join(" AND ", filterConditions));
            return sql;
        }

        /// <summary>
        /// Null-safe equality: NULL on either side is replaced by the sentinel literal, so two
        /// NULLs match. A real value equal to the sentinel would also match a NULL.
        /// </summary>
        public static string Equality(string leftExp, string rightExp, bool isOracle = false)
        {
            if (isOracle)
            {
                return "NVL(" + leftExp + ", " + NVL_ISNULL_SECOND_ARG + ") = NVL(" + rightExp + ", " + NVL_ISNULL_SECOND_ARG + ")";
            }
            return "ISNULL(" + leftExp + ", " + NVL_ISNULL_SECOND_ARG + ") = ISNULL(" + rightExp + ", " + NVL_ISNULL_SECOND_ARG + ")";
        }

        /// <summary>
        /// Removes one leading : or @ so names given with or without a prefix are treated the same.
        /// </summary>
        private static string CleanParamName(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                char firstChar = name[0];
                if (firstChar == PARAMETER_PREFIX_ORACLE[0] || firstChar == PARAMETER_PREFIX_MS_SQL[0])
                {
                    return name.Substring(1);
                }
            }
            return name;
        }

        /// <summary>
        /// The body must be a property access. For value-type properties the lambda's object return
        /// type wraps the access in a conversion node, which is removed here.
        /// </summary>
        private static PropertyInfo GetPropertyInfo<TSource>(Expression<Func<TSource, object>> property)
            where TSource : class
        {
            MemberExpression memberExpression;
            if (property.Body is UnaryExpression)
            {
                memberExpression = (MemberExpression)((UnaryExpression)property.Body).Operand;
            }
            else
            {
                memberExpression = (MemberExpression)property.Body;
            }
            return (PropertyInfo)memberExpression.Member;
        }

        public static string SplitInExpression(string fieldName, string baseParamName, IEnumerable<object> parameters, DynamicParameters dynamicParameters, bool isOracle)
        {
            if (!parameters.Any())
            {
                return string.Empty;
            }

            StringBuilder condition = new StringBuilder();
            condition.Append("(");
            foreach (var parameterSet in parameters.ToList().SplitList(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE))
            {
                string paramName = dynamicParameters.Param(baseParamName, parameterSet, isOracle);
                condition.Append(" " + fieldName + " IN " + paramName + " ");
                condition.Append("OR");
            }
            // Cuts off the OR left after the last chunk before the parenthesis is closed.
            condition.Length -= 2;
            condition.Append(")");
            return condition.ToString();
        }

        /// <summary>
        /// Same logic for integer values. Each chunk is bound as a list through Param.
        /// </summary>
        public static string SplitInExpression(string fieldName, string baseParamName, IEnumerable<int> parameters, DynamicParameters dynamicParameters, bool isOracle)
        {
            if (!parameters.Any())
            {
                return string.Empty;
            }

            StringBuilder condition = new StringBuilder();
            condition.Append("(");
            foreach (var parameterSet in parameters.ToList().SplitList(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE))
            {
                string paramName = dynamicParameters.Param(baseParamName, parameterSet, isOracle);
                condition.Append(" " + fieldName + " IN " + paramName + " ");
                condition.Append("OR");
            }
            condition.Length -= 2;
            condition.Append(")");
            return condition.ToString();
        }
    }
}
