/*
 * Maps each analysis-list field enum value to a FieldMapRecord of four strings: a name, an
 * upper-case column, an "anl_list_" name, and the same column again. Several first arguments reuse
 * names from AnalysisMapping, which ties the two tables together when a field is renamed. For
 * example, Anlowner uses "analysis_aowner", Aref uses "analysis_aref" and Aprice uses "price",
 * matching the first arguments of Aowner, ResultMethod and Price there. Other first arguments are
 * camelCase names such as "holdTime" or "reportingUnit", or "anl_list_" names for fields with no
 * shared name.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;
namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Holds a single lookup table keyed by AnlListField, with no methods.
    /// </summary>
    public static class AnlListMapping
    {
        /// <summary>
        /// This field is declared without readonly, so the whole dictionary can be swapped as well
        /// as its contents changed. Each pair goes through Add, so a repeated key stops class
        /// initialization with an ArgumentException. A missing key throws KeyNotFoundException
        /// through the indexer. Noninv and Nonrep take the first arguments "invoicable" and
        /// "reportable", which do not follow the column names. Like AnalysisMapping, hsec uses the
        /// mixed-case column "hSec", and every record lists that column name both second and
        /// fourth.
        /// </summary>
        public static Dictionary<AnlListField, FieldMapRecord> Map = new Dictionary<AnlListField, FieldMapRecord>{
            {
                AnlListField.Acode,
                new FieldMapRecord(
                    "code",
                    "ACODE",
                    "anl_list_acode",
                    "ACODE")
            },
            {   
                AnlListField.Addcomps,
                new FieldMapRecord(
                    "anl_list_addcomps",
                    "ADDCOMPS",
                    "anl_list_addcomps",
                    "ADDCOMPS")
            },
            {   
                AnlListField.Adept,
                new FieldMapRecord(
                    "department",
                    "ADEPT",
                    "anl_list_adept",
                    "ADEPT")
            },
            {   
                AnlListField.Amdl,
                new FieldMapRecord(
                    "anl_list_amdl",
                    "AMDL",
                    "anl_list_amdl",
                    "AMDL")
            },
            {   
                AnlListField.Aname,
                new FieldMapRecord(
                    "description",
                    "ANAME",
                    "anl_list_aname",
                    "ANAME")
            },
            {   
                AnlListField.Anlowner,
                new FieldMapRecord(
                    "analysis_aowner",
                    "ANLOWNER",
                    "anl_list_anlowner",
                    "ANLOWNER")
            },
            {   
                AnlListField.Anlreadowner,
                new FieldMapRecord(
                    "analysis_areadowner",
                    "ANLREADOWNER",
                    "anl_list_anlreadowner",
                    "ANLREADOWNER")
            },
            {   
                AnlListField.Anlrltowner,
                new FieldMapRecord(
                    "anl_list_anlrltowner",
                    "ANLRLTOWNER",
                    "anl_list_anlrltowner",
                    "ANLRLTOWNER")
            },
            {   
                AnlListField.Aowner,
                new FieldMapRecord(
                    "anl_list_aowner",
                    "AOWNER",
                    "anl_list_aowner",
                    "AOWNER")
            },
            {   
                AnlListField.Aprice,
                new FieldMapRecord(
                    "price",
                    "APRICE",
                    "anl_list_aprice",
                    "APRICE")
            },
            {   
                AnlListField.Aref,
                new FieldMapRecord(
                    "analysis_aref",
                    "AREF",
                    "anl_list_aref",
                    "AREF")
            },
            {   
                AnlListField.Aunit,
                new FieldMapRecord(
                    "reportingUnit",
                    "AUNIT",
                    "anl_list_aunit",
                    "AUNIT")
            },
            {   
                AnlListField.Choldmins,
                new FieldMapRecord(
                    "holdTime",
                    "CHOLDMINS",
                    "anl_list_choldmins",
                    "CHOLDMINS")
            },
            {   
                AnlListField.Compfile,
                new FieldMapRecord(
                    "anl_list_compfile",
                    "COMPFILE",
                    "anl_list_compfile",
                    "COMPFILE")
            },
            {   
                AnlListField.Current_state,
                new FieldMapRecord(
                    "anl_list_current_state",
                    "CURRENT_STATE",
                    "anl_list_current_state",
                    "CURRENT_STATE")
            },
            {   
                AnlListField.Defaultresult,
                new FieldMapRecord(
                    "anl_list_defaultresult",
                    "DEFAULTRESULT",
                    "anl_list_defaultresult",
                    "DEFAULTRESULT")
            },
            {   
                AnlListField.hsec,
                new FieldMapRecord(
                    "anl_list_hsec",
                    "hSec",
                    "anl_list_hsec",
                    "hSec")
            },
            {   
                AnlListField.Moddate,
                new FieldMapRecord(
                    "anl_list_moddate",
                    "MODDATE",
                    "anl_list_moddate",
                    "MODDATE")
            },
            {   
                AnlListField.Moduser,
                new FieldMapRecord(
                    "anl_list_moduser",
                    "MODUSER",
                    "anl_list_moduser",
                    "MODUSER")
            },
            {   
                AnlListField.Noninv,
                new FieldMapRecord(
                    "invoicable",
                    "NONINV",
                    "anl_list_noninv",
                    "NONINV")
            },
            {   
                AnlListField.Nonrep,
                new FieldMapRecord(
                    "reportable",
                    "NONREP",
                    "anl_list_nonrep",
                    "NONREP")
            },
            {   
                AnlListField.Noofreplicates,
                new FieldMapRecord(
                    "analysis_noofreplicates",
                    "NOOFREPLICATES",
                    "anl_list_noofreplicates",
                    "NOOFREPLICATES")
            },
            {   
                AnlListField.Qual_type,
                new FieldMapRecord(
                    "analysis_qual_type",
                    "QUAL_TYPE",
                    "anl_list_qual_type",
                    "QUAL_TYPE")
            },
            {   
                AnlListField.Repall,
                new FieldMapRecord(
                    "anl_list_repall",
                    "REPALL",
                    "anl_list_repall",
                    "REPALL")
            },
            {   
                AnlListField.Replicatemethod,
                new FieldMapRecord(
                    "analysis_replicatemethod",
                    "REPLICATEMETHOD",
                    "anl_list_replicatemethod",
                    "REPLICATEMETHOD")
            },
            {   
                AnlListField.Repselection,
                new FieldMapRecord(
                    "analysis_repselection",
                    "REPSELECTION",
                    "anl_list_repselection",
                    "REPSELECTION")
            },
            {   
                AnlListField.Rholdmins,
                new FieldMapRecord(
                    "anl_list_rholdmins",
                    "RHOLDMINS",
                    "anl_list_rholdmins",
                    "RHOLDMINS")
            },
            {   
                AnlListField.Rlt_type,
                new FieldMapRecord(
                    "analysis_rlt_type",
                    "RLT_TYPE",
                    "anl_list_rlt_type",
                    "RLT_TYPE")
            },
            {   
                AnlListField.Rlt2_type,
                new FieldMapRecord(
                    "analysis_rlt2_type",
                    "RLT2_TYPE",
                    "anl_list_rlt2_type",
                    "RLT2_TYPE")
            },
            {   
                AnlListField.Siform,
                new FieldMapRecord(
                    "specialInformationForm",
                    "SIFORM",
                    "anl_list_siform",
                    "SIFORM")
            },
            {   
                AnlListField.Sigfigs,
                new FieldMapRecord(
                    "anl_list_sigfigs",
                    "SIGFIGS",
                    "anl_list_sigfigs",
                    "SIGFIGS")
            },
            {   
                AnlListField.Workunit,
                new FieldMapRecord(
                    "workUnit",
                    "WORKUNIT",
                    "anl_list_workunit",
                    "WORKUNIT")
            }
        };
    }
}
