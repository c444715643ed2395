using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Utils;

namespace QuaveTro.Shell.Views
{
    /// <summary>The tray's live appointments: this device's booked live lessons from the server, each opened in LiveVideo.</summary>
    public class LiveAppointmentWin : Window
    {
        private readonly StackPanel _list = new StackPanel { Margin = new Thickness(16) };

        public LiveAppointmentWin()
        {
            Title = "直播预约"; Width = 520; Height = 420; WindowStartupLocation = WindowStartupLocation.CenterScreen; Topmost = true;
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _list };
            Loaded += async (s, e) =>
            {
                try
                {
                    string json = await HttpRequest.SendGetAsync(Constant.ApiBaseUrl + "api/v1/live-appointment/pc/list", IsLive.equipmentId, new CancellationTokenSource(5000).Token);
                    var response = JsonConvert.DeserializeObject<AppointmentApiResponse>(json);
                    if (response?.code != "00000" || response.data == null) Say("直播预约加载失败，请稍后再试！" + response?.msg);
                    else if (response.data.Count == 0) Say("暂无直播预约");
                    else response.data.ForEach(AddRow);
                }
                catch (Exception ex)
                {
                    Say("请求失败，请检查您的网络连接！\n" + ex.Message);
                }
            };
        }

        private void Say(string text) => _list.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });

        private void AddRow(AppointmentModel item)
        {
            var watch = new Button { Content = "观看直播", Width = 90, IsEnabled = !string.IsNullOrEmpty(item.liveUrl), VerticalAlignment = VerticalAlignment.Center };
            watch.Click += (s, e) => new LiveVideo(item.liveUrl);
            var text = new StackPanel { Children = { new TextBlock { Text = item.title, FontWeight = FontWeights.Bold }, new TextBlock { Text = $"{item.startTime} - {item.endTime}" } } };
            DockPanel.SetDock(watch, Dock.Right);
            _list.Children.Add(new DockPanel { Margin = new Thickness(0, 0, 0, 12), Children = { watch, text } });
        }
    }
}
