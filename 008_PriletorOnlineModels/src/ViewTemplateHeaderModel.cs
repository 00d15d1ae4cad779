namespace Priletor.Online.Models
{
    /// <summary>
    /// A view template as listed: its name and whether it is the built-in one.
    /// </summary>
    public class ViewTemplateHeaderModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool? IsDefault { get; set; }
    }
}
