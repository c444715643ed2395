/*
 * A window that Prism's dialog service can host. It implements IDialogWindow by forwarding each
 * interface member to the matching inherited Window member. It also exposes a settable Result that
 * carries the dialog's outcome.
 */
using System;
using System.Windows;
using Prism.Services.Dialogs;

namespace QuaveTro.DiskCleaner.Views.Dialogs
{
    /// <summary>
    /// CustomDialogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomDialogWindow : Window, IDialogWindow
    {
        // Prism 弹窗返回值绑定
        public IDialogResult Result { get; set; }

        public CustomDialogWindow()
        {
            InitializeComponent();
        }

        #region Prism IDialogWindow 接口显式实现
        /// <summary>
        /// These explicit implementations are reached only through an IDialogWindow reference, and
        /// each one passes straight through, so the dialog service gets the ordinary Window
        /// behaviour for closing, showing, ownership, events and style.
        /// </summary>
        void IDialogWindow.Close() => this.Close();
        Window IDialogWindow.Owner { get => this.Owner; set => this.Owner = value; }
        void IDialogWindow.Show() => this.Show();
        bool? IDialogWindow.ShowDialog() => this.ShowDialog();
        object IDialogWindow.DataContext { get => this.DataContext; set => this.DataContext = value; }
        event RoutedEventHandler IDialogWindow.Loaded { add { this.Loaded += value; } remove { this.Loaded -= value; } }
        event EventHandler IDialogWindow.Closed { add { this.Closed += value; } remove { this.Closed -= value; } }
        event System.ComponentModel.CancelEventHandler IDialogWindow.Closing { add { this.Closing += value; } remove { this.Closing -= value; } }
        Style IDialogWindow.Style { get => this.Style; set => this.Style = value; }
        #endregion
    }
}
