/*
 * Declares the special field data access: async reads, deletes and batch upserts of special fields
 * and field groups. Its Apply methods take a caller's QBulk and Dapper DynamicParameters and
 * return void, so whatever they produce lands in those two caller-owned objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ISpecialFieldsQueries
    {
        Task Update(string sampleId, string objType, IDictionary<string, object> specialFields);

        /// <summary>
        /// Takes a sample id, an analysis code and a spec info block name.
        /// ApplyAddAnalysisWithValuesScript at the end of the interface takes the same arguments.
        /// </summary>
        void ApplyAddAnalysisDefaultScript(QBulk qBulk, DynamicParameters dynamicParameters, string sampleId, string analysisCode, string specInfoBlockName);

        /// <summary>
        /// There are two overloads. One takes an object id and type with fields as string-to-string
        /// pairs; the other takes only the changed SpecFieldModel items.
        /// </summary>
        void ApplyUpdateScript(QBulk qBulk, DynamicParameters dynamicParameters,
            string objId, string objType, IDictionary<string, string> specialFields);

        void ApplyUpdateScript(QBulk qBulk, DynamicParameters dynamicParameters,
            IEnumerable<SpecFieldModel> changedSpecInfoFields);

        void ApplyInsertScript(QBulk qBulk, DynamicParameters dynamicParameters,
            string objId, string objType, IEnumerable<SpecFieldModel> specialFields);

        /// <summary>
        /// objType defaults to SAMPLE and siFldFilter defaults to null, so a call with only an id
        /// reads that object's fields as a SAMPLE.
        /// </summary>
        Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(string objId,
            string objType = "SAMPLE", string siFldFilter = null);

        Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(string objType);

        Task<int> DeleteSpecFieldsAsync(IEnumerable<string> fldNames, string objType, string objId);

        /// <summary>
        /// Takes an id and a type with the SpecFieldModel items to add or update as one batch.
        /// </summary>
        Task AddOrUpdateBatchSpecFieldsAsync(string id, string type, IEnumerable<SpecFieldModel> models);

        Task<IEnumerable<SpecFieldGroupModel>> GetSfGroups(IEnumerable<string> excludedNames);

        Task<IEnumerable<SpecFieldDbModel>> GetDefinedSpecFields(IEnumerable<string> specFieldGroupNames);

        Task AddSpecialBlockPromptsAsync(IEnumerable<SpecFieldGroupModel> models, string grpId);

        Task RemoveLogBatchSpecialBlockAsync(IEnumerable<string> specialBlocksDeleted, string grpId);

        Task<IEnumerable<SpecFieldGroupModel>> GetLogBatchSpecFieldGroups(string grpId);

        Task ChangeSpecialBlockPromptsAsync(IEnumerable<SpecFieldGroupModel> specFieldBlockChanged, string updateModelGroupId);

        Task<IEnumerable<SpecFieldDefModel>> GetFullDefinedSpecFields(IEnumerable<string> specFieldGroupNames);

        void ApplyAddAnalysisWithValuesScript(QBulk qBulk, DynamicParameters dynamicParameters, string sampleId, string analysisCode, string specInfoBlockName);
    }
}
