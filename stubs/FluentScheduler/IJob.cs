// Stand-in for the FluentScheduler library: the job contract, one Execute call per run.
namespace FluentScheduler
{
    public interface IJob
    {
        void Execute();
    }
}
