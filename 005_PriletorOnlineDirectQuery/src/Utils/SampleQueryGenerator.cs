/*
 * Holds SQL text for sample results, access rights and template fields, plus two builders that
 * turn a map of field aliases to values into a SAMPLE update or insert. The builders resolve each
 * alias to a SampleField through a FieldMapping and skip aliases the mapping does not know. They
 * also leave out the audit fields, turn flag fields into -1/0, and then append MODDATE, HSEC and
 * MODUSER themselves. QUpdater produces the text with the caller's DynamicParameters. The query
 * constants expect @UserId and @UserName to be bound by whoever runs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DirectQuery.Utils
{
    public static class SampleQueryGenerator
    {
        public const string MODIFIED_SAMPLES_CONDITION = "{modifiedSamplesCondition}";
        public const string MODIFIED_ANALYSES_CONDITION = "{modifiedAnalysesCondition}";

        /// <summary>
        /// The three UNIONed branches must keep the same columns in the same order, so a new column
        /// goes into all three. Branch one gives primary results (REPLNUM 0) and branch two gives
        /// text results from NTRLTS, both with ISRESULT 1. Branch three adds an ISRESULT 0 row for
        /// each ANALYSIS entry that has neither a primary MEAN_AVG result nor a text result, so
        /// analyses still awaiting results appear. Codes starting with '$' take their name and
        /// matching analyte from ANALYTES. UNION also drops identical rows.
        /// </summary>
        public const string ResultsWithAnalytesQuery =
    @"
SELECT
    SAMPNO,
    ACODE,
    ANALYTE,
    RESULT,
    RESULT2,
    QUALIFY,
    MDL,
    VIOLTYPE,
    VIOLVALUE,
    VIOLDATE,
    VIOLUSER,
    RLTNUM,
    RMODDATE,
    RMODUSER,
    DILFACTOR,
    RAWRESULT,
    STARTDATE,
    ENDDATE,
    ANALYST,
    PQL,
    RAWMDL,
    RAWPQL,
    RLTUNIT,
    RLTSOURCE,
    REPLNUM,
    RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    NULL AS NTRESULT
FROM
    RESULT
WHERE
    REPLNUM = 0

UNION

SELECT
    SAMPNO,
    ACODE,
    NULL AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    NULL AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    RMODDATE,
    NULL AS RMODUSER,
    NULL AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    NULL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    NULL AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    CONVERT(VARCHAR(2000), NTRESULT) AS NTRESULT
FROM
    NTRLTS

UNION

SELECT
    a0.SAMPNO,
    a0.ACODE,
    CASE WHEN a0.ACODE LIKE '$%' THEN ant.ANLNAME ELSE COALESCE(NULLIF(al.ANAME,''), al.ACODE) END AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    COALESCE(NULLIF(ant.ANLMDL, ''), al.AMDL) AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    NULL AS RMODDATE,
    NULL AS RMODUSER,
    1 AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    ant.ANLPQL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    COALESCE(NULLIF(ant.ANLUNIT, ''), al.AUNIT) AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    NULL AS HSEC,
    NULL AS RESULTCHECKSUM,
    NULL AS CHECKSUMVERSION,
    COALESCE(NULLIF(ant.AREF, ''), al.AREF) AS AREF,
    0 AS ISRESULT,
    NULL AS NTRESULT
FROM
    ANALYSIS a0
    LEFT JOIN ANALYTES ant ON a0.ACODE = ant.ACODE
    LEFT JOIN ANL_LIST al ON a0.ACODE = al.ACODE
    LEFT JOIN RESULT r0 ON a0.SAMPNO = r0.SAMPNO AND a0.ACODE = r0.ACODE AND (a0.ACODE NOT LIKE '$%' OR ant.ANLNAME = r0.ANALYTE) AND r0.REPLNUM = 0 AND r0.RESULTPART = 'MEAN_AVG'
    LEFT JOIN NTRLTS nr ON a0.SAMPNO = nr.SAMPNO AND a0.ACODE = nr.ACODE
WHERE
    r0.SAMPNO IS NULL
    AND nr.SAMPNO IS NULL
";

        public const string SampleAccessRightQuery =
@"
SELECT
    sm.*,
    CASE
        WHEN
            (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') = 0
            OR eo.UserId IS NOT NULL
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0 AND NULLIF(RTRIM(sm.OWNER), '') IS NULL AND NULLIF(RTRIM(sm.SREADOWNER), '') IS NULL
        THEN 0
        WHEN
            ro.UserId IS NOT NULL
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = -1
            AND (
                EXISTS(
                    SELECT 1 FROM ANALYSIS
                    WHERE SAMPNO = sm.SAMPNO 
                        AND (
                            AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
                            OR AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
                            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
                                AND NULLIF(RTRIM(AOWNER), '') IS NULL AND NULLIF(RTRIM(AREADOWNER), '') IS NULL
                        )
                )
            )
        THEN 1
        ELSE 2
    END AS AccessRight
FROM
    SAMPLE sm
    LEFT JOIN CIM_USERGROUPS eo ON eo.GROUPNAME = CASE WHEN EXISTS(SELECT 1 FROM CIM_USERGROUPS WHERE GROUPNAME = 'SUPER_OWNER' AND USERID = @UserId) THEN 'SUPER_OWNER' ELSE sm.OWNER END AND eo.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS ro ON sm.SREADOWNER = ro.GROUPNAME AND ro.USERID = @UserId
";

        public const string AnalysisAccessRightQuery =
@"
SELECT
    an.*,

    CASE
        WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = 0
            OR aeo.UserId IS NOT NULL
            OR aso.UserId IS NOT NULL
            OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0 AND NULLIF(RTRIM(an.AOWNER), '') IS NULL AND NULLIF(RTRIM(an.AREADOWNER), '') IS NULL
        THEN 0
        WHEN
            aro.UserId IS NOT NULL
        THEN 1
        ELSE 2
    END AS AnalysisAccessRight, /* possible values: 0 - edit owner or super owner, 1 - read owner, 2 - not owner */

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_TEST') AS AnalystByTestIsActive,

    (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_METHOD') AS AnalystByMethodIsActive,

    CASE 
        WHEN EXISTS (
            SELECT ats.ACODE 
            FROM ANLTESTS ats 
            WHERE
                ats.INITIALS = @UserName 
                AND (ats.ACODE = an.ACODE OR ats.ACODE = 'ALLTESTS') 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1) OR ats.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1 
        ELSE 0
    END AS UserIsAnalystByTest,

    CASE
        WHEN 
            EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = @UserName AND STATUS = 1) 
            OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_STATUS' AND SYSMGRBVAL = -1) 
        THEN 1
        ELSE 0 
    END AS UserIsAnalystByStatus,

    CASE
        WHEN EXISTS (
            SELECT 1 FROM CIM_AnlMethods anlM 
            WHERE 
                anlM.Method = an.AREF 
                AND anlM.INITIALS = @UserName 
                AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANLYST_BY_DATE' AND SYSMGRBVAL = -1)
                    OR anlM.EXPDATE >= dbo.GETLOCALDATE())
            )
        THEN 1
        ELSE 0
    END AS UserIsAnalystByMethod,
    
    CASE
        WHEN 
            NULLIF(an.AREF, '') IS NULL 
            AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'METHOD_PESSIMISTIC' AND SYSMGRBVAL = -1) 
        THEN 1 
        ELSE 0 
    END AS UserIsAnalystByMethodPessimistic
FROM
    ANALYSIS an
    LEFT JOIN CIM_USERGROUPS aeo ON an.AOWNER = aeo.GROUPNAME AND aeo.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aso ON aso.GROUPNAME = 'SUPER_OWNER' AND aso.USERID = @UserId
    LEFT JOIN CIM_USERGROUPS aro ON an.AREADOWNER = aro.GROUPNAME AND aro.USERID = @UserId
WHERE
    an.ACODE NOT LIKE '#%'
";

        /// <summary>
        /// DISTINCT is needed because one field can sit on several pages whose names start with
        /// 'template'.
        /// </summary>
        public const string ViewTemplateFieldsQuery =
@"
SELECT DISTINCT
    f.*
FROM
    CIM_Fields f
    JOIN CIM_PageFields pf ON f.Id = pf.FieldId
    JOIN CIM_Pages p ON pf.PageId = p.Id
WHERE
    p.Name LIKE 'template%'
";

        /// <summary>
        /// Returns one row per sample, analysis and analyte, looking only at replicate rows
        /// (REPLNUM not 0). NULLIF turns empty strings into NULL so MAX skips them. For example,
        /// replicates '' and '' give NULL, while '' and '5' give '5'.
        /// </summary>
        public const string SqlHasValidResult =
@"
SELECT
  r1.SAMPNO, r1.ACODE, r1.ANALYTE, MAX(NULLIF(r1.RESULT,'')) AS RESULT
FROM
  RESULT r1
WHERE
  r1.REPLNUM <> 0
GROUP BY
  r1.SAMPNO, r1.ACODE, r1.ANALYTE
";

        /// <summary>
        /// The update is keyed on sampNo. A null fieldValues still produces a statement that sets
        /// MODDATE, HSEC and MODUSER. A caller-supplied mapper replaces the default alias-to-column
        /// mapping from SampleMapping.Map.
        /// </summary>
        public static string GenerateUpdateScript(DynamicParameters dynamicParameters, string sampNo, IDictionary<string, object> fieldValues, long hsec, string userName, bool isOracle, int timeZoneInMinutes, FieldMapping<SampleField> sampleMapper = null)
        {
            var query = new QUpdater(dynamicParameters, isOracle, ExplorerTable.Sample.GetTitle(), MergeType.Update);

            sampleMapper = sampleMapper ??
                           new FieldMapping<SampleField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, SampleMapping.Map);

            if (fieldValues != null)
            {
                foreach (var pair in fieldValues)
                {
                    // The alias indexer gives a nullable SampleField. Unknown aliases come back
                    // null and are skipped instead of failing.
                    var sampleField = sampleMapper[pair.Key];

                    if (sampleField == null)
                        continue;

                    // These fields are never written by this update. SAMPNO is set only through
                    // the key, and ORIGINALTIME is excluded here but not in the insert.
                    if (sampleField != SampleField.Moduser &&
                        sampleField != SampleField.Customer &&
                        sampleField != SampleField.Moddate &&
                        sampleField != SampleField.Sampno &&
                        sampleField != SampleField.Hsec &&
                        sampleField != SampleField.Originaltime)
                    {
                        var value = pair.Value;
                        if (sampleField == SampleField.DoInv ||
                            sampleField == SampleField.Dospec ||
                            sampleField == SampleField.DoVal ||
                            sampleField == SampleField.DCopy)
                        {
                            // Flag fields are stored as -1 for true and 0 for false, the same
                            // convention the SYSMGR checks above read. For example, true or 1
                            // becomes -1, and false or 0 becomes 0.
                            value = Convert.ToBoolean(value) ? -1 : 0;
                        }

                        // The field is looked up again to get its column name, so the column
                        // written is the mapper's name and not the caller's alias.
                        query.AddChange(sampleMapper[sampleField.Value], value);
                    }
                }
            }
            
            // The audit columns are set after the loop, and the loop skips their fields, so
            // callers cannot override them. MODDATE gets the expression QueryUtils builds for the
            // current time at the given offset in minutes, in the dialect that isOracle selects.
            query.AddExpression("MODDATE", QueryUtils.GetCurrentDateInTimezone(timeZoneInMinutes, isOracle));

            query.AddChange("HSEC", hsec);
            query.AddChange("MODUSER", userName);
            query.AddKey("SAMPNO", sampNo);

            return query.ToString();
        }


        public static string GenerateInsertScript(DynamicParameters dynamicParameters, IDictionary<string, object> fieldValues, bool updateModdate, long hsec, string userName, bool isOracle, int timeZoneInMinutes, FieldMapping<SampleField> sampleMapper = null)
        {
            // Unlike the update, a null or empty map gives null and no statement, rather than a
            // row holding only audit columns.
            if (fieldValues == null || fieldValues.Count <= 0)
                return null;

            var query = new QUpdater(dynamicParameters, isOracle, ExplorerTable.Sample.GetTitle(), MergeType.Insert);

            sampleMapper = sampleMapper ??
                          new FieldMapping<SampleField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, SampleMapping.Map);

            foreach (var pair in fieldValues)
            {
                var sampleField = sampleMapper[pair.Key];

                if (sampleField == null)
                    continue;

                // The sample number is written: a new row has no key to take it from.
                if (sampleField != SampleField.Moduser &&
                    sampleField != SampleField.Customer &&
                    sampleField != SampleField.Moddate &&
                    sampleField != SampleField.Hsec &&
                    sampleField != SampleField.LoginUser)
                {
                    var value = pair.Value;
                    if (sampleField == SampleField.DoInv ||
                        sampleField == SampleField.Dospec ||
                        sampleField == SampleField.DoVal ||
                        sampleField == SampleField.DCopy)
                    {
                        value = Convert.ToBoolean(value) ? -1 : 0;
                    }

                    query.AddChange(sampleMapper[sampleField.Value], value);
                }
            }
            
            query.AddExpression("MODDATE", QueryUtils.GetCurrentDateInTimezone(timeZoneInMinutes, isOracle));

            query.AddChange("HSEC", hsec);
            query.AddChange("MODUSER", userName);
            // LOGUSER is set to the same user as MODUSER. A LoginUser value in the input is
            // skipped in the loop above.
            query.AddChange("LOGUSER", userName);

            return query.ToString();
        }
    }
}
