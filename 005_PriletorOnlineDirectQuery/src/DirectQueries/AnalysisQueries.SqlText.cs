/*
 * Holds the SQL text and column map used to read analyses, their per-analyte results and their
 * specification limits. The ownership conditions from OwnershipsQGen are concatenated into the
 * strings by the field initializers, so they are fixed before the constructor body runs. Tokens in
 * angle brackets or braces, and the column-list markers @nullIf, @distinct and @select, sit where
 * SQL parameters are not allowed, so they must be replaced as text before execution. Values such
 * as @sampleId, @UserId, @MinValidDate, @Offset and @Limit stay real parameters.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.Filters.SampleLogin;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public partial class AnalysisQueries : IAnalysisQueries
    {
        /// <summary>
        /// Maps each sortable or filterable analysis field to its ANL_LIST column. Fields not
        /// listed here have no column in this map.
        /// </summary>
        readonly Dictionary<AnalysesFields, string> _analysisFieldsMap = new Dictionary<AnalysesFields, string>
        {
            {AnalysesFields.Code, "ACODE"},
            {AnalysesFields.Description, "ANAME"},
            {AnalysesFields.Department, "ADEPT"},
            {AnalysesFields.MethodReference, "AREF"},
            {AnalysesFields.HoldTime, "CHOLDMINS"},
            {AnalysesFields.Price, "APRICE"},
            {AnalysesFields.Invoicable, "NONINV"},
            {AnalysesFields.Reportable, "NONREP"},
            {AnalysesFields.ReportingUnit, "AUNIT"},
            {AnalysesFields.SpecialInformationForm, "SIFORM"},
            {AnalysesFields.WorkUnit, "WORKUNIT"},
            {AnalysesFields.ReplicatesMethod, "REPLICATEMETHOD"},
            {AnalysesFields.ReplicatesNumber, "NOOFREPLICATES"},
            {AnalysesFields.ReplicatesSelectionMethod, "REPSELECTION"},
            {AnalysesFields.ModDate, "MODDATE"},
        };

        /// <summary>
        /// Filter fragment for the analysis codes a user may pick. It expects the alias a, and the
        /// brace tokens are replaced as text. A code is visible in any of these cases: it has no
        /// owner or read owner and ANLCODE_OWNERSHIP_PESSIMISTIC is 0; the user belongs to
        /// SUPER_OWNER; ANLCODE_OWNERSHIP_ACTIVE is anything other than -1; or one of the user's
        /// groups is the owner or read owner. NULLIF with RTRIM makes an owner made only of blanks
        /// count as no owner.
        /// </summary>
        private readonly string getAvailableAnalysesCodesQuery =
        @"
(
    (NULLIF(RTRIM(a.ANLOWNER), '') IS NULL AND NULLIF(RTRIM(a.ANLREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANLCODE_OWNERSHIP_PESSIMISTIC') = 0)
    OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
    OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANLCODE_OWNERSHIP_ACTIVE') <> -1
    OR a.ANLOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
    OR a.ANLREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
)
{stateClause}
{matrixClause}
{aCodeLimitingClause}";

        private readonly string sqlAnalyses = @"
SELECT
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_RAW_RESULT_MANUAL_ENTRY') AS AllowRawResultManualEntry,
  t.*,
  ANRES.IsResult,
  ANRES.FromSpecification,
  ANRES.HasReplicates,
  ANRES.Analyte,
  ANRES.RStartDate,
  ANRES.REndDate,
  ANRES.Result,
  ANRES.SecondaryResult,
  ANRES.Mdl,
  ANRES.RawResult,
  ANRES.Qualifier,
  ANRES.DilutionFactor,
  ANRES.Pql,
  ANRES.Unit,
  ANRES.Method,
  ANRES.Analyte,
  ANRES.ViolationType,
  ANRES.ViolationValue,
  ANRES.ResultModifiedDate,
  ANRES.ResultModifiedUser,
  ANRES.CasNumb,
  ANRES.RANALYSTNAME,
  ANRES.RANALYSTNUMBER,
  ANRES.RANALYSTINITIALS,
  ANRES.RANALYSTDEFAULTPHOTO,
  ANRES.RIMAGELINK,
  ANRES.RCURRENTSTATE,
  ANRES.ResultChecksum
--,
--  RS.LowerSpecification,
--  RS.LowerWarning,
--  RS.UpperSpecification,
--  RS.UpperWarning,
--  RS.Target
FROM (
    SELECT
      COUNT(*) OVER () AS Total,
      ROW_NUMBER() OVER (ORDER BY <orderByString>) RN,

      CASE WHEN RRES.RSORT IS NULL THEN 2 ELSE RRES.RSORT END AS RSORT,

      CASE WHEN rRepl.SAMPNO IS NULL THEN 0 ELSE 1 END AS AnalysisHasReplicates,
      A.ANUM AS ANUM,
      A.ACODE AS CODE,
      CASE WHEN A.AEDATE < @MinValidDate THEN NULL ELSE A.AEDATE END AS ENDDATE,
      CASE WHEN A.ASDATE < @MinValidDate THEN NULL ELSE A.ASDATE END AS STARTDATE,
      CASE WHEN UH.UNUMBER IS NULL THEN ANSTS.FULLNAME ELSE CONCAT(CONCAT(UH.FIRSTNAME,' '),UH.LASTNAME) END AS ANALYSTNAME,
      A.APRICE AS PRICE,
      A.ASSIGN_ANL AS ASSIGNANL,
      A.ASSIGN_INST AS ASSIGNINST,
      A.AREF AS AREF,
      A.ADUEDATE AS ADUEDATE,
      A.RADUEDATE AS RADUEDATE,
      A.RLTSOURCE AS RLTSOURCE,
      A.ASTATUS AS STATUS,
      CASE WHEN A.AVALDATE IS NULL OR A.AVALDATE < @MinValidDate THEN 0 ELSE 1 END AS Validated,
      A.AMODDATE AS MODIFIED,
      COALESCE(NULLIF(AL.ANAME,''), A.ACODE) AS NAME,
      AL.REPALL AS REPALL,
      AL.ADDCOMPS AS ADDCOMPS,
      AL.AMDL AS DEFAULTMDL,
      AL.AUNIT AS DEFAULTUNIT,
      AL.AREF AS DEFAULTMETHOD,
      S.SAMPNO AS SAMPLEID,
      S.LOGBATCH AS LOGBATCH,
      S.LOCCODE AS LOCATIONCODE,
      CASE WHEN NT.ACODE IS NOT NULL THEN 1 ELSE 0 END AS NarrativeIsResult,
      NT.NTRESULT AS NARRATIVETEXT,
      NT.RMODDATE AS NARRATIVEMODDATE,
      NT.RESULTCHECKSUM AS NARRATIVECHECKSUM,
      UH.UNUMBER AS ANALYSTNUMBER,
      A.ANALYST AS ANALYSTINITIALS,
      UE.DEFAULTPHOTO AS ANALYSTDEFAULTPHOTO,
      UP.PATH AS IMAGELINK,
      UH.CURRENT_STATE AS CURRENTSTATE,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.RLT_TYPE, '') IS NULL OR al.RLT_TYPE LIKE 'PICKLIST-INC%' OR al.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputResult,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.RLT2_TYPE, '') IS NULL OR al.RLT2_TYPE LIKE 'PICKLIST-INC%' OR al.RLT2_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputSecondary,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.QUAL_TYPE, '') IS NULL OR al.QUAL_TYPE LIKE 'PICKLIST-INC%' OR al.QUAL_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputQualifier
  FROM ANALYSIS A
    LEFT JOIN (SELECT r.SAMPNO, r.ACODE FROM RESULT r WHERE r.REPLNUM > 0 GROUP BY r.SAMPNO, r.ACODE) rRepl ON a.SAMPNO = rRepl.SAMPNO AND a.ACODE = rRepl.ACODE
    LEFT JOIN ANL_LIST AL ON A.ACODE = AL.ACODE
    INNER JOIN
      (SELECT
        S.SAMPNO AS SAMPNO,
        S.LOGBATCH AS LOGBATCH,
        S.LOCCODE AS LOCCODE
      FROM SAMPLE S
        LEFT JOIN ANALYSIS A1 ON A1.SAMPNO = S.SAMPNO
      WHERE
        S.SAMPNO = @sampleId
        AND
        (
" + OwnershipsQGen.GetSmpOwnSql("s", "a1", "@UserId") + @"
         )
        GROUP BY S.SAMPNO, S.LOGBATCH, S.LOCCODE
      ) S ON A.SAMPNO = S.SAMPNO

    LEFT JOIN NTRLTS NT ON NT.ACODE = A.ACODE AND NT.SAMPNO = A.SAMPNO
    LEFT JOIN ANALYSTS ANSTS ON ANSTS.INITIALS = A.ANALYST
    LEFT JOIN USERHEAD UH ON UH.INITIALS = A.ANALYST
    LEFT JOIN CIM_USEREXTENSIONS UE ON UH.UNUMBER = UE.ID
    LEFT JOIN CIM_UPLOADS UP ON UE.UPLOADID = UP.ID

    LEFT JOIN
      (
        SELECT
          R.ACODE AS RACODE, R.SAMPNO AS RSAMPNO,
          CASE
            WHEN R.ACODE LIKE '$%' THEN ''
            ELSE MAX(R.RESULT)
          END AS RRESULT,
          CASE
            WHEN R.ACODE LIKE '$%' THEN 2
            ELSE 1
          END AS RSORT
        FROM
          RESULT R
        <filterByResultString>
        GROUP BY R.ACODE, R.SAMPNO

        UNION ALL

        SELECT
          NT.ACODE,
          NT.SAMPNO,
          <ntResultText>,
          1
        FROM NTRLTS NT
        <filterByNTResultString>
      ) RRES ON RRES.RACODE = A.ACODE AND RRES.RSAMPNO = A.SAMPNO

  WHERE
    a.SAMPNO = @sampleId
    <filterString>
  ) t

  LEFT JOIN(
    SELECT
      1 AS IsResult,
      CASE WHEN ants0.ANLNAME IS NULL THEN 0 ELSE 1 END AS FromSpecification,
      CASE WHEN rRepl.SAMPNO IS NULL THEN 0 ELSE 1 END AS HasReplicates,
      R.ACODE,
      R.ANALYTE AS Analyte,
      R.STARTDATE AS RStartDate,
      R.ENDDATE AS REndDate,
      R.RESULT AS Result,
      R.RESULT2 AS SecondaryResult,
      R.MDL AS Mdl,
      R.RAWRESULT AS RawResult,
      R.QUALIFY AS Qualifier,
      R.DILFACTOR AS DilutionFactor,
      R.PQL AS Pql,
      R.RLTUNIT AS Unit,
      R.AREF AS Method,
      R.VIOLTYPE AS ViolationType,
      R.VIOLVALUE AS ViolationValue,
      R.RMODDATE AS ResultModifiedDate,
      R.RMODUSER AS ResultModifiedUser,
      ants0.CASNUMB AS CasNumb,
      CASE WHEN UH.UNUMBER IS NULL THEN ANSTS.FULLNAME ELSE CONCAT(CONCAT(UH.FIRSTNAME,' '),UH.LASTNAME) END AS RANALYSTNAME,
      UH.UNUMBER AS RANALYSTNUMBER,
      R.ANALYST AS RANALYSTINITIALS,
      UE.DEFAULTPHOTO AS RANALYSTDEFAULTPHOTO,
      UP.PATH AS RIMAGELINK,
      UH.CURRENT_STATE AS RCURRENTSTATE,
      R.RESULTCHECKSUM AS ResultChecksum
    FROM RESULT r
      LEFT JOIN ANALYSTS ANSTS ON ANSTS.INITIALS = R.ANALYST
      LEFT JOIN (SELECT uh.UNUMBER, uh.INITIALS, UH.FIRSTNAME, UH.LASTNAME, UH.CURRENT_STATE FROM USERHEAD uh LEFT JOIN USERHEAD uh1 ON uh1.INITIALS = uh.INITIALS AND uh.UNUMBER < uh1.UNUMBER WHERE uh1.UNUMBER IS NULL) uh ON R.ANALYST = uh.INITIALS
      LEFT JOIN CIM_USEREXTENSIONS UE ON UH.UNUMBER = UE.ID
      LEFT JOIN CIM_UPLOADS UP ON UE.UPLOADID = UP.ID
      LEFT JOIN ANALYTES ants0 ON r.ANALYTE = ants0.ANLNAME and r.ACODE = ants0.ACODE
      LEFT JOIN (SELECT rRepl.SAMPNO, rRepl.ACODE, rRepl.ANALYTE FROM RESULT rRepl WHERE rREPL.REPLNUM <> 0 GROUP BY rRepl.SAMPNO, rRepl.ACODE, rRepl.ANALYTE) rRepl ON rRepl.SAMPNO = r.SAMPNO AND rRepl.ACODE = r.ACODE AND rRepl.ANALYTE = r.ANALYTE
    WHERE r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG'
    UNION ALL
    SELECT
      0,
      1,
      0,
      ants.ACODE,
      ants.ANLNAME,
      NULL,
      NULL,
      NULL,
      NULL,
      COALESCE(NULLIF(ants.ANLMDL,''), alT.AMDL),
      NULL,
      NULL,
      1,
      ants.ANLPQL,
      COALESCE(NULLIF(ants.ANLUNIT,''), alT.AUNIT),
      COALESCE(NULLIF(ants.AREF,''), alT.AREF),
      NULL,
      NULL,
      NULL,
      NULL,
      ants.CASNUMB,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL
    FROM ANALYTES ants
      LEFT JOIN ANL_LIST alT ON alT.ACODE = ants.ACODE
      INNER JOIN ANALYSIS a ON a.ACODE = ants.ACODE AND a.SAMPNO = @sampleId
    WHERE ants.ACODE LIKE '$%' AND NOT EXISTS (SELECT 1 FROM RESULT r WHERE r.ACODE = ants.ACODE AND r.ANALYTE = ants.ANLNAME AND r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG')
    UNION ALL
    SELECT
      0,
      1,
      0,
      al.ACODE,
      COALESCE(NULLIF(al.ANAME,''), al.ACODE),
      NULL,
      NULL,
      NULL,
      NULL,
      COALESCE(NULLIF(antsT.ANLMDL,''), al.AMDL),
      NULL,
      NULL,
      1,
      antsT.ANLPQL,
      COALESCE(NULLIF(antsT.ANLUNIT,''), al.AUNIT),
      COALESCE(NULLIF(antsT.AREF,''), al.AREF),
      NULL,
      NULL,
      NULL,
      NULL,
      antsT.CASNUMB,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL
    FROM ANL_LIST al
      LEFT JOIN ANALYTES antsT ON al.ACODE = antsT.ACODE AND al.ANAME = antsT.ANLNAME
      INNER JOIN ANALYSIS a ON a.ACODE = al.ACODE AND a.SAMPNO = @sampleId
    WHERE al.ACODE NOT LIKE '$%' AND NOT EXISTS (SELECT 1 FROM RESULT r WHERE r.ACODE = al.ACODE AND r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG')
      ) ANRES ON anres.ACODE = t.CODE

--  LEFT JOIN
--  (
--    SELECT DISTINCT
--      RS.ANALYTENAME,
--      RS.ANALYSISCODE,
--      MAX(RS.LowerSpecification) AS LowerSpecification,
--      MAX(RS.LowerWarning) AS LowerWarning,
--      MAX(RS.UpperSpecification) AS UpperSpecification,
--      MAX(RS.UpperWarning) AS UpperWarning,
--      MAX(RS.Target) AS Target
--    FROM
--      (
--        SELECT DISTINCT
--          RS.ANALYTENAME,
--          RS.ANALYSISCODE,
--          RS.SPECNAME,
--          CASE WHEN RS.SPECNAME = 'LSPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerSpecification,
--          CASE WHEN RS.SPECNAME = 'LWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerWarning,
--          CASE WHEN RS.SPECNAME = 'USPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperSpecification,
--          CASE WHEN RS.SPECNAME = 'UWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperWarning,
--          CASE WHEN RS.SPECNAME = 'TARGET' THEN FIRST_VALUE(RS.TEXTVALUE) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS Target
--        FROM RESULTSPECS RS
--          LEFT JOIN SAMPLE s ON s.SAMPNO = @sampleId
--        WHERE
--          RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = @sampleId OR
--          COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = s.LOCCODE OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
--      ) RS
--    GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
--  ) RS ON RS.ANALYTENAME = ANRES.Analyte AND RS.ANALYSISCODE = t.CODE

WHERE
  t.RN > @Offset AND t.RN <= (@Offset + @Limit)
ORDER BY
  t.RN, ANRES.Analyte
";

        /// <summary>
        /// Details of one analysis on one sample, with one row per analyte. The ownership check
        /// sits in the WHERE clause, so an analysis the user cannot see yields an empty result.
        /// Each LABOBJCOMMENTS match repeats the analyte rows, which is why the order is analyte
        /// first, then COMMENTNUMB.
        /// </summary>
        private readonly string sqlAnalysis = @"
SELECT
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_RAW_RESULT_MANUAL_ENTRY') AS AllowRawResultManualEntry,
  CASE WHEN rRepl.SAMPNO IS NULL THEN 0 ELSE 1 END AS AnalysisHasReplicates,
  A.ANUM AS ANUM,
  A.ACODE AS CODE,
  CASE WHEN A.AEDATE < @MinValidDate THEN NULL ELSE A.AEDATE END AS ENDDATE,
  CASE WHEN A.ASDATE < @MinValidDate THEN NULL ELSE A.ASDATE END AS STARTDATE,
  CASE WHEN UH.UNUMBER IS NULL THEN ANSTS.FULLNAME ELSE CONCAT(CONCAT(UH.FIRSTNAME,' '),UH.LASTNAME) END AS ANALYSTNAME,
  A.APRICE AS PRICE,
  A.ASSIGN_ANL AS ASSIGNANL,
  A.ASSIGN_INST AS ASSIGNINST,
  A.AREF AS AREF,
  A.ADUEDATE AS ADUEDATE,
  A.RLTSOURCE AS RLTSOURCE,
  A.ASTATUS AS STATUS,
  A.PREPDATE AS PREPDATE,
  CASE WHEN A.AVALDATE IS NULL OR A.AVALDATE < @MinValidDate THEN 0 ELSE 1 END AS Validated,
  A.AVALDATE as AValDate,
  A.AVALUSER AS AValUserInitials,
  A.INSTRUMENT as Instrument,
  UE4.DEFAULTPHOTO AS AValUserUserPhoto,
  UP4.PATH AS AValUserImageLink,
  UH4.CURRENT_STATE AS AValUserCurrentState,
  CONCAT(CONCAT(UH4.FIRSTNAME,' '),UH4.LASTNAME) AS AValUserName,
  A.AMODDATE AS MODIFIED,
  COALESCE(NULLIF(AL.ANAME,''), A.ACODE) AS NAME,
  AL.REPALL AS REPALL,
  AL.ADDCOMPS AS ADDCOMPS,
  AL.AMDL AS DEFAULTMDL,
  AL.AUNIT AS DEFAULTUNIT,
  AL.AREF AS DEFAULTMETHOD,
  S.SAMPNO AS SAMPLEID,
  S.LOGBATCH AS LOGBATCH,
  S.LOCCODE AS LOCATIONCODE,
  S.LOCDESCR AS LOCATIONDESCRIPTION,
  CASE WHEN NT.ACODE IS NOT NULL THEN 1 ELSE 0 END AS NarrativeIsResult,
  NT.NTRESULT AS NARRATIVETEXT,
  NT.RMODDATE AS NARRATIVEMODDATE,
  NT.RESULTCHECKSUM AS NARRATIVECHECKSUM,
  LOC.COMMENTTEXT AS ""COMMENT"",
  LOC.COMMENTNUMB,
  UH.UNUMBER AS ANALYSTNUMBER,
  A.ANALYST AS ANALYSTINITIALS,
  UE.DEFAULTPHOTO AS ANALYSTDEFAULTPHOTO,
  UP.PATH AS IMAGELINK,
  UH.CURRENT_STATE AS CURRENTSTATE,
  ANRES.IsResult,
  ANRES.FromSpecification,
  ANRES.HasReplicates,
  ANRES.Analyte,
  ANRES.RStartDate,
  ANRES.REndDate,
  ANRES.Result,
  ANRES.SecondaryResult,
  ANRES.Mdl,
  ANRES.RawResult,
  ANRES.Qualifier,
  ANRES.DilutionFactor,
  ANRES.Pql,
  ANRES.Unit,
  ANRES.Method,
  ANRES.Analyte,
  ANRES.ViolationType,
  ANRES.ViolationValue,
  ANRES.ViolationDate,
  ANRES.ViolationUserInitials,
  ANRES.ViolationUserCurrentState,
  ANRES.ViolationUserPhoto,
  ANRES.ViolationUserImageLink,
  ANRES.ViolationUserName,
  ANRES.ResultModifiedDate,
  ANRES.ResultModifiedUser,
  ANRES.CasNumb,
  ANRES.RANALYSTNAME,
  ANRES.RANALYSTNUMBER,
  ANRES.RANALYSTINITIALS,
  ANRES.RANALYSTDEFAULTPHOTO,
  ANRES.RIMAGELINK,
  ANRES.RCURRENTSTATE,
  ANRES.ResultChecksum,
  RS.LowerSpecification,
  RS.LowerWarning,
  RS.UpperSpecification,
  RS.UpperWarning,
  RS.Target,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.RLT_TYPE, '') IS NULL OR al.RLT_TYPE LIKE 'PICKLIST-INC%' OR al.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputResult,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.RLT2_TYPE, '') IS NULL OR al.RLT2_TYPE LIKE 'PICKLIST-INC%' OR al.RLT2_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputSecondary,
    CASE
        WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
        WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
        WHEN NULLIF(al.QUAL_TYPE, '') IS NULL OR al.QUAL_TYPE LIKE 'PICKLIST-INC%' OR al.QUAL_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
        ELSE 0 -- single analysis, not allow free input
    END AS FreeInputQualifier,
    CASE WHEN EXISTS (SELECT 1 FROM GROUPHEADER WHERE GRPID =  S.LOGBATCH) THEN 1 ELSE 0 END AS IsLogBatchExists

FROM ANALYSIS A
  LEFT JOIN (SELECT r.SAMPNO, r.ACODE FROM RESULT r WHERE r.REPLNUM > 0 GROUP BY r.SAMPNO, r.ACODE) rRepl ON a.SAMPNO = rRepl.SAMPNO AND a.ACODE = rRepl.ACODE
  LEFT JOIN ANL_LIST AL ON A.ACODE = AL.ACODE
  LEFT JOIN SAMPLE S ON A.SAMPNO = S.SAMPNO
  LEFT JOIN NTRLTS NT ON NT.ACODE = A.ACODE AND NT.SAMPNO = A.SAMPNO
  LEFT JOIN ANALYSTS ANSTS ON ANSTS.INITIALS = A.ANALYST
  LEFT JOIN USERHEAD UH ON UH.INITIALS = A.ANALYST
  LEFT JOIN CIM_USEREXTENSIONS UE ON UH.UNUMBER = UE.ID
  LEFT JOIN CIM_UPLOADS UP ON UE.UPLOADID = UP.ID
  LEFT JOIN USERHEAD UH4 ON UH4.INITIALS = A.AVALUSER
  LEFT JOIN CIM_USEREXTENSIONS UE4 ON UH4.UNUMBER = UE4.ID
  LEFT JOIN CIM_UPLOADS UP4 ON UE4.UPLOADID = UP4.ID
  LEFT JOIN LABOBJCOMMENTS LOC ON LOC.OBJTYPE = 'SAMP_ANALYSIS' AND LOC.OBJID LIKE CONCAT(CONCAT(S.SAMPNO, '\_|\_'), A.ACODE) ESCAPE '\'

  LEFT JOIN(
    SELECT
      1 AS IsResult,
      CASE WHEN ants0.ANLNAME IS NULL THEN 0 ELSE 1 END AS FromSpecification,
      CASE WHEN rRepl.SAMPNO IS NULL THEN 0 ELSE 1 END AS HasReplicates,
      R.ACODE,
      R.ANALYTE AS Analyte,
      R.STARTDATE AS RStartDate,
      R.ENDDATE AS REndDate,
      R.RESULT AS Result,
      R.RESULT2 AS SecondaryResult,
      R.MDL AS Mdl,
      R.RAWRESULT AS RawResult,
      R.QUALIFY AS Qualifier,
      R.DILFACTOR AS DilutionFactor,
      R.PQL AS Pql,
      R.RLTUNIT AS Unit,
      R.AREF AS Method,
      R.VIOLTYPE AS ViolationType,
      R.VIOLVALUE AS ViolationValue,
      R.VIOLUSER as ViolationUserInitials,
      R.VIOLDATE as ViolationDate,
      uh3.CURRENT_STATE as ViolationUserCurrentState,
      ue3.DEFAULTPHOTO as ViolationUserPhoto,
      up3.PATH as ViolationUserImageLink,
      CONCAT(CONCAT(UH3.FIRSTNAME,' '),UH3.LASTNAME) AS ViolationUserName,
      R.RMODDATE AS ResultModifiedDate,
      R.RMODUSER AS ResultModifiedUser,
      ants0.CASNUMB AS CasNumb,
      CASE WHEN UH.UNUMBER IS NULL THEN ANSTS.FULLNAME ELSE CONCAT(CONCAT(UH.FIRSTNAME,' '),UH.LASTNAME) END AS RANALYSTNAME,
      UH.UNUMBER AS RANALYSTNUMBER,
      R.ANALYST AS RANALYSTINITIALS,
      UE.DEFAULTPHOTO AS RANALYSTDEFAULTPHOTO,
      UP.PATH AS RIMAGELINK,
      UH.CURRENT_STATE AS RCURRENTSTATE,
      R.RESULTCHECKSUM AS ResultChecksum
    FROM RESULT r
      LEFT JOIN ANALYSTS ANSTS ON ANSTS.INITIALS = R.ANALYST
      LEFT JOIN (SELECT uh.UNUMBER, uh.INITIALS, UH.FIRSTNAME, UH.LASTNAME, UH.CURRENT_STATE FROM USERHEAD uh LEFT JOIN USERHEAD uh1 ON uh1.INITIALS = uh.INITIALS AND uh.UNUMBER < uh1.UNUMBER WHERE uh1.UNUMBER IS NULL) uh ON R.ANALYST = uh.INITIALS
      LEFT JOIN CIM_USEREXTENSIONS UE ON UH.UNUMBER = UE.ID
      LEFT JOIN CIM_UPLOADS UP ON UE.UPLOADID = UP.ID
      LEFT JOIN (SELECT UNUMBER, INITIALS, FIRSTNAME, LASTNAME, CURRENT_STATE FROM USERHEAD) uh3 ON R.VIOLUSER = uh3.INITIALS
      LEFT JOIN CIM_USEREXTENSIONS ue3 ON uh3.UNUMBER = ue3.ID
      LEFT JOIN CIM_UPLOADS up3 ON ue3.UPLOADID = up3.ID
      LEFT JOIN ANALYTES ants0 ON r.ANALYTE = ants0.ANLNAME and r.ACODE = ants0.ACODE
      LEFT JOIN (SELECT rRepl.SAMPNO, rRepl.ACODE, rRepl.ANALYTE FROM RESULT rRepl WHERE rREPL.REPLNUM <> 0 GROUP BY rRepl.SAMPNO, rRepl.ACODE, rRepl.ANALYTE) rRepl ON rRepl.SAMPNO = r.SAMPNO AND rRepl.ACODE = r.ACODE AND rRepl.ANALYTE = r.ANALYTE
    WHERE r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG'
    UNION ALL
    SELECT
      0,
      1,
      0,
      ants.ACODE,
      ants.ANLNAME,
      NULL,
      NULL,
      NULL,
      NULL,
      COALESCE(NULLIF(ants.ANLMDL,''), alT.AMDL),
      NULL,
      NULL,
      1,
      ants.ANLPQL,
      COALESCE(NULLIF(ants.ANLUNIT,''), alT.AUNIT),
      COALESCE(NULLIF(ants.AREF,''), alT.AREF),
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      ants.CASNUMB,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL
    FROM ANALYTES ants
      LEFT JOIN ANL_LIST alT ON alT.ACODE = ants.ACODE
    WHERE ants.ACODE LIKE '$%' AND NOT EXISTS (SELECT 1 FROM RESULT r WHERE r.ACODE = ants.ACODE AND r.ANALYTE = ants.ANLNAME AND r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG')
    UNION ALL
    SELECT
      0,
      1,
      0,
      al.ACODE,
      COALESCE(NULLIF(al.ANAME,''), al.ACODE),
      NULL,
      NULL,
      NULL,
      NULL,
      COALESCE(NULLIF(antsT.ANLMDL,''), al.AMDL),
      NULL,
      NULL,
      1,
      antsT.ANLPQL,
      COALESCE(NULLIF(antsT.ANLUNIT,''), al.AUNIT),
      COALESCE(NULLIF(antsT.AREF,''), al.AREF),
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      antsT.CASNUMB,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL,
      NULL
    FROM ANL_LIST al
      LEFT JOIN ANALYTES antsT ON al.ACODE = antsT.ACODE AND al.ANAME = antsT.ANLNAME
    WHERE al.ACODE NOT LIKE '$%' AND NOT EXISTS (SELECT 1 FROM RESULT r WHERE r.ACODE = al.ACODE AND r.SAMPNO = @sampleId AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG')
      ) ANRES ON anres.ACODE = a.ACODE

  LEFT JOIN
  (
    SELECT DISTINCT
      RS.ANALYTENAME,
      RS.ANALYSISCODE,
      MAX(RS.LowerSpecification) AS LowerSpecification,
      MAX(RS.LowerWarning) AS LowerWarning,
      MAX(RS.UpperSpecification) AS UpperSpecification,
      MAX(RS.UpperWarning) AS UpperWarning,
      MAX(RS.Target) AS Target
    FROM
      (
        SELECT DISTINCT
          RS.ANALYTENAME,
          RS.ANALYSISCODE,
          RS.SPECNAME,
          CASE WHEN RS.SPECNAME = 'LSPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerSpecification,
          CASE WHEN RS.SPECNAME = 'LWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerWarning,
          CASE WHEN RS.SPECNAME = 'USPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperSpecification,
          CASE WHEN RS.SPECNAME = 'UWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperWarning,
          CASE WHEN RS.SPECNAME = 'TARGET' THEN FIRST_VALUE(RS.TEXTVALUE) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS Target
        FROM RESULTSPECS RS
          LEFT JOIN SAMPLE s ON s.SAMPNO = @sampleId
        WHERE
          RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = @sampleId OR
          COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = s.LOCCODE OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
      ) RS
    GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
  ) RS ON RS.ANALYTENAME = ANRES.Analyte AND RS.ANALYSISCODE = a.ACODE

WHERE
  a.ACODE = @analysisId AND a.SAMPNO = @sampleId
  AND
  (
" + OwnershipsQGen.GetAnlOwnSql("a", "@UserId") + @"
  )
ORDER BY
  ANRES.Analyte, LOC.COMMENTNUMB
";

        /// <summary>
        /// Fragment that expects the sample alias s. It drops samples in validated, reported,
        /// invoiced, completed or retired states. It also drops any state that StateMaster marks as
        /// RETIRED for samples, so newly configured retired states are excluded without changing
        /// this list.
        /// </summary>
        private readonly string notValidatedSampleState = @"s.CURRENT_STATE NOT IN ('SAMP_VALIDATED','SAMP_REPORT_QUEUE','SAMP_REPORTED','SAMP_REPORT_REJECTED','SAMP_INVOICE_QUEUE','SAMP_INVOICED','SAMP_INVOICE_REJECTED','SAMP_COMPLETED','SAMP_RETIRED') AND s.CURRENT_STATE NOT IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')";

        /// <summary>
        /// Distinct analysis codes on one sample, with names, limited to analyses the user owns.
        /// DISTINCT folds repeated rows of the same code. Because ANL_LIST is left-joined,
        /// AnalysisName is NULL for a code that has no ANL_LIST entry. The embedded \r\n sequences
        /// only lay out the text and do not change the query.
        /// </summary>
        string GetAnalysisSql = @"select distinct a.ACODE as AnalysisCode, b.ANAME as AnalysisName " +
            " from ANALYSIS a left join ANL_LIST b ON a.ACODE=b.ACODE where a.SAMPNO = @sampNo AND\r\n        (\r\n" + OwnershipsQGen.GetAnlOwnSql("a", "@UserId") +
                                                                                                                                                          "\r\n        )";

        string GetAnalysisCodesSql = @"select  SAMPNO, ACODE AS AnalysisCodes 
                FROM ANALYSIS an where SAMPNO IN @sampNos AND
                    (
            " + OwnershipsQGen.GetAnlOwnSql("an", "@UserId") +
                                                                                   @"
                    )";

        /// <summary>
        /// Oracle form of the same lookup. It uses the ':' prefix for the list and for UserId, so
        /// the ownership fragment is built with ":UserId" to match.
        /// </summary>
        string GetAnalysesCodesOracleSql = @"select SAMPNO, ACODE as AnalysisCodes 
                FROM ANALYSIS an where an.SAMPNO IN :sampNos AND  
                        (
                " + OwnershipsQGen.GetAnlOwnSql("an", ":UserId") +
                                                                             @"
                        )";

        readonly string sqlSampleDynamicSpecification = @"
        SELECT
          ANALYTENAME as AnalyteName,
          ANALYSISCODE as AnalysisCode,
          @nullIf
        FROM
          (
            SELECT DISTINCT
              RS.ANALYTENAME,
              RS.ANALYSISCODE,
              @distinct
            FROM
              (
                SELECT DISTINCT
                  RS.ANALYTENAME,
                  RS.ANALYSISCODE,
                  RS.SPECNAME,
                  @select
                FROM RESULTSPECS RS 
         ";

        readonly string WhereClauseDynamicSpecification = @" WHERE
        RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = @locCode OR
        RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS'
        ) RS
            GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
        ) abc";

        /// <summary>
        /// Only the connection factory and the application context are kept from these arguments.
        /// </summary>
        public AnalysisQueries(
            IConnectionFactory connectionFactory,
            IApplicationContext applicationContext,
            ISystemManagerQueries systemManagerQueries
        )
        {
            // The SQL strings above are built by field initializers, which run before this body.
            // Neither the stored connection factory nor the application context affects their
            // text.
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }
    }
}
