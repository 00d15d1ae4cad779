/*
 * Passes a department update straight to the department queries' UpdateAndClean. The connection,
 * the update date and the optional last-update date are forwarded unchanged, and this class adds
 * no logic of its own.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class DepartmentLogic : IDepartmentLogic
    {
        private readonly IDepartmentQueries departmentQueries;

        public DepartmentLogic(IDepartmentQueries departmentQueries)
        {
            this.departmentQueries = departmentQueries;
        }

        public void Update(ConnectionInfo connectionInfo, DateTime updatedDate, DateTime? lastUpdateDate = null)
        {
            departmentQueries.UpdateAndClean(connectionInfo, updatedDate, lastUpdateDate);
        }
    }
}
