// Stands in for the Prism library (Prism.Modularity), written from this project's callers: only the members they use.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        /// <summary>Adds a module; modules are initialised in the order they were added.</summary>
        IModuleCatalog AddModule<T>() where T : IModule;
    }

    internal sealed class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IModuleCatalog AddModule<T>() where T : IModule
        {
            _modules.Add(typeof(T));
            return this;
        }

        /// <summary>Creates the modules through the container, calls RegisterTypes on each in catalog order, then OnInitialized on each.</summary>
        internal void Initialize(IContainerRegistry registry, IContainerProvider provider)
        {
            var modules = _modules.Select(t => (IModule)provider.Resolve(t)).ToList();
            modules.ForEach(m => m.RegisterTypes(registry));
            modules.ForEach(m => m.OnInitialized(provider));
        }
    }
}
