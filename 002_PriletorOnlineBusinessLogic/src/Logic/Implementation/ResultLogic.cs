/*
 * Writes analysis results and narratives through the result queries and keeps their stored
 * checksums in step with the data. Each write path changes the rows first and then calls
 * UpdateChecksumAsync. That method reads the stored row back, hashes it with the checksum
 * generator, and writes the hash together with the connection's checksum version, so the hash is
 * built from what is already saved. Violation checks compare a result text with its specification,
 * and the sync reads pass paging straight to the queries. ApplyInsertDefaultResultScript only
 * queues default-result statements in a QBulk for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Resources;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class ResultLogic : IResultLogic
    {
        /// <summary>
        /// Supplies the user name, Hsec and connection details (checksum version, Oracle flag) that
        /// are stamped into written rows.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IResultQueries _resultQueries;
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;

        public ResultLogic(IApplicationContext applicationContext, IResultQueries resultQueries, IChecksumGenerator checksumGenerator, IResultSpecificationQueries resultSpecificationQueries)
        {
            _applicationContext = applicationContext;
            _resultQueries = resultQueries;
            _checksumGenerator = checksumGenerator;
            _resultSpecificationQueries = resultSpecificationQueries;
        }

        /// <summary>
        /// Writes first and hashes second, so the checksum covers the new values; addDefaults is
        /// passed to the query unchanged.
        /// </summary>
        public async Task UpdateOrInsertResult(string sampleId, string analysisCode, string analyte, IDictionary<string, object> fieldValues, bool addDefaults)
        {
            await _resultQueries.UpdateAsync(sampleId, analysisCode, analyte, fieldValues, addDefaults);

            // Replicate and part come from fieldValues when those keys are present. With neither
            // key the checksum targets replicate 0, mean/average part. With ReplNum = 2 and no
            // ResultPart it targets replicate 2, mean/average. The ReplNum value must be a boxed
            // int, because the cast unboxes it.
            var replicate = fieldValues.Keys.Contains(ResultEditableField.ReplNum.GetTitle()) ?
                (int)fieldValues[ResultEditableField.ReplNum.GetTitle()] : 0;
            var resultPart = fieldValues.Keys.Contains(ResultEditableField.ResultPart.GetTitle()) ?
                fieldValues[ResultEditableField.ResultPart.GetTitle()].ToString()! : ResultValueParts.MEAN_AVG;

            await UpdateChecksumAsync(sampleId, analysisCode, analyte, replicate, resultPart);
        }

        public async Task UpdateResults(IEnumerable<ResultUpdateOrInsertModel> models)
        {
            await _resultQueries.UpdateResults(models);
            // Only rows whose ReplicateNumber is exactly the string "0" get a checksum refresh,
            // one awaited call per row after the whole batch is written, and Convert.ToInt32 of
            // that string is 0. Other replicates, and text such as "00", are written without a new
            // checksum.
            foreach (var r in models.Where(x => x.ReplicateNumber == "0"))
            {
                await UpdateChecksumAsync(r.SampleId, r.AnalysisCode, r.Analyte, Convert.ToInt32(r.ReplicateNumber), ResultValueParts.MEAN_AVG);
            }
        }

        public async Task InsertResults(IEnumerable<ResultUpdateOrInsertModel> models)
        {
            await _resultQueries.InsertResults(models);
            // Same rule as UpdateResults: checksums are refreshed only for rows with replicate
            // "0", after the batch insert.
            foreach (var r in models.Where(x => x.ReplicateNumber == "0"))
            {
                await UpdateChecksumAsync(r.SampleId, r.AnalysisCode, r.Analyte, Convert.ToInt32(r.ReplicateNumber), ResultValueParts.MEAN_AVG);
            }
        }

        public async Task RemoveResults(IEnumerable<ResultRemoveModel> models)
        {
            // Removes rows only; no checksum is touched.
            await _resultQueries.RemoveResults(models);
        }

        public async Task<Tuple<ResultViolationType, string?>> GetViolationDataForResultAsync(string sampleId, string analysisCode, string analyte, string result, string locationCode)
        {
            // A null, empty or blank result returns NoViolation with no message, without reading
            // the specification.
            if (string.IsNullOrWhiteSpace(result)) return new Tuple<ResultViolationType, string?>(ResultViolationType.NoViolation, default);
            var resultSpecification =
                await _resultSpecificationQueries.GetResultSpecificationAsync(sampleId, locationCode, analysisCode, analyte);
            // The specification is looked up by sample, location, analysis and analyte, and the
            // converter turns it and the result text into the violation type and its text.
            return ResultViolationConverter.ToViolation(resultSpecification, result);
        }

        /// <summary>
        /// The defaults target replicate 0, mean/average part. The replicate goes to the query as
        /// text, so 3 becomes "3".
        /// </summary>
        public async Task UpdateChecksumAsync(string sampleId, string analysisCode, string analyte, int replNum = 0, string resultPart = ResultValueParts.MEAN_AVG)
        {
            var data = await _resultQueries.GetResultChecksumData(sampleId, analysisCode, analyte, replNum.ToString(), resultPart);
            var checksum = _checksumGenerator.GenerateChecksum(data);
            // Sample, analysis code and analyte are taken from the data read back, not from the
            // arguments, while replicate and part come from the arguments.
            await _resultQueries.UpdateChecksumAsync(
                new ResultUpdateChecksumModel
                {
                    Acode = data.AnalysisCode,
                    Analyte = data.Analyte,
                    ChecksumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
                    ReplNum = replNum,
                    ResultPart = resultPart,
                    ResultChecksum = checksum,
                    Sampno = data.SampleId
                });
        }

        /// <summary>
        /// Refreshes the narrative checksum for a sample and analysis. Only the first narrative row
        /// returned is hashed, and when none exists the method returns without writing.
        /// </summary>
        public async Task UpdateChecksumAsync(string sampleId, string analysisCode)
        {
            var result = (await _resultQueries.GetNarrativeAsync(sampleId, analysisCode)).FirstOrDefault();
            if (result == null) return;
            var checkSum = _checksumGenerator.GenerateChecksum(result);
            // An empty field dictionary is passed, so the computed checksum is the only new value
            // handed to the update.
            await _resultQueries.UpdateNarrativeAsync(sampleId, analysisCode, new Dictionary<string, object>(), checkSum);
        }

        public async Task<PageResponse<BottleResultSyncModel>> GetBottleResultsSyncInfoAsync(PageRequest<SyncFilter> request)
        {
            var results = await _resultQueries.GetBottleResultsSyncInfoAsync(request.Skip, request.Take, request.Filter, request.IncludeTotal);

            // The total is read from the first row of the page, so an empty page reports 0.
            return new PageResponse<BottleResultSyncModel>(request)
            {
                TotalCount = results.FirstOrDefault()?.Total ?? 0,
                PageItems = results
            };
        }

        public async Task<IEnumerable<ResultMethodSyncModel>> GetResultMethodsSyncInfoAsync(DateTime? modDate)
        {
            return await _resultQueries.GetResultMethodsSyncInfoAsync(modDate);
        }

        /// <summary>
        /// Adds the statements for a default result to qBulk without running them. This happens
        /// only when a default value is given and the analysis type is SingleAnalysis or Narrative; in every other
        /// case nothing is added.
        /// </summary>
        public ResultKeyModel ApplyInsertDefaultResultScript(QBulk qBulk, string sampleId, string aCode, string analyte, string defaultResultValue, string violationValue, ResultViolationType violationType, string mdl, string pql, string unit, string method)
        {
            // The analysis type is derived from the code itself before any other check.
            var at = aCode.ToAnalysisType();
            if (!string.IsNullOrEmpty(defaultResultValue))
            {
                if (at == AnalysisType.SingleAnalysis || at == AnalysisType.Narrative)
                {
                    var current = DateTime.UtcNow;
                    // Every statement here adds its parameters to the shared
                    // qBulk.DynamicParameters, so the queued SQL and its parameter values have to
                    // run together.
                    var analysisUpdater = new QUpdater(qBulk.DynamicParameters, _applicationContext.ConnectionInfo.IsOracle, "ANALYSIS", MergeType.Update);
                    analysisUpdater.AddChange("ASTATUS", AnalysisStatus.Predefined);
                    // Start and end dates get the same UTC timestamp, which is also written below
                    // as the result modification date.
                    analysisUpdater.AddChange("ASDATE", current);
                    analysisUpdater.AddChange("AEDATE", current);
                    analysisUpdater.AddKey("SAMPNO", sampleId);
                    analysisUpdater.AddKey("ACODE", aCode);
                    qBulk.Add(analysisUpdater.ToString());
                    // A single analysis stores the default as replicate 1, mean/average part. Violation date and
                    // user stay null when the type is NonViolation.
                    if (at == AnalysisType.SingleAnalysis)
                    {
                        // Violation value and type are written exactly as passed in; no
                        // specification check is made here.
                        qBulk.Add(QueryUtils.Insert(ExplorerTable.Result.GetTitle(),
                            new Dictionary<string, object?>
                            {
                                [ResultMapping.Map[ResultField.Sampno].ColumnName] = sampleId,
                                [ResultMapping.Map[ResultField.Acode].ColumnName] = aCode,
                                [ResultMapping.Map[ResultField.Analyte].ColumnName] = analyte,
                                [ResultMapping.Map[ResultField.ReplNum].ColumnName] = 1d,
                                [ResultMapping.Map[ResultField.Mdl].ColumnName] = mdl,
                                [ResultMapping.Map[ResultField.Pql].ColumnName] = pql,
                                [ResultMapping.Map[ResultField.Unit].ColumnName] = unit,
                                [ResultMapping.Map[ResultField.Method].ColumnName] = method,
                                [ResultMapping.Map[ResultField.ResultPart].ColumnName] = ResultValueParts.MEAN_AVG,
                                [ResultMapping.Map[ResultField.Result].ColumnName] = defaultResultValue,
                                [ResultMapping.Map[ResultField.ViolationValue].ColumnName] = violationValue,
                                [ResultMapping.Map[ResultField.ViolationDate].ColumnName] = violationType == ResultViolationType.NoViolation ? (DateTime?)null : DateTime.UtcNow,
                                [ResultMapping.Map[ResultField.ViolationUser].ColumnName] = violationType == ResultViolationType.NoViolation ? null : _applicationContext.UserName,
                                [ResultMapping.Map[ResultField.ViolationType].ColumnName] = violationType,
                                [ResultMapping.Map[ResultField.ResultModDate].ColumnName] = current,
                                [ResultMapping.Map[ResultField.ResultModUser].ColumnName] = _applicationContext.UserName,
                                [ResultMapping.Map[ResultField.Hsec].ColumnName] = _applicationContext.Hsec,
                                [ResultMapping.Map[ResultField.Checksumversion].ColumnName] = _applicationContext.ConnectionInfo.ChecksumVersion,
                            },
                            qBulk.DynamicParameters,
                            _applicationContext.ConnectionInfo.IsOracle));
                        // Only the single analysis path returns a key; the narrative path and the paths that
                        // add nothing all return null.
                        return new ResultKeyModel {SampleId = sampleId, AnalysisCode = aCode, Analyte = analyte};
                    }
                    // For a narrative the default becomes the narrative result, with a checksum computed in
                    // memory from the same sample, analysis and value that are written.
                    var checkSum = _checksumGenerator.GenerateChecksum(new NarrativeResultModel {SampleId = sampleId, AnalysisCode = aCode, NarativeResult = defaultResultValue});
                    // Unlike the result insert, the keys here are QueryAlias names from
                    // ResultMapping rather than column names.
                    IDictionary<string, object?> narrativeUpdater = new Dictionary<string, object?>
                    {
                        [ResultMapping.Map[ResultField.Sampno].QueryAlias] = sampleId,
                        [ResultMapping.Map[ResultField.Acode].QueryAlias] = aCode,
                        [ResultMapping.Map[ResultField.Ntresult].QueryAlias] = defaultResultValue,
                        [ResultMapping.Map[ResultField.Hsec].QueryAlias] = _applicationContext.Hsec,
                        [ResultMapping.Map[ResultField.Checksumversion].QueryAlias] = _applicationContext.ConnectionInfo.ChecksumVersion,
                        [ResultMapping.Map[ResultField.Method].QueryAlias] = method,
                    };
                    // The narrative script is queued after the ANALYSIS update and uses the same
                    // parameter set.
                    qBulk.Add(_resultQueries.GenerateUpdateNarrativeScript(qBulk.DynamicParameters, sampleId, aCode, narrativeUpdater, checkSum, true));
                }
            }

            return null;
        }
    }
}
