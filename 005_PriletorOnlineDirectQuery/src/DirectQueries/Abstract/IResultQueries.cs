using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for RESULT rows. Results are addressed by sample id, analysis code and analyte.
    /// Most writes come both as a direct async method and as a Generate*Script that fills
    /// DynamicParameters for batching.
    /// </summary>
    public interface IResultQueries
    {
        /// <summary>
        /// Removes the collection of RESULT records by unique identifiers
        /// </summary>
        /// <param name="models">Unique composite identifiers</param>
        Task RemoveResults(IEnumerable<ResultRemoveModel> models);

        /// <summary>
        /// Updates the collection of RESULT records 
        /// </summary>
        /// <param name="models">Models</param>
        Task UpdateResults(IEnumerable<ResultUpdateOrInsertModel> models);

        /// <summary>
        /// Inserts the collection of RESULT records 
        /// </summary>
        /// <param name="models">Models</param>
        Task InsertResults(IEnumerable<ResultUpdateOrInsertModel> models);

        /// <summary>
        /// Writes the given field values to one result. addDefaults asks for default values to be
        /// included.
        /// </summary>
        Task UpdateAsync(string sampleId, string analysisId, string analyte, IDictionary<string, object> fieldValues, bool addDefaults);

        /// <summary>
        /// Generates SQL to create or update a result
        /// </summary>
        /// <param name="dynamicParameters">Parameters</param>
        /// <param name="sampleId">Sample NO</param>
        /// <param name="analysisId">Analysis Code</param>
        /// <param name="analyte">Analyte</param>
        /// <param name="fieldValues">Field - Value model</param>
        /// <param name="isNew">Sets up create or update</param>
        /// <param name="useMapping">Sets field mapping usage</param>
        string GenerateUpdateScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, string analyte,
            IDictionary<string, object> fieldValues, bool isNew, bool useMapping);

        /// <summary>
        /// Narrative results are keyed by sample and analysis only, with no analyte. The checksum
        /// argument is the dependency checksum.
        /// </summary>
        Task UpdateNarrativeAsync(string sampleId, string analysisId, IDictionary<string, object> fieldValues, string checksum);

        /// <summary>
        /// Generates SQL to create or update a narrative
        /// </summary>
        /// <param name="dynamicParameters">Parameters</param>
        /// <param name="sampleId">Sample NO</param>
        /// <param name="analysisId">Analysis Code</param>
        /// <param name="fieldValues">Field - Value model</param>
        /// <param name="checksum">Dependency checksum</param>
        /// <param name="useMapping">Sets field mapping usage</param>
        string GenerateUpdateNarrativeScript(DynamicParameters dynamicParameters,
            string sampleId, string analysisId, IDictionary<string, object> fieldValues, string checksum, bool useMapping);

        /// <summary>
        /// Direct counterpart of GenerateUpdateChecksumScript below.
        /// </summary>
        Task UpdateChecksumAsync(ResultUpdateChecksumModel model);

        /// <summary>
        /// Generates SQL to update result checksum
        /// </summary>
        /// <param name="dynamicParameters">Parameters</param>
        /// <param name="model">Upadate model</param>
        string GenerateUpdateChecksumScript(DynamicParameters dynamicParameters, ResultUpdateChecksumModel model);

        /// <summary>
        /// Generates SQL to delete results
        /// </summary>
        /// <param name="dynamicParameters">Parameters</param>
        /// <param name="sampleId">Sample NO</param>
        /// <param name="analysisId">Analysis code</param>
        /// <param name="analytes">List of analytes</param>
        /// <param name="isNarrative">Marks as narrative</param>
        IList<string> GenerateDeleteResultsScript(DynamicParameters dynamicParameters, string sampleId, string analysisId,
            IEnumerable<string> analytes, bool isNarrative);

        /// <summary>
        /// Bulk overload taking result keys, for origins across many results at once.
        /// </summary>
        Task<IEnumerable<ResultOriginModel>> GetResultsOriginsAsync(IEnumerable<ResultKeyModel> results);

        /// <summary>
        /// analyte null and includeReplicates false are the defaults.
        /// </summary>
        Task<IEnumerable<ResultOriginModel>> GetResultsOriginsAsync(string sampleId, string analysisId, string analyte = null, bool includeReplicates = false);

        /// <summary>
        /// Returns checksum data for every result of one sample.
        /// </summary>
        Task<IEnumerable<ResultChecksumModel>> GetBySampleIdAsync(string sampleId);

        /// <summary>
        /// A null analysisId is the default.
        /// </summary>
        Task<IEnumerable<NarrativeResultModel>> GetNarrativeAsync(string sampleId, string analysisId = null);

        /// <summary>
        /// Gets result checksum
        /// </summary>
        /// <param name="sampleId">Sample NO.</param>
        /// <param name="analysisCode">Analysis code</param>
        /// <param name="analyte">Analyte</param>
        /// <param name="replNum">Replicate number (Default: 0)</param>
        /// <param name="resultPart">Part of result field (Default: 'MEAN_AVG')</param>
        /// <returns>Returns new instance of <see cref="ResultChecksumModel"/></returns>
        Task<ResultChecksumModel> GetResultChecksumData(string sampleId, string analysisCode, string analyte, 
            string replNum = "0", string resultPart = "MEAN_AVG");

        /// <summary>
        /// Gets sync bottle results data
        /// </summary>
        /// <param name="skip">Records to skip.</param>
        /// <param name="take">Records to take.</param>
        /// <param name="filter">Sync filter.</param>
        /// <param name="includeTotal">If need to include records number.</param>
        /// <returns>Sync data for bottle results</returns>
        Task<IEnumerable<BottleResultSyncModel>> GetBottleResultsSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false);

        /// <summary>
        /// Gets sync result methods data
        /// </summary>
        /// <param name="modDate">Last update date.</param>
        /// <returns>Sync data for result methods</returns>
        Task<IEnumerable<ResultMethodSyncModel>> GetResultMethodsSyncInfoAsync(System.DateTime? modDate);

        /// <summary>
        /// Gets all result keys data
        /// </summary>
        /// <param name="sampNo">Sample Numbers.</param>
        /// <returns>Result keys data</returns>
        Task<IEnumerable<ResultKeyModel>> GetAllResultKeysAsync(IEnumerable<string> sampNo);

        /// <summary>
        /// Gets a list of NARR_TEXT for a given collection of analysis codes
        /// </summary>
        /// <param name="analysesCodes">A list of anaysis codes</param>
        /// <returns>List of narrative text</returns>
        Task<IEnumerable<IDictionary<string, object>>> GetNarrativeText(IEnumerable<string> analysesCodes);
    }
}
