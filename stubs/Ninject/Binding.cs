// Stand-in for the Ninject library: one binding of a service type, and the fluent syntax that sets it up.
using System;
using System.Threading;

namespace Ninject
{
    internal class Binding
    {
        internal Binding(Type service)
        {
            Service = service;
        }

        internal Type Service { get; }

        /// <summary>The class built for the service; null until To is called.</summary>
        internal Type Implementation { get; set; }

        /// <summary>Set by InThreadScope: one instance per thread, built on first use there.</summary>
        internal ThreadLocal<object> PerThread { get; set; }
    }

    public class BindingToSyntax<T>
    {
        private readonly Binding binding;

        internal BindingToSyntax(Binding binding)
        {
            this.binding = binding;
        }

        /// <summary>Builds <typeparamref name="TImplementation"/> by constructor injection for the service.</summary>
        public BindingScopeSyntax To<TImplementation>() where TImplementation : T
        {
            binding.Implementation = typeof(TImplementation);
            return new BindingScopeSyntax(binding);
        }
    }

    public class BindingScopeSyntax
    {
        private readonly Binding binding;

        internal BindingScopeSyntax(Binding binding)
        {
            this.binding = binding;
        }

        /// <summary>Resolutions on the same thread share one instance; other threads get their own.</summary>
        public void InThreadScope()
        {
            binding.PerThread = new ThreadLocal<object>();
        }
    }
}
