// Stand-in for the FluentScheduler library: the unit of a schedule's interval (only seconds are used).
namespace FluentScheduler
{
    public class TimeUnit
    {
        private readonly Schedule schedule;
        private readonly int interval;

        internal TimeUnit(Schedule schedule, int interval)
        {
            this.schedule = schedule;
            this.interval = interval;
        }

        public void Seconds()
        {
            schedule.SetInterval(System.TimeSpan.FromSeconds(interval));
        }
    }
}
