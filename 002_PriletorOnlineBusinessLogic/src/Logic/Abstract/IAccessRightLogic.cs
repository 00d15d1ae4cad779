/*
 * Contract for working out access rights on samples and analyses, and for checking bulk operations
 * before they run. The lookups return EntityAccessRightsModel values or operation-level permission
 * models. The Check methods return rejected-operation models for the requested items.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAccessRightLogic
    {
        Task<EntityAccessRightsModel> GetAnalysisPermissionsAsync(string sampleId, string analysisCode);

        Task<EntityAccessRightsModel> GetSamplePermissionsAsync(string sampleId);

        /// <summary>
        /// Batch form of GetSamplePermissionsAsync. Results come back in a dictionary keyed by
        /// string, not as a list in input order.
        /// </summary>
        Task<Dictionary<string, EntityAccessRightsModel>> GetSamplesPermissionsAsync(IEnumerable<string> sampleIds);

        /// <summary>
        /// The only synchronous member. It derives rights from a permissions object the caller has
        /// already loaded, and skipCheckRoles defaults to false.
        /// </summary>
        EntityAccessRightsModel GetAccessRightsFromPermissions(IAnalysisPermissionsModel permissions, bool checkNew, bool skipCheckRoles = false);

        Task<AnalysisOperationsPermissionsModel> GetAnalysisOperationPermissionsAsync(string sampleId, string analysisCode);

        /// <summary>
        /// Takes separate sample and analysis sequences and returns one permissions model per
        /// pairing.
        /// </summary>
        Task<IEnumerable<SamplesAnalysesPermissionsModel>> GetSamplesAnalysesAccessRights(IEnumerable<string> samples, IEnumerable<string> analyses);
        Task<Dictionary<string, EntityAccessRightsModel>> GetAnalysesPersonnelTrainingRulesAccessRightsAsync(IEnumerable<string> analysesCodes);

        Task<IEnumerable<RejectedOperationModel>> CheckSamplesOperationAvailability(IEnumerable<string> sampleIds, SampleOperations operation);

        /// <summary>
        /// Unlike the two sample checks, this takes a single bulk model and returns a bulk-specific
        /// rejection type.
        /// </summary>
        Task<IEnumerable<RejectedBulkAnalysesOperationModel>> CheckAnalysesOperationAvailability(BulkAnalysesOperationModel model);

        Task<IEnumerable<RejectedOperationModel>> CheckSetSampleStateOperationAvailability(IEnumerable<string> sampleIds, string state);
    }
}
