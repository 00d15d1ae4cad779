/*
 * Lists explorer field keys, each tagged with a lower camel-case Title, covering sample, analysis,
 * QA/QC batch, collection group and pre-login group fields.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ExplorerCustomField
    {
        [Title("sampleId")]
        SampleId,

        [Title("logBatch")]
        LogBatch,

        [Title("extendedLogBatch")]
        ExtendedLogBatch,

        [Title("locationCode")]
        LocationCode,

        [Title("collected")]
        Collected,

        [Title("submitted")]
        Submitted,

        [Title("loginUser")]
        LoginUser,

        [Title("sampleCollector")]
        SampleCollector,

        [Title("status")]
        Status,

        [Title("qaqcBatch")]
        QaqcBatch,

        /// <summary>
        /// ModUser and ValUser carry the Titles modifUser and validUser, which do not follow their
        /// member names.
        /// </summary>
        [Title("modifUser")]
        ModUser,

        [Title("validUser")]
        ValUser,

        [Title("analysisDepartment")]
        AnalysisDepartment,

        [Title("analysisStatus")]
        AnalysisStatus,

        [Title("analysisDueDate")]
        AnalysisDueDate,

        [Title("analysisCode")]
        AnalysisCode,

        [Title("owner")]
        Owner,

        [Title("sReadOwner")]
        SReadOwner,

        [Title("sampleDepartment")]
        SampleDepartment,

        [Title("resultMethod")]
        ResultMethod,

        /// <summary>
        /// These QaQc members drop the QaQc prefix in their Titles, so batchName is a different
        /// text from QaqcBatch's qaqcBatch.
        /// </summary>
        [Title("batchName")]
        QaQcBatchName,

        [Title("batchNumber")]
        QaQcBatchNumber,

        [Title("batchTest")]
        QaQcBatchTest,

        [Title("batchDate")]
        QaQcBatchDate,

        [Title("batchUser")]
        QaQcBatchUser,

        [Title("qaSample")]
        QaQcSample,

        /// <summary>
        /// These two Titles use an underscore, unlike the camel-case Titles around them.
        /// </summary>
        [Title("sample_aref")]
        SampleARef,

        [Title("sample_rref")]
        SampleRRef,

        [Title("collectionGroupId")]
        CollectionGroupId,

        [Title("collectionGroupName")]
        CollectionGroupName,

        [Title("collectionGroupDescription")]
        CollectionGroupDescription,

        [Title("collectionGroupOwner")]
        CollectionGroupOwner,

        [Title("collectionGroupCreatedUser")]
        CollectionGroupCreatedUser,

        /// <summary>
        /// CreatedOn and UpdatedOn map to Titles ending in Date, so the member name and the Title
        /// text differ.
        /// </summary>
        [Title("collectionGroupCreatedDate")]
        CollectionGroupCreatedOn,

        [Title("collectionGroupUpdatedDate")]
        CollectionGroupUpdatedOn,

        [Title("collectionGroupPendingSamples")]
        CollectionGroupPendingSamples,

        [Title("collectionGroupCollectedSamples")]
        CollectionGroupCollectedSamples,

        [Title("collectionGroupNotCollectedSamples")]
        CollectionGroupNotCollectedSamples,

        [Title("collectionGroupStatus")]
        CollectionGroupStatus,

        [Title("collectionGroupLogBatch")]
        CollectionGroupLogBatch,

        /// <summary>
        /// The pre-login members come last; with implicit numbering from SampleId = 0 they take 40,
        /// 41 and 42, so inserting earlier members would shift them.
        /// </summary>
        [Title("preLoginGroupName")]
        PreLoginGroupName,

        [Title("preLoginGroupCategory")]
        PreLoginGroupCategory,
        /// <summary>
        /// The user who pre-logged the sample in.
        /// </summary>
        [Title("preLoginBy")]
        PreLoginBy,
    }
}
