// Stands in for the Prism library (Prism.Mvvm), written from this project's callers: only the members they use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged when it differs; returns whether it changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Gives a view its view model, resolved through the container: the one registered for the view (RegisterDialog),
    /// else by convention ...Views[.Sub].X → ...ViewModels[.Sub].XViewModel in the view's assembly (a view named FooView
    /// also finds FooViewModel). Views created by navigation and dialogs get it when their DataContext is null.
    /// </summary>
    public static class ViewModelLocator
    {
        private static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        /// <summary>Set to True in a view's XAML: the view model is set at once, inside InitializeComponent.</summary>
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
            new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) AutoWire(d as FrameworkElement); }));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        internal static void Register(Type viewType, Type viewModelType) => Registered[viewType] = viewModelType;

        internal static void AutoWireIfNull(object view)
        {
            if (view is FrameworkElement element && element.DataContext == null) AutoWire(element);
        }

        private static void AutoWire(FrameworkElement view)
        {
            var container = ContainerLocator.Current;
            if (view == null || container == null) return;
            var viewModelType = ViewModelType(view.GetType());
            if (viewModelType != null) view.DataContext = container.Resolve(viewModelType);
        }

        private static Type ViewModelType(Type viewType)
        {
            if (Registered.TryGetValue(viewType, out var registered)) return registered;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var names = viewType.Name.EndsWith("View") ? new[] { name + "Model", name + "ViewModel" } : new[] { name + "ViewModel" };
            return names.Select(n => viewType.Assembly.GetType(n)).FirstOrDefault(t => t != null);
        }
    }
}
