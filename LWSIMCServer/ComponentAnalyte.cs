/*
 * Wraps a model component analyte and builds one ComponentResult wrapper per model result, handing
 * each the analysis code and analyte name, which the database save uses to find that result's row.
 */
using System.Collections.Generic;
using System.Linq;

namespace LWSIMCServer
{
    /// <summary>
    /// The engines' view of a component analyte of an assigned analysis, with its results.
    /// </summary>
    public class ComponentAnalyte
    {
        public ComponentAnalyte(Priletor.Online.SIMC.Models.ComponentAnalyte theAnalyte, string analysisCode)
        {
            TheAnalyte = theAnalyte;
            Results = new List<ComponentResult>();
            // A model with no results leaves Results empty rather than null.
            if (theAnalyte.Results != null)
            {
                Results.AddRange(theAnalyte.Results.Select(result => new ComponentResult(result, analysisCode, theAnalyte.AnalyteName)));
            }
        }

        internal Priletor.Online.SIMC.Models.ComponentAnalyte TheAnalyte { get; private set; }

        public string AnalyteName
        {
            get { return TheAnalyte.AnalyteName; }
        }

        public List<ComponentResult> Results { get; private set; }
    }
}
