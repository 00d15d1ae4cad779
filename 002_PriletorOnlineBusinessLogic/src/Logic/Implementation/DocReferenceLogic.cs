/*
 * Passes document-reference lookups straight through to the doc-reference queries and adds no
 * logic of its own. One overload fetches a single reference by name, type and creation date; the
 * other fetches references for a sample number, handing an optional modified date and an images
 * flag on unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class DocReferenceLogic : IDocReferenceLogic
    {
        private readonly IDocReferenceQueries _docReferenceQueries;

        public DocReferenceLogic(IDocReferenceQueries docReferenceQueries)
        {
            _docReferenceQueries = docReferenceQueries;
        }

        public async Task<DocReferenceModel> GetDocReferenceAsync(string refName, string refType, System.DateTime createDate)
        {
            return await _docReferenceQueries.GetDocReferenceAsync(refName, refType, createDate);
        }

        public async Task<IEnumerable<DocReferenceModel>> GetDocReferenceAsync(string sampNo, System.DateTime? modified = null, bool images = false)
        {
            return await _docReferenceQueries.GetDocReferenceAsync(sampNo, modified, images);
        }
    }
}
