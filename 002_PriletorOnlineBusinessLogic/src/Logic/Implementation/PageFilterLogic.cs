/*
 * Builds a page's filter model for the current user by fetching filter fields from the page filter
 * repository and sorting them into sample, analysis, QA/QC batch and collection group groups. The
 * read and reset paths first get desktop aliases from the audit trail queries. They pass those
 * aliases, the user id and the page name to the repository, then run the same partition over the
 * fields it returns. Saving skips the aliases and the grouping. Every public method refuses to run
 * without a current user id.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class PageFilterLogic : IPageFilterLogic
    {
        /// <summary>
        /// Supplies the current user id, which each public method checks before it touches the
        /// repository.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IPageFilterRepository _pageFilterRepository;
        /// <summary>
        /// Used only for its desktop aliases, which the repository receives alongside the user id
        /// and page name.
        /// </summary>
        private readonly IAuditTrailQueries _auditTrailQueries;

        /// <summary>
        /// Field ids routed to the analysis groups. Matching uses string[] Contains, so it is
        /// ordinal and case-sensitive, unlike the Type checks, which lowercase first. These three
        /// id lists share no entries, so a field matches at most one of them.
        /// </summary>
        private readonly string[] analysisFilterFields = new string[] { "analysisStatus", "analysisDueDate", "analysisDepartment", "analysisCode", "hasReplicates", "sample_aref", "sample_rref" };
        private readonly string[] qaqcBatchFilterFields = new string[] { "batchName", "batchNumber", "batchTest", "batchDate", "batchUser", "qaSample" };
        private readonly string[] collectionGroupFilterFields = new string[] { "collectionGroupCreatedDate", "collectionGroupDescription", "collectionGroupStatus", "collectionGroupName", "collectionGroupOwner", "collectionGroupUpdatedDate"};
        /// <summary>
        /// Only GetAllFiltersAsync keeps these ids out of SampleFieldFilters; the user and reset
        /// paths leave them in that group.
        /// </summary>
        private readonly string[] collectionGroupExcludedFields = new string[] { "collectionGroupId", "collectionGroupCreatedUser", "collectionGroupLogBatch", "collectionGroupCollectedSamples", "collectionGroupNotCollectedSamples", "collectionGroupPendingSamples" };
        /// <summary>
        /// A synthetic lookup entry that no repository call returns; it is appended to the sample
        /// field group through Union.
        /// </summary>
        private readonly PageFilterFieldModel[] additionalFilters = new PageFilterFieldModel[]
        {
            new PageFilterFieldModel()
            {
                FieldId = "sampleIdSelection",
                Type = "lookup"
            }
        };

        public PageFilterLogic(IApplicationContext applicationContext, IPageFilterRepository pageFilterRepository, IAuditTrailQueries auditTrailQueries)
        {
            _applicationContext = applicationContext;
            _pageFilterRepository = pageFilterRepository;
            _auditTrailQueries = auditTrailQueries;
        }

        /// <summary>
        /// Returns every filter available for the page, not only the ones stored for the user,
        /// split into groups.
        /// </summary>
        public async Task<PageFilterModel> GetAllFiltersAsync(string pageName)
        {
            // Without a user id, a LogicValidationException is thrown and the repository is never
            // called.
            if(!_applicationContext.UserId.HasValue)
                throw new LogicValidationException("Operation is not allowed.");

            var aliases = _auditTrailQueries.GetDesktopAliases();
            var fields = await _pageFilterRepository.GetAllFiltersAsync(_applicationContext.UserId.Value, pageName, aliases);

            // Each field lands in at most one group. An id from analysisFilterFields goes to
            // AnalysisDateFilters when its lowercased Type is "date" or "due-date", and otherwise
            // to AnalysisFieldFilters. QA/QC ids go to QaQcBatchFieldFilters and collection group
            // ids to CollectionGroupFilters whatever their Type. Any other id goes to
            // SampleDateFilters only for Type "date", and otherwise to SampleFieldFilters, minus
            // collectionGroupExcludedFields. For example, analysisDueDate typed "Due-Date" becomes
            // an analysis date filter, while a non-analysis field typed "due-date" lands in
            // SampleFieldFilters, since only "date" counts on the sample side.
            var filterModel = new PageFilterModel()
            {
                SampleDateFilters = fields.Where(x => x.Type.ToLower() == "date" 
                                                && !analysisFilterFields.Contains(x.FieldId) 
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                SampleFieldFilters = fields.Where(x => x.Type.ToLower() != "date" 
                                                && !analysisFilterFields.Contains(x.FieldId) 
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)
                                                && !collectionGroupExcludedFields.Contains(x.FieldId))
                                                .Union(additionalFilters).ToArray(),
                AnalysisDateFilters = fields.Where(x => 
                                                (x.Type.ToLower() == "date" || x.Type.ToLower() == "due-date")
                                                && analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                AnalysisFieldFilters = fields.Where(x => 
                                                x.Type.ToLower() != "date" 
                                                && x.Type.ToLower() != "due-date"
                                                && analysisFilterFields.Contains(x.FieldId) 
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                QaQcBatchFieldFilters = fields.Where(x => 
                                                qaqcBatchFilterFields.Contains(x.FieldId)).ToArray(),
                CollectionGroupFilters = fields.Where(x =>
                                                collectionGroupFilterFields.Contains(x.FieldId))
            };

            return filterModel;
        }

        /// <summary>
        /// Returns only the filters stored for the current user. They are grouped as in
        /// GetAllFiltersAsync, but collectionGroupExcludedFields are not removed from the sample
        /// field group.
        /// </summary>
        public async Task<PageFilterModel> GetUserFiltersAsync(string pageName)
        {
            if (!_applicationContext.UserId.HasValue)
                throw new LogicValidationException("Operation is not allowed.");

            var aliases = _auditTrailQueries.GetDesktopAliases();
            var fields = await _pageFilterRepository.GetUserFiltersAsync(_applicationContext.UserId.Value, pageName, aliases);

            // Same partition as in GetAllFiltersAsync, except that SampleFieldFilters gets no
            // Union here; the lookup entry is added below only under a condition.
            var filterModel = new PageFilterModel()
            {
                SampleDateFilters = fields.Where(x => x.Type.ToLower() == "date"
                                                && !analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                SampleFieldFilters = fields.Where(x => x.Type.ToLower() != "date"
                                                && !analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                AnalysisDateFilters = fields.Where(x =>
                                                (x.Type.ToLower() == "date" || x.Type.ToLower() == "due-date")
                                                && analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                AnalysisFieldFilters = fields.Where(x =>
                                                x.Type.ToLower() != "date"
                                                && x.Type.ToLower() != "due-date"
                                                && analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                QaQcBatchFieldFilters = fields.Where(x =>
                                                qaqcBatchFilterFields.Contains(x.FieldId)).ToArray(),
                CollectionGroupFilters = fields.Where(x =>
                                                collectionGroupFilterFields.Contains(x.FieldId))
            };

            // The sampleIdSelection lookup is offered only when the user's sample fields include
            // sampleId. With no sampleId field, the group stays exactly as the partition produced
            // it.
            if (filterModel.SampleFieldFilters.Any(x => x.FieldId == "sampleId"))
            {
                filterModel.SampleFieldFilters = filterModel.SampleFieldFilters.Union(additionalFilters).ToArray();
            }

            return filterModel;
        }

        /// <summary>
        /// Passes the model straight to the repository; no aliases are fetched and no grouping
        /// happens on the way in.
        /// </summary>
        public async Task UpdateUserFiltersAsync(string pageName, PageFilterModel model)
        {
            if (!_applicationContext.UserId.HasValue)
                throw new LogicValidationException("Operation is not allowed.");

            await _pageFilterRepository.UpdateUserFiltersAsync(_applicationContext.UserId.Value, pageName, model);
        }

        /// <summary>
        /// Resets the user's filters for the page in the repository. It returns the resulting
        /// fields grouped as in GetUserFiltersAsync, except that the sampleIdSelection lookup is
        /// appended every time.
        /// </summary>
        public async Task<PageFilterModel> ResetUserFiltersAsync(string pageName)
        {
            if (!_applicationContext.UserId.HasValue)
                throw new LogicValidationException("Operation is not allowed.");

            var aliases = _auditTrailQueries.GetDesktopAliases();
            var fields = await _pageFilterRepository.ResetUserFiltersAsync(_applicationContext.UserId.Value, pageName, aliases);

            // Union also removes duplicates under the model's equality, so if the repository
            // returns an entry equal to the lookup, it appears only once in SampleFieldFilters.
            var filterModel = new PageFilterModel()
            {
                SampleDateFilters = fields.Where(x => x.Type.ToLower() == "date"
                                                && !analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                SampleFieldFilters = fields.Where(x => x.Type.ToLower() != "date"
                                                && !analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId))
                                                .Union(additionalFilters).ToArray(),
                AnalysisDateFilters = fields.Where(x =>
                                                (x.Type.ToLower() == "date" || x.Type.ToLower() == "due-date")
                                                && analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                AnalysisFieldFilters = fields.Where(x =>
                                                x.Type.ToLower() != "date"
                                                && x.Type.ToLower() != "due-date"
                                                && analysisFilterFields.Contains(x.FieldId)
                                                && !qaqcBatchFilterFields.Contains(x.FieldId)
                                                && !collectionGroupFilterFields.Contains(x.FieldId)).ToArray(),
                QaQcBatchFieldFilters = fields.Where(x =>
                                                qaqcBatchFilterFields.Contains(x.FieldId)).ToArray(),
                CollectionGroupFilters = fields.Where(x =>
                                                collectionGroupFilterFields.Contains(x.FieldId))
            };

            return filterModel;
        }
    }
}
