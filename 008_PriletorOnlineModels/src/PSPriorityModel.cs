/*
 * Holds a numeric priority with its abbreviation and description, plus a long Hsec value.
 */
namespace Priletor.Online.Models
{
    public class PSPriorityModel
    {
        public int PSLPriority { get; set; }

        public string PsPriorityAbreviation { get; set; }

        public string PSPriorityDescription { get; set; }

        /// <summary>
        /// Updated Field
        /// </summary>
        public long Hsec { get; set; }
    }
}
