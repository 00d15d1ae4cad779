using System.ComponentModel.DataAnnotations;

namespace Priletor.Online.License.Data.Entities
{
    /// <summary>
    /// A session removed for inactivity (table ExpiredSessions), kept until the data service has
    /// logged it off by its Hsec.
    /// </summary>
    public class ExpiredSession
    {
        public int Id { get; set; }

        public int SessionId { get; set; }

        public string Database { get; set; }

        public long Hsec { get; set; }

        public int DataShift { get; set; }

        public long Created { get; set; }

        [MaxLength(4000)]
        public string Message { get; set; }
    }
}
