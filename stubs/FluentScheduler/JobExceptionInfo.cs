// Stand-in for the FluentScheduler library: what JobManager.JobException tells about a failed run.
using System;

namespace FluentScheduler
{
    public class JobExceptionInfo
    {
        internal JobExceptionInfo(string name, Exception exception)
        {
            Name = name;
            Exception = exception;
        }

        /// <summary>The schedule's name, or the failing job's type name when the schedule has none.</summary>
        public string Name { get; }

        public Exception Exception { get; }
    }
}
