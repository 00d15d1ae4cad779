// Stand-in for the FluentScheduler library: the static manager that starts, finds and stops schedules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FluentScheduler
{
    public static class JobManager
    {
        internal static readonly object Sync = new object();
        private static readonly List<Schedule> schedules = new List<Schedule>();
        private static int running;

        [ThreadStatic]
        internal static bool InsideJob;

        /// <summary>Raised on a pool thread when a job of a run throws.</summary>
        public static event Action<JobExceptionInfo> JobException;

        /// <summary>Starts every schedule of the registry, next to those already started.</summary>
        public static void Initialize(Registry registry)
        {
            if (registry == null) throw new ArgumentNullException(nameof(registry));
            foreach (var schedule in registry.Schedules)
                Start(schedule);
        }

        /// <summary>Schedules one job instance, set up by <paramref name="schedule"/>, and starts it.</summary>
        public static void AddJob(IJob job, Action<Schedule> schedule)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (schedule == null) throw new ArgumentNullException(nameof(schedule));
            var created = new Schedule(() => job);
            schedule(created);
            Start(created);
        }

        /// <summary>The started schedule of that name, or null.</summary>
        public static Schedule GetSchedule(string name)
        {
            lock (Sync)
                return schedules.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>Stops and forgets every schedule; runs already going are left to finish.</summary>
        public static void RemoveAllJobs()
        {
            lock (Sync)
            {
                foreach (var schedule in schedules)
                    schedule.Stop();
                schedules.Clear();
            }
        }

        /// <summary>Stops and forgets every schedule, then waits until the runs still going have ended.</summary>
        public static void StopAndBlock()
        {
            RemoveAllJobs();
            // A job that calls this waits for the others only, not for its own run.
            var own = InsideJob ? 1 : 0;
            lock (Sync)
            {
                while (running > own)
                    Monitor.Wait(Sync);
            }
        }

        private static void Start(Schedule schedule)
        {
            lock (Sync)
            {
                schedules.Add(schedule);
                schedule.Start();
            }
        }

        internal static void RunStarted()
        {
            running++;
        }

        internal static void RunEnded()
        {
            running--;
            Monitor.PulseAll(Sync);
        }

        internal static void RaiseJobException(string name, Exception exception)
        {
            var handler = JobException;
            if (handler == null)
                return;
            try
            {
                handler(new JobExceptionInfo(name, exception));
            }
            catch
            {
                // A failing handler must not bring down the timer thread.
            }
        }
    }
}
