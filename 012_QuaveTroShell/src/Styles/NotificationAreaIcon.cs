using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace QuaveTro.Shell.Styles
{
    /// <summary>
    /// The shell's tray icon, declared in MainWindow.xaml: a System.Windows.Forms.NotifyIcon shown while this element's
    /// Visibility is Visible (whether or not the window is), with the WinForms menu items declared inside it as its
    /// right-click menu.
    /// </summary>
    [ContentProperty(nameof(MenuItems))]
    public class NotificationAreaIcon : FrameworkElement
    {
        private Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon { ContextMenuStrip = new Forms.ContextMenuStrip() };
        private ImageSource _icon;

        public NotificationAreaIcon()
        {
            _notifyIcon.MouseDoubleClick += (s, e) => MouseDoubleClick?.Invoke(this,
                new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, e.Button == Forms.MouseButtons.Right ? MouseButton.Right : MouseButton.Left));
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
        }

        public Collection<Forms.ToolStripItem> MenuItems { get; } = new Collection<Forms.ToolStripItem>();

        /// <summary>The tooltip.</summary>
        public string Text { get => _notifyIcon?.Text; set { if (_notifyIcon != null) _notifyIcon.Text = value; } }

        public ImageSource Icon
        {
            get => _icon;
            set { _icon = value; if (_notifyIcon != null) _notifyIcon.Icon = ToIcon(value); }
        }

        public event MouseButtonEventHandler MouseDoubleClick;

        public override void EndInit()
        {
            base.EndInit();
            _notifyIcon.ContextMenuStrip.Items.AddRange(MenuItems.ToArray());
            ShowOrHide();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty) ShowOrHide();
        }

        /// <summary>Removes the icon from the notification area for good; later calls do nothing.</summary>
        public void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            _notifyIcon?.Dispose();
            _notifyIcon = null;
        }

        private void ShowOrHide()
        {
            if (_notifyIcon == null) return;
            if (_notifyIcon.Icon == null) _notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            _notifyIcon.Visible = Visibility == Visibility.Visible;
        }

        /// <summary>The image as an icon (PNG-encoded first), or null when there is no bitmap.</summary>
        private static System.Drawing.Icon ToIcon(ImageSource source)
        {
            if (!(source is BitmapSource bitmap)) return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                using (var image = new System.Drawing.Bitmap(stream))
                    return System.Drawing.Icon.FromHandle(image.GetHicon());
            }
        }
    }
}
