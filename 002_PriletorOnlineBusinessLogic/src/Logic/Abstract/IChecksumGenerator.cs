/*
 * Contract for producing checksum strings for audit records, results and narrative results, and
 * for updating stored checksums.
 */
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IChecksumGenerator
    {
        string GenerateChecksum(AuditTrailRawModel model);

        Task<string> GenerateChecksumAsync(ResultUpdateOrInsertModel model);

        /// <summary>
        /// Takes the previous checksum data explicitly, unlike the async overload.
        /// </summary>
        string GenerateChecksum(ResultUpdateOrInsertModel model, ResultChecksumModel oldData);

        string GenerateChecksum(NarrativeResultModel model);

        string GenerateChecksum(ResultChecksumModel model);

        Task UpdateChecksums(IEnumerable<ResultKeyModel> results);
    }
}
