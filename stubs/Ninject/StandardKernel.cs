// Stand-in for the Ninject library: a small container building classes by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;

namespace Ninject
{
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();

        /// <summary>Loads the module and takes its bindings; a service bound twice is an error.</summary>
        public StandardKernel(NinjectModule module)
        {
            if (module == null) throw new ArgumentNullException(nameof(module));
            module.Load();
            foreach (var binding in module.Bindings)
            {
                if (binding.Implementation == null)
                    throw new InvalidOperationException($"The binding of {binding.Service} has no target (To was not called).");
                if (bindings.ContainsKey(binding.Service))
                    throw new InvalidOperationException($"{binding.Service} is bound more than once.");
                bindings.Add(binding.Service, binding);
            }
        }

        /// <summary>
        /// Resolves a bound service through its binding, or an unbound concrete class as itself
        /// (always a new instance). Throws InvalidOperationException when that cannot be done.
        /// </summary>
        public T Get<T>()
        {
            return (T)Resolve(typeof(T), new HashSet<Type>());
        }

        private object Resolve(Type type, HashSet<Type> building)
        {
            if (bindings.TryGetValue(type, out var binding))
            {
                if (binding.PerThread == null)
                    return Build(binding.Implementation, building);
                if (!binding.PerThread.IsValueCreated)
                    binding.PerThread.Value = Build(binding.Implementation, building);
                return binding.PerThread.Value;
            }
            if (IsSelfBindable(type))
                return Build(type, building);
            throw new InvalidOperationException($"No binding for {type} and it is not a concrete class that can be built.");
        }

        private object Build(Type type, HashSet<Type> building)
        {
            if (!building.Add(type))
                throw new InvalidOperationException($"Cyclic dependency while building {type}.");
            try
            {
                var constructor = ChooseConstructor(type, building);
                if (constructor == null)
                    throw new InvalidOperationException($"{type} has no public constructor whose parameters can all be resolved.");
                var arguments = constructor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType, building) ? Resolve(p.ParameterType, building) : p.DefaultValue)
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            finally
            {
                building.Remove(type);
            }
        }

        /// <summary>The public constructor with the most parameters that can all be resolved (or have a default value).</summary>
        private ConstructorInfo ChooseConstructor(Type type, HashSet<Type> building)
        {
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, building)));
        }

        private bool CanResolve(Type type, HashSet<Type> building)
        {
            if (bindings.ContainsKey(type))
                return true;
            if (!IsSelfBindable(type) || building.Contains(type))
                return false;
            building.Add(type);
            try
            {
                return ChooseConstructor(type, building) != null;
            }
            finally
            {
                building.Remove(type);
            }
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }
    }
}
