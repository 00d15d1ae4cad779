/*
 * Reads user field definitions as FieldModel items, either over a given ConnectionInfo or without
 * one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IUserFieldsQueries
    {
        Task<IEnumerable<FieldModel>> GetAsync(ConnectionInfo connectionInfo);
        Task<IEnumerable<FieldModel>> GetUserFieldNames();
    }
}
