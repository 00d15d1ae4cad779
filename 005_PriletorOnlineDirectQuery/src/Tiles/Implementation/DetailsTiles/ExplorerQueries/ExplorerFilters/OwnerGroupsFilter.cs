/*
 * Restricts a field to a set of owner groups, with its conditions joined by OR. The non-empty
 * names are joined into one string, using a delimiter that none of them contains. That string and
 * the delimiter are bound as two parameters to a table function: GETOWNERGROUPS on Oracle,
 * dbo.getOwnerGroups otherwise. The function's rows feed an IN on the field.
 */
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;

using System.Collections.Generic;
using System.Linq;

using Dapper;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters
{
    public class OwnerGroupsFilter : QFilter
    {
        private const string DEFAULT_DELIMITER = "#";
        private const string DELIMITER_BRACKET = "$";
        private readonly QField Field;
        private readonly IEnumerable<string> Groups;

        public OwnerGroupsFilter(QField field, IEnumerable<string> groups, DynamicParameters dynamicParameters, bool isOracle) : base(dynamicParameters, isOracle, QJumper.Or)
        {
            Field = field;
            Groups = groups;
        }

        public override string ToString()
        {
            PrepareFilter();

            return base.ToString();
        }

        private void PrepareFilter()
        {
            // Null or empty group names are kept apart; if any are present, IS NULL is added as an
            // extra condition joined by OR.
            IEnumerable<string> notEmptyGroups = Groups.Where(g => !string.IsNullOrEmpty(g));
            if (notEmptyGroups.Count() > 0)
            {
                string groupDelimiter = GetUniqueDelimiter(notEmptyGroups);
                // The delimiter is bound as its own parameter, so the database function splits on
                // exactly the string built here.
                string groupDelimiterParamName = QueryUtils.Param(DynamicParameters, "OwnerGroupsDelimiter", groupDelimiter, IsOracle);
                string groupsParamName = QueryUtils.Param(DynamicParameters, Field.FieldAlias, string.Join(groupDelimiter, notEmptyGroups), IsOracle);
                string filterRow;
                if (IsOracle)
                {
                    filterRow = Field.SourceAlias + "." + Field.FieldName + " IN (SELECT * FROM TABLE(GETOWNERGROUPS(" + groupsParamName + ", " + groupDelimiterParamName + ")))";
                }
                else
                {
                    filterRow = Field.SourceAlias + "." + Field.FieldName + " IN (SELECT * FROM dbo.getOwnerGroups(" + groupsParamName + ", " + groupDelimiterParamName + "))";
                }

                AddExpression(filterRow);
            }

            if (Groups.Count() != notEmptyGroups.Count())
            {
                AddIsNull(Field);
            }
        }

        /// <summary>
        /// Tries $#$, then $##$, and so on until no name contains it. For groups A and B$#$C, the
        /// result is $##$, giving the single parameter A$##$B$#$C.
        /// </summary>
        private string GetUniqueDelimiter(IEnumerable<string> strings)
        {
            string delimit = DEFAULT_DELIMITER;
            // The loop ends because each pass lengthens the delimiter by one #, and no name can
            // contain a delimiter longer than itself.
            while (strings.Any(s => s.Contains(Bracket(delimit))))
            {
                delimit += DEFAULT_DELIMITER;
            }

            return Bracket(delimit);
        }

        private string Bracket(string delimit)
        {
            return DELIMITER_BRACKET + delimit + DELIMITER_BRACKET;
        }
    }
}
