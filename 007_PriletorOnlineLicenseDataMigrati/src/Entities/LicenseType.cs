using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.License.Data.Entities
{
    /// <summary>
    /// One licence type (table LicenseTypes); Name is the option code read from the licence file.
    /// </summary>
    public class LicenseType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        public string Name { get; set; }

        [MaxLength(4000)]
        public string Description { get; set; }

        /// <summary>
        /// The seat count as stored: encrypted text (migration EncryptLicenseCountAddUserAgent).
        /// </summary>
        [MaxLength(4000)]
        public string Count { get; set; }

        /// <summary>
        /// The seat count in clear; it reads and writes the encrypted Count.
        /// </summary>
        [NotMapped]
        public int CountValue
        {
            get { return Convert.ToInt32(EncryptUtils.DecryptPassword(Count, true)); }
            set { Count = EncryptUtils.EncryptPassword(value.ToString(), true); }
        }

        public DateTime? LastUpdated { get; set; }

        public virtual ICollection<Session> Sessions { get; set; }
    }
}
