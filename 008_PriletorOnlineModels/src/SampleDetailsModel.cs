/*
 * Specializes the generic total model for sample details and reports errors per sample instead of
 * through Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models
{
    public class SampleDetailsModel : TotalModel<SampleDetailsSampleModel, SampleDetailsAnalysisModel,
        SampleDetailsResultModel, SampleDetailsSpecModel>
    {
        /// <summary>
        /// Reading Errors always throws NotSupportedException, so use SampleDetailsErrors instead.
        /// </summary>
        public override IEnumerable<EntityValidationModel> Errors => throw new NotSupportedException();

        /// <summary>
        /// Flattens the Errors of each sample into one sequence, rebuilt on every enumeration.
        /// </summary>
        public IEnumerable<Tuple<string, string>> SampleDetailsErrors => Samples.SelectMany(s => s.Errors);
    }
}
