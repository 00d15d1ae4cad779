/*
 * Declares the state shared by this part of the partial AnalysisQueries class: a connection
 * factory, an application context and a string constant.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public partial class AnalysisQueries : IAnalysisQueries
    {
        /// <summary>
        /// Readonly, so these can be assigned only during construction.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private const string AnalysisSpec = "SAMP_ANALYSIS";
    }
}
