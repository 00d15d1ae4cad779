using Dapper;
using Priletor.Online.Models.BartenderModels;
using Priletor.Online.Models.Enums;
using System.Collections.Generic;
using System.Data;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Provides methods for retrieving data for Bartender label printing
    /// </summary>
    public interface IBartenderQueries
    {
        /// <summary>
        /// Lists the user field columns available to label data queries, using the caller's
        /// connection.
        /// </summary>
        IEnumerable<string> GetUserFieldsColumns(IDbConnection connection);

        /// <summary>
        ///  Load user fields data for grouping
        /// </summary>
        /// <param name="connection">A connection to load data with</param>
        /// <param name="isOralce">Value indicating if DB is oracle</param>
        /// <param name="samples">The selected samples</param>
        /// <param name="bartenderColumns">The user supplied bartender columns to return</param>
        /// <returns>Collection of dictionaries of the specified bartender columns and their corresponding values</returns>
        IEnumerable<IDictionary<string, object>> GetData(IDbConnection connection, bool isOralce, IEnumerable<string> samples, BartenderRequestModel bartenderColumns);

        /// <summary>
        /// The isOralce flag tells the implementation which database dialect to generate for.
        /// Results are grouped according to groupBy.
        /// </summary>
        IEnumerable<BartenderAnalysisModel> GetAnalysesData(IDbConnection connection, bool isOralce, IEnumerable<string> samples, BartenderGrouping groupBy);
        
        /// <summary>
        /// Returns one dictionary per sample, holding only the requested user fields.
        /// </summary>
        IEnumerable<IDictionary<string, object>> GetSamplesData(IDbConnection connection, bool isOralce, IEnumerable<string> samples, IEnumerable<string> userFields);
    }
}
