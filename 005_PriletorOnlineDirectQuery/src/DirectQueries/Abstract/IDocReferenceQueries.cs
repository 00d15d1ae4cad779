using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;
using System;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Query contract for document references. It has two overloads: one looks up a single
    /// reference by name, type and creation date, the other lists references for a sample.
    /// </summary>
    public interface IDocReferenceQueries
    {
        /// <summary>
        /// Get file link.
        /// </summary>
        /// <param name="refName">Reference name.</param>
        /// <param name="refType">Reference type.</param>
        /// <param name="createDate">Creation date.</param>
        /// <returns>The file link model.</returns>
        Task<DocReferenceModel> GetDocReferenceAsync(string refName, string refType, DateTime createDate);

        /// <summary>
        /// Gets list of doc references
        /// </summary>
        /// <param name="sampNo">Main sample number</param>
        /// <param name="modified">Last modification date</param>
        /// <param name="images">Include images or not</param>
        /// <returns>Task with DocReference list</returns>
        Task<IEnumerable<DocReferenceModel>> GetDocReferenceAsync(string sampNo, DateTime? modified = null, bool images = false);
    }
}
