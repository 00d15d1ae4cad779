/*
 * Abstract base for the spec engines, holding the context they share: identifying strings, the
 * Specs container that subclasses fill or write out, and the Use_62_Platform flag that SampleSpecs
 * checks before any database work. The flag is decided once, in the constructor that takes a
 * connection. That constructor reads the USE_62_PLATFORM row from the cached SYSMGR table in
 * SpecificationEngineDataRepository or, failing that, queries the database. Subclasses supply the
 * add, load and two validate operations.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    public abstract class SpecEngine
    {
        Database theConnection;
        string objectType;
        string objectID;
        string aCode;
        string anlName;
        string sampleNo;
        Specs theSpecs;
        string locCode;

        protected SpecEngine(Database theConnection)
        {
            this.theConnection = theConnection;
            theSpecs = new Specs();
            // Computed after the connection is stored, because IsUse62Platform falls back to a
            // query on it; any exception from that lookup escapes the constructor.
            Use_62_Platform = IsUse62Platform();
        }

        protected SpecEngine()
        {
            // Skips the platform lookup, so Use_62_Platform keeps its field default of true.
            theSpecs = new Specs();
        }

        public string LocCode
        {
            get { return locCode; }
            set { locCode = value; }
        }

        public string ACode
        {
            get { return aCode; }
            set { aCode = value; }
        }

        public string AnlName
        {
            get { return anlName; }
            set { anlName = value; }
        }

        public string SampleNo
        {
            get { return sampleNo; }
            set { sampleNo = value; }
        }

        public string ObjectID
        {
            get { return objectID; }
            set { objectID = value; }
        }

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        public Specs TheSpecs
        {
            get { return theSpecs; }
            set { theSpecs = value; }
        }

        /// <summary>
        /// Defaults to true; only the connection-taking constructor or the setter change it.
        /// </summary>
        bool bUse_62_Platform = true;
        public bool Use_62_Platform
        {
            get
            {
                return bUse_62_Platform;
            }
            set
            {
                bUse_62_Platform = value;
            }
        }

        /// <summary>
        /// Returns true only when the setting converts to -1; 1, 0, null or an empty value give
        /// false, and a non-numeric value throws.
        /// </summary>
        public bool IsUse62Platform()
        {
            bool bResult = false;
            string szSQL = string.Empty;
            try
            {
                object UseObject = null;

                DataRow[] rows = null;
                // The cache is used only when it already holds a non-empty SYSMGR table; a table
                // without the USE_62_PLATFORM row also falls through to the database query.
                if (SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository != null &&
                    SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SYSMGR"] != null &&
                    SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SYSMGR"].Rows.Count > 0)
                {
                    rows = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SYSMGR"].Select("SYSMGROPT = 'USE_62_PLATFORM'");
                }

                if (rows != null && rows.Length > 0)
                {
                    UseObject = rows[0]["SYSMGRBVAL"];
                }
                else
                {
                    szSQL = "SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'USE_62_PLATFORM'";
                    // With no connection and no cached row, UseObject stays null and the result is
                    // false.
                    if (theConnection != null)
                    {
                        UseObject = theConnection.ExecuteScalar(CommandType.Text, szSQL);
                    }
                }

                if (!string.IsNullOrEmpty(Convert.ToString(UseObject)))
                {
                    if (Convert.ToInt32(UseObject).Equals(-1))
                        bResult = true;
                }
            }
            catch (Exception exp)
            {
                // When the value came from the cache, szSQL is still empty, so a conversion
                // failure is tagged with an empty LASTSQL.
                if (!exp.Data.Contains("LASTSQL"))
                {
                    exp.Data.Add("LASTSQL", szSQL);
                }
                else
                {
                    if (exp.Data["LASTSQL"] == null)
                        exp.Data["LASTSQL"] = szSQL;
                }
                throw exp;
            }
            return bResult;
        }		

        public abstract bool AddSpecs();

        public abstract void LoadSpecs();

        public abstract bool Validate();

        public abstract bool Validate(DataTable dtSpecs);
    }
}
