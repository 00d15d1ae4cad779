/*
 * Declares two asynchronous document-reference lookups: one by reference name, type and creation
 * date, and one listing the references for a sample.
 */
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IDocReferenceLogic
    {
        Task<DocReferenceModel> GetDocReferenceAsync(string refName, string refType, DateTime createDate);

        Task<IEnumerable<DocReferenceModel>> GetDocReferenceAsync(string sampNo, DateTime? modified = null, bool images = false);
    }
}
