/*
 * Holds the name tables for sample fields. Map gives each SampleField its web, mobile, query-alias
 * and column names, and for some a relativeCol. TempTableMap does the same for
 * SampleTempTableField. DetailsMap and SampleLoginConfigurationMap give a few fields one extra
 * name each, and TablePrefix is the table alias. All are static, built once when the class is
 * first used and then shared by every caller. Only Map's field is readonly, and none of the
 * dictionaries is read-only. The class does no lookups itself, so callers pick a table and index
 * it by the enum key.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// In every entry of Map and TempTableMap, mobileName equals columnName. Some Map entries
    /// differ between webName and queryAlias only in letter case, such as DoVal ("doVal" against
    /// "doval") and DueDate ("dueDate" against "duedate"), so a case-sensitive match on one name
    /// misses the other. PsStatus differs in spelling too ("pstatus" against "psstatus"). Sampno
    /// uses "sampleId" for both names, while ResultMapping uses "result_sampno". TablePrefix is a
    /// const, so its value is compiled into every assembly that reads it, and changing it means
    /// rebuilding those assemblies.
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
        /// initialisation, which makes the whole class unusable. Only some entries pass relativeCol,
        /// which leaves that name unset for the rest; code that reads it has to allow for a missing
        /// value. Locdescr passes "DESCR" as relativeCol, unlike its "LOCDESCR" column, so the names
        /// in one record are not always the same word. Collected and Submitted use different
        /// webName and queryAlias names ("collectedDate" against "collected", "submittedDate"
        /// against "submitted"). Hsec again uses the mixed-case "hSec". NumberOfLabels and Report
        /// also appear in TempTableMap, and Report uses "sample_report" here but "report" there, so
        /// pick the table that matches the source of the data.
        /// </summary>
        public static readonly Dictionary<SampleField, FieldMapRecord> Map = new Dictionary<SampleField, FieldMapRecord>
        {
            {
                SampleField.Address, 
                new FieldMapRecord(
                    webName: "sample_address", 
                    mobileName: "ADDRESS", 
                    queryAlias: "sample_address", 
                    columnName: "ADDRESS", 
                    relativeCol: "ADDRESS")
            },
            {
                SampleField.Addressreal, 
                new FieldMapRecord(
                    webName: "sample_addressreal", 
                    mobileName: "ADDRESSREAL", 
                    queryAlias: "sample_addressreal", 
                    columnName: "ADDRESSREAL")
            },
            {
                SampleField.Billrate, 
                new FieldMapRecord(
                    webName: "billRate", 
                    mobileName: "BILLRATE", 
                    queryAlias: "billRate", 
                    columnName: "BILLRATE", 
                    relativeCol: "BILLRATE")
            },
            {
                SampleField.ColDueDate, 
                new FieldMapRecord(
                    webName: "sample_colduedate", 
                    mobileName: "COLDUEDATE", 
                    queryAlias: "sample_colduedate", 
                    columnName: "COLDUEDATE")
            },
            {
                SampleField.Collected, 
                new FieldMapRecord(
                    webName: "collectedDate", 
                    mobileName: "COLDATE", 
                    queryAlias: "collected", 
                    columnName: "COLDATE")
            },
            {
                SampleField.Comment, 
                new FieldMapRecord(
                    webName: "comment", 
                    mobileName: "COMMENTTEXT", 
                    queryAlias: "comment", 
                    columnName: "COMMENTTEXT")
            },
            {
                SampleField.Comtmask, 
                new FieldMapRecord(
                    webName: "sample_comtmask", 
                    mobileName: "COMTMASK", 
                    queryAlias: "sample_comtmask", 
                    columnName: "COMTMASK")
            },
            {
                SampleField.CurrentState, 
                new FieldMapRecord(
                    webName: "currentState", 
                    mobileName: "CURRENT_STATE", 
                    queryAlias: "currentState", 
                    columnName: "CURRENT_STATE")
            },
            {
                SampleField.DCopy, 
                new FieldMapRecord(
                    webName: "dCopy", 
                    mobileName: "DCOPY", 
                    queryAlias: "dCopy", 
                    columnName: "DCOPY", 
                    relativeCol: "DCOPY")
            },
            {
                SampleField.DoInv, 
                new FieldMapRecord(
                    webName: "doInv", 
                    mobileName: "DOINV", 
                    queryAlias: "doInv", 
                    columnName: "DOINV", 
                    relativeCol: "DOINV")
            },
            {
                SampleField.Dospec, 
                new FieldMapRecord(
                    webName: "doSpec", 
                    mobileName: "DOSPEC", 
                    queryAlias: "doSpec", 
                    columnName: "DOSPEC", 
                    relativeCol: "DOSPEC")
            },
            {
                SampleField.DoVal, 
                new FieldMapRecord(
                    webName: "doVal", 
                    mobileName: "DOVAL", 
                    queryAlias: "doval", 
                    columnName: "DOVAL", 
                    relativeCol: "DOVAL")
            },
            {
                SampleField.DueDate, 
                new FieldMapRecord(
                    webName: "dueDate", 
                    mobileName: "DUEDATE", 
                    queryAlias: "duedate", 
                    columnName: "DUEDATE")
            },
            {
                SampleField.Expdate, 
                new FieldMapRecord(
                    webName: "expdate", 
                    mobileName: "EXPDATE", 
                    queryAlias: "expdate", 
                    columnName: "EXPDATE")
            },
            {
                SampleField.Hsec, 
                new FieldMapRecord(
                    webName: "sample_hsec", 
                    mobileName: "hSec", 
                    queryAlias: "sample_hsec", 
                    columnName: "hSec")
            },
            {
                SampleField.Invadd1, 
                new FieldMapRecord(
                    webName: "sample_invadd1", 
                    mobileName: "INVADD1", 
                    queryAlias: "sample_invadd1", 
                    columnName: "INVADD1", 
                    relativeCol: "INVADD1")
            },
            {
                SampleField.Invadd2, 
                new FieldMapRecord(
                    webName: "sample_invadd2", 
                    mobileName: "INVADD2", 
                    queryAlias: "sample_invadd2", 
                    columnName: "INVADD2", 
                    relativeCol: "INVADD2")
            },
            {
                SampleField.Invadd3, 
                new FieldMapRecord(
                    webName: "sample_invadd3", 
                    mobileName: "INVADD3", 
                    queryAlias: "sample_invadd3", 
                    columnName: "INVADD3", 
                    relativeCol: "INVADD3")
            },
            {
                SampleField.Invadd4, 
                new FieldMapRecord(
                    webName: "sample_invadd4", 
                    mobileName: "INVADD4", 
                    queryAlias: "sample_invadd4", 
                    columnName: "INVADD4", 
                    relativeCol: "INVADD4")
            },
            {
                SampleField.Invadd5, 
                new FieldMapRecord(
                    webName: "sample_invadd5", 
                    mobileName: "INVADD5", 
                    queryAlias: "sample_invadd5", 
                    columnName: "INVADD5", 
                    relativeCol: "INVADD5")
            },
            {
                SampleField.Invdate, 
                new FieldMapRecord(
                    webName: "sample_invdate", 
                    mobileName: "INVDATE", 
                    queryAlias: "sample_invdate", 
                    columnName: "INVDATE")
            },
            {
                SampleField.Invname, 
                new FieldMapRecord(
                    webName: "sample_invname", 
                    mobileName: "INVNAME", 
                    queryAlias: "sample_invname", 
                    columnName: "INVNAME", 
                    relativeCol: "INVNAME")
            },
            {
                SampleField.Invno, 
                new FieldMapRecord(
                    webName: "invNo", 
                    mobileName: "INVNO", 
                    queryAlias: "invNo", 
                    columnName: "INVNO")
            },
            {
                SampleField.IsReviewed, 
                new FieldMapRecord(
                    webName: "sample_isreviewed", 
                    mobileName: "ISREVIEWED", 
                    queryAlias: "sample_isreviewed", 
                    columnName: "ISREVIEWED")
            },
            {
                SampleField.LatitudeExpected, 
                new FieldMapRecord(
                    webName: "latitudeExpected", 
                    mobileName: "LATITUDEEXPECTED", 
                    queryAlias: "sample_latitudeexpected", 
                    columnName: "LATITUDEEXPECTED")
            },
            {
                SampleField.LatitudeReal, 
                new FieldMapRecord(
                    webName: "latitudeReal", 
                    mobileName: "LATITUDEREAL", 
                    queryAlias: "sample_latitudereal", 
                    columnName: "LATITUDEREAL")
            },
            {
                SampleField.Loccode, 
                new FieldMapRecord(
                    webName: "locationCode", 
                    mobileName: "LOCCODE", 
                    queryAlias: "locationCode", 
                    columnName: "LOCCODE", 
                    relativeCol: "LOCCODE")
            },
            {
                SampleField.Locdescr, 
                new FieldMapRecord(
                    webName: "sample_locdescr", 
                    mobileName: "LOCDESCR", 
                    queryAlias: "sample_locdescr", 
                    columnName: "LOCDESCR", 
                    relativeCol: "DESCR")
            },
            {
                SampleField.LogBatch, 
                new FieldMapRecord(
                    webName: "logBatch", 
                    mobileName: "LOGBATCH", 
                    queryAlias: "logBatch", 
                    columnName: "LOGBATCH")
            },
            {
                SampleField.LoginUser,
                new FieldMapRecord(
                    webName: "loginUser", 
                    mobileName: "LOGUSER", 
                    queryAlias: "loginUser", 
                    columnName: "LOGUSER")
            },
            {
                SampleField.LongitudeExpected, 
                new FieldMapRecord(
                    webName: "longitudeExpected", 
                    mobileName: "LONGITUDEEXPECTED", 
                    queryAlias: "sample_longitudeexpected", 
                    columnName: "LONGITUDEEXPECTED")
            },
            {
                SampleField.LongitudeReal, 
                new FieldMapRecord(
                    webName: "longitudeReal", 
                    mobileName: "LONGITUDEREAL", 
                    queryAlias: "sample_longitudereal", 
                    columnName: "LONGITUDEREAL")
            },
            {
                SampleField.Moddate, 
                new FieldMapRecord(
                    webName: "modified", 
                    mobileName: "MODDATE", 
                    queryAlias: "modified", 
                    columnName: "MODDATE")
            },
            {
                SampleField.Moduser, 
                new FieldMapRecord(
                    webName: "modifUser", 
                    mobileName: "MODUSER", 
                    queryAlias: "modifUser", 
                    columnName: "MODUSER")
            },
            {
                SampleField.Owner, 
                new FieldMapRecord(
                    webName: "owner", 
                    mobileName: "OWNER", 
                    queryAlias: "owner", 
                    columnName: "OWNER", 
                    relativeCol: "OWNER")
            },
            {
                SampleField.PONumber, 
                new FieldMapRecord(
                    webName: "poNumber", 
                    mobileName: "PONUMBER", 
                    queryAlias: "poNumber", 
                    columnName: "PONUMBER")
            },
            {
                SampleField.PriceList, 
                new FieldMapRecord(
                    webName: "sample_pricelist", 
                    mobileName: "PRICELIST", 
                    queryAlias: "sample_pricelist", 
                    columnName: "PRICELIST", 
                    relativeCol: "PRICELIST")
            },
            {
                SampleField.Project, 
                new FieldMapRecord(
                    webName: "project", 
                    mobileName: "PROJECT", 
                    queryAlias: "project", 
                    columnName: "PROJECT", 
                    relativeCol: "PROJECT")
            },
            {
                SampleField.Rduedate, 
                new FieldMapRecord(
                    webName: "sample_rduedate", 
                    mobileName: "RDUEDATE", 
                    queryAlias: "sample_rduedate", 
                    columnName: "RDUEDATE")
            },
            {
                SampleField.Repadd1, 
                new FieldMapRecord(
                    webName: "sample_repadd1", 
                    mobileName: "REPADD1", 
                    queryAlias: "sample_repadd1", 
                    columnName: "REPADD1", 
                    relativeCol: "REPADD1")
            },
            {
                SampleField.Repadd2, 
                new FieldMapRecord(
                    webName: "sample_repadd2", 
                    mobileName: "REPADD2", 
                    queryAlias: "sample_repadd2", 
                    columnName: "REPADD2", 
                    relativeCol: "REPADD2")
            },
            {
                SampleField.Repadd3, 
                new FieldMapRecord(
                    webName: "sample_repadd3", 
                    mobileName: "REPADD3", 
                    queryAlias: "sample_repadd3", 
                    columnName: "REPADD3", 
                    relativeCol: "REPADD3")
            },
            {
                SampleField.Repadd4, 
                new FieldMapRecord(
                    webName: "sample_repadd4", 
                    mobileName: "REPADD4", 
                    queryAlias: "sample_repadd4", 
                    columnName: "REPADD4", 
                    relativeCol: "REPADD4")
            },
            {
                SampleField.Repadd5, 
                new FieldMapRecord(
                    webName: "sample_repadd5", 
                    mobileName: "REPADD5", 
                    queryAlias: "sample_repadd5", 
                    columnName: "REPADD5", 
                    relativeCol: "REPADD5")
            },
            {
                SampleField.Repcopies, 
                new FieldMapRecord(
                    webName: "repCopies", 
                    mobileName: "REPCOPIES", 
                    queryAlias: "repCopies", 
                    columnName: "REPCOPIES", 
                    relativeCol: "REPCOPIES")
            },
            {
                SampleField.Repdate, 
                new FieldMapRecord(
                    webName: "sample_repdate", 
                    mobileName: "REPDATE", 
                    queryAlias: "sample_repdate", 
                    columnName: "REPDATE")
            },
            {
                SampleField.Repname, 
                new FieldMapRecord(
                    webName: "sample_repname", 
                    mobileName: "REPNAME", 
                    queryAlias: "sample_repname", 
                    columnName: "REPNAME", 
                    relativeCol: "REPNAME")
            },
            {
                SampleField.Report, 
                new FieldMapRecord(
                    webName: "sample_report", 
                    mobileName: "REPORT", 
                    queryAlias: "sample_report", 
                    columnName: "REPORT")
            },
            {
                SampleField.SampleCollector, 
                new FieldMapRecord(
                    webName: "sampleCollector", 
                    mobileName: "SAMPCOL", 
                    queryAlias: "sampleCollector", 
                    columnName: "SAMPCOL")
            },
            {
                SampleField.Sampno,
                new FieldMapRecord(
                    webName: "sampleId",
                    mobileName: "SAMPNO",
                    queryAlias: "sampleId",
                    columnName: "SAMPNO")
            },
            {
                SampleField.Signdate,
                new FieldMapRecord(
                    webName: "sample_signdate",
                    mobileName: "SIGNDATE",
                    queryAlias: "sample_signdate",
                    columnName: "SIGNDATE")
            },
            {
                SampleField.Signreason, 
                new FieldMapRecord(
                    webName: "sample_signreason", 
                    mobileName: "SIGNREASON", 
                    queryAlias: "sample_signreason", 
                    columnName: "SIGNREASON")
            },
            {
                SampleField.Signuser, 
                new FieldMapRecord(
                    webName: "sample_signuser", 
                    mobileName: "SIGNUSER", 
                    queryAlias: "sample_signuser", 
                    columnName: "SIGNUSER")
            },
            {
                SampleField.Sreadowner, 
                new FieldMapRecord(
                    webName: "sReadOwner", 
                    mobileName: "SREADOWNER", 
                    queryAlias: "sReadOwner", 
                    columnName: "SREADOWNER")
            },
            {
                SampleField.Sstatus, 
                new FieldMapRecord(
                    webName: "status", 
                    mobileName: "SSTATUS", 
                    queryAlias: "status", 
                    columnName: "SSTATUS")
            },
            {
                SampleField.Submitted, 
                new FieldMapRecord(
                    webName: "submittedDate", 
                    mobileName: "SUBDATE", 
                    queryAlias: "submitted", 
                    columnName: "SUBDATE")
            },
            {
                SampleField.Valdate, 
                new FieldMapRecord(
                    webName: "valdate", 
                    mobileName: "VALDATE", 
                    queryAlias: "valdate", 
                    columnName: "VALDATE")
            },
            {
                SampleField.Valuser, 
                new FieldMapRecord(
                    webName: "validUser", 
                    mobileName: "VALUSER", 
                    queryAlias: "validUser", 
                    columnName: "VALUSER")
            },
            {
                SampleField.Anldonetime, 
                new FieldMapRecord(
                    webName: "anlDoneTime", 
                    mobileName: "ANLDONETIME", 
                    queryAlias: "anlDoneTime", 
                    columnName: "ANLDONETIME")
            },
            {
                SampleField.Coloktime, 
                new FieldMapRecord(
                    webName: "colOkTime", 
                    mobileName: "COLOKTIME", 
                    queryAlias: "colOkTime", 
                    columnName: "COLOKTIME")
            },
            {
                SampleField.Customer, 
                new FieldMapRecord(
                    webName: "sample_customer", 
                    mobileName: "CUSTOMER", 
                    queryAlias: "sample_customer", 
                    columnName: "CUSTOMER")
            },
            {
                SampleField.Disabled, 
                new FieldMapRecord(
                    webName: "disabled", 
                    mobileName: "DISABLED", 
                    queryAlias: "disabled", 
                    columnName: "DISABLED")
            },
            {
                SampleField.Labreleasetime, 
                new FieldMapRecord(
                    webName: "labReleaseTime", 
                    mobileName: "LABRELEASETIME", 
                    queryAlias: "labReleaseTime", 
                    columnName: "LABRELEASETIME")
            },
            {
                SampleField.Numberoflabels, 
                new FieldMapRecord(
                    webName: "numberOfLabels", 
                    mobileName: "NUMBEROFLABELS", 
                    queryAlias: "numberOfLabels", 
                    columnName: "NUMBEROFLABELS")
            },
            {
                SampleField.Oktocollect, 
                new FieldMapRecord(
                    webName: "okToCollect", 
                    mobileName: "OKTOCOLLECT", 
                    queryAlias: "okToCollect", 
                    columnName: "OKTOCOLLECT")
            },
            {
                SampleField.Originaltime, 
                new FieldMapRecord(
                    webName: "sample_originaltime", 
                    mobileName: "ORIGINALTIME", 
                    queryAlias: "sample_originaltime", 
                    columnName: "ORIGINALTIME")
            },
            {
                SampleField.Department, 
                new FieldMapRecord(
                    webName: "sampleDepartment", 
                    mobileName: "DEPARTMENT", 
                    queryAlias: "sampleDepartment", 
                    columnName: "DEPARTMENT")
            },
            {
                SampleField.Parentid, 
                new FieldMapRecord(
                    webName: "sample_parentid", 
                    mobileName: "PARENTID", 
                    queryAlias: "sample_parentid", 
                    columnName: "PARENTID")
            },
            {
                SampleField.Paused, 
                new FieldMapRecord(
                    webName: "paused", 
                    mobileName: "PAUSED", 
                    queryAlias: "paused", 
                    columnName: "PAUSED")
            },
            {
                SampleField.SPriority, 
                new FieldMapRecord(
                    webName: "spriority", 
                    mobileName: "SPRIORITY", 
                    queryAlias: "spriority", 
                    columnName: "SPRIORITY")
            },
            {
                SampleField.Productoktime, 
                new FieldMapRecord(
                    webName: "productOkTime", 
                    mobileName: "PRODUCTOKTIME", 
                    queryAlias: "productOkTime", 
                    columnName: "PRODUCTOKTIME")
            },
            {
                SampleField.Reqtime, 
                new FieldMapRecord(
                    webName: "reqTime", 
                    mobileName: "REQTIME", 
                    queryAlias: "reqTime", 
                    columnName: "REQTIME")
            },
            {
                SampleField.Shiptime, 
                new FieldMapRecord(
                    webName: "sample_shiptime", 
                    mobileName: "SHIPTIME", 
                    queryAlias: "sample_shiptime", 
                    columnName: "SHIPTIME")
            },
            {
                SampleField.Sparetime, 
                new FieldMapRecord(
                    webName: "sample_sparetime", 
                    mobileName: "SPARETIME", 
                    queryAlias: "sample_sparetime", 
                    columnName: "SPARETIME")
            },
            {
                SampleField.PsStatus, 
                new FieldMapRecord(
                    webName: "pstatus", 
                    mobileName: "PSSTATUS", 
                    queryAlias: "psstatus", 
                    columnName: "PSSTATUS")
            },
            {
                SampleField.CompleteDate, 
                new FieldMapRecord(
                    webName: "sample_completedate", 
                    mobileName: "COMPLETEDATE", 
                    queryAlias: "sample_completedate", 
                    columnName: "COMPLETEDATE")
            },
            {
                SampleField.CreateDate, 
                new FieldMapRecord(
                    webName: "sample_createdate", 
                    mobileName: "CREATEDATE", 
                    queryAlias: "sample_createdate", 
                    columnName: "CREATEDATE")
            },
            {
                SampleField.InitialState, 
                new FieldMapRecord(
                    webName: "sample_initialstate", 
                    mobileName: "INITIALSTATE", 
                    queryAlias: "sample_initialstate", 
                    columnName: "INITIALSTATE")
            },
            {
                SampleField.Siform, 
                new FieldMapRecord(
                    webName: "sample_siform", 
                    mobileName: "SIFORM", 
                    queryAlias: "sample_siform", 
                    columnName: "SIFORM")
            }
        };

        /// <summary>
        /// Gives Collected and Submitted the names "collected" and "submitted". These equal their
        /// queryAlias in Map, not their webName ("collectedDate", "submittedDate"). No other
        /// SampleField is listed, so the indexer throws KeyNotFoundException for any other key. The
        /// field is not readonly, so both the reference and the entries can be replaced at run
        /// time, and every user of the class sees the change.
        /// </summary>
        public static Dictionary<SampleField, string> DetailsMap = new Dictionary<SampleField, string>
        {
            { SampleField.Collected, "collected" },
            { SampleField.Submitted, "submitted" }
        };

        /// <summary>
        /// Matches two sample fields to names in the sample login configuration. Comtmask maps to
        /// "specFields", the same name TempTableMap uses for SpecFields as webName and
        /// queryAlias.
        /// </summary>
        public static Dictionary<SampleField, string> SampleLoginConfigurationMap = new Dictionary<SampleField, string>
        {
            { SampleField.Comtmask, "specFields" },
            { SampleField.Signuser, "sample_signuser_initials" }
        };

        /// <summary>
        /// Columns of the temporary sample table, keyed by SampleTempTableField rather than
        /// SampleField, so these keys cannot be mixed with the ones in Map. Comments uses "comment"
        /// as webName but "comments" as queryAlias, so the two message names are not the same.
        /// </summary>
        public static Dictionary<SampleTempTableField, FieldMapRecord> TempTableMap = new Dictionary<SampleTempTableField, FieldMapRecord>
        {
            {
                SampleTempTableField.SubTime,
                new FieldMapRecord(
                    webName: "submittedTime",
                    mobileName: "SUBTIME",
                    queryAlias: "submittedTime",
                    columnName: "SUBTIME")
            },
            {
                SampleTempTableField.Analyses,
                new FieldMapRecord(
                    webName: "analyses",
                    mobileName: "ANALYSES",
                    queryAlias: "analyses",
                    columnName: "ANALYSES")
            },
            {
                SampleTempTableField.Attachment,
                new FieldMapRecord(
                    webName: "attachments",
                    mobileName: "ATTACHMENT",
                    queryAlias: "attachments",
                    columnName: "ATTACHMENT")
            },
            {
                SampleTempTableField.ColTime,
                new FieldMapRecord(
                    webName: "collectedTime",
                    mobileName: "COLTIME",
                    queryAlias: "collectedTime",
                    columnName: "COLTIME")
            },
            {
                SampleTempTableField.Comments,
                new FieldMapRecord(
                    webName: "comment",
                    mobileName: "COMMENTS",
                    queryAlias: "comments",
                    columnName: "COMMENTS")
            },
            {
                SampleTempTableField.Coordinates,
                new FieldMapRecord(
                    webName: "coordinateInfo",
                    mobileName: "COORDINATES",
                    queryAlias: "coordinateInfo",
                    columnName: "COORDINATES")
            },
            {
                SampleTempTableField.MaillistRef,
                new FieldMapRecord(
                    webName: "reportRecipients",
                    mobileName: "MAILLIST_REF",
                    queryAlias: "reportRecipients",
                    columnName: "MAILLIST_REF")
            },
            {
                SampleTempTableField.NumberOfLabels,
                new FieldMapRecord(
                    webName: "numberOfLabels",
                    mobileName: "NUMBEROFLABELS",
                    queryAlias: "numberOfLabels",
                    columnName: "NUMBEROFLABELS")
            },
            {
                SampleTempTableField.Report,
                new FieldMapRecord(
                    webName: "report",
                    mobileName: "REPORT",
                    queryAlias: "report",
                    columnName: "REPORT")
            },
            {
                SampleTempTableField.SpecFields,
                new FieldMapRecord(
                    webName: "specFields",
                    mobileName: "SPECFIELDS",
                    queryAlias: "specFields",
                    columnName: "SPECFIELDS") 
            },
            {
                SampleTempTableField.ReqDate,
                new FieldMapRecord(
                    webName: "reqDate",
                    mobileName: "REQDATE",
                    queryAlias: "reqDate",
                    columnName: "REQDATE")
            }
        };
    }
}
