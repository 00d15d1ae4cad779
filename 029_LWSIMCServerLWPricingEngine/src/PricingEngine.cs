using System;
using System.Linq;
using System.Text;
using LWSIMCServer.LWPricingEngine;
using Priletor.Online.SIMC.Models;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Security;

namespace LWSIMCServer.LWPricingEngine
{
    public class PricingDataRepository
    {
        #region Public properties

        public DataSet ThePricingDataRepository { get; private set; }

        #endregion Public properties

        #region Singleton related code
        static PricingDataRepository thePricingDataRepository = null;
        static Object instanceLock = new Object();
        static System.Object locker = new System.Object();
        static HashSet<string> loadedLocCodes = new HashSet<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        private PricingDataRepository()
        {
            ThePricingDataRepository = new DataSet();
        }


        /// <summary>
        /// Gets an instance of the repository
        /// </summary>
        /// <returns>Returns an instance of the repository</returns>
        public static PricingDataRepository Instance()
        {
            // Double-checked creation: only the first caller takes the lock, and the second check
            // stops two threads that both saw null from each building an instance.
            if (thePricingDataRepository == null)
            {
                lock (instanceLock)
                {
                    if (thePricingDataRepository == null)
                    {
                        thePricingDataRepository = new PricingDataRepository();
                    }
                }
            }

            return thePricingDataRepository;
        }
        #endregion  Singleton related code

        #region Public methods

        /// <summary>
        /// This is the main method for this class
        /// Loads the special price list of the given location into the repository
        /// </summary>
        public void LoadPricingDataRepository(Database theConnection, string databaseType, string LocCode)
        {
            try
            {
                lock (locker)
                {
                    if (loadedLocCodes.Contains(LocCode))
                    {
                        return;
                    }

                    StringBuilder theCommandString = new StringBuilder();
                    // Doubling single quotes keeps a location code containing an apostrophe from
                    // ending the SQL string literal.
                    string safeLocCode = LocCode == null ? null : LocCode.Replace("'", "''");

                    //This loads the price list of the assigned location
                    theCommandString.Length = 0;
                    theCommandString.Append("SELECT * FROM SPECIALPRICELIST WHERE PRICELIST_NAME IN (SELECT DISTINCT PRICELIST FROM LOCLIST WHERE LOCCODE = '" + safeLocCode + "')");
                    // GetCommandString receives the database type, so the same query text can be
                    // adapted to each supported back end.
                    using (DataSet theDataSet = theConnection.ExecuteDataSet(CommandType.Text, JalvoNix.CommonFunctions.GetCommandString(theCommandString.ToString(), databaseType)))
                    {
                        // Each location is loaded once into the shared table, which keeps rows
                        // from earlier loads.
                        AddTableToDataSet("SPECIALPRICELIST", theDataSet);
                    }

                    loadedLocCodes.Add(LocCode);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion Public method
        #region Private method
        /// <summary>
        /// Adds a new table to an existing dataset. If the table already exists, it will merge the records
        /// </summary>
        /// <param name="tableName">Name of the table to be added</param>
        /// <param name="dsTemp">New dataset containing the table to be added</param>
        private void AddTableToDataSet(string tableName, DataSet dsTemp)
        {
            try
            {
                // All engines share the one repository DataSet, so adding or merging tables is
                // serialized; Exit in finally releases the lock even when the merge throws.
                Monitor.Enter(locker);

                //Table name is set here
                dsTemp.Tables[0].TableName = tableName;

                //Merge the new dataset with existing one.
                if (ThePricingDataRepository.Tables.Contains(tableName))
                {
                    // preserveChanges is true, so rows already held keep their current values when
                    // the same row arrives again.
                    ThePricingDataRepository.Tables[tableName].Merge(dsTemp.Tables[0], true);
                }
                else
                {
                    //Add the table to the dataset.
                    ThePricingDataRepository.Tables.Add(dsTemp.Tables[0].Copy());
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Monitor.Exit(locker);
            }
        }
        #endregion Private method
    }

    #region Pricing Engine
    public class PricingEngine
    {
        #region member variables

        Database db = null;
        SIMC theSIMC = null;
        
        string DatabaseName = string.Empty;
        string DatabaseType = string.Empty;

        #endregion  member variables

        #region Constructors

        // Used by simple SampLWs
        public PricingEngine(UserInfo theUserInfo, Database theConnection)
        {
            try
            {
                DatabaseName = theUserInfo.DatabaseName;
                DatabaseType = theUserInfo.DatabaseType;
                db = theConnection;
            }
            catch
            {
                throw;
            }
        }

        // Used by SimpleServiceProxy
        public PricingEngine(string userName, string password, string dbName, string dbType, int userNumber, string connString)
        {
            try
            {
                db = LWConnection.GetConnection(connString, true);
                theSIMC = new SIMC(userName, dbName, dbType, connString);
                DatabaseName = dbName;
                DatabaseType = dbType;
            }
            catch
            {
                throw;
            }
        }
        #endregion Constructors

        #region public methods

        /// <summary>
        /// Computes prices for all samples and analysis in the sample group.
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <returns></returns>
        public SampleGroup ComputePricesForSampleGroup(SampleGroup theSampleGroup)
        {
            try
            {
                for (int i = 0; i < theSampleGroup.Samps.Count; i++)
                {
                    Sample theSample = theSampleGroup.Samps[i];
                    ComputePricesForSample(theSample);
                }
            }
            catch
            {
                throw;
            }
            return theSampleGroup;
        }

        /// <summary>
        /// Recomputes prices for all samples and analysis if a pricelist or billrate changes.
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <returns></returns>
        public SampleGroup RecomputePricesForSampleGroup(SampleGroup theSampleGroup)
        {
            try
            {
                for (int i = 0; i < theSampleGroup.Samps.Count; i++)
                {
                    Sample theSample = theSampleGroup.Samps[i];
                    ReComputePricesForSample(theSample);
                }
            }
            catch
            {
                throw;
            }
            return theSampleGroup;
        }

        /// <summary>
        /// Computes prices for all samples and analysis. Used when a new sample is first created
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <returns></returns>
        public SampleGroup ComputePricesForSample(SampleGroup theSampleGroup, string sampleID)
        {
            try
            {
                Sample theSample = theSampleGroup.Samps.GetItem(sampleID);
                ComputePricesForSample(theSample);
            }
            catch
            {
                throw;
            }

            return theSampleGroup;
        }

        /// <summary>
        /// Computes prices for all analysis. Used when a new sample is first created
        /// </summary>
        /// <param name="theSample"></param>
        /// <returns></returns>
        public Sample ComputePricesForSample(Sample theSample)
        {
            string theACode = string.Empty;
            string theLocCode = string.Empty;
            double samplePrice = 0;

            double analysisPriceWithBaseRate = 0;

            try
            {
                // A sample priced as a whole keeps its existing analysis and sample prices, and
                // the repository is not loaded for it.
                if (!theSample.PriceBySample) // Only compute by analysis when the sample is not priced as a whole
                {
                    PricingDataRepository.Instance().LoadPricingDataRepository(db, DatabaseType, theSample.LocCode);

                    foreach (AssignedAnalysis theAnalysis in theSample.Analyses)  // Compute price for each analysis
                    {
                        theACode = theAnalysis.AnalysisCode;
                        theLocCode = theSample.LocCode;

                        // When the sample price is set, analysis prices are left untouched and add
                        // nothing, and the preset SamplePrice is kept.
                        if (!theSample.SamplePriceIsSet) // Only compute price if P190 option SamplePriceIsSet is set to N
                        {
                            analysisPriceWithBaseRate = GetAnalysisPrice(theACode, theSample);
                            theAnalysis.Price = analysisPriceWithBaseRate;

                            samplePrice += analysisPriceWithBaseRate;
                        }
                    }

                    // The sample price is the sum of its analysis prices, which already include
                    // the bill rate.
                    if (!theSample.SamplePriceIsSet)
                    {
                        theSample.SamplePrice = samplePrice;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return theSample;
        }



        /// <summary>
        /// Recomputes price for all analysis assigned to the sample.
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <returns></returns>
        public SampleGroup ReComputePricesForSample(SampleGroup theSampleGroup, string sampleID)
        {
            try
            {
                Sample theSample = theSampleGroup.Samps.GetItem(sampleID);
                ReComputePricesForSample(theSample);
            }
            catch
            {
                throw;
            }
            return theSampleGroup;
        }

        /// <summary>
        /// Recomputes price for all analysis assigned to theSample.
        /// </summary>
        /// <param name="theSample"></param>
        /// <returns></returns>
        public Sample ReComputePricesForSample(Sample theSample)
        {
            string theACode = string.Empty;
            string theLocCode = string.Empty;
            double samplePrice = 0;

            double analysisPriceWithBaseRate = 0;
            try
            {
                // Unlike the compute path, recompute ignores PriceBySample and SamplePriceIsSet
                // and always reprices every analysis and the sample.
                PricingDataRepository.Instance().LoadPricingDataRepository(db, DatabaseType, theSample.LocCode);
                foreach (AssignedAnalysis analysis in theSample.Analyses)  // Compute price for each analysis
                {
                    theACode = analysis.AnalysisCode;
                    theLocCode = theSample.LocCode;
                    analysisPriceWithBaseRate = GetAnalysisPrice(theACode, theSample);
                    analysis.Price = analysisPriceWithBaseRate;

                    samplePrice += analysisPriceWithBaseRate;
                }

                theSample.SamplePrice = samplePrice;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return theSample;
        }

        /// <summary>
        /// This is called by the sample tracking client, this method get called when any of the 
        /// analysis is changed in tha analysis list control
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <param name="ACODE"></param>
        /// <returns></returns>
        public SampleGroup ComputePricesForAnalysis(SampleGroup theSampleGroup, string sampleID, string ACODE)
        {
            string theLocCode = string.Empty;
            double analysisPrice = 0;

            try
            {
                Sample theSample = theSampleGroup.Samps.GetItem(sampleID);
                AssignedAnalysis theAnalysis = GetAnalysis(theSample, ACODE);
                theLocCode = theSample.LocCode;

                if (!theSample.SamplePriceIsSet && theAnalysis != null)
                {
                    PricingDataRepository.Instance().LoadPricingDataRepository(db, DatabaseType, theLocCode);
                    analysisPrice = GetAnalysisPrice(ACODE, theSample);
                    theAnalysis.Price = analysisPrice;

                    // Dont need to re compute the sample level price when analysis is changed.
                }
            }
            catch
            {
                throw;
            }
            return theSampleGroup;
        }

        /// <summary>
        /// Recomputes price for analysis passed as ACODE
        /// </summary>
        /// <param name="theSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <param name="ACODE"></param>
        /// <returns></returns>
        public SampleGroup ReComputePricesForAnalysis(SampleGroup theSampleGroup, string sampleID, string ACODE)
        {
            string theLocCode = string.Empty;
            double analysisPrice = 0;
            try
            {
                Sample theSample = theSampleGroup.Samps.GetItem(sampleID);
                AssignedAnalysis theAnalysis = GetAnalysis(theSample, ACODE);
                if (theAnalysis != null)
                {
                    theLocCode = theSample.LocCode;
                    PricingDataRepository.Instance().LoadPricingDataRepository(db, DatabaseType, theLocCode);
                    analysisPrice = GetAnalysisPrice(ACODE, theSample);
                    theAnalysis.Price = analysisPrice;
                }
            }
            catch
            {
                throw;
            }
            return theSampleGroup;
        }

        /// <summary>
        /// Compute prices for sample group and return xml. This is called by a service method
        /// </summary>
        /// <param name="xmlSIMCSampleGroup"></param>
        /// <returns></returns>
        public string ComputePricesForSampleGroup(string xmlSIMCSampleGroup)
        {
            string xmlOutput = string.Empty;

            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = ComputePricesForSampleGroup(theSIMC.SampGroup);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }

            // The SIMC object is held by the engine and reloaded from each request's XML, so this
            // overload needs the connection-string constructor; with the other constructor theSIMC
            // is null.
            return xmlOutput;
        }

        public string RecomputePricesForSampleGroup(string xmlSIMCSampleGroup)
        {
            string xmlOutput = string.Empty;
            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = RecomputePricesForSampleGroup(theSIMC.SampGroup);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }

            return xmlOutput;
        }

        /// <summary>
        /// Comptue prices for sample and return xml. This is called by a service method
        /// </summary>
        /// <param name="xmlSIMCSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <returns></returns>
        public string ComputePricesForSample(string xmlSIMCSampleGroup, string sampleID)
        {
            string xmlOutput = string.Empty;

            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = ComputePricesForSample(theSIMC.SampGroup, sampleID);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }

            return xmlOutput;
        }

        public string ReComputePricesForSample(string xmlSIMCSampleGroup, string sampleID)
        {
            string xmlOutput = string.Empty;
            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = ReComputePricesForSample(theSIMC.SampGroup, sampleID);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }
            return xmlOutput;
        }

        /// <summary>
        /// Compute prices for analysis and return xml. This is called by a service method
        /// </summary>
        /// <param name="xmlSIMCSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <param name="ACODE"></param>
        /// <returns></returns>
        public string ComputePricesForAnalysis(string xmlSIMCSampleGroup, string sampleID, string ACODE)
        {
            string xmlOutput = string.Empty;

            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = ComputePricesForAnalysis(theSIMC.SampGroup, sampleID, ACODE);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }

            return xmlOutput;
        }

        /// <summary>
        /// Recompute prices for analysis and return xml. This is called by a service method
        /// </summary>
        /// <param name="xmlSIMCSampleGroup"></param>
        /// <param name="sampleID"></param>
        /// <param name="ACODE"></param>
        /// <returns></returns>
        public string ReComputePricesForAnalysis(string xmlSIMCSampleGroup, string sampleID, string ACODE)
        {
            string xmlOutput = string.Empty;

            try
            {
                theSIMC.LoadFromXML(xmlSIMCSampleGroup);
                theSIMC.SampGroup = ReComputePricesForAnalysis(theSIMC.SampGroup, sampleID, ACODE);
                xmlOutput = theSIMC.SaveAsXML();
            }
            catch
            {
                throw;
            }

            return xmlOutput;
        }


        #endregion public methods

        #region private methods
        /// <summary>
        /// Gets a reference to analysis from an SAMPLE row
        /// </summary>
        /// <param name="theSample"></param>
        /// <param name="ACODE"></param>
        /// <returns></returns>
        private AssignedAnalysis GetAnalysis(Sample theSample, string ACODE)
        {
            AssignedAnalysis theAssignedAnalysis = null;
            try
            {
                // The match is ordinal and case-sensitive; only the first analysis with this code
                // is priced when codes repeat.
                theAssignedAnalysis = theSample.Analyses.FirstOrDefault(p => p.AnalysisCode.Equals(ACODE));
            }
            catch
            {
                throw;
            }
            return theAssignedAnalysis;
        }

        /// <summary>
        /// Checks if a sample has price
        /// </summary>
        /// <param name="theSample"></param>
        /// <returns></returns>
        private bool CheckSampleHasPrice(Sample theSample)
        {
            try
            {
                if (theSample.SamplePrice > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if an analysis has price
        /// </summary>
        /// <param name="theAnalysis"></param>
        /// <returns>Returns a boolean value - true indicates analysis has price.</returns>
        private bool CheckAnalysisHasPrice(AssignedAnalysis theAnalysis)
        {
            try
            {
                if (theAnalysis.Price > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the price of an analysis, from the special pricelist at the sample's bill rate if it has one there
        /// </summary>
        /// <param name="ACODE"></param>
        /// <param name="theSample"></param>
        /// <returns></returns>
        private double GetAnalysisPrice(string ACODE, Sample theSample)
        {
            double price = 0;
            try
            {
                AssignedAnalysis theAssignedAnalysis = GetAnalysis(theSample, ACODE);
                if (theAssignedAnalysis != null)
                {
                    if (!string.IsNullOrEmpty(theAssignedAnalysis.StudyGroupCode))
                    {
                        // An analysis in a study group whose price is set is priced at 0, so the
                        // group's own price is not counted twice.
                        if (GetStudyGroupPriceIsSetPropertyValue(theAssignedAnalysis.StudyGroupCode, theSample))
                        {
                            return 0;
                        }
                    }

                    price = GetAPriceFromSpecialPriceList(ACODE, theSample.PriceList);
                    // A zero from the special price list, either no matching row or a stored 0,
                    // falls back to the price already on the analysis, which is kept as it is.
                    if (price == 0)
                    {
                        price = theAssignedAnalysis.Price;
                    }
                    else
                    {
                        // Bill rate is a percentage: a list price of 80 at a bill rate of 125
                        // gives 80 * 125 / 100 = 100 for this analysis.
                        price = price * theSample.BillRate / 100;
                    }
                }
            }
            catch
            {
                throw;
            }
            return price;
        }

        private bool GetStudyGroupPriceIsSetPropertyValue(string studyGroupCode, Sample theSample)
        {
            bool studyGroupPriceIsSet = false;
            AssignedStudyGroup theAssignedStudyGroup;
            try
            {
                // Returns false when the study group code is not among the sample's assigned study
                // groups.
                theAssignedStudyGroup = theSample.Analyses.TheAssignedStudyGroups.FirstOrDefault(p => p.StudyGroupCode.Equals(studyGroupCode));
                if (theAssignedStudyGroup != null)
                {
                    studyGroupPriceIsSet = theAssignedStudyGroup.StudyGroupPriceIsSet;
                }
            }
            catch
            {
                throw;
            }
            return studyGroupPriceIsSet;
        }

        /// <summary>
        /// Gets a price from special pricelist
        /// </summary>
        /// <param name="ACODE"></param>
        /// <param name="priceList"></param>
        /// <returns></returns>
        private double GetAPriceFromSpecialPriceList(string ACODE, string priceList)
        {
            double price = 0;
            try
            {
                // Quotes are doubled because DataTable.Select filters use single-quoted string
                // literals just like SQL.
                string safePriceList = priceList == null ? null : priceList.Replace("'", "''");
                string safeACode = ACODE == null ? null : ACODE.Replace("'", "''");
                // The table must already be loaded; if no location has been loaded yet, the
                // indexer returns null and Select throws.
                DataRow[] rows = PricingDataRepository.Instance().ThePricingDataRepository.Tables["SPECIALPRICELIST"].Select("PRICELIST_NAME = '" + safePriceList + "' AND ACODE = '" + safeACode + "'");
                // An empty or DBNull APRICE counts as no special price and yields 0.
                if (rows.Length != 0 && (!string.IsNullOrEmpty(Convert.ToString(rows[0]["APRICE"]))))
                {
                    // Parsing uses the current culture, so a decimal separator that differs from
                    // the stored text changes or rejects the value.
                    price = Convert.ToDouble(Convert.ToString(rows[0]["APRICE"]), CultureInfo.CurrentCulture);
                }
            }
            catch
            {
                throw;
            }
            return price;
        }
        #endregion private methods
    }
    #endregion Pricing Engine
}
