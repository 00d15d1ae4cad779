/*
 * Read-only view of the current user and environment. UserId is nullable, so callers must handle a
 * missing user.
 */
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.Common.Utils
{
    public interface IApplicationContext
    {
        int? UserId { get; }
        string UserName { get; }        
        ConnectionInfo ConnectionInfo { get; }
        long Hsec { get; }
        bool IsMobile { get; }
        string AppDataPath { get; }        
    }
    
}
