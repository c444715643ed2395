/*
 * Shows today's homework for the teacher as a clickable list in one shared window. GetInstance
 * creates the window on first use and reuses it until Window_Closing clears the static field. On
 * load, FetchHomeworkListFromApiAsync gets the teacher id from SQLUIJobs, posts to the homework
 * endpoint with a five-second cancellation token, and parses the reply. A success code with items
 * goes to RenderHomeworkList, which builds one bordered entry per item that opens HomeworkDetail
 * on click. Every other outcome, including exceptions, goes to RenderPlaceholder with a message
 * and an image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Data.SQLite;
using WelriVan.Infrastructure.Commons;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Helpers;
using QuaveTro.Infrastructure.Services;
using System.Windows.Media.Imaging;

namespace QuaveTro.Shell.Views
{
    public partial class Homework : Window
    {
        // 单例实例
        public static Homework _instance;

        // 私有构造函数，初始化窗体
        private Homework()
        {
            InitializeComponent();
            
        }

        // 获取单例实例
        public static Homework GetInstance()
        {
            // Only the first call constructs a window; later calls return the same one and bring
            // it to the front.
            if (_instance == null)
            {
                _instance = new Homework();
            };
            _instance.Activate(); // 确保窗口被激活
            return _instance;
        }

        // 窗体加载事件处理
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 从接口获取作业列表
            await FetchHomeworkListFromApiAsync();
        }

        // 窗口关闭事件
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing the field lets the next GetInstance build a fresh window, because a closed
            // WPF window cannot be shown again.
            _instance = null; // 重置单例实例
        }

        // 从API获取作业列表
        private async Task FetchHomeworkListFromApiAsync()
        {
            try
            {
                // 1. 从数据库获取教师用户ID
                long? tearcherUserId = SQLUIJobs.GetTeacherUserIdFromDb();
                // Without an id no request is sent; the placeholder is shown and the method ends.
                if (!tearcherUserId.HasValue)
                {
                    RenderPlaceholder("未能获取教师用户ID", "Assets/Images/user_id_error.png");
                    return;
                }

                // No separator is added between ApiBaseUrl and the path, so the path is joined to
                // whatever the base ends with; for id 42 the path ends in "homework/pc/today/42".
                string url = Constant.ApiBaseUrl + "api/v1/homework/pc/today"+"/"+tearcherUserId;

                // 创建一个 CancellationTokenSource，设置5秒后自动取消
                var tokenSource = new System.Threading.CancellationTokenSource();
                // Any exception from the request, parsing or rendering, including one caused by
                // this token, is handled by the catch below.
                tokenSource.CancelAfter(5000); // 5000毫秒 = 5秒

                // 发送POST请求
                string responseStr = await WelriVan.Infrastructure.Utils.HttpRequest.SendPostAsync(url,"{}",tokenSource.Token);

                Console.WriteLine($"接口返回今日作业：{responseStr}");

                // 解析JSON响应
                var response = JsonConvert.DeserializeObject<HomeworkApiResponse>(responseStr);

                // 检查返回码与数据
                if (response?.Code == "00000" && response.Data != null)
                {
                    // A success code with an empty list is treated as "no homework today", not as
                    // a failure.
                    if(response.Data.Count == 0)
                    {
                        RenderPlaceholder("今天还没有作业安排哦~", "Assets/Images/no_homework.png");
                        
                    }
                    else
                    {
                        RenderHomeworkList(response.Data);
                    }
                }
                else
                {
                    // Covers a wrong code, a null Data and a null response; in the last case the
                    // code shown after the message is blank.
                    RenderPlaceholder($"作业加载失败，请稍后再试！\n\n响应码：{response?.Code}", "Assets/Images/fetch_failed.png");
                }
            }
            catch (Exception ex)
            {
                RenderPlaceholder($"请求失败，请检查您的网络连接！\n\n异常提示：{ex.Message}", "Assets/Images/network_error.png");
            }
        }

        // 渲染作业列表
        private void RenderHomeworkList(List<HomeworkItem> homeworkItems)
        {
            // Clearing first means a reload replaces entries instead of appending to them.
            HomeworkListPanel.Children.Clear(); // 清空之前内容

            foreach (var item in homeworkItems)
            {
                // A null Title renders as an empty line; a new BrushConverter parses the hex
                // colour for each item.
                var titleText = new TextBlock
                {
                    Text = item.Title ?? "",
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)new BrushConverter().ConvertFromString("#4A90E2"), // 使用 HEX 颜色代码
                    Margin = new Thickness(0, 0, 0, 4)
                };

                var detailText = new TextBlock
                {
                    Text = $"学科：{item.Subject}   教师：{item.TeacherName}   作业时间：{item.StartDateTime} ~ {item.EndDateTime}",
                    FontSize = 13,
                    Foreground = Brushes.Gray,
                    TextWrapping = TextWrapping.Wrap
                };

                var stackPanel = new StackPanel();
                stackPanel.Children.Add(titleText);
                stackPanel.Children.Add(detailText);

                var outerBorder = new Border
                {
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Brushes.LightGray,
                    Padding = new Thickness(10),
                    Background = Brushes.White,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Child = stackPanel
                };

                // The foreach variable is a new variable on every pass, so each entry's handler
                // opens the detail window for its own item.
                outerBorder.MouseLeftButtonUp += (s, e) =>
                {
                    HomeworkDetail window = new HomeworkDetail(item);
                    // ShowDialog is modal, so this list window cannot be used until the detail
                    // window closes.
                    window.ShowDialog();
                };

                HomeworkListPanel.Children.Add(outerBorder);
            }
        }

        // 展示占位符信息和图片
        private void RenderPlaceholder(string message, string imagePath)
        {
            HomeworkListPanel.Children.Clear(); // <<< 确保先清空上一次的内容

            // 显示图片 + 提示文字
            PlaceholderImage.Source = new BitmapImage(new Uri("pack://application:,,,/QuaveTro.Infrastructure;component/" + imagePath, UriKind.Absolute));
            PlaceholderText.Text = message;
            PlaceholderLayer.Visibility = Visibility.Visible;
        }

        // 模拟数据加载作业
        private void FetchHomeworkListFromMockData()
        {
            // Uses the same empty-or-list choice as the API path, without a network call.
            List<HomeworkItem> mockList = GetMockHomeworkData();

            if (mockList.Count == 0)
            {
                RenderPlaceholder("今天没有作业安排哦~", "Assets/Images/no_homework.png");
            }
            else
            {
                RenderHomeworkList(mockList);
            }
        }

        // 模拟数据
        private List<HomeworkItem> GetMockHomeworkData()
        {
            return new List<HomeworkItem>
            {
                new HomeworkItem
                {
                    // These items set no Title, so their title line renders as an empty string.
                    Subject = "语文",
                    TeacherName = "李老师",
                    StartDateTime = "2025-07-16 08:00",
                    EndDateTime = "2025-07-16 10:00"
                },
                new HomeworkItem
                {
                    Subject = "数学",
                    TeacherName = "王老师",
                    StartDateTime = "2025-07-16 10:30",
                    EndDateTime = "2025-07-16 12:00"
                }
            };
        }
    }

}
