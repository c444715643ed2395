using System.Windows;
using System.Windows.Controls;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Commons;

namespace QuaveTro.Shell.Views
{
    /// <summary>The tray's "about": the product, its version and this device.</summary>
    public class AboutWin : Window
    {
        public AboutWin()
        {
            Title = "关于我们"; Width = 360; SizeToContent = SizeToContent.Height; ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen; Topmost = true;
            var close = new Button { Content = "确定", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            Content = new StackPanel
            {
                Margin = new Thickness(20),
                Children =
                {
                    new TextBlock { Text = EndpointConfig.VendorName ?? "QuaveTro", FontSize = 18, FontWeight = FontWeights.Bold },
                    new TextBlock { Text = "版本：" + (EndpointConfig.Version ?? typeof(AboutWin).Assembly.GetName().Version.ToString()), Margin = new Thickness(0, 10, 0, 0) },
                    new TextBlock { Text = "设备名称：" + IsLive.equipmentName, Margin = new Thickness(0, 6, 0, 0) },
                    new TextBlock { Text = "组织码：" + IsLive.orgCode, Margin = new Thickness(0, 6, 0, 16) },
                    close,
                },
            };
        }
    }
}
