/*
 * Holds three sequences of column names: sample columns, boolean sample columns and user field
 * columns.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.BartenderModels
{
    public class BartenderRequestModel
    {
        public IEnumerable<string> SampleColumns { get; set; }
        public IEnumerable<string> SampleBooleanColumns { get; set; }
        public IEnumerable<string> UserFieldColumns { get; set; }
    }
}
