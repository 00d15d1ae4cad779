using System.Collections.Generic;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Static table that gives each location field its web, mobile, query-alias and column names,
    /// for FieldMapping to translate between them. Unlike InstrumentMapping, web names and query
    /// aliases often differ, and several columns differ from the mobile name.
    /// </summary>
    public static class LocationMapping
    {
        /// <summary>
        /// Description's column is "DESCR" while its mobile name is "LOCDESCR". Hsec uses "hSec"
        /// for both the mobile and the column name. The same string can belong to different fields
        /// in different columns: "owner" is the web name of Lsampowner but the query alias of
        /// Owner. So a reverse lookup of "owner" gives Lsampowner when the from column is WebName
        /// and Owner when it is QueryAlias. DoVal's query alias "doval" differs in case from its
        /// web name "doVal", which matters only when a case-sensitive comparer is used. Example:
        /// FieldMapping(WebName, ColumnName, Map)["sample_locdescr"] gives Description, and
        /// [Description] gives "DESCR".
        /// </summary>
        public static Dictionary<Enums.LocationFields, FieldMapRecord> Map = new Dictionary<Enums.LocationFields, FieldMapRecord>()
        {
            {Enums.LocationFields.Address, new FieldMapRecord("sample_address", "ADDRESS", "sample_address", "ADDRESS")},
            {Enums.LocationFields.Billrate, new FieldMapRecord("billRate", "BILLRATE", "billRate", "BILLRATE")},
            {Enums.LocationFields.Comtmask, new FieldMapRecord("sample_comtmask", "COMTMASK", "sample_comtmask", "COMTMASK")},
            {Enums.LocationFields.CurrentState, new FieldMapRecord("currentState", "CURRENT_STATE", "currentState", "CURRENT_STATE")},
            {Enums.LocationFields.DCopy, new FieldMapRecord("dCopy", "DCOPY", "dCopy", "DCOPY")},
            {Enums.LocationFields.DoInv, new FieldMapRecord("doInv", "DOINV", "doInv", "DOINV")},
            {Enums.LocationFields.DoSpec, new FieldMapRecord("doSpec", "DOSPEC", "doSpec", "DOSPEC")},
            {Enums.LocationFields.DoVal, new FieldMapRecord("doVal", "DOVAL", "doval", "DOVAL")},
            {Enums.LocationFields.Hsec, new FieldMapRecord("location_hsec", "hSec", "sample_hsec", "hSec")},
            {Enums.LocationFields.Invadd1, new FieldMapRecord("sample_invadd1", "INVADD1", "sample_invadd1", "INVADD1")},
            {Enums.LocationFields.Invadd2, new FieldMapRecord("sample_invadd2", "INVADD2", "sample_invadd2", "INVADD2")},
            {Enums.LocationFields.Invadd3, new FieldMapRecord("sample_invadd3", "INVADD3", "sample_invadd3", "INVADD3")},
            {Enums.LocationFields.Invadd4, new FieldMapRecord("sample_invadd4", "INVADD4", "sample_invadd4", "INVADD4")},
            {Enums.LocationFields.Invadd5, new FieldMapRecord("sample_invadd5", "INVADD5", "sample_invadd5", "INVADD5")},
            {Enums.LocationFields.Invname, new FieldMapRecord("sample_invname", "INVNAME", "sample_invname", "INVNAME")},
            {Enums.LocationFields.Latitude, new FieldMapRecord("latitudeExpected", "LATITUDE", "sample_latitudeexpected", "LATITUDE")},
            {Enums.LocationFields.Code, new FieldMapRecord("locationCode", "LOCCODE", "locationCode", "LOCCODE")},
            {Enums.LocationFields.Description, new FieldMapRecord("sample_locdescr", "LOCDESCR", "sample_locdescr", "DESCR")},
            {Enums.LocationFields.Longitude, new FieldMapRecord("longitudeExpected", "LONGITUDE", "sample_longitudeexpected", "LONGITUDE")},
            {Enums.LocationFields.Moddate, new FieldMapRecord("location_moddate", "MODDATE", "modified", "MODDATE")},
            {Enums.LocationFields.Moduser, new FieldMapRecord("location_moduser", "MODUSER", "modifUser", "MODUSER")},
            {Enums.LocationFields.Owner, new FieldMapRecord("location_owner", "OWNER", "owner", "OWNER")},
            {Enums.LocationFields.PriceList, new FieldMapRecord("sample_pricelist", "PRICELIST", "sample_pricelist", "PRICELIST")},
            {Enums.LocationFields.Project, new FieldMapRecord("project", "PROJECT", "project", "PROJECT")},
            {Enums.LocationFields.Repadd1, new FieldMapRecord("sample_repadd1", "REPADD1", "sample_repadd1", "REPADD1")},
            {Enums.LocationFields.Repadd2, new FieldMapRecord("sample_repadd2", "REPADD2", "sample_repadd2", "REPADD2")},
            {Enums.LocationFields.Repadd3, new FieldMapRecord("sample_repadd3", "REPADD3", "sample_repadd3", "REPADD3")},
            {Enums.LocationFields.Repadd4, new FieldMapRecord("sample_repadd4", "REPADD4", "sample_repadd4", "REPADD4")},
            {Enums.LocationFields.Repadd5, new FieldMapRecord("sample_repadd5", "REPADD5", "sample_repadd5", "REPADD5")},
            {Enums.LocationFields.Repcopies, new FieldMapRecord("repCopies", "REPCOPIES", "repCopies", "REPCOPIES")},
            {Enums.LocationFields.Repname, new FieldMapRecord("sample_repname", "REPNAME", "sample_repname", "REPNAME")},
            {Enums.LocationFields.Lreadowner, new FieldMapRecord("sReadOwner", "LREADOWNER", "lReadOwner", "LREADOWNER")},
            {Enums.LocationFields.Lsampowner, new FieldMapRecord("owner", "LSAMPOWNER", "lSampleOwner", "LSAMPOWNER")},
            {Enums.LocationFields.UserProg, new FieldMapRecord("userprog", "USERPROG", "userProg", "USERPROG")},
            {Enums.LocationFields.RHoldMins, new FieldMapRecord("rHoldMins", "RHOLDMINS", "rHoldMins", "RHOLDMINS")},
            {Enums.LocationFields.CHoldMins, new FieldMapRecord("cHoldMins", "CHOLDMINS", "cHoldMins", "CHOLDMINS")},
            {Enums.LocationFields.DueOpt, new FieldMapRecord("dueOpt", "DUEOPT", "dueOpt", "DUEOPT")}
        };
    }
}
