/*
 * Loads analyses for a sample and fills each one with its specification limits, access rights,
 * pick lists and calculation before returning it. Search fetches one page of analyses. It then
 * gathers specifications, calculations and permissions for the whole page in one call each, and
 * matches them to each analysis by code in a loop. GetById applies the same enrichment to a single
 * analysis. Both methods change the models returned by the query layer in place and return those
 * same objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common;
using Priletor.Online.Common.Constants;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SystemManagerModels;
using Serilog;
using Priletor.Online.BusinessLogic.Extensions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class AnalysisLogic : IAnalysisLogic
    {
        public async Task<PageResponse<AnalysisModel>> Search(string sampleId, PageRequest<AnalysisFilter> pageRequest)
        {
            var analyses = await _analysisQueries.GetPageBySampleId(sampleId, pageRequest.Skip, pageRequest.Take, pageRequest.Filter, pageRequest.SortField, pageRequest.SortOrder);

            // When the query returns null or an empty page, the result is returned as it is, with
            // no further lookups.
            if (analyses != null && analyses.PageItems != null && analyses.PageItems.Any())
            {
                // Builds one key per result across every analysis on the page, so all
                // specifications come back in one query. For example, two analyses with three
                // results each give six keys.
                var resultKeys = analyses.PageItems.SelectMany(x =>
                    x.Results.Select(r => new ResultKeyModel
                    {
                        SampleId = sampleId,
                        AnalysisCode = x.Code,
                        Analyte = r.Analyte
                    })).ToArray();

                var specifications = await _resultSpecificationQueries.GetSpecificationsAsync<TotalSpecModel>(resultKeys);
                var totalSpecModels = specifications.ToArray();

                IEnumerable<CalculationModel> calculations = null;
                // Calculations are loaded unless SkipCalcOptions is explicitly true. A missing
                // filter or a null flag still loads them.
                if (pageRequest.Filter?.SkipCalcOptions == null || pageRequest.Filter?.SkipCalcOptions == false)
                    calculations = await _calculationLogic.GetCalculationsBySampleAsync(sampleId);

                // Permissions for every analysis code on the page are read in one call and matched
                // to each analysis by code in the loop below.
                var permissions = await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, analyses.PageItems.Select(x=>x.Code).ToArray());

                foreach (var analysis in analyses.PageItems)
                {
                    foreach (var res in analysis.Results)
                    {
                        // Matched on analysis code and analyte; when several specifications
                        // share them, the first one returned is used.
                        var specification = totalSpecModels.FirstOrDefault(x => x.AnalysisCode == analysis.Code && x.Analyte == res.Analyte);

                        //don't initialise specs when null
                        if (specification != null)
                        {
                            // These five fields are only overwritten when a specification matched,
                            // so a result with no match keeps whatever limits the query gave it.
                            res.UpperSpecification = specification.UpperSpecification;
                            res.UpperWarning = specification.UpperWarning;
                            res.Target = specification.Target;
                            res.LowerSpecification = specification.LowerSpecification;
                            res.LowerWarning = specification.LowerWarning;
                        }
                    }

                    // If no permission row has this analysis code, null is passed to the
                    // access-right conversion.
                    analysis.AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(permissions.FirstOrDefault(c => c.AnalysisCode == analysis.Code), true);
                    if (pageRequest.Filter?.IncludeResultEntryFields == true)
                    {
                        // The take of 1000000 is meant to fetch every pick list entry as a single
                        // page. Each analysis needs three separate queries here, so a page of N
                        // analyses makes 3N calls when the flag is set.
                        analysis.PickListResult = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, 1000000, new PickListItemFilter {PickListField = PickListField.Result}, null, SortOrder.Asc))?.PageItems?.ToArray();
                        analysis.PickListSecondary = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, 1000000, new PickListItemFilter {PickListField = PickListField.SecondaryResult}, null, SortOrder.Asc))?.PageItems?.ToArray();
                        analysis.PickListQualifier = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, 1000000, new PickListItemFilter {PickListField = PickListField.Qualifier}, null, SortOrder.Asc))?.PageItems?.ToArray();
                    }
                    // When calculations were skipped, the collection is null and Calculation stays
                    // null.
                    analysis.Calculation = calculations?.FirstOrDefault(c => c.AnalysisCode == analysis.Code);
                }
            }

            return analyses;
        }

        public async Task<AnalysisModel> GetById(string sampleId, string analysisId, bool includeResultEntryFields = false)
        {
            var analysis = await _analysisQueries.GetById(sampleId, analysisId);

            // Check if the analysis covers access rights
            var analysisPermissions = await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, new[] { analysis.Code });
            // Only the first permission row returned for this code is used.
            var permissions = analysisPermissions.FirstOrDefault();
            analysis.AccessRights = _accessRightLogic.GetAccessRightsFromPermissions(permissions, true);

            if (includeResultEntryFields)
            {
                // Here int.MaxValue serves as the take, in place of the fixed 1000000 used in
                // Search.
                analysis.PickListResult = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, int.MaxValue, new PickListItemFilter {PickListField = PickListField.Result }, null, SortOrder.Asc)).PageItems?.ToArray();
                analysis.PickListSecondary = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, int.MaxValue, new PickListItemFilter {PickListField = PickListField.SecondaryResult}, null, SortOrder.Asc)).PageItems?.ToArray();
                analysis.PickListQualifier = (await _pickListQueries.GetPageAsync(sampleId, analysis.Code, 0, int.MaxValue, new PickListItemFilter {PickListField = PickListField.Qualifier }, null, SortOrder.Asc)).PageItems?.ToArray();
                // Unlike Search, which loads calculations by default, this method attaches the
                // calculation only when result entry fields are requested. It is fetched for this
                // one analysis rather than for the whole sample.
                analysis.Calculation = await _calculationLogic.GetCalculationsBySampleAndAnalysisAsync(sampleId, analysis.Code);
            }
            return analysis;
        }
    }
}
