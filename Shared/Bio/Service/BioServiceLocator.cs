using System;
using System.Collections.Concurrent;

namespace Brarenix.Bio.Service
{
    /// <summary>
    /// Register gives a new instance on each Resolve, RegisterSingle the one object; an
    /// unregistered type resolves to null.
    /// </summary>
    public class BioServiceLocator
    {
        private readonly ConcurrentDictionary<Type, Func<object>> factories = new ConcurrentDictionary<Type, Func<object>>();

        public static BioServiceLocator Instance { get; } = new BioServiceLocator();

        public void Register<TInterface, TImplementation>() where TImplementation : TInterface, new()
        {
            factories[typeof(TInterface)] = () => new TImplementation();
        }

        public void RegisterSingle<TInterface>(TInterface instance)
        {
            factories[typeof(TInterface)] = () => instance;
        }

        public T Resolve<T>()
        {
            return factories.TryGetValue(typeof(T), out var factory) ? (T)factory() : default(T);
        }
    }
}
