/*
 * Static lookup tables for workflow entities. Map ties each WFEntityType to a WFEntityTableModel
 * built from string arguments, MapEntityKeys lists the key columns for each type, and
 * MapSampleFields gives the column name and DbType behind each SampleFields value. The three
 * dictionaries are filled separately when the class is first touched and do not refer to each
 * other. WFEntityColumnModel is the same type that AdditionalChangesModel uses as its dictionary
 * key.
 */
using CalroTec.Models;
using CalroTec.Utils.Enums;
using System.Collections.Generic;
using System.Data;

namespace CalroTec.Utils.Mappings
{
    /// <summary>
    /// Each table is a static readonly field, so the reference cannot be replaced, but the
    /// dictionaries and the column models inside them stay mutable; an Add, Remove or property
    /// change by any caller is seen by every other caller for the rest of the process, and
    /// Dictionary does not support a write while other threads read.
    /// </summary>
    internal static class WFEntityMappings
    {
        /// <summary>
        /// Collection-initializer entries go through Dictionary.Add, so a repeated key throws
        /// ArgumentException during class initialization and every later access fails with
        /// TypeInitializationException. Most entries pass two arguments; SampleAnalysis passes
        /// four, the last a pipe-joined "SAMPLE|ANALYSIS". Entries built with nameof(...).ToUpper()
        /// follow the enum member name, so QaQcTemplate yields "QAQCTEMPLATE" and renaming the
        /// member changes the string, while literal entries stay fixed. Seven types share
        /// "FILEOBJMGMT" and two share "EWORKSHEETDATA" as their second argument.
        /// </summary>
        public static readonly Dictionary<WFEntityType, WFEntityTableModel> Map =
            new Dictionary<WFEntityType, WFEntityTableModel>
            {
            {
                WFEntityType.Sample,
                new WFEntityTableModel("SAMPLE", "SAMPLE")
            },
            {
                WFEntityType.SampleAnalysis,
                new WFEntityTableModel("SAMPLEANALYSIS", "ANALYSIS", "ANALYSIS", "SAMPLE|ANALYSIS")
            },
            {
                WFEntityType.Analysis,
                new WFEntityTableModel("ANALYSIS", "ANL_LIST")
            },
            {
                WFEntityType.LocationCode,
                new WFEntityTableModel("LOCATIONCODE", "LOCLIST")
            },
            {
                WFEntityType.QaQcBatch,
                new WFEntityTableModel("QAQCBATCH", "BATCHHEAD")
            },
            {
                WFEntityType.QaQcTemplate,
                new WFEntityTableModel($"{nameof(WFEntityType.QaQcTemplate).ToUpper()}", "DATASTORE")
            },
            {
                WFEntityType.NGIIConfig,
                new WFEntityTableModel($"{nameof(WFEntityType.NGIIConfig).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.Interface,
                new WFEntityTableModel($"{nameof(WFEntityType.Interface).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.ReportTemplate,
                new WFEntityTableModel($"{nameof(WFEntityType.ReportTemplate).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.WebExpReportTemplate,
                new WFEntityTableModel($"{nameof(WFEntityType.WebExpReportTemplate).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.WebSampleReceiptTemplate,
                new WFEntityTableModel($"{nameof(WFEntityType.WebSampleReceiptTemplate).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.Label,
                new WFEntityTableModel($"{nameof(WFEntityType.Label).ToUpper()}", "FILEOBJMGMT")
            },
            {
                WFEntityType.EWorksheet,
                new WFEntityTableModel($"{nameof(WFEntityType.EWorksheet).ToUpper()}", "EWORKSHEETDATA")
            },
{
                WFEntityType.EWorksheetTemplate,
                new WFEntityTableModel($"{nameof(WFEntityType.EWorksheetTemplate).ToUpper()}", "EWORKSHEETDATA")
            },
           {
                WFEntityType.ChemInventoryLabel,
                new WFEntityTableModel($"{nameof(WFEntityType.ChemInventoryLabel).ToUpper()}", "FILEOBJMGMT")
            }
            };

        /// <summary>
        /// Key columns per entity type, in array order. It has fourteen entries, each also a key of
        /// Map, but no SampleAnalysis entry, so MapEntityKeys[WFEntityType.SampleAnalysis] throws
        /// KeyNotFoundException; TryGetValue or ContainsKey is needed for any type that may be
        /// absent. Every column here uses DbType.String except the two ID columns, which use
        /// DbType.Int64.
        /// </summary>
        public static readonly Dictionary<WFEntityType, WFEntityColumnModel[]> MapEntityKeys =
            new Dictionary<WFEntityType, WFEntityColumnModel[]>
            {
                //Entity Type                                             Column Model
                { WFEntityType.Sample,                                  new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // Sample is keyed by the single string column
                                                                            // SAMPNO; its Map entry passes "SAMPLE" for both
                                                                            // arguments, the only entry whose two arguments
                                                                            // match.
                                                                            Name = "SAMPNO", DbType = DbType.String
                                                                        }
                                                                        }
                },
                { WFEntityType.Analysis,                                new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // Analysis is keyed by ACODE alone; its Map entry
                                                                            // passes "ANL_LIST" as second argument, unlike the
                                                                            // "ANALYSIS" that SampleAnalysis passes.
                                                                            Name = "ACODE", DbType = DbType.String
                                                                        }
                                                                        }
                },
                { WFEntityType.LocationCode,                            new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // LocationCode is keyed by LOCCODE, while
                                                                            // SampleFields.LocCode has no entry in
                                                                            // MapSampleFields below.
                                                                            Name = "LOCCODE", DbType = DbType.String
                                                                        }
                                                                        }
                },
                { WFEntityType.QaQcBatch,                               new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // QaQcBatch is keyed by the single string column
                                                                            // BATCHID, paired in Map with the second argument
                                                                            // "BATCHHEAD"; like the other one-column types, its
                                                                            // array has exactly one element.
                                                                            Name = "BATCHID", DbType = DbType.String
                                                                        }
                                                                        }
                },
                { WFEntityType.QaQcTemplate,                            new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // QaQcTemplate uses two columns, KEY1 then KEY3; a
                                                                            // caller reading element 0 or 1 gets them in this
                                                                            // order, so reordering the array changes which
                                                                            // column comes first.
                                                                            Name = "KEY1", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "KEY3", DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.NGIIConfig,                            new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // NGIIConfig uses OBJECTDESC then FILEOBJECTTYPE.
                                                                            // This pair opens the key array of every type that
                                                                            // Map pairs with "FILEOBJMGMT"; Interface, Label and
                                                                            // ChemInventoryLabel use just the pair, while the
                                                                            // three report and receipt template types add
                                                                            // OBJECTTYPE.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.Interface,                            new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // Interface has the same two columns as NGIIConfig,
                                                                            // but as separate WFEntityColumnModel objects, so
                                                                            // changing one array's model leaves the other's
                                                                            // unchanged.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.ReportTemplate,                        new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // ReportTemplate is the first of three types with a
                                                                            // third column, OBJECTTYPE, placed last so the first
                                                                            // two elements line up with the two-column
                                                                            // FILEOBJMGMT types.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "OBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.WebExpReportTemplate,                  new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // WebExpReportTemplate repeats ReportTemplate's
                                                                            // three columns in the same order; its Map name
                                                                            // string comes from nameof and reads
                                                                            // "WEBEXPREPORTTEMPLATE".
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "OBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.WebSampleReceiptTemplate,              new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // WebSampleReceiptTemplate also takes the
                                                                            // three-column form; adding a type to Map does not
                                                                            // add it here, since the two dictionaries are filled
                                                                            // separately.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "OBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.Label,                                 new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // Label returns to the two-column form, OBJECTDESC
                                                                            // then FILEOBJECTTYPE, with no OBJECTTYPE column.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                },
                {
                    WFEntityType.EWorksheet,                            new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // EWorksheet is keyed by ID with DbType.Int64, one
                                                                            // of only two numeric keys in this table;
                                                                            // EWorksheetTemplate below uses the same column and
                                                                            // type.
                                                                            Name = "ID", DbType = DbType.Int64
                                                                        }
                                                                        }
                },
{
                    WFEntityType.EWorksheetTemplate,                    new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // EWorksheetTemplate shares the ID column and the
                                                                            // "EWORKSHEETDATA" second argument with EWorksheet,
                                                                            // so in these tables only the Map name strings
                                                                            // "EWORKSHEET" and "EWORKSHEETTEMPLATE" tell the two
                                                                            // types apart.
                                                                            Name = "ID", DbType = DbType.Int64
                                                                        }
                                                                        }
                },

                 {
                    WFEntityType.ChemInventoryLabel,                    new[]
                                                                        {
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            // ChemInventoryLabel, the last entry, mirrors Label:
                                                                            // the two-column key here and "FILEOBJMGMT" in Map.
                                                                            Name = "OBJECTDESC", DbType = DbType.String
                                                                        },
                                                                        new WFEntityColumnModel
                                                                        {
                                                                            Name = "FILEOBJECTTYPE",
                                                                            DbType = DbType.String
                                                                        }
                                                                        }
                }
            };

        /// <summary>
        /// Dates use DbType.DateTime and users, statuses and names mostly DbType.String, but
        /// SIGNUSER is Int32, OKTOCOLLECT Int16, and IsReviewed and hSec Int32, the last two in
        /// mixed case unlike the rest. CreateDate, ModDate, ModUser, SignDate, SignReason and HSec
        /// appear only here and CurrentState only in AuditTrailProperties.SamplePropertyNames, so a
        /// lookup driven by one table can miss in the other; LogBatch, PONumber, Project and
        /// LocCode are in neither.
        /// </summary>
        public static readonly Dictionary<SampleFields, WFEntityColumnModel> MapSampleFields =
            new Dictionary<SampleFields, WFEntityColumnModel>
            {
                { SampleFields.ColDate, new WFEntityColumnModel { Name = "COLDATE", DbType = DbType.DateTime } },
                { SampleFields.ColOkTime, new WFEntityColumnModel { Name = "COLOKTIME", DbType = DbType.DateTime } },
                {
                    SampleFields.CompleteDate,
                    new WFEntityColumnModel { Name = "COMPLETEDATE", DbType = DbType.DateTime }
                },
                { SampleFields.CreateDate, new WFEntityColumnModel { Name = "CREATEDATE", DbType = DbType.DateTime } },
                {
                    SampleFields.LabReleaseTime,
                    new WFEntityColumnModel { Name = "LABRELEASETIME", DbType = DbType.DateTime }
                },
                { SampleFields.ModDate, new WFEntityColumnModel { Name = "MODDATE", DbType = DbType.DateTime } },
                { SampleFields.ModUser, new WFEntityColumnModel { Name = "MODUSER", DbType = DbType.String } },
                { SampleFields.OkToCollect, new WFEntityColumnModel { Name = "OKTOCOLLECT", DbType = DbType.Int16 } },
                {
                    SampleFields.ProductOkTime,
                    new WFEntityColumnModel { Name = "PRODUCTOKTIME", DbType = DbType.DateTime }
                },
                { SampleFields.SampCol, new WFEntityColumnModel { Name = "SAMPCOL", DbType = DbType.String } },
                { SampleFields.ShipTime, new WFEntityColumnModel { Name = "SHIPTIME", DbType = DbType.DateTime } },
                { SampleFields.SubDate, new WFEntityColumnModel { Name = "SUBDATE", DbType = DbType.DateTime } },
                { SampleFields.ValDate, new WFEntityColumnModel { Name = "VALDATE", DbType = DbType.DateTime } },
                { SampleFields.ValUser, new WFEntityColumnModel { Name = "VALUSER", DbType = DbType.String } },
                { SampleFields.SStatus, new WFEntityColumnModel { Name = "SSTATUS", DbType = DbType.String } },
                { SampleFields.PSStatus, new WFEntityColumnModel { Name = "PSSTATUS", DbType = DbType.String } },
                { SampleFields.DueDate, new WFEntityColumnModel { Name = "DUEDATE", DbType = DbType.DateTime } },
                { SampleFields.RDueDate, new WFEntityColumnModel { Name = "RDUEDATE", DbType = DbType.DateTime } },
                { SampleFields.SignDate, new WFEntityColumnModel { Name = "SIGNDATE", DbType = DbType.DateTime } },
                { SampleFields.SignUser, new WFEntityColumnModel { Name = "SIGNUSER", DbType = DbType.Int32 } },
                { SampleFields.SignReason, new WFEntityColumnModel { Name = "SIGNREASON", DbType = DbType.String } },
                { SampleFields.IsReviewed, new WFEntityColumnModel { Name = "IsReviewed", DbType = DbType.Int32 } },
                { SampleFields.InvDate, new WFEntityColumnModel { Name = "INVDATE", DbType = DbType.DateTime } },
                { SampleFields.InvName, new WFEntityColumnModel { Name = "INVNAME", DbType = DbType.String } },
                { SampleFields.HSec, new WFEntityColumnModel { Name = "hSec", DbType = DbType.Int32 } },
                        { SampleFields.RepDate, new WFEntityColumnModel { Name = "REPDATE", DbType = DbType.DateTime } },
                { SampleFields.RepName, new WFEntityColumnModel { Name = "REPNAME", DbType = DbType.String } }
            };
    }
}
