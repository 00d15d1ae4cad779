// Stand-in for the Ninject library: the kernel contract, resolving a service type to an instance.
namespace Ninject
{
    public interface IKernel
    {
        T Get<T>();
    }
}
