/*
 * Builds the property names under which sample, user and page-setting field changes are recorded
 * in the audit trail. Sample fields map to fixed names, and some of those names end in an
 * angle-bracket placeholder that is replaced by the matching desktop alias. One overload resolves
 * a sample field from an enum value through an imported PropertyNames table. The other resolves it
 * from a page-setting field name through the local table. User and page-setting fields get names
 * built directly from their column data.
 */
using static Priletor.Online.Common.AuditTrails.SamplePropertyNames;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using CalroTec.Models;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public static class AuditTrailNameHelper
    {
        /// <summary>
        /// Keys are editable sample fields. Each value is a prefix such as SH_LBAT_ followed by
        /// either a fixed caption or a &lt;...&gt; placeholder that the page-setting overload swaps
        /// for a desktop alias.
        /// </summary>
        private static readonly IDictionary<SampleEditableField,string> AuditTrailSampleFieldsPropertyNames =
            new Dictionary<SampleEditableField, string>
            {
                { SampleEditableField.LoginUser,          "SH_LOGU_Login user"                                  },
                { SampleEditableField.SampleCollector,    "SH_SCOL_<Sample Collector desktop alias (SCNAME1)>"  },
                { SampleEditableField.LogBatch,           "SH_LBAT_<Log batch desktop alias (LRFNAME1)>"        },
                { SampleEditableField.Submitted,          "SH_SDAT_Submittal date"                              },
                { SampleEditableField.Collected,          "SH_CDAT_Collection date"                             },
                { SampleEditableField.DueDate,            "SH_DDAT_Sample due date"                             },
                { SampleEditableField.PONumber,           "SH_PORD_<P.O. number desktop alias (PONAME1)>"       },
                { SampleEditableField.Project,            "SH_PROJ_<Project desktop alias (PJNAME1)>"           },
                { SampleEditableField.PriceList,          "SH_PLST_Price list name"                             },
                { SampleEditableField.DCopy,              "SH_DCOP_Final report disk copy"                      },
                { SampleEditableField.DoVal,              "SH_DVAL_Do validation"                               },
                { SampleEditableField.DoInv,              "SH_DINV_Do invoicing"                                },
                { SampleEditableField.Comment,            "CM_SCMT_Samp comments"                               },
                { SampleEditableField.DoSpec,             "SH_DSPEC_Check Specifications"                       },
                { SampleEditableField.LocationCode,       "SH_LCOD_<alias for Location code (LNAME1)>"          },
                { SampleEditableField.SampleLocDescr,     "SH_DSCR_Sample Description"                          },
                { SampleEditableField.Spriority,          "SH_SPRI_Sample priority"                             },
                { SampleEditableField.SampleDepartment,   "SH_SOWN_Owner"                                       },
                { SampleEditableField.NumberOfLabels,     "SH_SNLB_Number of labels"                            },
                { SampleEditableField.Customer,           "SH_SCUS_Customer"                                    },
            };

        /// <summary>
        /// Starts from the enum name and replaces it with the PropertyNames entry when one exists,
        /// so a field without an entry still returns its enum name.
        /// </summary>
        public static string GetAuditTrailSampleFieldPropertyName(SampleField sampleField,DesktopAliasesModel desktopAliasesModel)
        {
            var result = sampleField.ToString("F");

            if (PropertyNames.ContainsKey(sampleField))
            {
                result = PropertyNames[sampleField];

                // Group 1 greedily captures everything before a trailing <...> block, and the
                // replacement keeps only that group plus the alias. A string with no trailing
                // placeholder does not match and is returned unchanged.
                var regex = "^(.+)(<.+>)$";

                // Only these five fields get an alias substituted; any other field's mapped name
                // is returned as found.
                switch (sampleField)
                {
                    case SampleField.LogBatch:
                        result = Regex.Replace(result, regex, "$1" + desktopAliasesModel.LogBatch);
                        break;
                    case SampleField.Loccode:
                        result = Regex.Replace(result, regex, "$1" + desktopAliasesModel.LocationCode);
                        break;
                    case SampleField.PONumber:
                        result = Regex.Replace(result, regex, "$1" + desktopAliasesModel.PONumber);
                        break;
                    case SampleField.Project:
                        result = Regex.Replace(result, regex, "$1" + desktopAliasesModel.Project);
                        break;
                    case SampleField.SampleCollector:
                        result = Regex.Replace(result, regex, "$1" + desktopAliasesModel.SampleCollector);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the field name matches no SampleEditableField title, so callers must
        /// handle a missing name.
        /// </summary>
        public static string GetAuditTrailSampleFieldPropertyName(FieldModel pageSettingField, DesktopAliasesModel desktopAliasesModel)
        {
            string result = null;

            // The match is by the enum's title. The dictionary indexer below throws
            // KeyNotFoundException if the matched value has no table entry.
            if (EnumUtils.TryGetByTitle(pageSettingField.FieldName, out SampleEditableField sample))
            {
                result = AuditTrailSampleFieldsPropertyNames[sample];

                // Example: "SH_LBAT_<Log batch desktop alias (LRFNAME1)>" with a LogBatch alias of
                // "Batch" becomes "SH_LBAT_Batch".
                var regex = "^(.+)(<.+>)$";

                // Fields such as Submitted or Comment have no placeholder and fall through with
                // their fixed name.
                switch (sample)
                {
                    case SampleEditableField.LogBatch:
                        result = Regex.Replace(result, regex, $"$1{desktopAliasesModel.LogBatch}");
                        break;
                    case SampleEditableField.SampleCollector:
                        result = Regex.Replace(result, regex, $"$1{desktopAliasesModel.SampleCollector}");
                        break;
                    case SampleEditableField.LocationCode:
                        result = Regex.Replace(result, regex, $"$1{desktopAliasesModel.LocationCode}");
                        break;
                    case SampleEditableField.PONumber:
                        result = Regex.Replace(result, regex, $"$1{desktopAliasesModel.PONumber}");
                        break;
                    case SampleEditableField.Project:
                        result = Regex.Replace(result, regex, $"$1{desktopAliasesModel.Project}");
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The name is built from the column id and column name, e.g. ColumnId 3 and ColumnName
        /// "Color" give "US_US3_Color".
        /// </summary>
        public static string GetAuditTrailUserFieldPropertyName(FieldModel pageSettingField, DesktopAliasesModel desktopAliasesModel)
        {
            return string.Format("US_US{0}_{1}", pageSettingField.ColumnId, pageSettingField.ColumnName);
        }

        /// <summary>
        /// Prefixes the column name with PS_, e.g. "Color" becomes "PS_Color".
        /// </summary>
        public static string GetAuditTrailPSUserFieldPropertyName(FieldModel pageSettingField,DesktopAliasesModel desktopAliasesModel)
        {
            return $"PS_{pageSettingField.ColumnName}";
        }
    }
}
