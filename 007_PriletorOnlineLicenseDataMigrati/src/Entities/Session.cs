/*
 * Entity Framework entity for one row of open sessions: the user, the client address and user
 * agent, the target database, the licence type and who created or last updated the row.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Priletor.Online.License.Data.Entities
{
    /// <summary>
    /// One open session (table Sessions), holding a seat of its licence type.
    /// </summary>
    public class Session
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public Guid? Token { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// The attribute caps the column at 4000 characters, and Entity Framework validation on
        /// save rejects a longer user agent.
        /// </summary>
        [MaxLength(4000)]
        public string UserAgent { get; set; }

        public string Database { get; set; }

        public int LicenseTypeId { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can load the related licence type lazily; LicenseTypeId is
        /// its foreign key.
        /// </summary>
        public virtual LicenseType LicenseType { get; set; }

        public DateTime? CreatedOn { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public int? UpdatedBy { get; set; }

        public long? Hsec { get; set; }
    }
}
