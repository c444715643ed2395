using System.Windows;
using System.Windows.Controls;
using QuaveTro.Infrastructure.Services;

namespace QuaveTro.Shell.Views
{
    /// <summary>The password asked for before the tray's exit ends the program.</summary>
    public static class ExitPasswordPrompt
    {
        /// <summary>True when the typed password is the manager's exit password (SystemPassword, or its default).</summary>
        public static bool IsExitPassword(string input) => input == SQLUIJobs.GetManagerExitPassword();

        /// <summary>Asks for the exit password over <paramref name="owner"/>; true only when the right one was confirmed.</summary>
        public static bool ShowPrompt(Window owner)
        {
            var box = new PasswordBox { Margin = new Thickness(0, 8, 0, 12), Height = 30, FontSize = 16 };
            var ok = new Button { Content = "确定", Width = 80, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            var cancel = new Button { Content = "取消", Width = 80, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } };
            var win = new Window
            {
                Title = "退出", Width = 320, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, Topmost = true,
                WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Content = new StackPanel { Margin = new Thickness(16), Children = { new TextBlock { Text = "请输入管家退出密码：" }, box, buttons } },
            };
            if (owner != null && owner.IsVisible) win.Owner = owner;
            bool right = false;
            ok.Click += (s, e) =>
            {
                if (right = IsExitPassword(box.Password)) win.Close();
                else { MessageBox.Show(win, "密码错误！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning); box.Clear(); }
            };
            win.Loaded += (s, e) => box.Focus();
            win.ShowDialog();
            return right;
        }
    }
}
