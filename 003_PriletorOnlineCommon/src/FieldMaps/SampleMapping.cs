using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Static lookups that tie sample fields, and the fields of the temporary sample table, to
    /// their names in service messages, database columns and sample login configuration.
    /// </summary>
    public static class SampleMapping
    {
        /// <summary>
        /// Alias the queries give the SAMPLE table.
        /// </summary>
        public const string TablePrefix = "s";

        /// <summary>
        /// The field is readonly, so the reference cannot be replaced, but entries can still be
        /// added or changed through the dictionary. A repeated SampleField key throws during type
        /// initialisation, which makes the whole class unusable. Only some entries pass lwSample,
        /// which leaves that name unset for the rest; code that reads it has to allow for a missing
        /// value. Locdescr passes "DESCR" as lwSample, unlike its "LOCDESCR" column, so the names
        /// in one record are not always the same word. Collected and Submitted use different
        /// lwResult and lwApponitment names ("collectedDate" against "collected", "submittedDate"
        /// against "submitted"). Hsec again uses the mixed-case "hSec". NumberOfLabels and Report
        /// also appear in TempTableMap, and Report uses "sample_report" here but "report" there, so
        /// pick the table that matches the source of the data.
        /// </summary>
        public static readonly Dictionary<SampleField, FieldMapRecord> Map = new Dictionary<SampleField, FieldMapRecord>
        {
            {
                SampleField.Address, 
                new FieldMapRecord(
                    lwResult: "sample_address", 
                    result: "ADDRESS", 
                    lwApponitment: "sample_address", 
                    appointment: "ADDRESS", 
                    lwSample: "ADDRESS")
            },
            {
                SampleField.Addressreal, 
                new FieldMapRecord(
                    lwResult: "sample_addressreal", 
                    result: "ADDRESSREAL", 
                    lwApponitment: "sample_addressreal", 
                    appointment: "ADDRESSREAL")
            },
            {
                SampleField.Billrate, 
                new FieldMapRecord(
                    lwResult: "billRate", 
                    result: "BILLRATE", 
                    lwApponitment: "billRate", 
                    appointment: "BILLRATE", 
                    lwSample: "BILLRATE")
            },
            {
                SampleField.ColDueDate, 
                new FieldMapRecord(
                    lwResult: "sample_colduedate", 
                    result: "COLDUEDATE", 
                    lwApponitment: "sample_colduedate", 
                    appointment: "COLDUEDATE")
            },
            {
                SampleField.Collected, 
                new FieldMapRecord(
                    lwResult: "collectedDate", 
                    result: "COLDATE", 
                    lwApponitment: "collected", 
                    appointment: "COLDATE")
            },
            {
                SampleField.Comment, 
                new FieldMapRecord(
                    lwResult: "comment", 
                    result: "COMMENTTEXT", 
                    lwApponitment: "comment", 
                    appointment: "COMMENTTEXT")
            },
            {
                SampleField.Comtmask, 
                new FieldMapRecord(
                    lwResult: "sample_comtmask", 
                    result: "COMTMASK", 
                    lwApponitment: "sample_comtmask", 
                    appointment: "COMTMASK")
            },
            {
                SampleField.CurrentState, 
                new FieldMapRecord(
                    lwResult: "currentState", 
                    result: "CURRENT_STATE", 
                    lwApponitment: "currentState", 
                    appointment: "CURRENT_STATE")
            },
            {
                SampleField.DCopy, 
                new FieldMapRecord(
                    lwResult: "dCopy", 
                    result: "DCOPY", 
                    lwApponitment: "dCopy", 
                    appointment: "DCOPY", 
                    lwSample: "DCOPY")
            },
            {
                SampleField.DoInv, 
                new FieldMapRecord(
                    lwResult: "doInv", 
                    result: "DOINV", 
                    lwApponitment: "doInv", 
                    appointment: "DOINV", 
                    lwSample: "DOINV")
            },
            {
                SampleField.Dospec, 
                new FieldMapRecord(
                    lwResult: "doSpec", 
                    result: "DOSPEC", 
                    lwApponitment: "doSpec", 
                    appointment: "DOSPEC", 
                    lwSample: "DOSPEC")
            },
            {
                SampleField.DoVal, 
                new FieldMapRecord(
                    lwResult: "doVal", 
                    result: "DOVAL", 
                    lwApponitment: "doval", 
                    appointment: "DOVAL", 
                    lwSample: "DOVAL")
            },
            {
                SampleField.DueDate, 
                new FieldMapRecord(
                    lwResult: "dueDate", 
                    result: "DUEDATE", 
                    lwApponitment: "duedate", 
                    appointment: "DUEDATE")
            },
            {
                SampleField.Expdate, 
                new FieldMapRecord(
                    lwResult: "expdate", 
                    result: "EXPDATE", 
                    lwApponitment: "expdate", 
                    appointment: "EXPDATE")
            },
            {
                SampleField.Hsec, 
                new FieldMapRecord(
                    lwResult: "sample_hsec", 
                    result: "hSec", 
                    lwApponitment: "sample_hsec", 
                    appointment: "hSec")
            },
            {
                SampleField.Invadd1, 
                new FieldMapRecord(
                    lwResult: "sample_invadd1", 
                    result: "INVADD1", 
                    lwApponitment: "sample_invadd1", 
                    appointment: "INVADD1", 
                    lwSample: "INVADD1")
            },
            {
                SampleField.Invadd2, 
                new FieldMapRecord(
                    lwResult: "sample_invadd2", 
                    result: "INVADD2", 
                    lwApponitment: "sample_invadd2", 
                    appointment: "INVADD2", 
                    lwSample: "INVADD2")
            },
            {
                SampleField.Invadd3, 
                new FieldMapRecord(
                    lwResult: "sample_invadd3", 
                    result: "INVADD3", 
                    lwApponitment: "sample_invadd3", 
                    appointment: "INVADD3", 
                    lwSample: "INVADD3")
            },
            {
                SampleField.Invadd4, 
                new FieldMapRecord(
                    lwResult: "sample_invadd4", 
                    result: "INVADD4", 
                    lwApponitment: "sample_invadd4", 
                    appointment: "INVADD4", 
                    lwSample: "INVADD4")
            },
            {
                SampleField.Invadd5, 
                new FieldMapRecord(
                    lwResult: "sample_invadd5", 
                    result: "INVADD5", 
                    lwApponitment: "sample_invadd5", 
                    appointment: "INVADD5", 
                    lwSample: "INVADD5")
            },
            {
                SampleField.Invdate, 
                new FieldMapRecord(
                    lwResult: "sample_invdate", 
                    result: "INVDATE", 
                    lwApponitment: "sample_invdate", 
                    appointment: "INVDATE")
            },
            {
                SampleField.Invname, 
                new FieldMapRecord(
                    lwResult: "sample_invname", 
                    result: "INVNAME", 
                    lwApponitment: "sample_invname", 
                    appointment: "INVNAME", 
                    lwSample: "INVNAME")
            },
            {
                SampleField.Invno, 
                new FieldMapRecord(
                    lwResult: "invNo", 
                    result: "INVNO", 
                    lwApponitment: "invNo", 
                    appointment: "INVNO")
            },
            {
                SampleField.IsReviewed, 
                new FieldMapRecord(
                    lwResult: "sample_isreviewed", 
                    result: "ISREVIEWED", 
                    lwApponitment: "sample_isreviewed", 
                    appointment: "ISREVIEWED")
            },
            {
                SampleField.LatitudeExpected, 
                new FieldMapRecord(
                    lwResult: "latitudeExpected", 
                    result: "LATITUDEEXPECTED", 
                    lwApponitment: "sample_latitudeexpected", 
                    appointment: "LATITUDEEXPECTED")
            },
            {
                SampleField.LatitudeReal, 
                new FieldMapRecord(
                    lwResult: "latitudeReal", 
                    result: "LATITUDEREAL", 
                    lwApponitment: "sample_latitudereal", 
                    appointment: "LATITUDEREAL")
            },
            {
                SampleField.Loccode, 
                new FieldMapRecord(
                    lwResult: "locationCode", 
                    result: "LOCCODE", 
                    lwApponitment: "locationCode", 
                    appointment: "LOCCODE", 
                    lwSample: "LOCCODE")
            },
            {
                SampleField.Locdescr, 
                new FieldMapRecord(
                    lwResult: "sample_locdescr", 
                    result: "LOCDESCR", 
                    lwApponitment: "sample_locdescr", 
                    appointment: "LOCDESCR", 
                    lwSample: "DESCR")
            },
            {
                SampleField.LogBatch, 
                new FieldMapRecord(
                    lwResult: "logBatch", 
                    result: "LOGBATCH", 
                    lwApponitment: "logBatch", 
                    appointment: "LOGBATCH")
            },
            {
                SampleField.LoginUser,
                new FieldMapRecord(
                    lwResult: "loginUser", 
                    result: "LOGUSER", 
                    lwApponitment: "loginUser", 
                    appointment: "LOGUSER")
            },
            {
                SampleField.LongitudeExpected, 
                new FieldMapRecord(
                    lwResult: "longitudeExpected", 
                    result: "LONGITUDEEXPECTED", 
                    lwApponitment: "sample_longitudeexpected", 
                    appointment: "LONGITUDEEXPECTED")
            },
            {
                SampleField.LongitudeReal, 
                new FieldMapRecord(
                    lwResult: "longitudeReal", 
                    result: "LONGITUDEREAL", 
                    lwApponitment: "sample_longitudereal", 
                    appointment: "LONGITUDEREAL")
            },
            {
                SampleField.Moddate, 
                new FieldMapRecord(
                    lwResult: "modified", 
                    result: "MODDATE", 
                    lwApponitment: "modified", 
                    appointment: "MODDATE")
            },
            {
                SampleField.Moduser, 
                new FieldMapRecord(
                    lwResult: "modifUser", 
                    result: "MODUSER", 
                    lwApponitment: "modifUser", 
                    appointment: "MODUSER")
            },
            {
                SampleField.Owner, 
                new FieldMapRecord(
                    lwResult: "owner", 
                    result: "OWNER", 
                    lwApponitment: "owner", 
                    appointment: "OWNER", 
                    lwSample: "OWNER")
            },
            {
                SampleField.PONumber, 
                new FieldMapRecord(
                    lwResult: "poNumber", 
                    result: "PONUMBER", 
                    lwApponitment: "poNumber", 
                    appointment: "PONUMBER")
            },
            {
                SampleField.PriceList, 
                new FieldMapRecord(
                    lwResult: "sample_pricelist", 
                    result: "PRICELIST", 
                    lwApponitment: "sample_pricelist", 
                    appointment: "PRICELIST", 
                    lwSample: "PRICELIST")
            },
            {
                SampleField.Project, 
                new FieldMapRecord(
                    lwResult: "project", 
                    result: "PROJECT", 
                    lwApponitment: "project", 
                    appointment: "PROJECT", 
                    lwSample: "PROJECT")
            },
            {
                SampleField.Rduedate, 
                new FieldMapRecord(
                    lwResult: "sample_rduedate", 
                    result: "RDUEDATE", 
                    lwApponitment: "sample_rduedate", 
                    appointment: "RDUEDATE")
            },
            {
                SampleField.Repadd1, 
                new FieldMapRecord(
                    lwResult: "sample_repadd1", 
                    result: "REPADD1", 
                    lwApponitment: "sample_repadd1", 
                    appointment: "REPADD1", 
                    lwSample: "REPADD1")
            },
            {
                SampleField.Repadd2, 
                new FieldMapRecord(
                    lwResult: "sample_repadd2", 
                    result: "REPADD2", 
                    lwApponitment: "sample_repadd2", 
                    appointment: "REPADD2", 
                    lwSample: "REPADD2")
            },
            {
                SampleField.Repadd3, 
                new FieldMapRecord(
                    lwResult: "sample_repadd3", 
                    result: "REPADD3", 
                    lwApponitment: "sample_repadd3", 
                    appointment: "REPADD3", 
                    lwSample: "REPADD3")
            },
            {
                SampleField.Repadd4, 
                new FieldMapRecord(
                    lwResult: "sample_repadd4", 
                    result: "REPADD4", 
                    lwApponitment: "sample_repadd4", 
                    appointment: "REPADD4", 
                    lwSample: "REPADD4")
            },
            {
                SampleField.Repadd5, 
                new FieldMapRecord(
                    lwResult: "sample_repadd5", 
                    result: "REPADD5", 
                    lwApponitment: "sample_repadd5", 
                    appointment: "REPADD5", 
                    lwSample: "REPADD5")
            },
            {
                SampleField.Repcopies, 
                new FieldMapRecord(
                    lwResult: "repCopies", 
                    result: "REPCOPIES", 
                    lwApponitment: "repCopies", 
                    appointment: "REPCOPIES", 
                    lwSample: "REPCOPIES")
            },
            {
                SampleField.Repdate, 
                new FieldMapRecord(
                    lwResult: "sample_repdate", 
                    result: "REPDATE", 
                    lwApponitment: "sample_repdate", 
                    appointment: "REPDATE")
            },
            {
                SampleField.Repname, 
                new FieldMapRecord(
                    lwResult: "sample_repname", 
                    result: "REPNAME", 
                    lwApponitment: "sample_repname", 
                    appointment: "REPNAME", 
                    lwSample: "REPNAME")
            },
            {
                SampleField.Report, 
                new FieldMapRecord(
                    lwResult: "sample_report", 
                    result: "REPORT", 
                    lwApponitment: "sample_report", 
                    appointment: "REPORT")
            },
            {
                SampleField.SampleCollector, 
                new FieldMapRecord(
                    lwResult: "sampleCollector", 
                    result: "SAMPCOL", 
                    lwApponitment: "sampleCollector", 
                    appointment: "SAMPCOL")
            },
            {
                SampleField.Sampno,
                new FieldMapRecord(
                    lwResult: "sampleId",
                    result: "SAMPNO",
                    lwApponitment: "sampleId",
                    appointment: "SAMPNO")
            },
            {
                SampleField.Signdate,
                new FieldMapRecord(
                    lwResult: "sample_signdate",
                    result: "SIGNDATE",
                    lwApponitment: "sample_signdate",
                    appointment: "SIGNDATE")
            },
            {
                SampleField.Signreason, 
                new FieldMapRecord(
                    lwResult: "sample_signreason", 
                    result: "SIGNREASON", 
                    lwApponitment: "sample_signreason", 
                    appointment: "SIGNREASON")
            },
            {
                SampleField.Signuser, 
                new FieldMapRecord(
                    lwResult: "sample_signuser", 
                    result: "SIGNUSER", 
                    lwApponitment: "sample_signuser", 
                    appointment: "SIGNUSER")
            },
            {
                SampleField.Sreadowner, 
                new FieldMapRecord(
                    lwResult: "sReadOwner", 
                    result: "SREADOWNER", 
                    lwApponitment: "sReadOwner", 
                    appointment: "SREADOWNER")
            },
            {
                SampleField.Sstatus, 
                new FieldMapRecord(
                    lwResult: "status", 
                    result: "SSTATUS", 
                    lwApponitment: "status", 
                    appointment: "SSTATUS")
            },
            {
                SampleField.Submitted, 
                new FieldMapRecord(
                    lwResult: "submittedDate", 
                    result: "SUBDATE", 
                    lwApponitment: "submitted", 
                    appointment: "SUBDATE")
            },
            {
                SampleField.Valdate, 
                new FieldMapRecord(
                    lwResult: "valdate", 
                    result: "VALDATE", 
                    lwApponitment: "valdate", 
                    appointment: "VALDATE")
            },
            {
                SampleField.Valuser, 
                new FieldMapRecord(
                    lwResult: "validUser", 
                    result: "VALUSER", 
                    lwApponitment: "validUser", 
                    appointment: "VALUSER")
            },
            {
                SampleField.Anldonetime, 
                new FieldMapRecord(
                    lwResult: "anlDoneTime", 
                    result: "ANLDONETIME", 
                    lwApponitment: "anlDoneTime", 
                    appointment: "ANLDONETIME")
            },
            {
                SampleField.Coloktime, 
                new FieldMapRecord(
                    lwResult: "colOkTime", 
                    result: "COLOKTIME", 
                    lwApponitment: "colOkTime", 
                    appointment: "COLOKTIME")
            },
            {
                SampleField.Customer, 
                new FieldMapRecord(
                    lwResult: "sample_customer", 
                    result: "CUSTOMER", 
                    lwApponitment: "sample_customer", 
                    appointment: "CUSTOMER")
            },
            {
                SampleField.Disabled, 
                new FieldMapRecord(
                    lwResult: "disabled", 
                    result: "DISABLED", 
                    lwApponitment: "disabled", 
                    appointment: "DISABLED")
            },
            {
                SampleField.Labreleasetime, 
                new FieldMapRecord(
                    lwResult: "labReleaseTime", 
                    result: "LABRELEASETIME", 
                    lwApponitment: "labReleaseTime", 
                    appointment: "LABRELEASETIME")
            },
            {
                SampleField.Numberoflabels, 
                new FieldMapRecord(
                    lwResult: "numberOfLabels", 
                    result: "NUMBEROFLABELS", 
                    lwApponitment: "numberOfLabels", 
                    appointment: "NUMBEROFLABELS")
            },
            {
                SampleField.Oktocollect, 
                new FieldMapRecord(
                    lwResult: "okToCollect", 
                    result: "OKTOCOLLECT", 
                    lwApponitment: "okToCollect", 
                    appointment: "OKTOCOLLECT")
            },
            {
                SampleField.Originaltime, 
                new FieldMapRecord(
                    lwResult: "sample_originaltime", 
                    result: "ORIGINALTIME", 
                    lwApponitment: "sample_originaltime", 
                    appointment: "ORIGINALTIME")
            },
            {
                SampleField.Department, 
                new FieldMapRecord(
                    lwResult: "sampleDepartment", 
                    result: "DEPARTMENT", 
                    lwApponitment: "sampleDepartment", 
                    appointment: "DEPARTMENT")
            },
            {
                SampleField.Parentid, 
                new FieldMapRecord(
                    lwResult: "sample_parentid", 
                    result: "PARENTID", 
                    lwApponitment: "sample_parentid", 
                    appointment: "PARENTID")
            },
            {
                SampleField.Paused, 
                new FieldMapRecord(
                    lwResult: "paused", 
                    result: "PAUSED", 
                    lwApponitment: "paused", 
                    appointment: "PAUSED")
            },
            {
                SampleField.SPriority, 
                new FieldMapRecord(
                    lwResult: "spriority", 
                    result: "SPRIORITY", 
                    lwApponitment: "spriority", 
                    appointment: "SPRIORITY")
            },
            {
                SampleField.Productoktime, 
                new FieldMapRecord(
                    lwResult: "productOkTime", 
                    result: "PRODUCTOKTIME", 
                    lwApponitment: "productOkTime", 
                    appointment: "PRODUCTOKTIME")
            },
            {
                SampleField.Reqtime, 
                new FieldMapRecord(
                    lwResult: "reqTime", 
                    result: "REQTIME", 
                    lwApponitment: "reqTime", 
                    appointment: "REQTIME")
            },
            {
                SampleField.Shiptime, 
                new FieldMapRecord(
                    lwResult: "sample_shiptime", 
                    result: "SHIPTIME", 
                    lwApponitment: "sample_shiptime", 
                    appointment: "SHIPTIME")
            },
            {
                SampleField.Sparetime, 
                new FieldMapRecord(
                    lwResult: "sample_sparetime", 
                    result: "SPARETIME", 
                    lwApponitment: "sample_sparetime", 
                    appointment: "SPARETIME")
            },
            {
                SampleField.PsStatus, 
                new FieldMapRecord(
                    lwResult: "pstatus", 
                    result: "PSSTATUS", 
                    lwApponitment: "psstatus", 
                    appointment: "PSSTATUS")
            },
            {
                SampleField.CompleteDate, 
                new FieldMapRecord(
                    lwResult: "sample_completedate", 
                    result: "COMPLETEDATE", 
                    lwApponitment: "sample_completedate", 
                    appointment: "COMPLETEDATE")
            },
            {
                SampleField.CreateDate, 
                new FieldMapRecord(
                    lwResult: "sample_createdate", 
                    result: "CREATEDATE", 
                    lwApponitment: "sample_createdate", 
                    appointment: "CREATEDATE")
            },
            {
                SampleField.InitialState, 
                new FieldMapRecord(
                    lwResult: "sample_initialstate", 
                    result: "INITIALSTATE", 
                    lwApponitment: "sample_initialstate", 
                    appointment: "INITIALSTATE")
            },
            {
                SampleField.Siform, 
                new FieldMapRecord(
                    lwResult: "sample_siform", 
                    result: "SIFORM", 
                    lwApponitment: "sample_siform", 
                    appointment: "SIFORM")
            }
        };

        /// <summary>
        /// Holds an alternative name for Collected and Submitted only. Looking up any other field
        /// with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<SampleField, string> DetailsMap = new Dictionary<SampleField, string>
        {
            { SampleField.Collected, "collected" },
            { SampleField.Submitted, "submitted" }
        };

        /// <summary>
        /// Matches two sample fields to names in the sample login configuration. Comtmask maps to
        /// "specFields", the same name TempTableMap uses for SpecFields as lwResult and
        /// lwApponitment.
        /// </summary>
        public static Dictionary<SampleField, string> SampleLoginConfigurationMap = new Dictionary<SampleField, string>
        {
            { SampleField.Comtmask, "specFields" },
            { SampleField.Signuser, "sample_signuser_initials" }
        };

        /// <summary>
        /// Columns of the temporary sample table, keyed by SampleTempTableField rather than
        /// SampleField, so these keys cannot be mixed with the ones in Map. Comments uses "comment"
        /// as lwResult but "comments" as lwApponitment, so the two message names are not the same.
        /// </summary>
        public static Dictionary<SampleTempTableField, FieldMapRecord> TempTableMap = new Dictionary<SampleTempTableField, FieldMapRecord>
        {
            {
                SampleTempTableField.SubTime,
                new FieldMapRecord(
                    lwResult: "submittedTime",
                    result: "SUBTIME",
                    lwApponitment: "submittedTime",
                    appointment: "SUBTIME")
            },
            {
                SampleTempTableField.Analyses,
                new FieldMapRecord(
                    lwResult: "analyses",
                    result: "ANALYSES",
                    lwApponitment: "analyses",
                    appointment: "ANALYSES")
            },
            {
                SampleTempTableField.Attachment,
                new FieldMapRecord(
                    lwResult: "attachments",
                    result: "ATTACHMENT",
                    lwApponitment: "attachments",
                    appointment: "ATTACHMENT")
            },
            {
                SampleTempTableField.ColTime,
                new FieldMapRecord(
                    lwResult: "collectedTime",
                    result: "COLTIME",
                    lwApponitment: "collectedTime",
                    appointment: "COLTIME")
            },
            {
                SampleTempTableField.Comments,
                new FieldMapRecord(
                    lwResult: "comment",
                    result: "COMMENTS",
                    lwApponitment: "comments",
                    appointment: "COMMENTS")
            },
            {
                SampleTempTableField.Coordinates,
                new FieldMapRecord(
                    lwResult: "coordinateInfo",
                    result: "COORDINATES",
                    lwApponitment: "coordinateInfo",
                    appointment: "COORDINATES")
            },
            {
                SampleTempTableField.MaillistRef,
                new FieldMapRecord(
                    lwResult: "reportRecipients",
                    result: "MAILLIST_REF",
                    lwApponitment: "reportRecipients",
                    appointment: "MAILLIST_REF")
            },
            {
                SampleTempTableField.NumberOfLabels,
                new FieldMapRecord(
                    lwResult: "numberOfLabels",
                    result: "NUMBEROFLABELS",
                    lwApponitment: "numberOfLabels",
                    appointment: "NUMBEROFLABELS")
            },
            {
                SampleTempTableField.Report,
                new FieldMapRecord(
                    lwResult: "report",
                    result: "REPORT",
                    lwApponitment: "report",
                    appointment: "REPORT")
            },
            {
                SampleTempTableField.SpecFields,
                new FieldMapRecord(
                    lwResult: "specFields",
                    result: "SPECFIELDS",
                    lwApponitment: "specFields",
                    appointment: "SPECFIELDS") 
            },
            {
                SampleTempTableField.ReqDate,
                new FieldMapRecord(
                    lwResult: "reqDate",
                    result: "REQDATE",
                    lwApponitment: "reqDate",
                    appointment: "REQDATE")
            }
        };
    }
}
