/*
 * Produces SQL predicate fragments that limit samples, analyses, departments, analysis list codes
 * and location codes to rows a user may view or edit. Each fragment is a fixed template with
 * placeholder aliases ("s.", "a.", "g.", "al.") and an @UserId parameter. The public methods
 * rewrite these to the caller's table aliases and parameter name. Access depends on settings rows
 * in SYSMGR and on the user's groups: super-owner membership, owner or read-owner groups, and,
 * when a pessimistic setting is 0, rows with no owner. Callers must place the fragment where the
 * aliased tables are in scope and bind the user id under the name they pass.
 */
using System.Text.RegularExpressions;

namespace Priletor.Online.DirectQuery.Utils
{
    public static class OwnershipsQGen
    {
        #region SQL Expressions

        /// <summary>
        /// SQL evaluates AND before OR, so each "setting = 0 AND ..." line forms one branch without
        /// parentheses. A missing settings row makes its comparison unknown, so that branch never
        /// passes. This fragment needs both a sample alias and an analysis alias in the query.
        /// </summary>
        private static string SqlSamplesOwn => @"

    -- No ownership check required (the user can edit the sample).
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') = 0

    -- The user has full access if he is the super owner.
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The sample is read-only for current user.
    OR s.SREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0
        AND s.SAMPNO IS NOT NULL AND NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL

    -- The sample is read-only if at least one analysis of the sample is available for editing or viewing.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = -1
        AND (
            a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
            OR a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
                AND a.ACODE IS NOT NULL AND NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL
        )
";

        /// <summary>
        /// This differs from the fragment above only in the analysis branch, which tests every
        /// analysis of the sample through EXISTS. Only a sample alias is needed, and one matching
        /// analysis is enough. Inside EXISTS, the unqualified owner columns refer to the ANALYSIS
        /// table.
        /// </summary>
        private static string SqlSamplesOwnWithBuiltinAnalysesOwn => @"

    -- No ownership check required (the user can edit the sample).
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') = 0

    -- The user has full access if he is the super owner.
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The sample is read-only for current user.
    OR s.SREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0
        AND s.SAMPNO IS NOT NULL AND NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL

    -- The sample is read-only if at least one analysis of the sample is available for editing or viewing.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = -1
        AND EXISTS(
                SELECT 1 FROM ANALYSIS
                WHERE SAMPNO = s.SAMPNO AND (
                    AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
                    OR AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
                    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
                        AND NULLIF(RTRIM(AOWNER), '') IS NULL AND NULLIF(RTRIM(AREADOWNER), '') IS NULL
                )
        )
";

        /// <summary>
        /// This edit-only variant drops the read-owner and analysis branches. An unowned sample
        /// still passes when the pessimistic setting is 0, and that test checks both OWNER and
        /// SREADOWNER.
        /// </summary>
        private static string SqlSamplesEditOwn => @"

    -- No ownership check required (the user can edit the sample).
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') = 0

    -- The user has full access if he is the super owner.
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the sample.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0
        AND s.SAMPNO IS NOT NULL AND NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL
";

        /// <summary>
        /// NULLIF(RTRIM(x), '') treats null, empty and space-only owners alike, so "   " trims to
        /// "" and becomes NULL. The ACODE IS NOT NULL test keeps a row with no analysis, whose
        /// columns are all null as from an outer join, from passing as unowned.
        /// </summary>
        private static string SqlAnalysesOwn => @"

    -- No ownership check required (the user can edit the analysis).
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = 0

    -- The user has full access if he is the super owner.
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the analysis.
    OR a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The analysis is read-only for current user.
    OR a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)

    -- The user can edit the analysis.
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
        AND a.ACODE IS NOT NULL AND NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL
";

        /// <summary>
        /// Departments follow the analysis settings. Every group passes unless
        /// ANALYSIS_OWNERSHIP_ACTIVE is -1, and a null group name passes only when the analysis
        /// pessimistic setting is 0.
        /// </summary>
        private static string SqlDepartmentsOwn => @"
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') <> -1
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR g.GROUPNAME IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR g.GROUPNAME IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
";

        /// <summary>
        /// Analysis list codes have their own settings. A row passes as unowned only when both
        /// owner columns are blank and the pessimistic setting is 0.
        /// </summary>
        private static string SqlAnlListOwn => @"
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANLCODE_OWNERSHIP_ACTIVE') <> -1
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR al.ANLOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR al.ANLREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR NULLIF(RTRIM(al.ANLOWNER), '') IS NULL AND NULLIF(RTRIM(al.ANLREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANLCODE_OWNERSHIP_PESSIMISTIC') = 0
";

        /// <summary>
        /// With no active-setting branch, this filter always applies. A row passes only for super
        /// owners, for members of the linked group, or for a null group when the analysis
        /// pessimistic setting is 0.
        /// </summary>
        private static string SqlLocCodeOwn => @"
    'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR g.GROUPNAME IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    OR g.GROUPNAME IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
";

        #endregion

        #region Methods to Generate Ownership Queries

        /// <summary>
        /// Aliases are substituted by plain text replacement, so any "s." or "a." inside other
        /// identifiers in the template would also be rewritten. Replacing "s." first and matching
        /// "a." only at a word start keeps a sample alias ending in "a" from being hit twice.
        /// </summary>
        public static string GetSmpOwnSql(string sampleAlias, string analysisAlias, string userIdParamName)
        {
            // @UserId is replaced last, so every occurrence takes the caller's parameter name, for
            // example "@p0".
            return Regex.Replace(
                    SqlSamplesOwn.Replace("s.", sampleAlias + "."),
                    @"\ba\.", m => analysisAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        /// <summary>
        /// The flag picks the view-or-edit template with its built-in analysis check or the
        /// edit-only template. Neither needs an analysis alias.
        /// </summary>
        public static string GetSmpOwnSql(string sampleAlias, string userIdParamName, bool includeReadonlySamples = true)
        {
            if (includeReadonlySamples)
            {
                return SqlSamplesOwnWithBuiltinAnalysesOwn
                    .Replace("s.", sampleAlias + ".")
                    .Replace("@UserId", userIdParamName);
            }

            return SqlSamplesEditOwn
                .Replace("s.", sampleAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        public static string GetAnlOwnSql(string analysisAlias, string userIdParamName)
        {
            return SqlAnalysesOwn
                .Replace("a.", analysisAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        /// <summary>
        /// The alias must name the group row whose GROUPNAME is tested. A null GROUPNAME, such as
        /// from an outer join, counts as no group.
        /// </summary>
        public static string GetDeptOwnSql(string deptGroupAlias, string userIdParamName)
        {
            return SqlDepartmentsOwn
                .Replace("g.", deptGroupAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        /// <summary>
        /// The placeholder is the two-letter "al.", so the alias replaces both letters.
        /// </summary>
        public static string GetAnlListOwnSql(string anlListAlias, string userIdParamName)
        {
            return SqlAnlListOwn
                .Replace("al.", anlListAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        /// <summary>
        /// This shares the "g." placeholder with the department fragment but has no active-setting
        /// bypass.
        /// </summary>
        public static string GetLocCodeOwnSql(string locCodeGroupsAlias, string userIdParamName)
        {
            return SqlLocCodeOwn
                .Replace("g.", locCodeGroupsAlias + ".")
                .Replace("@UserId", userIdParamName);
        }

        #endregion
    }
}
