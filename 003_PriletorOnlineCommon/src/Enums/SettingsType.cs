/*
 * Lists 61 settings, each carrying a Title attribute with its own text, numbered explicitly from 1
 * to 61 in declaration order with no gaps. No member has the value 0, so default(SettingsType), an
 * unset field or a cast from 0 gives an unnamed value rather than Location.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    /// <summary>
    /// Every value is written out, so a new member appended with 62 leaves existing numbers
    /// untouched. A member inserted without a number takes the previous value plus one and can
    /// collide with the next member: one placed after Location would get 2, the same as ApiKey. C#
    /// allows such duplicates, and ToString on a duplicated value may return either name.
    /// </summary>
    public enum SettingsType
    {
        /// <summary>
        /// The Title text often differs from the member name, so a search for one will not find the
        /// other. For example, Distance carries COORDINATE_DISTANCE_LIMIT_YARDS and DepartmentLabel
        /// carries WQM_GLBLDEPARTMENT.
        /// </summary>
        [Title("CURRENT_LOCATION")]
        Location = 1,
        [Title("GOOGLE_MAPS_API_KEY")]
        ApiKey = 2,
        [Title("COORDINATE_DISTANCE_LIMIT_YARDS")]
        Distance = 3,
        [Title("USE_ELECTRONIC_SIGNATURE")]
        Signature = 4,
        [Title("ATTACHMENT_MAX_SIZE")]
        FileMaxSize = 5,
        [Title("LOGINBATCHID_MODIFY")]
        LoginBatchIdModify = 6,
        [Title("ADD_TO_PROCESS_SCHEDULER")]
        AddToProcessScheduler = 7,
        [Title("LOGIN_DEPT")]
        LoginDept = 8,
        [Title("FILTER_BY_MATRIX")]
        FilterByMatrix = 9,
        [Title("SL_VALID_DAYS_BACK")]
        ValidDaysBack = 10,
        [Title("SL_VALID_DAYS_FORWARD")]
        ValidDaysForward = 11,
        /// <summary>
        /// Values 12 to 15 and 17 to 20 form two parallel groups, with INSTR_BY_ and ANLYST_BY_
        /// titles over date, status, test and method. Value 16 sits between the groups with its own
        /// title.
        /// </summary>
        [Title("INSTR_BY_DATE")]
        InstrumentsFilteringByDate = 12,
        [Title("INSTR_BY_STATUS")]
        InstrumentsFilteringByStatus = 13,
        [Title("INSTR_BY_TEST")]
        InstrumentsFilteringByTest = 14,
        [Title("INSTR_BY_METHOD")]
        InstrumentsFilteringByMethod =15,
        [Title("METHOD_PESSIMISTIC")]
        FilteringByMethodPessimistic =16,
        [Title("ANLYST_BY_DATE")]
        AnalystsFilteringByDate = 17,
        [Title("ANLYST_BY_STATUS")]
        AnalystsFilteringByStatus = 18,
        [Title("ANLYST_BY_TEST")]
        AnalystsFilteringByTest = 19,
        [Title("ANLYST_BY_METHOD")]
        AnalystsFilteringByMethod = 20,
        [Title("DUE_HOURS")]
        DueHours = 21,
        [Title("WARN_DUE_HOURS")]
        WarnDueHours = 22,
        [Title("CONTAINERID")]
        ContainerId = 23,
        [Title("LOGIN_AT_READYTOCOLLECT")]
        LoginAtReadyToCollect = 24,
        [Title("USE_IN_TRANSIT")]
        UseInTransit = 25,
        [Title("USE_CONTAINERS")]
        UseContainers = 26,
        [Title("COLLECT_EQUALS_SCHEDULED")]
        CollectEqualsSheeduled = 27,
        [Title("USECOLLECTED")]
        UseCollected = 28,
        [Title("WQM_GLBLDEPARTMENT")]
        DepartmentLabel = 29,
        [Title("QAQC_SEARCH")]
        QaqcSearch = 30,
        [Title("FORCEANALYSISVAL")]
        ForceAnalysisVal = 31,
        [Title("NO_PS_PROMPTS")]
        NoPsPrompts = 32,
        [Title("RETAIN_WINDOW")]
        RetainWindow = 33,
        [Title("LOGIN_PRIORITY")]
        LoginPriority = 34,
        [Title("CHECKSUM_VERSION")]
        CheckSumVersion = 35,
        [Title("SAVE_SAMP_SPECS")]
        SaveSampSpecs = 36,
        [Title("LABEL_DIRECT_PRINT")]
        DirectPrint = 37,
        [Title("HISTORY_FROM_PICKLIST")]
        HistoryFromPickList = 38,
        [Title("LABEL_TYPE")]
        LabelType = 39,
        [Title("COLLECTED_IN_BACKLOG")]
        CollectedInBackLog = 40,
        /// <summary>
        /// The five STANDARD_LABELS_FIELD members take consecutive values 41 to 45, so field n is
        /// 40 + n; for example, field 3 is 43.
        /// </summary>
        [Title("STANDARD_LABELS_FIELD1")]
        StandardLabelsField1 = 41,
        [Title("STANDARD_LABELS_FIELD2")]
        StandardLabelsField2 = 42,
        [Title("STANDARD_LABELS_FIELD3")]
        StandardLabelsField3 = 43,
        [Title("STANDARD_LABELS_FIELD4")]
        StandardLabelsField4 = 44,
        [Title("STANDARD_LABELS_FIELD5")]
        StandardLabelsField5 = 45,
        [Title("USE_PSCONTAINER")]
        UsePscontainer = 46,
        [Title("PRINTER_NAME")]
        PrinterName = 47,
        [Title("ELIMS_LOGIN_DEPT_FIELD")]
        ElimsLoginDeptField = 48,
        /// <summary>
        /// From here to the last member (49 to 61), member names repeat their Title strings
        /// exactly, case included, instead of the PascalCase renaming used above.
        /// </summary>
        [Title("ioScriptCaseSensitive")]
        ioScriptCaseSensitive = 49,
        [Title("objSelChangedWhenPropChanged")]
        objSelChangedWhenPropChanged = 50,
        [Title("numPanelDaysDefault")]
        numPanelDaysDefault = 51,
        [Title("numMaxPopUpCalendarDays")]
        numMaxPopUpCalendarDays = 52,
        [Title("numMaxStat_Hours")]
        numMaxStat_Hours = 53,
        [Title("USE_ANALYST")]
        USE_ANALYST = 54,
        [Title("BATCH_APPROVAL")]
        BATCH_APPROVAL = 55,
        [Title("InstrumentCompatibisityCheck")]
        InstrumentCompatibisityCheck = 56,
        [Title("InstrSampSetCmptCheck")]
        InstrSampSetCmptCheck = 57,
        [Title("EntrySampleLimit")]
        EntrySampleLimit = 58,
        [Title("ANALYSIS_CLIENT_PROCESSING_LIST")]
        ANALYSIS_CLIENT_PROCESSING_LIST = 59,
        [Title("ANALYSIS_CLIENT_STATUSES")]
        ANALYSIS_CLIENT_STATUSES = 60,
        /// <summary>
        /// 61 is the highest value. Casting any int above 61 or below 1 still succeeds, but it
        /// yields a value with no name and no Title.
        /// </summary>
        [Title("ANALYSIS_CLIENT_IS_REPLICATED_LIST")]
        ANALYSIS_CLIENT_IS_REPLICATED_LIST = 61
    }
}
