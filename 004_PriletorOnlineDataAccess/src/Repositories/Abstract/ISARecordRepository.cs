using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    /// <summary>
    /// The SA record values.
    /// </summary>
    public interface ISARecordRepository : IBaseRepository<SARecordModel>
    {
    }
}
