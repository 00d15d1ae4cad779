/*
 * Closes the generic TotalModel tree for sample editing. The model reads its errors through from
 * its samples, and each sample adds an OriginModified timestamp beside its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models
{
    public class EditModel : TotalModel<EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel>
    {
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);
    }

    public class EditSampleModel : TotalSampleModel<EditAnalysisModel, EditResultModel, EditSpecModel>
    {
        public DateTime? OriginModified { get; set; }
    }

    public class EditAnalysisModel : TotalAnalysisModel<EditResultModel, EditSpecModel> { }

    public class EditResultModel : TotalResultModel<EditSpecModel> { }

    public class EditSpecModel : TotalSpecModel { }


}
