/*
 * Gives each of eighteen jobs a fixed integer identifier, numbered 1 through 18 with no gaps. Each
 * member also carries a TitleAttribute whose text repeats the member name. Because every value is
 * written out explicitly, reordering the members leaves their numbers unchanged.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Data.Service.Utils
{
    public enum JobIdentifier
    {
        /// <summary>
        /// Numbering starts at 1, so default(JobIdentifier), which is 0, names no job. Casting an
        /// integer outside 1 to 18 yields an unnamed value rather than throwing.
        /// </summary>
        [TitleAttribute("UpdateDepartmentsJob")]
        UpdateDepartmentsJob = 1,

        [TitleAttribute("UpdateLocationCodesJob")]
        UpdateLocationCodesJob = 2,

        [TitleAttribute("UpdateUserGroupsJob")]
        UpdateUserGroupsJob = 3,

        [TitleAttribute("UpdateSampleOosJob")]
        UpdateSampleOosJob = 4,

        [TitleAttribute("UpdateUserFieldsJob")]
        UpdateUserFieldsJob = 5,

        [TitleAttribute("UpdateTopViewedJob")]
        UpdateTopViewedJob = 6,

        [TitleAttribute("UpdateLastViewedJob")]
        UpdateLastViewedJob = 7,

        [TitleAttribute("UpdateDatamartSamplesJob")]
        UpdateDatamartSamplesJob = 8,

        [TitleAttribute("UpdateAnalysisCodesJob")]
        UpdateAnalysisCodesJob = 9,

        [TitleAttribute("UpdateSampleAnalysisDeptsJob")]
        UpdateSampleAnalysisDeptsJob = 10,

        [TitleAttribute("UpdateSampleAnalysisDueDatesJob")]
        UpdateSampleAnalysisDueDatesJob = 11,

        [TitleAttribute("UpdateSampleAnalysisStatusesJob")]
        UpdateSampleAnalysisStatusesJob = 12,

        [TitleAttribute("UpdateFromTriggersDatamartSamplesJob")]
        UpdateFromTriggersDatamartSamplesJob = 13,

        [TitleAttribute("DatamartDependentJob")]
        DatamartDependentJob = 14,

        [TitleAttribute("UpdateSampleARefJob")]
        UpdateSampleARefJob = 15,

        [TitleAttribute("UpdateSampleRRefJob")]
        UpdateSampleRRefJob = 16,

        [TitleAttribute("CleanJob")]
        CleanJob = 17,

        [TitleAttribute("DeleteOldAttachmentFilesJob")]
        DeleteOldAttachmentFilesJob = 18
    }
}
