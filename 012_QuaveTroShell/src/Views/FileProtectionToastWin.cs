using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{
    /// <summary>The file-protection notice: a small top-most box above the taskbar's right end that closes itself.</summary>
    public class FileProtectionToastWin : Window
    {
        private FileProtectionToastWin(string message)
        {
            Width = 340; SizeToContent = SizeToContent.Height; WindowStyle = WindowStyle.None; ResizeMode = ResizeMode.NoResize;
            Topmost = true; ShowInTaskbar = false; ShowActivated = false; Background = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children =
                {
                    new TextBlock { Text = "文件安全防护", FontWeight = FontWeights.Bold, FontSize = 15, Foreground = Brushes.White },
                    new TextBlock { Text = message, Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White },
                },
            };
            MouseLeftButtonDown += (s, e) => Close();
            Loaded += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 12;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 12;
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            timer.Start();
        }

        public static void ShowToast(string message) => new FileProtectionToastWin(message).Show();
    }
}
