// Stand-in for the FluentScheduler library: one schedule, a chain of jobs run on a System.Threading timer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    public class Schedule
    {
        private readonly List<Func<IJob>> jobs = new List<Func<IJob>>();
        private bool nonReentrant;
        private bool runNow;
        private TimeSpan? interval;
        private Timer timer;
        private bool stopped;
        private int runningCount;

        internal Schedule(Func<IJob> job)
        {
            jobs.Add(job);
        }

        internal string Name { get; private set; }

        /// <summary>Adds a job run after the previous ones, in the same run; a failing job ends the run.</summary>
        public Schedule AndThen(IJob job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            jobs.Add(() => job);
            return this;
        }

        /// <summary>Names the schedule, so that JobManager.GetSchedule finds it.</summary>
        public Schedule WithName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>A tick that comes while a run is still going is skipped.</summary>
        public Schedule NonReentrant()
        {
            nonReentrant = true;
            return this;
        }

        /// <summary>The first run happens as soon as the schedule is started.</summary>
        public Schedule ToRunNow()
        {
            runNow = true;
            return this;
        }

        /// <summary>Repeats every <paramref name="interval"/> units after the run started now.</summary>
        public TimeUnit AndEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }

        /// <summary>Runs every <paramref name="interval"/> units, the first run one interval after the start.</summary>
        public TimeUnit ToRunEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }

        /// <summary>Runs the schedule's jobs now on a pool thread, outside the timer.</summary>
        public void Execute()
        {
            ThreadPool.QueueUserWorkItem(_ => Run(false));
        }

        internal void SetInterval(TimeSpan value)
        {
            if (value <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(value), "The interval must be positive.");
            interval = value;
        }

        internal void Start()
        {
            lock (JobManager.Sync)
            {
                stopped = false;
                if (timer != null || (!runNow && interval == null))
                    return;
                var due = runNow ? TimeSpan.Zero : interval.Value;
                var period = interval ?? Timeout.InfiniteTimeSpan;
                timer = new Timer(_ => Run(true), null, due, period);
            }
        }

        internal void Stop()
        {
            lock (JobManager.Sync)
            {
                stopped = true;
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void Run(bool fromTimer)
        {
            lock (JobManager.Sync)
            {
                if ((fromTimer && stopped) || (nonReentrant && runningCount > 0))
                    return;
                runningCount++;
                JobManager.RunStarted();
            }

            var wasInside = JobManager.InsideJob;
            JobManager.InsideJob = true;
            string jobName = Name;
            try
            {
                foreach (var factory in jobs)
                {
                    var job = factory();
                    jobName = Name ?? job.GetType().Name;
                    job.Execute();
                }
            }
            catch (Exception ex)
            {
                JobManager.RaiseJobException(jobName, ex);
            }
            finally
            {
                JobManager.InsideJob = wasInside;
                lock (JobManager.Sync)
                {
                    runningCount--;
                    JobManager.RunEnded();
                }
            }
        }
    }
}
