/*
 * Lists the entity kinds, each tagged with a Title string. Most titles repeat the member name;
 * SpecField, LogBatch and the two hyphenated SampleLoginTemplate members are the exceptions.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum EntityType
    {
        [Title("Dashboard")]
        Dashboard,
        [Title("Inventory")] 
        Inventory,
        [Title("LocationUpload")] 
        LocationUpload,
        [Title("LocationStorageRule")] 
        LocationStorageRule,
        [Title("MixTemplComp")] 
        MixTemplComp,
        [Title("Sample")] 
        Sample,
        [Title("StorageRule")] 
        StorageRule,
        /// <summary>
        /// The title differs from the member name, so the name and the title give different strings
        /// for this member.
        /// </summary>
        [Title("LABOBJSPECINFO")]
        SpecField,
        [Title("Analysis")]
        Analysis,
        [Title("Result")]
        Result,
        [Title("CollectionGroupSample")]
        CollectionGroupSample,
        /// <summary>
        /// The only member given three title strings.
        /// </summary>
        [Title("LogBatch", "GROUP", "LOGBATCHDETAILS")]
        LogBatch,
        [Title("SampleLoginTemplate")]
        SampleLoginTemplate,
        [Title("SampleLoginTemplate-SampleEdit")]
        SampleLoginTemplateSampleEdit,
        [Title("SampleLoginTemplate-SampleReview")]
        SampleLoginTemplateSampleReview,
        [Title("CollectionGroup")]
        CollectionGroup,
        [Title("Mixture")]
        Mixture,
        [Title("PersonnelFile")]
        PersonnelFile
    }
}
