// Stands in for the Prism library (Prism.Unity's PrismApplication), written from this project's callers; the container is Unity.Container.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// On startup: registers the Prism services (IEventAggregator, IRegionManager, IDialogService, the container itself),
    /// RegisterTypes, ConfigureModuleCatalog, CreateShell (regions named in its XAML join the region manager; it gets its
    /// view model by convention if it has no DataContext), InitializeShell, the modules (RegisterTypes of each in catalog
    /// order, then OnInitialized of each), and last OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public IContainerProvider Container => _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ContainerLocator.Current = _container;
            _container.RegisterInstance<IContainerProvider>(_container);
            _container.RegisterInstance<IContainerRegistry>(_container);
            _container.RegisterInstance<IEventAggregator>(new EventAggregator());
            _container.RegisterInstance<IRegionManager>(new RegionManager(_container));
            _container.RegisterInstance<IDialogService>(new DialogService(_container));
            RegisterTypes(_container);
            var moduleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog(moduleCatalog);
            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWireIfNull(shell);
                InitializeShell(shell);
            }
            moduleCatalog.Initialize(_container, _container);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell) => MainWindow = shell;

        /// <summary>Runs last. By default it shows the main window; an App whose shell decides its own visibility overrides it.</summary>
        protected virtual void OnInitialized() => MainWindow?.Show();
    }

    /// <summary>IContainerRegistry and IContainerProvider over a Unity container, plus the names of navigation views and dialogs.</summary>
    internal sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        internal Type DialogWindowType { get; private set; }

        public object Resolve(Type type) => _container.Resolve(type);

        public T Resolve<T>() => _container.Resolve<T>();

        public void Register<TFrom, TTo>() where TTo : TFrom => _container.RegisterType<TFrom, TTo>();

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => _container.RegisterSingleton<TFrom, TTo>();

        public void RegisterSingleton<T>() => _container.RegisterSingleton<T>();

        public void RegisterInstance<T>(T instance) => _container.RegisterInstance(instance);

        public void RegisterForNavigation<TView>(string name = null) => _views[name ?? typeof(TView).Name] = typeof(TView);

        public void RegisterDialog<TView>(string name = null) => _views[name ?? typeof(TView).Name] = typeof(TView);

        public void RegisterDialog<TView, TViewModel>(string name = null) where TViewModel : IDialogAware
        {
            RegisterDialog<TView>(name);
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
        }

        public void RegisterDialogWindow<TWindow>() where TWindow : IDialogWindow => DialogWindowType = typeof(TWindow);

        /// <summary>The view registered for navigation or as a dialog under <paramref name="name"/>, or null.</summary>
        internal Type ViewType(string name) => _views.TryGetValue(name, out var type) ? type : null;

        /// <summary>Resolves a view; one without a DataContext gets its view model from the ViewModelLocator.</summary>
        internal object CreateView(Type viewType)
        {
            var view = Resolve(viewType);
            ViewModelLocator.AutoWireIfNull(view);
            return view;
        }
    }
}
