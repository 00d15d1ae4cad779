/*
 * Entity Framework entity for a finished session, keeping the Session fields except the user
 * agent, Hsec and the licence type navigation, and adding who ended it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.License.Data.Entities
{
    /// <summary>
    /// An ended session (table SessionLogs); Id is the id the session had.
    /// </summary>
    public class SessionLog
    {
        /// <summary>
        /// Key generation is switched off, so the caller must set Id before inserting; two rows
        /// left at 0 would clash on the key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        public int UserId { get; set; }

        public Guid? Token { get; set; }

        public string IP { get; set; }

        public string Database { get; set; }

        public int LicenseTypeId { get; set; }

        public DateTime? CreatedOn { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public int? UpdatedBy { get; set; }

        /// <summary>
        /// Unlike the nullable CreatedOn and UpdatedOn, this is a plain DateTime, so each log row
        /// has to be given an end time.
        /// </summary>
        public DateTime EndedOn { get; set; }

        public int? EndedBy { get; set; }
    }
}
