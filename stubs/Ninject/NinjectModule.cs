// Stand-in for the Ninject library: a module whose Load declares bindings, read by StandardKernel.
using System.Collections.Generic;

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        internal readonly List<Binding> Bindings = new List<Binding>();

        public abstract void Load();

        protected BindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            Bindings.Add(binding);
            return new BindingToSyntax<T>(binding);
        }
    }
}
