// Stand-in for the FluentScheduler library: a set of schedules, started by JobManager.Initialize.
using System;
using System.Collections.Generic;

namespace FluentScheduler
{
    public class Registry
    {
        internal readonly List<Schedule> Schedules = new List<Schedule>();

        /// <summary>Schedules one job instance; every run calls Execute on that same instance.</summary>
        public Schedule Schedule(IJob job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            return Add(new Schedule(() => job));
        }

        /// <summary>Schedules a job built anew by the factory for every run.</summary>
        public Schedule Schedule(Func<IJob> job)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            return Add(new Schedule(job));
        }

        private Schedule Add(Schedule schedule)
        {
            Schedules.Add(schedule);
            return schedule;
        }
    }
}
