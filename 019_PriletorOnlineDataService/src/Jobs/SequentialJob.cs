/*
 * Base for jobs that run as steps of a chain sharing one parent monitoring row. The first step
 * marks the parent started, and the last step or any failing step marks it ended. Every step
 * records the parent's start as its success time and receives that start, shifted to the database
 * time zone, as its updateDate. A parent row must already exist when a step ends or executes, and
 * the first step's RegisterStartJob creates it.
 */
using FluentScheduler;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.Data;
using Priletor.Online.Data.Service.Utils;
using System;

namespace Priletor.Online.Data.Service.Jobs
{
    public abstract class SequentialJob : MonitoredJob
    {
        private readonly DatabaseInfo _databaseInfo;
        private readonly JobIdentifier _parentJobId;
        private readonly int _runInterval;
        private readonly bool _isFirstJob;
        private readonly bool _isLastJob;

        protected SequentialJob(DatabaseInfo databaseInfo, JobIdentifier parentJobId, int runInterval, bool isFirstJob = false, bool isLastJob = false) : base(databaseInfo)
        {
            _databaseInfo = databaseInfo;
            _isFirstJob = isFirstJob;
            _isLastJob = isLastJob;
            _parentJobId = parentJobId;
            _runInterval = runInterval;
        }

        protected override void RegisterStartJob(int jobId, int interval, DateTime startDate)
        {
            // The interval from the constructor replaces the one MonitoredJob passes in.
            base.RegisterStartJob(jobId, _runInterval, startDate);

            if (_isFirstJob)
            {
                base.RegisterStartJob((int) _parentJobId, _runInterval, startDate);
            }
        }

        protected override void RegisterEndJob(int jobId, int interval, DateTime successUpdateDate, DateTime endDate, Exception exception = null)
        {
            // successUpdateDate is ignored, so each step's LastUpdate becomes the parent's start
            // and all steps of one chain agree on it.
            base.RegisterEndJob(jobId, _runInterval, GetParentStartDate(), endDate, exception);

            // A failing step also closes the parent as failed, so the chain is not left marked as
            // started.
            if (_isLastJob || exception != null)
            {
                base.RegisterEndJob((int)_parentJobId, _runInterval, GetParentStartDate(), endDate, exception);
            }
        }

        /// <summary>
        /// Throws if the parent row does not exist yet, because Find then returns null.
        /// </summary>
        private DateTime GetParentStartDate()
        {
            using (var monitoring = new MonitoringContext())
            {
                return monitoring.MonitoringData.Find((int) _parentJobId, _databaseInfo.DatabaseName).StartJob;
            }
        }

        protected abstract void ExecutePart(DateTime updateDate, DateTime? lastUpdateDate = null);

        protected sealed override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var connectionInfo = new ConnectionInfo(_databaseInfo);
            var parentStart = GetParentStartDate();
            // The parent's start replaces this step's own start, so every step of one chain works
            // against the same reference time.
            ExecutePart(DateTime.SpecifyKind(parentStart.AddMinutes(connectionInfo.TimeZoneInMinutes), DateTimeKind.Unspecified), lastUpdateDate);
        }
    }
}
