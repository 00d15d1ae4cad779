/*
 * Extension methods mapping a Session entity to two shapes: ToModel builds the SessionModel sent
 * over WCF, and ToLog builds a SessionLog record for an ended session; both return null for a null
 * session.
 */
using Priletor.Online.License.Data.Entities;
using Priletor.Online.License.Service.Contracts;

namespace Priletor.Online.License.Service.Converters
{
    public static class SessionConverter
    {
        public static SessionModel ToModel(this Session session)
        {
            if (session == null)
                return null;
            // Copies the fields one to one; the null-conditional chain on LicenseType gives a null
            // LicenseName rather than throwing when the relation is absent.
            return new SessionModel
            {
                Id = session.Id,
                Database = session.Database,
                IP = session.IP,
                UserAgent = session.UserAgent,
                LicenseName = session?.LicenseType?.Description,
                UserId = session.UserId,
                CreatedBy = session.CreatedBy,
                CreatedOn = session.CreatedOn,
                UpdatedBy = session.UpdatedBy,
                UpdatedOn = session.UpdatedOn,
                Hsec = session.Hsec
            };
        }

        /// <summary>
        /// Unlike ToModel, copies LicenseTypeId and Token rather than UserAgent, license name or
        /// Hsec; EndedOn is stamped with UtcNow at the moment of the call, and endedBy stays null
        /// unless a caller passes it.
        /// </summary>
        public static SessionLog ToLog(this Session session, int? endedBy = null)
        {
            if (session == null)
                return null;
            return new SessionLog
            {
                Id = session.Id,
                Database = session.Database,
                IP = session.IP,
                UserId = session.UserId,
                CreatedBy = session.CreatedBy,
                CreatedOn = session.CreatedOn,
                UpdatedBy = session.UpdatedBy,
                UpdatedOn = session.UpdatedOn,
                LicenseTypeId = session.LicenseTypeId,
                Token = session.Token,
                EndedBy = endedBy,
                EndedOn = System.DateTime.UtcNow
            };
        }
    }
}
