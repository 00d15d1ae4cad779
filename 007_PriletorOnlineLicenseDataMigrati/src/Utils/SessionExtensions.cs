using Priletor.Online.License.Data.Entities;

namespace Priletor.Online.License.Data.Utils
{
    public static class SessionExtensions
    {
        /// <summary>
        /// One line naming the session for the service log.
        /// </summary>
        public static string ToLogString(this Session session)
        {
            return $"[Id={session.Id}, UserId={session.UserId}, Token={session.Token}, IP={session.IP}, Database={session.Database}, LicenseTypeId={session.LicenseTypeId}, UpdatedOn={session.UpdatedOn:u}, Hsec={session.Hsec}]";
        }
    }
}
