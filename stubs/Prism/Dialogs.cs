// Stands in for the Prism library (Prism.Services.Dialogs), written from this project's callers: only the members they use.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Prism.Common;
using Prism.Unity;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult { None = 0, OK = 1, Cancel = 2 }

    public interface IDialogParameters
    {
        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters { }

    public interface IDialogResult
    {
        ButtonResult Result { get; }

        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result) : this(result, new DialogParameters()) { }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public ButtonResult Result { get; }

        public IDialogParameters Parameters { get; }
    }

    /// <summary>The view model of a dialog's view.</summary>
    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    /// <summary>The window a dialog is shown in: the default DialogWindow, or the one given to RegisterDialogWindow.</summary>
    public interface IDialogWindow
    {
        object Content { get; set; }

        Window Owner { get; set; }

        object DataContext { get; set; }

        Style Style { get; set; }

        IDialogResult Result { get; set; }

        void Close();

        void Show();

        bool? ShowDialog();

        event RoutedEventHandler Loaded;

        event EventHandler Closed;

        event CancelEventHandler Closing;
    }

    /// <summary>Sized to its content, centred on its owner, titled by the view model's Title.</summary>
    public class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetBinding(TitleProperty, nameof(IDialogAware.Title));
        }

        public IDialogResult Result { get; set; }
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public static class IDialogServiceExtensions
    {
        public static void ShowDialog(this IDialogService dialogService, string name) => dialogService.ShowDialog(name, null, null);
    }

    internal sealed class DialogService : IDialogService
    {
        private readonly UnityContainerExtension _container;

        internal DialogService(UnityContainerExtension container) => _container = container;

        /// <summary>
        /// Shows the view registered as <paramref name="name"/> modally in the dialog window, whose DataContext is the
        /// view's IDialogAware view model. RequestClose closes the window, unless CanCloseDialog says no; once closed,
        /// OnDialogClosed and then the callback run, with ButtonResult.None if the window was closed otherwise.
        /// </summary>
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var viewType = _container.ViewType(name) ?? throw new InvalidOperationException($"No dialog is registered as {name}.");
            var view = (FrameworkElement)_container.CreateView(viewType);
            if (!(view.DataContext is IDialogAware dialog))
                throw new InvalidOperationException($"The view model of dialog {name} must implement IDialogAware.");
            var window = _container.DialogWindowType == null ? new DialogWindow() : (IDialogWindow)_container.Resolve(_container.DialogWindowType);

            Action<IDialogResult> requestClose = result =>
            {
                window.Result = result;
                window.Close();
            };
            CancelEventHandler closing = (s, e) => e.Cancel = !dialog.CanCloseDialog();
            EventHandler closed = null;
            closed = (s, e) =>
            {
                dialog.RequestClose -= requestClose;
                window.Closing -= closing;
                window.Closed -= closed;
                dialog.OnDialogClosed();
                callback?.Invoke(window.Result ?? new DialogResult(ButtonResult.None));
                window.DataContext = null;
                window.Content = null;
            };
            dialog.RequestClose += requestClose;
            window.Closing += closing;
            window.Closed += closed;

            dialog.OnDialogOpened(parameters ?? new DialogParameters());
            window.Content = view;
            window.DataContext = dialog;
            if (window.Owner == null) window.Owner = Owner(window);
            window.ShowDialog();
        }

        /// <summary>The active window, else the main window, if it has been shown (WPF refuses any other owner).</summary>
        private static Window Owner(IDialogWindow dialogWindow)
        {
            var app = Application.Current;
            var owner = app?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app?.MainWindow;
            return owner != null && !ReferenceEquals(owner, dialogWindow) && new WindowInteropHelper(owner).Handle != IntPtr.Zero ? owner : null;
        }
    }
}
