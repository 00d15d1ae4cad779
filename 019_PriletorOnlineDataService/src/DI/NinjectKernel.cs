using Priletor.Online.Data.Service.DI;
using Ninject;
using Ninject.Modules;
using System.Linq;

namespace Priletor.Online.Data.Service.DI
{
    /// <summary>
    /// Wrapper class for NInject kernel
    /// </summary>
    public static class NinjectKernel
    {
        /// <summary>
        /// Create singleton kernel instance with NinjectRegistrations module
        /// </summary>
        static NinjectKernel()
        {
            // The static constructor runs once, on first use of the class, so every Get call
            // shares this kernel.
            kernel = new StandardKernel(new NinjectRegistrations());
        }

        private static IKernel kernel;

        /// <summary>
        /// Get an element <typeparamref name="T"/>
        /// from <see cref="kernel"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>
        ///     <typeparamref name="T"/> instance
        /// </returns>
        public static T Get<T>()
        {
            // The instance lifetime follows its binding: transient for most types, per thread for
            // the context factory.
            return kernel.Get<T>();
        }
    }
}
