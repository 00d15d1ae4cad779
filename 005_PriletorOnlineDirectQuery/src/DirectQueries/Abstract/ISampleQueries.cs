/*
 * Declares the sample data access: reading samples, origin values, selected fields, permissions,
 * status history and sync information. It also covers updating and deleting a sample and reading
 * and writing the sample number value. UpdateSampleAnalysisDepts is the only synchronous member,
 * and it takes its own ConnectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
  public interface ISampleQueries
  {
    /// <summary>
    /// updateDate is required, while lastUpdateDate is optional and defaults to null.
    /// </summary>
    void UpdateSampleAnalysisDepts(ConnectionInfo connectionInfo, DateTime updateDate,
      DateTime? lastUpdateDate = null);

    /// <summary>
    /// fieldValues and mapper both default to null, so a call can pass only the sample number.
    /// </summary>
    Task UpdateAsync(string sampNo, IDictionary<string, object> fieldValues = null,
      FieldMapping<SampleField> mapper = null);

    Task<SampleOutputModel> GetAsync(string id);

    Task<IDictionary<string, object>> GetOriginAsync(string id, IEnumerable<string> changedFieldNames);

    /// <summary>
    /// The single-id and batch overloads share the same defaults. fields is null unless given, and
    /// includeReadonlySamples is true, so read-only samples are included unless the caller passes
    /// false.
    /// </summary>
    Task<IDictionary<string, object>> GetSampleValuesForSpecifiedFields(string sampleId,
      IEnumerable<SampleField> fields = null, bool includeReadonlySamples = true);

    Task<IEnumerable<IDictionary<string, object>>> GetSampleValuesForSpecifiedFields(
      IEnumerable<string> sampleId, IEnumerable<SampleField> fields = null,
      bool includeReadonlySamples = true);

    Task<SamplePermissionsModel> GetSamplePermissionsAsync(string sampleId);

    Task<IEnumerable<SamplePermissionsModel>> GetSamplesPermissionsAsync(IEnumerable<string> sampleIds);

    Task<IEnumerable<SampleLogModel>> GetSampleStatusHistory(string sampleId);

    Task<IEnumerable<IDictionary<string, object>>> GetSampleSyncInfoAsync(IEnumerable<string> sampleIds,
      SampleSyncFilter sampleSyncFilter = null);

    Task<IEnumerable<SampleChangedModel>> GetChangedUnchangedSampleIdsAsync(ChangedUnchangedSamplesFilter filter);

    Task<IEnumerable<FieldModel>> GetSampleFields(bool includeSampNo = false);

    Task<SampleBarcodeScanModel> GetSampleFromScan(string sampleId);

    Task<IEnumerable<SampleLoginOutputModel>> GetSamplesAsync(IEnumerable<string> ids);

    /// <summary>
    /// This method and UpdateSampleNumber read and write one long value; the setter takes it as
    /// SysMgrValue.
    /// </summary>
    Task<long> GetSampleNumber();

    Task UpdateSampleNumber(long SysMgrValue);

    Task Delete(string sampNo);
  }
}
