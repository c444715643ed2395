// Stands in for the Prism library (Prism.Ioc), written from this project's callers: only the members they use.
using System;
using Prism.Services.Dialogs;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<T>();

        void RegisterInstance<T>(T instance);

        /// <summary>Makes TView a navigation target under <paramref name="name"/> (by default its class name).</summary>
        void RegisterForNavigation<TView>(string name = null);

        /// <summary>Makes TView a dialog under <paramref name="name"/> (by default its class name); its view model is found by convention.</summary>
        void RegisterDialog<TView>(string name = null);

        void RegisterDialog<TView, TViewModel>(string name = null) where TViewModel : IDialogAware;

        /// <summary>Dialogs are shown in a TWindow instead of the default DialogWindow.</summary>
        void RegisterDialogWindow<TWindow>() where TWindow : IDialogWindow;
    }

    /// <summary>The application's container, set by PrismApplication on startup.</summary>
    public static class ContainerLocator
    {
        public static IContainerProvider Current { get; internal set; }
    }
}
