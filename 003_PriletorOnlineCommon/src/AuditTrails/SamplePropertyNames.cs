/*
 * Supplies display labels for sample fields in audit trails. PropertyNames maps each listed
 * SampleField to a label, many of them a coded prefix such as SH_SDAT_ followed by readable text.
 * SpecialUserFriendlyNames is keyed by six of those exact labels, plus one key that is not a label
 * there, and gives a shorter friendly name for each. A field can therefore be resolved in two
 * steps: field to label, then label to a replacement where one exists.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.AuditTrails
{
    /// <summary>
    /// Both maps are built once, when the class is first used. A duplicate key in either
    /// initializer throws ArgumentException at that point, which surfaces as a
    /// TypeInitializationException on first access. readonly only stops the fields being
    /// reassigned; it does not stop entries in the dictionaries being added or changed.
    /// </summary>
    public static class SamplePropertyNames
    {
        //field, friendly
        public static readonly IDictionary<SampleField, string> PropertyNames = new Dictionary<SampleField, string>
        {
            { SampleField.Sampno, "Sample number" },
            { SampleField.Owner, "Owner" },
            { SampleField.Sreadowner, "Read owner" },
            { SampleField.Signuser, "Sign user" },
            { SampleField.IsReviewed, "Is reviewed" },
            { SampleField.LoginUser, "SH_LOGU_Login user" },
            { SampleField.SampleCollector, "SH_SCOL_<Sample Collector desktop alias (SCNAME1)>" },
            { SampleField.LogBatch, "SH_LBAT_<Log batch desktop alias (LRFNAME1)>" },
            { SampleField.Submitted, "SH_SDAT_Submittal date" },
            { SampleField.Collected, "SH_CDAT_Collection date" },
            { SampleField.DueDate, "SH_DDAT_Sample due date" },
            { SampleField.PONumber, "SH_PORD_<P.O. number desktop alias (PONAME1)>" },
            { SampleField.Project, "SH_PROJ_<Project desktop alias (PJNAME1)>" },
            { SampleField.PriceList, "SH_PLST_Price list name" },
            { SampleField.DCopy, "SH_DCOP_Final report disk copy" },
            { SampleField.DoVal, "SH_DVAL_Do validation" },
            { SampleField.DoInv, "SH_DINV_Do invoicing" },
            { SampleField.Dospec, "SH_DSPEC_Check Specifications" },
            { SampleField.Comment, "CM_SCMT_Samp comments" },
            { SampleField.Invadd1, "SH_BAD1_Billing Address line 1" },
            { SampleField.Invadd2, "SH_BAD1_Billing Address line 2" },
            { SampleField.Invadd3, "SH_BAD1_Billing Address line 3" },
            { SampleField.Invadd4, "SH_BAD1_Billing Address line 4" },
            { SampleField.Invadd5, "SH_BAD1_Billing Address line 5" },
            { SampleField.Invdate, "SH_IDAT_Invoice date" },
            { SampleField.ColDueDate, "Collection due date" },
            { SampleField.Repdate, "Report date" },
            { SampleField.Rduedate, "Sample regulatory due date" },
            { SampleField.Billrate, "SH_BRAT_Billing rate (%)" },
            { SampleField.Invname, "SH_INAM_Invoice format name" },
            { SampleField.Locdescr, "SH_DSCR_Sample Description" },
            { SampleField.Loccode, "SH_LCOD_<alias for Location code (LNAME1)>" },
            { SampleField.Repadd1, "SH_RAD1_Report Address line 1" },
            { SampleField.Repadd2, "SH_RAD1_Report Address line 2" },
            { SampleField.Repadd3, "SH_RAD1_Report Address line 3" },
            { SampleField.Repadd4, "SH_RAD1_Report Address line 4" },
            { SampleField.Repadd5, "SH_RAD1_Report Address line 5" },
            { SampleField.Repcopies, "SH_RC_Final report hard copies" },
            { SampleField.Repname, "SH_RFOR_Final report format name" },
            { SampleField.Sstatus, "SH_SSTA_Sample status" },
            { SampleField.LatitudeReal, "Latitude real" },
            { SampleField.LongitudeReal, "Longitude real" },
            { SampleField.LatitudeExpected, "Latitude expected" },
            { SampleField.LongitudeExpected, "Longitude expected" },
            { SampleField.Addressreal, "Address real" },
            { SampleField.Department, "SH_SOWN_OWNER" },
            { SampleField.CurrentState, "pPersistedState" },
            { SampleField.PsStatus, "Scheduled sample status" },
            { SampleField.SPriority, "SH_SPRI_Sample PRIORITY" },
            { SampleField.Customer, "SH_SCUS_CUSTOMER" },
            { SampleField.Coloktime, "Collection OK date" },
            { SampleField.Oktocollect, "OK to collect" },
            { SampleField.Reqtime, "Requested date" },
            { SampleField.Numberoflabels, "SH_SNLB_NUMBER OF LABELS" },
            { SampleField.Shiptime, "Ship date" },
            { SampleField.Productoktime, "Production OK date" },
            { SampleField.Labreleasetime, "Laboratory release date" },
            { SampleField.CompleteDate, "Completed date" },
            { SampleField.Address, "Address" }
        };

        /// <summary>
        /// The six label keys belong to Department, CurrentState, SPriority, Locdescr, Invname and
        /// Repname, so a match needs the full label text, including its prefix and case. For
        /// example, Department maps to SH_SOWN_OWNER in PropertyNames, and this map turns that into
        /// Sample department. ResultChecksum does not appear as a label in PropertyNames. The
        /// indexer throws KeyNotFoundException for labels that are not listed, so callers that look
        /// up any label should use TryGetValue.
        /// </summary>
        public static readonly IDictionary<string, string> SpecialUserFriendlyNames = new Dictionary<string, string>
        {
            {"SH_SOWN_OWNER", "Sample department"},
            {"pPersistedState", "Sample status"},
            {"SH_SPRI_Sample PRIORITY", "Priority"},
            {"SH_DSCR_Sample Description", "Location description"},
            {"ResultChecksum", "Result checksum"},
            {"SH_INAM_Invoice format name", "Invoice name"},
            {"SH_RFOR_Final report format name", "Report name"}
        };
    }
}
