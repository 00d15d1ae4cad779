/*
 * Contract for building label data for sample ids from explicit connection information.
 */
using Priletor.Online.Common.DBConnection;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IBartenderLogic
    {
        /// <summary>
        /// Returns one string; the groupBy integer is passed straight in.
        /// </summary>
        string GetBartenderData(ConnectionInfo connectionInfo, string[] samples, int groupBy);
        IEnumerable<IDictionary<string, object>> GetStandardLabelsData(ConnectionInfo connectionInfo, string[] samples);
    }
}
