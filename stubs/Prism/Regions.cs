// Stands in for the Prism library (Prism.Regions), written from this project's callers: only the members they use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Prism.Ioc;
using Prism.Unity;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : ParametersBase { }

    public class NavigationContext
    {
        internal NavigationContext(NavigationParameters parameters) => Parameters = parameters;

        public NavigationParameters Parameters { get; }
    }

    public interface IRegion
    {
        /// <summary>The view the region shows (at most one: the host is a ContentControl).</summary>
        IEnumerable<object> ActiveViews { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// The application's region manager. A ContentControl given a RegionName (in the shell's XAML) becomes a region;
    /// the region keeps every view added to it and shows one, the active view, as the ContentControl's Content.
    /// </summary>
    public class RegionManager : IRegionManager, IRegionCollection
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly UnityContainerExtension _container;
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, List<Type>> _pending = new Dictionary<string, List<Type>>();

        internal RegionManager(UnityContainerExtension container) => _container = container;

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public IRegionCollection Regions => this;

        IRegion IRegionCollection.this[string regionName] => _regions.TryGetValue(regionName, out var region)
            ? region : throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");

        /// <summary>Joins the ContentControl to the container's region manager, with the views registered for it so far.</summary>
        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is string name) || !(ContainerLocator.Current?.Resolve<IRegionManager>() is RegionManager manager)) return;
            var region = manager._regions[name] = new Region(d as ContentControl
                ?? throw new InvalidOperationException($"Region {name}: only a ContentControl can host a region."));
            if (!manager._pending.TryGetValue(name, out var viewTypes)) return;
            manager._pending.Remove(name);
            viewTypes.ForEach(t => region.Add(manager._container.CreateView(t)));
        }

        /// <summary>Adds a view of the type to the region now, or when the region appears; the first view added is shown.</summary>
        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (_regions.TryGetValue(regionName, out var region))
                region.Add(_container.CreateView(viewType));
            else if (_pending.TryGetValue(regionName, out var viewTypes))
                viewTypes.Add(viewType);
            else
                _pending.Add(regionName, new List<Type> { viewType });
        }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null);

        /// <summary>
        /// Tells the active view OnNavigatedFrom, then shows the view registered for navigation as <paramref name="source"/>:
        /// a view of that type already in the region is reused unless it answers IsNavigationTarget false, else a new one
        /// is created; then tells it OnNavigatedTo. Views and their DataContexts are both told. As in Prism without a
        /// callback, a failure is not thrown to the caller; it is traced.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            try
            {
                if (!_regions.TryGetValue(regionName, out var region))
                    throw new InvalidOperationException($"There is no region named {regionName}.");
                var viewType = _container.ViewType(source)
                    ?? throw new InvalidOperationException($"No view is registered for navigation as {source}.");
                var context = new NavigationContext(navigationParameters ?? new NavigationParameters());
                if (region.Active != null) Notify(region.Active, a => { a.OnNavigatedFrom(context); return true; });
                var view = region.Views.FirstOrDefault(v => v.GetType() == viewType && Notify(v, a => a.IsNavigationTarget(context)));
                if (view == null) region.Views.Add(view = _container.CreateView(viewType));
                region.Activate(view);
                Notify(view, a => { a.OnNavigatedTo(context); return true; });
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Navigation to {source} in region {regionName} failed: {ex}");
            }
        }

        /// <summary>Calls <paramref name="call"/> on the view and on its DataContext where they are INavigationAware; false if any call said false.</summary>
        private static bool Notify(object view, Func<INavigationAware, bool> call)
        {
            var result = !(view is INavigationAware aware) || call(aware);
            if (view is FrameworkElement element && element.DataContext is INavigationAware viewModel && !ReferenceEquals(viewModel, view))
                result = call(viewModel) && result;
            return result;
        }

        private sealed class Region : IRegion
        {
            private readonly ContentControl _host;

            public Region(ContentControl host) => _host = host;

            public List<object> Views { get; } = new List<object>();

            public object Active { get; private set; }

            public IEnumerable<object> ActiveViews => Active == null ? Enumerable.Empty<object>() : new[] { Active };

            public void Add(object view)
            {
                Views.Add(view);
                if (Active == null) Activate(view);
            }

            public void Activate(object view) => _host.Content = Active = view;
        }
    }
}
