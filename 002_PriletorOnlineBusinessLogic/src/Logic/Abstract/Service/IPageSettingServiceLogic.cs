/*
 * Declares two asynchronous calls on a given connection: one updates user fields without a result,
 * the other returns user fields as a sequence of FieldModel.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Service
{
    public interface IPageSettingServiceLogic
    {
        Task UpdateUserFields(ConnectionInfo connectionInfo);

        Task<IEnumerable<FieldModel>> GetUserFieldsAsync(ConnectionInfo connectionInfo);
    }
}
