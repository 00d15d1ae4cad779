/*
 * Reads and toggles user privileges through the privilege queries, either for a given user id or
 * for the user held in the application context. Both switch methods first check that the privilege
 * name exists and throw ArgumentException otherwise, so no switch is attempted for an unknown
 * name.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
  public class PrivilegeLogic: IPrivilegeLogic
  {
    private readonly IApplicationContext _applicationContext;
    private readonly IPrivilegeQueries _privilegeQueries;

    public PrivilegeLogic(IApplicationContext applicationContext, IPrivilegeQueries privilegeQueries)
    {
      _applicationContext = applicationContext;
      _privilegeQueries = privilegeQueries;
    }

    public async Task<IEnumerable<PrivilegeModel>> GetPrivilegesForCurrentUser()
    {
      // Without a current user id, -1 is passed as the user id for the lookup.
      return await _privilegeQueries.GetPrivileges(_applicationContext.UserId != null ? _applicationContext.UserId.Value : -1);
    }

    public async Task<IEnumerable<PrivilegeModel>> GetPrivilegesForUser(int userId)
    {
      return await _privilegeQueries.GetPrivileges(userId);
    }

    public async Task SwitchPrivilegeForCurrentUser(string privilegeName)
    {
      // Here UserId.Value throws InvalidOperationException when the context has no user id, since
      // this path has no -1 fallback.
      if (await _privilegeQueries.IsPrivilegeExists(privilegeName))
        await _privilegeQueries.SwitchPrivilege(privilegeName, _applicationContext.UserId.Value);
      else
        throw new ArgumentException($"There is no '{privilegeName}' privilege. Please, make sure that you have provided correct privilege name.");
    }

    /// <summary>
    /// Same existence check as for the current user, but the switch applies to the given user id.
    /// </summary>
    public async Task SwitchPrivilegeForUser(string privilegeName, int userId)
    {
      if (await _privilegeQueries.IsPrivilegeExists(privilegeName))
        await _privilegeQueries.SwitchPrivilege(privilegeName, userId);
      else
        throw new ArgumentException($"There is no '{privilegeName}' privilege. Please, make sure that you have provided correct privilege name.");
    }

  }
}
