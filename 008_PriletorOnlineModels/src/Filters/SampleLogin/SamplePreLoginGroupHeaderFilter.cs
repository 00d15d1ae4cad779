/*
 * Criteria for sample pre-login group headers by name, description, category and modifying user,
 * with nullable bounds for the modification date.
 */
using System;

namespace Priletor.Online.Models.Filters.SampleLogin
{
    public class SamplePreLoginGroupHeaderFilter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? ModDateFrom { get; set; }

        public DateTime? ModDateTo { get; set; }

        public string Category { get; set; }

        public string ModUser { get; set; }
    }
}
