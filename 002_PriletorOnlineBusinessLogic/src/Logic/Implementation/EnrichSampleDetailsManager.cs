/*
 * Enriches a sample-details update on top of the generic total-sample enrichment, then adds
 * sample-detail data for the first sample in the model. After the base pass it marks each analysis
 * as having an acceptable method reference, using the current user's privileges and the
 * METHOD_REFERENCE picklist. It also gives new analyses empty date fields. For the first sample
 * only, it filters out mail lists that are already stored, loads its QA/QC batches, and collects
 * descriptions of changed and removed attachments. Last, it loads analyte specifications for all
 * samples and re-keys the first sample's user fields from field names to column names.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichSampleDetailsManager : EnrichTotalSampleManager<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>, IEnrichSampleDetailsManager
    {
        private readonly IFileLogic _fileLogic;
        private readonly IMailLogic _mailLogic;
        private readonly IQaqcBatchQueries _qaqcBatchQueries;
        /// <summary>
        /// Holds the same access-right instance that is also passed to the base constructor.
        /// </summary>
        private readonly IAccessRightLogic _accessLogic;
        private readonly IAnalyteLogic _analyteLogic;

        public EnrichSampleDetailsManager(IApplicationContext applicationContext,
            ICollectionGroupQueries collectionGroupQueries,
            IAccessRightLogic accessRightLogic,
            ISystemManagerQueries systemManagerQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries,
            IPickListQueries pickListQueries,
            IFileLogic fileLogic,
            IMailLogic mailLogic,
            IQaqcBatchQueries qaqcBatchQueries,
            IResultQueries resultQueries,
            IPrivilegeLogic privilegeLogic,
            IAnalystLogic analystLogic,
            IInstrumentLogic instrumentLogic,
            IAnalyteLogic analyteLogic,
            IPricingQueries pricingQueries,
            IAnalyteQueries analyteQueries,
            IAnalysesListQueries analysesListQueries,
            IStartEndDateCorrector<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> startEndDateCorrector) : base(applicationContext,
                collectionGroupQueries,
                accessRightLogic,
                systemManagerQueries,
                resultSpecificationQueries,
                sampleQueries,
                analysisQueries,
                pickListQueries,
                resultQueries,
                analystLogic,
                instrumentLogic,
                privilegeLogic,
                pricingQueries,
                analyteQueries,
                analysesListQueries, startEndDateCorrector)
        {
            _fileLogic = fileLogic;
            _mailLogic = mailLogic;
            _qaqcBatchQueries = qaqcBatchQueries;
            _accessLogic = accessRightLogic;
            _analyteLogic = analyteLogic;
        }

        /// <summary>
        /// The skipCheckRoles argument is not used: the base is always called with false, so role
        /// checks always run. Nothing at all happens when Samples is null or empty.
        /// </summary>
        public override async Task EnrichTotalSampleModels(SampleDetailsModel model, bool skipCheckRoles = false)
        {
            var sample = model.Samples?.FirstOrDefault();

            if (sample is not null)
            {
                await base.EnrichTotalSampleModels(model, false);

                // Privileges and the picklist are fetched once and then reused for every analysis
                // in every sample.
                var privileges = await _privilegeLogic.GetPrivilegesForCurrentUser();

                var methodReferences = await _pickListQueries.GetSpecifiedPickListAsync("METHOD_REFERENCE");

                foreach (var s in model.Samples)
                {
                    foreach (var a in s.Analyses)
                    {
                        // A user holding METHODREFEDIT with Value true has every analysis marked
                        // correct without looking at its method.
                        if(privileges.Any(x => x.Value && x.Name == Privilege.METHODREFEDIT.ToString()))
                        {
                            a.IsMethodRefCorrect = true;
                        }
                        else
                        {
                            if (a.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.ResultMethod].WebName))
                            {
                                var methodRef = (string)a.AnalysisFields[AnalysisMapping.Map[AnalysisField.ResultMethod].WebName];
                                // A missing or empty method counts as correct, and any other value
                                // must appear in the picklist. For example, "M1" is correct only
                                // if the picklist contains "M1".
                                a.IsMethodRefCorrect = string.IsNullOrEmpty(methodRef) || methodReferences.Contains(methodRef);
                            }
                            else
                            {
                                a.IsMethodRefCorrect = true;
                            }
                        }

                        // For analyses with no Origin, this ensures the start, end and due date
                        // keys exist. Missing keys are added with null values, and existing values
                        // are left as they are.
                        if (a.Origin is null)
                        {
                            foreach(var field in new List<string> { 
                                AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias, 
                                AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias, 
                                AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias })
                            {
                                if (!a.AnalysisFields.ContainsKey(field))
                                {
                                    a.AnalysisFields[field] = null;
                                }
                            }
                        }
                    }
                }

                if (sample.MailListsDiff?.Added?.Any() == true)
                {
                    var mailExisted = await _mailLogic.GetAsync(sample.SampleId, "SAMPLE");

                    // Drops added mail lists that already exist for the sample with the same
                    // reference, object number and object id. The Where is deferred, so the filter
                    // runs only when Added is enumerated.
                    sample.MailListsDiff.Added = sample.MailListsDiff.Added.Where(ml => !mailExisted.Any(me => me.MlReference == ml.MlReference && me.ObjNumb == ml.ObjNumb && me.ObjectId == ml.ObjectId));
                }

                sample.OriginQaqcBatches = await _qaqcBatchQueries.GetSampleBatches(sample.SampleId);

                var attachments = new List<FileInfoModel>();
                
                // The code reads AttachmentsDiff without a null check, so it must be set here.
                // Changed items are looked up by their own object id, type and number.
                if(sample.AttachmentsDiff.Changed is not null)
                {
                    foreach (var item in sample.AttachmentsDiff.Changed)
                    {
                        var added = await _fileLogic.GetFileDescriptionAsync(item.ObjId, item.ObjType, item.ObjNumb);

                        if (added is not null)
                        {
                            attachments.Add(added);
                        }
                    }
                }

                if(sample.AttachmentsDiff.Removed is not null)
                {
                    foreach (var item in sample.AttachmentsDiff.Removed)
                    {
                        // Removed items are looked up under the sample's own id and the "SAMPLE"
                        // type, using only the item's object number.
                        var removed = await _fileLogic.GetFileDescriptionAsync(sample.SampleId, "SAMPLE", item.ObjNumb);

                        if (removed is not null)
                        {
                            attachments.Add(removed);
                        }
                    }
                }
                
                // Replaced even when the list is empty. Changed and removed descriptions share
                // this one list, and lookups that return null are skipped.
                sample.OriginAttachments = attachments;
                

                // Runs for every sample in the model, not only the first.
                await _analyteLogic.LoadAnalyteSpecifications(model.Samples);

                // This is an inner join, so user-field keys with no matching description are
                // dropped. For example, {"A": 5} with a description whose FieldName is "A" and
                // ColumnName is "COL_A" becomes {"COL_A": 5}. If two descriptions give the same
                // column name, ToDictionary throws.
                var userFields = sample.UserFields.Join(sample.UserFieldDescriptions, uf => uf.Key, ufd => ufd.FieldName, (uf, ufd) => new { ColumnName = ufd.ColumnName, Value = uf.Value })
                    .ToDictionary(x => x.ColumnName, x => x.Value);

                sample.UserFields = userFields;
            }
        }
    }
}
