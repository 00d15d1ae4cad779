/*
 * Lists analysis fields, each tagged with a lower camel-case Title, though the Title does not
 * always match the member name.
 */
namespace Priletor.Online.Models.Filters.SampleLogin
{
    using Common = Priletor.Online.Common;

    public enum AnalysesFields
    {
        [Common.Utils.Title("code")]
        Code,

        [Common.Utils.Title("description")]
        Description,

        [Common.Utils.Title("department")]
        Department,

        [Common.Utils.Title("holdTime")]
        HoldTime,

        [Common.Utils.Title("workUnit")]
        WorkUnit,

        [Common.Utils.Title("price")]
        Price,

        [Common.Utils.Title("invoicable")]
        Invoicable,

        [Common.Utils.Title("reportable")]
        Reportable,

        /// <summary>
        /// This Title, and those on ReplicatesSelectionMethod and ModDate, do not follow the member
        /// name, so the member name and its Title text are not interchangeable.
        /// </summary>
        [Common.Utils.Title("analysis_aref")]
        MethodReference,

        [Common.Utils.Title("reportingUnit")]
        ReportingUnit,

        [Common.Utils.Title("specialInformationForm")]
        SpecialInformationForm,

        [Common.Utils.Title("replicatesNumber")]
        ReplicatesNumber,

        [Common.Utils.Title("replicatesMethod")]
        ReplicatesMethod,

        [Common.Utils.Title("methodAppliedOnReplicates")]
        ReplicatesSelectionMethod,

        [Common.Utils.Title("modified")]
        ModDate
    }
}
