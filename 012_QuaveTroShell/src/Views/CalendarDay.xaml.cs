/*
 * Shows a month grid of a teacher's schedule, fetched from a web API for the month held in
 * _currentMonth. GetInstance keeps one window alive until it closes. Loading and each month button
 * call LoadAndRenderCalendarAsync, which first fetches entries into _scheduleData keyed by date
 * and then rebuilds the 42-cell grid from it. A failure, an empty month or a missing user id shows
 * a placeholder layer with a message and image. Month buttons share a one-second debounce, and a
 * reply that arrives after the user has moved to another month is dropped.
 */
using WelriVan.Infrastructure.Commons;
using QuaveTro.Infrastructure.Helpers;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaveTro.Shell.Views
{
    public partial class CalendarDay : Window
    {
        /// <summary>
        /// Single shared window, set by GetInstance and cleared in Window_Closing, so after a close
        /// the next call builds a fresh window.
        /// </summary>
        private static CalendarDay _instance;
        /// <summary>
        /// Always the first day of a month at midnight, which lets it be compared with startDate to
        /// spot stale replies.
        /// </summary>
        private DateTime _currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        /// <summary>
        /// Keys are midnight dates parsed from the API reply and are matched against the midnight
        /// cell dates built in RenderCalendar.
        /// </summary>
        private Dictionary<DateTime, List<ScheduleItem>> _scheduleData = new Dictionary<DateTime, List<ScheduleItem>>();
        /// <summary>
        /// Time of the last accepted month-button click; ignored clicks don't move it.
        /// </summary>
        private DateTime _lastClickTime = DateTime.MinValue;
        private const int DebounceMilliseconds = 1000;

        private CalendarDay()
        {
            InitializeComponent();
        }

        public static CalendarDay GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CalendarDay();
            }
            // Activate runs for both new and existing windows, bringing an open one to the front.
            _instance.Activate();
            return _instance;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadAndRenderCalendarAsync();   // 显示日历界面
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _instance = null;
        }

        // ========= 加载 + 渲染（UI 触发） =========
        private async Task LoadAndRenderCalendarAsync()
        {
            DateTime startDate = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
            // Last day of the month: for example, February 2024 gives 2024-02-01 to 2024-02-29,
            // and both ends go to the API as yyyy-MM-dd.
            DateTime endDate = startDate.AddMonths(1).AddDays(-1);

            // The fetch fills _scheduleData before RenderCalendar reads it, and the grid is
            // rebuilt even when the fetch showed a placeholder.
            await FetchScheduleFromApiAsync(startDate, endDate);
            RenderCalendar();   // 重新渲染日历
        }

        private async Task FetchScheduleFromApiAsync(DateTime startDate, DateTime endDate)
        {
            // The month before's entries go, so that an empty or failed month shows none of them.
            _scheduleData.Clear();
            try
            {
                // Without a teacher id no request is made, and the cleared data leaves every cell
                // empty.
                long? userId = SQLUIJobs.GetTeacherUserIdFromDb();
                if (!userId.HasValue)
                {
                    RenderPlaceholder("未能获取教师用户 ID", "Assets/Images/user_id_error.png");
                    return;
                }

                var param = new
                {
                    teacherUserId = userId,
                    startDate = startDate.ToString("yyyy-MM-dd"),
                    endDate = endDate.ToString("yyyy-MM-dd")
                };

                string jsonParam = JsonConvert.SerializeObject(param);
                string url = Constant.ApiBaseUrl + "api/v1/teacher-schedule/pc/list";

                // The token passed to the request cancels after 5000 ms; any exception from the
                // call is handled by the catch below.
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(5000);

                string responseStr = await WelriVan.Infrastructure.Utils.HttpRequest.SendPostAsync(url, jsonParam, tokenSource.Token);
                // A late reply for a month the user has already left is dropped, so it cannot
                // overwrite the month now shown.
                if (startDate != _currentMonth) return;
                Console.WriteLine("接口返回教学日程：" + responseStr);

                var response = JsonConvert.DeserializeObject<ScheduleApiResponse>(responseStr);
                // Only code "00000" with non-null Data counts as success; a null result, such as
                // from an empty body, reaches the failure placeholder with an empty code.
                if (response?.Code == "00000" && response.Data != null)
                {
                    if (response.Data.Count == 0)
                    {
                        RenderPlaceholder("当前月暂无日程安排哦~", "Assets/Images/no_homework.png");
                    }
                    else
                    {
                        HidePlaceholder();
                        RenderScheduleData(response.Data);
                    }
                }
                else
                {
                    RenderPlaceholder("教学日程加载失败，请稍后再试！\n\n响应码：" + response?.Code, "Assets/Images/fetch_failed.png");
                }
            }
            catch (Exception ex)
            {
                // A failure for a month the user has already left is ignored, like a late reply,
                // so it cannot cover the month now shown.
                if (startDate != _currentMonth) return;
                RenderPlaceholder("请求失败，请检查您的网络连接！\n\n异常提示：" + ex.Message, "Assets/Images/network_error.png");
            }
        }

        /// <summary>
        /// Keys that DateTime.TryParse rejects are skipped, and two keys that parse to the same
        /// date keep the later one's list.
        /// </summary>
        private void RenderScheduleData(Dictionary<string, List<ScheduleItem>> rawData)
        {
            _scheduleData.Clear();
            foreach (var kv in rawData)
            {
                if (DateTime.TryParse(kv.Key, out DateTime parsedDate))
                {
                    _scheduleData[parsedDate] = kv.Value;
                }
            }
        }

        private void RenderCalendar()
        {
            try
            {
                CalendarGrid.Children.Clear();

                MonthTitle.Text = $"{_currentMonth.Year}年 {_currentMonth.Month}月";

                // 定位周日开始
                DateTime firstDayOfMonth = new DateTime(_currentMonth.Year, _currentMonth.Month, 1);
                // DayOfWeek counts Sunday as 0, so a month that starts on a Wednesday (3) steps
                // back three days to the Sunday before.
                int dayOfWeekIndex = (int)firstDayOfMonth.DayOfWeek;
                DateTime firstCalendarDay = firstDayOfMonth.AddDays(-dayOfWeekIndex);

                // 42 cells are six weeks, enough for a month that begins late in the week and has
                // 30 or 31 days.
                for (int i = 0; i < 42; i++)
                {
                    // Cells whose month differs from _currentMonth belong to the neighbouring
                    // months and get a transparent background and gray text.
                    DateTime currentDate = firstCalendarDay.AddDays(i);
                    Border cellBorder = new Border
                    {
                        BorderBrush = Brushes.LightGray,
                        BorderThickness = new Thickness(0.5),
                        Padding = new Thickness(4),
                        Background = (currentDate.Month == _currentMonth.Month) ? Brushes.White : Brushes.Transparent
                    };

                    StackPanel cellStack = new StackPanel();
                    TextBlock dayText = new TextBlock
                    {
                        Text = currentDate.ToString("MM-dd"),
                        FontSize = 12,
                        Foreground = (currentDate.Month == _currentMonth.Month) ? Brushes.Black : Brushes.Gray
                    };
                    cellStack.Children.Add(dayText);

                    // A day with entries gets a tinted background, one time-range and remark pair
                    // per entry, and a click handler.
                    if (_scheduleData.TryGetValue(currentDate, out var events))
                    {
                        cellBorder.Background = new SolidColorBrush(Color.FromRgb(240, 245, 250));

                        foreach (var ev in events)
                        {
                            StackPanel eventPanel = new StackPanel();
                            eventPanel.Children.Add(new TextBlock
                            {
                                Text = $"{ev.StartTime}~{ev.EndTime}",
                                FontSize = 10,
                                Foreground = (Brush)new BrushConverter().ConvertFromString("#4A90E2")
                            });
                            eventPanel.Children.Add(new TextBlock
                            {
                                Text = ev.Remark,
                                FontSize = 10,
                                TextTrimming = TextTrimming.CharacterEllipsis,
                                Foreground = Brushes.Gray
                            });
                            cellStack.Children.Add(eventPanel);
                        }

                        // currentDate and events are declared inside the loop body, so each
                        // handler captures its own cell's date and list.
                        cellBorder.MouseLeftButtonUp += (s, e) =>
                        {
                            // The detail window opens modally, with the day passed as yyyy-MM-dd.
                            ScheduleDetail dayilComme = new ScheduleDetail(currentDate.ToString("yyyy-MM-dd"), events);
                            dayilComme.ShowDialog();
                        };
                    }

                    cellBorder.Child = cellStack;
                    CalendarGrid.Children.Add(cellBorder);
                }
            }
            catch (Exception ex)
            {
                // A rendering error is written to the console and the log, leaving whatever cells
                // were already added.
                Console.WriteLine($"教学日历渲染异常：{ex}");
                LogerHelper.Error($"教学日历渲染异常：{ex}");
            }
        }

        // 显示占位图片
        private void RenderPlaceholder(string message, string imagePath)
        {
            PlaceholderLayer.Visibility = Visibility.Visible;
            PlaceholderText.Text = message;
            // The image loads as a pack resource from the QuaveTro.Infrastructure assembly, with
            // the given path relative to that assembly.
            PlaceholderImage.Source = new BitmapImage(new Uri("pack://application:,,,/QuaveTro.Infrastructure;component/" + imagePath, UriKind.Absolute));
            // LoadAndRenderCalendarAsync rebuilds the grid right after the fetch, so the cells
            // come back, empty of entries when _scheduleData is empty.
            CalendarGrid.Children.Clear();
        }

        // 隐藏占位图片
        private void HidePlaceholder()
        {
            PlaceholderLayer.Visibility = Visibility.Collapsed;
        }

        // 按钮点击
        private bool IsDebounced()
        {
            DateTime now = DateTime.Now;
            // Returns true while less than 1000 ms have passed since the last accepted click: a
            // click at 0 ms is taken, one at 600 ms is ignored, and one at 1100 ms is taken.
            if ((now - _lastClickTime).TotalMilliseconds < DebounceMilliseconds) return true;
            _lastClickTime = now; return false;
        }

        private async void PrevMonth_Click(object sender, RoutedEventArgs e)
        {
            if (IsDebounced()) return;
            // AddMonths on the first of a month stays on the first, keeping the comparison with
            // startDate valid.
            _currentMonth = _currentMonth.AddMonths(-1);
            await LoadAndRenderCalendarAsync();
        }

        private async void NextMonth_Click(object sender, RoutedEventArgs e)
        {
            if (IsDebounced()) return;
            _currentMonth = _currentMonth.AddMonths(1);
            await LoadAndRenderCalendarAsync();
        }

        private async void CurrentMonth_Click(object sender, RoutedEventArgs e)
        {
            if (IsDebounced()) return;
            // Same form as the field's start value: today's month, first day, midnight.
            _currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            await LoadAndRenderCalendarAsync();
        }
    }
}
