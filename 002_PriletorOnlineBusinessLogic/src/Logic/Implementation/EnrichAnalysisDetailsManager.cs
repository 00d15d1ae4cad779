/*
 * Extends the shared total-sample enrichment for the analysis-details model types by attaching
 * file descriptions for an analysis's changed and removed attachments. The constructor passes
 * every dependency except the file logic on to the base class. EnrichTotalAnalysisModel first runs
 * the base enrichment, then looks each listed attachment up through the file logic and stores what
 * it finds as OriginAttachments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class EnrichAnalysisDetailsManager : EnrichTotalSampleManager<AnalysisDetailsModel, AnalysisDetailsSampleModel, AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>, IEnrichAnalysisDetailsManager
    {
        /// <summary>
        /// Used only for the attachment lookups in EnrichTotalAnalysisModel.
        /// </summary>
        private readonly IFileLogic _fileLogic;

        public EnrichAnalysisDetailsManager(IApplicationContext applicationContext, ICollectionGroupQueries collectionGroupQueries, IAccessRightLogic accessRightLogic, ISystemManagerQueries systemManagerQueries, IResultSpecificationQueries resultSpecificationQueries, ISampleQueries sampleQueries, IAnalysisQueries analysisQueries, IPickListQueries pickListQueries, IFileLogic fileLogic, IResultQueries resultQueries, IAnalystLogic analystLogic, IInstrumentLogic instrumentLogic, IPrivilegeLogic privilegeLogic, IPricingQueries pricingQueries, IAnalyteQueries analyteQueries, IAnalysesListQueries analysesListQueries, IStartEndDateCorrector<AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel> startEndDateCorrector) 
            : base(applicationContext, collectionGroupQueries, accessRightLogic, systemManagerQueries, resultSpecificationQueries, sampleQueries, analysisQueries, pickListQueries, resultQueries, analystLogic, instrumentLogic, privilegeLogic, pricingQueries, analyteQueries, analysesListQueries, startEndDateCorrector)
        {
            _fileLogic = fileLogic;
        }

        protected override async Task EnrichTotalAnalysisModel(AnalysisDetailsSampleModel sample, AnalysisDetailsAnalysisModel analysis, AnalysisSyncModel originAnalysis, bool checkAnalysisMethodReferencePicklistEntrance = true)
        {
            // Base enrichment runs first, so whatever it sets on the analysis is in place before
            // attachments are collected.
            await base.EnrichTotalAnalysisModel(sample, analysis, originAnalysis, checkAnalysisMethodReferencePicklistEntrance);

            // Starts empty and is always assigned at the end, so an analysis with no diff gets an
            // empty list rather than keeping an earlier value.
            List<FileInfoModel> originAttachments = new List<FileInfoModel>();
            if (analysis.AttachmentsDiff?.Changed != null)
            {
                foreach (var f in analysis.AttachmentsDiff.Changed)
                {
                    // Files are keyed by the sample id and analysis code joined with "_|_", under
                    // the SAMP_ANALYSIS type, plus the entry's object number; lookups are awaited
                    // one by one and entries with no description are skipped.
                    var fi = await _fileLogic.GetFileDescriptionAsync(sample.SampleId + "_|_" + analysis.AnalysisCode, "SAMP_ANALYSIS", f.ObjNumb);
                    if (fi != null)
                    {
                        originAttachments.Add(fi);
                    }
                }
            }
            if (analysis.AttachmentsDiff?.Removed != null)
            {
                foreach (var f in analysis.AttachmentsDiff.Removed)
                {
                    // Removed entries use the same key and are appended after the changed ones.
                    var fi = await _fileLogic.GetFileDescriptionAsync(sample.SampleId + "_|_" + analysis.AnalysisCode, "SAMP_ANALYSIS", f.ObjNumb);
                    if (fi != null)
                    {
                        originAttachments.Add(fi);
                    }
                }
            }
            analysis.OriginAttachments = originAttachments;
        }
    }
}
