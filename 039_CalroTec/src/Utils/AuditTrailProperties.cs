/*
 * Lookup from SampleFields values to the property-name text that AuditTrailUtils.GetPropertyName
 * returns; fields not listed fall back there to the enum member name.
 */
using System.Collections.Generic;
using CalroTec.Utils.Enums;

namespace CalroTec.Utils
{
    internal static class AuditTrailProperties
    {
        /// <summary>
        /// Some entries start with a code prefix and others are plain text; only SampCol ends in an
        /// angle-bracketed placeholder, which GetPropertyName replaces with
        /// DesktopAliasesModel.SampleCollector. CurrentState maps to "pPersistedState". Entries go
        /// through Dictionary.Add, so a repeated key throws while the class initializes.
        /// </summary>
        public static readonly Dictionary<SampleFields, string> SamplePropertyNames =
            new Dictionary<SampleFields, string>
            {
                { SampleFields.SampCol, "SH_SCOL_<Sample Collector desktop alias (SCNAME1)>" },
                { SampleFields.SubDate, "SH_SDAT_Submittal date" },
                { SampleFields.ColDate, "SH_CDAT_Collection date" },
                { SampleFields.DueDate, "SH_DDAT_Sample due date" },
                { SampleFields.RepDate, "Report date" },
                { SampleFields.RDueDate, "Sample regulatory due date" },
                { SampleFields.InvDate, "SH_IDAT_Invoice date" },
                { SampleFields.InvName, "SH_INAM_Invoice format name" },
                { SampleFields.RepName, "SH_RFOR_Final report format name" },
                { SampleFields.SStatus, "SH_SSTA_Sample status" },
                { SampleFields.CompleteDate, "Completed date" },
                { SampleFields.ValDate, "SH_VDAT_Validation date" },
                { SampleFields.ValUser, "SH_VUSR_Validation user" },
                { SampleFields.IsReviewed, "Is reviewed" },
                { SampleFields.SignUser, "Sign user" },
                { SampleFields.CurrentState, "pPersistedState" },
                { SampleFields.PSStatus, "Scheduled sample status" },
                { SampleFields.ColOkTime, "Collection OK date" },
                { SampleFields.OkToCollect, "OK to collect" },
                { SampleFields.ShipTime, "Ship date" },
                { SampleFields.ProductOkTime, "Production OK date" },
                { SampleFields.LabReleaseTime, "Laboratory release date" }
            };
    }
}
