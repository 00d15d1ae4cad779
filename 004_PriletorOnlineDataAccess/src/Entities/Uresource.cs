using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A user resource row; Urtype OGRPMEMB with a group name in Urvalue makes the user a group member.
    /// Mapped to URESOURCE by UresourceConfiguration.
    /// </summary>
    public class Uresource
    {
        public int Unumber { get; set; }
        public string Urtype { get; set; }
        public string Urvalue { get; set; }
        public DateTime? Umoddate { get; set; }
        public int HSec { get; set; }
        public string Urdata { get; set; }
    }
}
