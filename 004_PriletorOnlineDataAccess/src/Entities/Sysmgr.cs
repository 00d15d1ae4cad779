namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A system manager option; the value is held in Sysmgrval, Sysmgrlval or Sysmgrbval by its type.
    /// Mapped to SYSMGR by SysmgrConfiguration.
    /// </summary>
    public class Sysmgr
    {
        public string Sysmgropt { get; set; }
        public string Sysmgrval { get; set; }
        public int? Sysmgrlval { get; set; }
        public short? Sysmgrbval { get; set; }
        public string Sysfieldtype { get; set; }
        public int? HSec { get; set; }
    }
}
