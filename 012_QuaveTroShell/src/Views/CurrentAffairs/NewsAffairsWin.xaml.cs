/*
 * Shows a web page full screen for a set time and lets it be closed only through the unlock
 * window. Loading the window runs InitAppAsync. It hooks the WebView2 events, initialises the
 * runtime, navigates to the given URL and starts an optional timer that closes the window when the
 * duration runs out. After each successful page load, a close button is injected that posts a
 * message back to the host, and any such message opens a PasswordWin owned by this window. That
 * keypad closes this window when the right code is entered. Closing the window unhooks the events,
 * closes the keypad and stops the timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf; // 引入 WebView2 命名空间
using Microsoft.Web.WebView2.Core; // 以支持 EnsureCoreWebView2Async 和网页通信
using QuaveTro.Infrastructure.Services; // 引入 SQLite 服务
using QuaveTro.Infrastructure.Utils;    // 引入 QR 码生成工具
using QuaveTro.Shell.Services;          // 引入 CurrentAffairsManager 管理器
using System.Windows.Threading;       // Timer 命名空间引入

namespace QuaveTro.Shell.Views.CurrentAffairs
{
    /// <summary>
    /// NewsAffairsWin.xaml 的交互逻辑
    /// </summary>
    public partial class NewsAffairsWin : Window
    {
        private const string LogPrefix = "[NewsAffairsWin]";
        /// <summary>
        /// At most one keypad is kept here. A new one is made only when none exists or the previous
        /// one is no longer visible.
        /// </summary>
        private PasswordWin _passwordWin;
        private string _url;
        private string _equipId;
        private string _duration; // 播放时长（秒）
        private DispatcherTimer _timer; // 用于倒计时的计时器

        /// <summary>
        /// 注入网页的关闭按钮：点击时通过 postMessage 通知宿主，
        /// 宿主在 WebMessageReceived 事件中处理
        /// </summary>
        private const string CloseBtnScript = @"
            (function() {
                var button = document.createElement('button');
                button.innerText = '×';
                button.style.position = 'fixed';
                button.style.top = '10px';
                button.style.right = '10px';
                button.style.zIndex = 1000;
                button.style.padding = '5px 10px';
                button.style.fontSize = '24px';
                button.style.backgroundColor = 'transparent';
                button.style.color = '#FF9999';
                button.style.border = 'none';
                button.style.borderRadius = '5px';
                button.style.cursor = 'pointer';

                button.onclick = function() {
                    const data = {
                        code: 101,
                        msg: new Date().toISOString(),
                        data: 'User clicked the close button'
                    };
                    window.chrome.webview.postMessage(data);
                };
                document.body.appendChild(button);
            })();";

        /// <summary>
        /// JS 滚动条隐藏样式注入
        /// </summary>
        private const string ScrollbarScript = @"
            (function() {
                var style = document.createElement('style');
                style.innerHTML = 'body::-webkit-scrollbar { display: none; }';
                document.head.appendChild(style);
            })();";

        /// <summary>
        /// The duration is kept as text and parsed only when the countdown starts, so a bad value
        /// means no timer rather than a failed constructor.
        /// </summary>
        public NewsAffairsWin(string url, string equipId, string duration)
        {
            InitializeComponent();
            _url = url;
            _equipId = equipId;
            _duration = duration;
        }

        private void OnNewsAffairsWinLoaded(object sender, RoutedEventArgs e)
        {
            // InitAppAsync is async void, so the Loaded handler does not wait for it. Its own
            // catch block is the only place its exceptions are handled.
            InitAppAsync();
        }

        /// <summary>
        /// 初始化 WebView2 并注入网页交互消息通道
        /// </summary>
        private async void InitAppAsync()
        {
            try
            {
                // 注册回调事件
                webView.NavigationCompleted += WebView_NavigationCompleted;
                // Both handlers are attached before NavigateTo runs, so the very first page load
                // already gets the injected button.
                webView.WebMessageReceived += WebView_WebMessageReceived;

                // 初始化 CoreWebView2 运行时
                await webView.EnsureCoreWebView2Async(null);

                // 导航到指定 URL
                NavigateTo(_url);

                // 开启播放时长倒计时
                StartDurationCountdown();
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error("初始化 WebView2 发生异常", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 按 duration 秒启动播放计时倒计时
        /// </summary>
        private void StartDurationCountdown()
        {
            // Empty, non-numeric, zero or negative durations start no timer, and the window then
            // stays open until it is unlocked. A value of "30" gives a single tick after 30
            // seconds.
            if (!string.IsNullOrEmpty(_duration) &&
                int.TryParse(_duration, out int seconds) && seconds > 0)
            {
                WelriVan.Infrastructure.Logging.AppLog.Info($"新闻网页转播已开启播放倒计时: {seconds} 秒", LogPrefix);

                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromSeconds(seconds);
                // The timer is stopped inside its first tick, so it fires once and closes the
                // window. Close then runs OnWindowClosing, which stops the timer and drops it
                // again.
                _timer.Tick += (s, e) =>
                {
                    _timer.Stop();
                    WelriVan.Infrastructure.Logging.AppLog.Info($"播放时长 {seconds} 秒已结束，自动关闭窗口", LogPrefix);
                    this.Close();
                };
                _timer.Start();
            }
        }

        /// <summary>
        /// 当网页加载完成时执行：注入关闭按钮 JS 和隐藏滚动条样式
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Scripts are injected after every successful navigation, including later ones started
            // through NavigateTo, because each new document no longer has the earlier button and
            // style.
            if (e.IsSuccess)
            {
                try
                {
                    // 执行关闭按钮注入
                    await webView.ExecuteScriptAsync(CloseBtnScript);
                    // 执行滚动条抹除
                    await webView.ExecuteScriptAsync(ScrollbarScript);
                    WelriVan.Infrastructure.Logging.AppLog.Info("页面加载完成，成功注入关闭按钮和滚动条屏蔽样式", LogPrefix);
                }
                catch (Exception ex)
                {
                    WelriVan.Infrastructure.Logging.AppLog.Error("注入网页 JS 发生异常", ex, LogPrefix);
                }
            }
            else
            {
                WelriVan.Infrastructure.Logging.AppLog.Warn($"网页加载未成功，错误状态: {e.WebErrorStatus}", LogPrefix);
            }
        }

        /// <summary>
        /// 接收网页 JS 发送的 postMessage 消息
        /// </summary>
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // 收到网页消息时，打开密码解锁弹窗
                WelriVan.Infrastructure.Logging.AppLog.Info("收到网页端关闭按钮点击消息，打开解锁密码弹窗", LogPrefix);
                // The message content is not inspected: any postMessage from the page opens the
                // keypad. A second click while the keypad is still shown does nothing.
                if (_passwordWin == null || !_passwordWin.IsVisible)
                {
                    _passwordWin = new PasswordWin(this, _equipId);
                    _passwordWin.Show();
                }
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error("处理网页消息发生异常", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 导航新 URL
        /// </summary>
        /// <param name="url">新地址</param>
        public void NavigateTo(string url)
        {
            try
            {
                // new Uri throws on a malformed or relative address. The catch then switches to a
                // fixed fallback page instead of leaving the view blank.
                webView.Source = new Uri(url);
                WelriVan.Infrastructure.Logging.AppLog.Info($"网页导航至: {url}", LogPrefix);
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error($"导航地址无效 ({url})，回退默认地址", ex, LogPrefix);
                webView.Source = new Uri("https://www.baidu.com/");
            }
        }

        /// <summary>
        /// 窗口关闭时的清理操作
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Any error while detaching is swallowed, so the keypad and the timer below are
                // still cleaned up.
                webView.NavigationCompleted -= WebView_NavigationCompleted;
                webView.WebMessageReceived -= WebView_WebMessageReceived;
            }
            catch { }

            // Closing this window also closes the keypad it opened, so no keypad stays on screen
            // without its owner.
            _passwordWin?.Close();
            _passwordWin = null;

            _timer?.Stop();
            _timer = null;

            WelriVan.Infrastructure.Logging.AppLog.Info("新闻网页转播窗口已完全关闭并释放资源", LogPrefix);
        }
    }
}
