/*
 * Declares a save contract generic over five nested model levels; each type parameter is
 * constrained to a Total base model that takes the levels below it as its own type arguments.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Base interface for generic Total Save operations.
    /// </summary>
    public interface ITotalSaveLogic<TMod, TSmp, TAnl, TRes, TSpec>
        where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        bool SkipCheckRoles { get; }

        /// <summary>
        /// performStateTransition defaults to true, so callers who omit it request the transition.
        /// </summary>
        Task<TMod> SaveAsync(TMod model, bool performStateTransition = true);
    }
}
