/*
 * Serves the job monitoring view. It reads MonitoringData rows together with their job and status
 * through Entity Framework. It filters, counts, sorts and pages them in the database and returns
 * one page with the total match count. GetPageOfJobs runs the steps in that order: base query,
 * ApplyFilter, Count, ApplySort, Skip/Take. ForceStart looks up a schedule in FluentScheduler's
 * global JobManager by the same name scheme the registrars use, so both sides must build identical
 * names. GetJobStatuses exposes the StatusJob enum as title-to-value pairs for clients.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.Data.Service.Data;
using Priletor.Online.Data.Service.Data.Entities;
using Priletor.Online.Data.Service.Services.Contracts;
using Priletor.Online.Data.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Priletor.Online.Data.Service.Services
{
    public class AggregationManager : IAggregationManager
    {
        /// <summary>
        /// Job ids left out of the listing. The Contains check below on this array is part of the
        /// database query.
        /// </summary>
        private readonly int[] hiddenJobs = { (int)JobIdentifier.CleanJob, (int)JobIdentifier.DeleteOldAttachmentFilesJob };

        public IDictionary<string, int> GetJobStatuses()
        {
            // Titles become dictionary keys, so two enum values with the same title would make
            // ToDictionary throw.
            return Enum.GetValues(typeof(StatusJob)).Cast<StatusJob>().ToDictionary(sj => sj.GetTitle(), sj => (int)sj);
        }

        public PagingOut GetPageOfJobs(PagingIn request)
        {
            // A new context is created for each call and disposed when the using block ends. All
            // database work has to finish before then.
            using (var db = new MonitoringContext())
            {
                // Only top-level jobs are listed: rows whose job has a parent are skipped, as are
                // the hidden jobs. Include loads the job and status with the rows, because the
                // projection below reads them after the query has run.
                var query = db.MonitoringData
                    .Include(md => md.AggregationJob)
                    .Include(md => md.JobStatus)
                    .Where(md => !md.AggregationJob.ParentJobId.HasValue && !hiddenJobs.Contains(md.AggregationJobId));

                // Filtering comes before counting, so TotalCount reflects the filter.
                query = ApplyFilter(query, request.Filter);
                // The count is taken before sorting and paging, so it covers every matching row
                // and not just this page.
                var count = query.Count();

                // The query has to be sorted before Skip, and ApplySort always returns an ordered
                // query, even for an unknown field.
                query = ApplySort(query, request.SortField, request.SortOrder);
                // Skip and Take run in SQL; for example, Skip 20 and Take 10 return matches 21 to
                // 30. After ToList the Select runs in memory and is deferred, so it runs again
                // each time PageItems is enumerated, including the Count() below. SpecifyKind
                // marks the stored dates as UTC without shifting their values.
                var pageItems = query
                            .Skip(request.Skip)
                            .Take(request.Take)
                            .ToList()
                            .Select(md => new AggregationJobModel
                            {
                                Id = md.AggregationJobId,
                                InternalName = md.AggregationJob.InternalName,
                                UserFriendlyName = md.AggregationJob.UserFriendlyName,
                                DatabaseName = md.DatabaseName,
                                Description = md.AggregationJob.Description,
                                LastUpdate = md.LastUpdate.HasValue ? DateTime.SpecifyKind(md.LastUpdate.Value, DateTimeKind.Utc) : (DateTime?)null,
                                JobStatusId = md.JobStatusId,
                                StartJob = DateTime.SpecifyKind(md.StartJob, DateTimeKind.Utc),
                                EndJob = md.EndJob.HasValue ? DateTime.SpecifyKind(md.EndJob.Value, DateTimeKind.Utc) : (DateTime?)null,
                                ErrorMessage = md.ErrorMessage,
                                Duration = md.Duration,
                                NextStart = md.NextStart.HasValue ? DateTime.SpecifyKind(md.NextStart.Value, DateTimeKind.Utc) : (DateTime?)null,
                                RunInterval = md.RunInterval
                            });

                // Count is the number of items actually on this page. For example, with TotalCount
                // 25, Skip 20 and Take 10 it is 5, while Limit stays 10.
                return new PagingOut
                {
                    Offset = request.Skip,
                    Limit = request.Take,
                    Count = pageItems.Count(),
                    PageItems = pageItems,
                    TotalCount = count
                };
            }
        }

        public void ForceStart(int jobId, string databaseName)
        {
            // jobId is cast to JobIdentifier without a range check. The name has to match the one
            // used when the schedule was registered.
            var schedule = FluentScheduler.JobManager.GetSchedule(ScheduleHelper.GetScheduleName((JobIdentifier)jobId, databaseName));
            // If no schedule has that name, GetSchedule gives null and the call does nothing.
            // Otherwise the schedule's jobs start right away, outside their timer.
            schedule?.Execute();
        }

        private IQueryable<MonitoringData> ApplySort(IQueryable<MonitoringData> query, string sortField, SortOrder sortOrder)
        {
            // sortField is matched against the titles of AggregationJobSortFields. A null or
            // unknown title skips the switch and uses the default order. Any SortOrder other than
            // Asc sorts descending.
            if (EnumUtils.TryGetByTitle(sortField, out AggregationJobSortFields field))
            {
                switch (field)
                {
                    case AggregationJobSortFields.DatabaseName:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.DatabaseName) : query.OrderByDescending(md => md.DatabaseName);
                    case AggregationJobSortFields.UserFriendlyName:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.AggregationJob.UserFriendlyName) : query.OrderByDescending(md => md.AggregationJob.UserFriendlyName);
                    case AggregationJobSortFields.Description:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.AggregationJob.Description) : query.OrderByDescending(md => md.AggregationJob.Description);
                    // The status column sorts by the status name, not by its numeric id.
                    case AggregationJobSortFields.JobStatusId:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.JobStatus.Name) : query.OrderByDescending(md => md.JobStatus.Name);
                    case AggregationJobSortFields.LastUpdate:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.LastUpdate) : query.OrderByDescending(md => md.LastUpdate);
                    case AggregationJobSortFields.StartJob:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.StartJob) : query.OrderByDescending(md => md.StartJob);
                    case AggregationJobSortFields.EndJob:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.EndJob) : query.OrderByDescending(md => md.EndJob);
                    case AggregationJobSortFields.Duration:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.Duration) : query.OrderByDescending(md => md.Duration);
                    case AggregationJobSortFields.NextStart:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.NextStart) : query.OrderByDescending(md => md.NextStart);
                    case AggregationJobSortFields.RunInterval:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.RunInterval) : query.OrderByDescending(md => md.RunInterval);
                    case AggregationJobSortFields.ErrorMessage:
                        return sortOrder == SortOrder.Asc ? query.OrderBy(md => md.ErrorMessage) : query.OrderByDescending(md => md.ErrorMessage);
                }
            }
            // Default order, also used for enum values with no case above: ascending by
            // user-friendly name.
            return query.OrderBy(md => md.AggregationJob.UserFriendlyName);
        }

        private IQueryable<MonitoringData> ApplyFilter(IQueryable<MonitoringData> query, AggregationJobFilter filter)
        {
            // A null filter leaves the query unchanged. Each criterion that is set adds another
            // AND condition, and null or empty criteria are skipped.
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.DatabaseName))
                {
                    // Text criteria match case-insensitive substrings by lowering both sides. For
                    // example, "prod" matches "PROD_EU".
                    query = query.Where(md => md.DatabaseName.ToLower().Contains(filter.DatabaseName.ToLower()));
                }
                if (!string.IsNullOrEmpty(filter.UserFriendlyName))
                {
                    query = query.Where(md => md.AggregationJob.UserFriendlyName.ToLower().Contains(filter.UserFriendlyName.ToLower()));
                }
                if (!string.IsNullOrEmpty(filter.Description))
                {
                    query = query.Where(md => md.AggregationJob.Description.ToLower().Contains(filter.Description.ToLower()));
                }
                if (filter.JobStatusId != null)
                {
                    // Status matches on exact id.
                    query = query.Where(md => md.JobStatusId == filter.JobStatusId);
                }
                // Range bounds are inclusive and each side is optional. With a bound set, rows
                // whose column is null drop out, because a comparison with null is false. The same
                // pattern repeats for the other ranges below.
                if (filter.LastUpdate != null)
                {
                    if (filter.LastUpdate.From.HasValue)
                    {
                        query = query.Where(md => md.LastUpdate >= filter.LastUpdate.From.Value);
                    }
                    if (filter.LastUpdate.To.HasValue)
                    {
                        query = query.Where(md => md.LastUpdate <= filter.LastUpdate.To.Value);
                    }
                }
                if (filter.StartJob != null)
                {
                    if (filter.StartJob.From.HasValue)
                    {
                        query = query.Where(md => md.StartJob >= filter.StartJob.From.Value);
                    }
                    if (filter.StartJob.To.HasValue)
                    {
                        query = query.Where(md => md.StartJob <= filter.StartJob.To.Value);
                    }
                }
                if (filter.EndJob != null)
                {
                    if (filter.EndJob.From.HasValue)
                    {
                        query = query.Where(md => md.EndJob >= filter.EndJob.From.Value);
                    }
                    if (filter.EndJob.To.HasValue)
                    {
                        query = query.Where(md => md.EndJob <= filter.EndJob.To.Value);
                    }
                }
                if (filter.Duration != null)
                {
                    if (filter.Duration.From.HasValue)
                    {
                        // For example, From 5 and To 10 keep durations 5 through 10.
                        query = query.Where(md => md.Duration >= filter.Duration.From.Value);
                    }
                    if (filter.Duration.To.HasValue)
                    {
                        query = query.Where(md => md.Duration <= filter.Duration.To.Value);
                    }
                }
                if (filter.NextStart != null)
                {
                    if (filter.NextStart.From.HasValue)
                    {
                        query = query.Where(md => md.NextStart >= filter.NextStart.From.Value);
                    }
                    if (filter.NextStart.To.HasValue)
                    {
                        query = query.Where(md => md.NextStart <= filter.NextStart.To.Value);
                    }
                }
                if (filter.RunInterval != null)
                {
                    if (filter.RunInterval.From.HasValue)
                    {
                        query = query.Where(md => md.RunInterval >= filter.RunInterval.From.Value);
                    }
                    if (filter.RunInterval.To.HasValue)
                    {
                        query = query.Where(md => md.RunInterval <= filter.RunInterval.To.Value);
                    }
                }
                if (!string.IsNullOrEmpty(filter.ErrorMessage))
                {
                    // Same case-insensitive substring match as the other text criteria.
                    query = query.Where(dm => dm.ErrorMessage.ToLower().Contains(filter.ErrorMessage.ToLower()));
                }
            }
            return query;
        }
    }
}
