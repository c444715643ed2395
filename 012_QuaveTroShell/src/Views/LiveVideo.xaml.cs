/*
 * Plays a live stream in a window that hosts a WebView2 browser. The constructor shows the window,
 * subscribes to NavigationCompleted, then starts loading without waiting. Loading first waits for
 * the WebView2 core and only then sets Source. Each completed navigation runs a script that polls
 * the page to start playback. The close button asks for confirmation before closing, and closing
 * unsubscribes the navigation handler.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Wpf; // 使用 WebView2 的命名空间
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using System.Runtime.InteropServices;
using WelriVan.Infrastructure.Commons;
using QuaveTro.Infrastructure.Helpers;
using System.Windows.Threading;
using System.Windows.Media;

namespace QuaveTro.Shell.Views
{
    public partial class LiveVideo : Window
    {

        // 声明需要导入的 user32.dll 中的方法
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        // 用于模拟鼠标点击的方法
        [DllImport("user32.dll")]
        static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, UIntPtr dwExtraInfo);

        // 鼠标事件的标志
        private const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        /// <summary>
        /// A LEFTDOWN followed by a LEFTUP forms one left click.
        /// </summary>
        private const uint MOUSEEVENTF_LEFTUP = 0x04;

        private DispatcherTimer _timer;

        /// <summary>
        /// The window shows itself, so the caller does not call Show.
        /// </summary>
        public LiveVideo(string liveVideoUrl)
        {
            InitializeComponent();

            // The logo is set before the Browser check, so it is in place even when setup stops
            // early.
            ImgLogo.Source = IconHelper.GetAppImageSource();

            // The handler is attached before navigation starts, so the first NavigationCompleted
            // is not missed. The init task is not awaited, so the constructor returns before the
            // page loads and only synchronous exceptions reach this catch.
            try
            {
                // When Browser is null the method returns before Show, so the window is never
                // displayed.
                if (Browser == null)
                {
                    LogerHelper.Error("直播浏览器browser值为null错误");
                    return;
                }

                // 先显示窗口
                this.Show();

                // 订阅导航完成事件，用于执行JS脚本
                Browser.NavigationCompleted += WebView_NavigationCompleted;

                // 初始化WebView2
                _ = InitWebView2Async(liveVideoUrl);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so the window still exists even when
                // setup fails.
                LogerHelper.Error("直播初始化错误" + ex);
            }

        }

        /// <summary>
        /// 初始化 WebView2 并加载指定的URL。
        /// </summary>
        private async Task InitWebView2Async(string url)
        {
            // Invoke returns the Task from the async lambda, and awaiting it makes the log below
            // run only after Source has been assigned.
            await this.Dispatcher.Invoke(async () =>
            {
                // ✅ 确保 WebView2 内部（Blink）已经完全初始化完毕！
                await Browser.EnsureCoreWebView2Async();

                // ✅ Blink 已经初始化好了，才能安全赋值 Source
                Browser.Source = new Uri(url);
            });

            LogerHelper.Info($"WebView2 直播接收地址：{url}");
        }

        /// <summary>
        /// WebView2 导航完成后，执行自动点击播放的JS脚本。
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs after every navigation, whether it succeeded or not, since e.IsSuccess is not
            // checked.
            LogerHelper.Info("直播页面加载完成");

            // Tries once right away, then up to nine more times 500 ms apart, so it gives up after
            // about 4.5 seconds. A clicked big play button, an already-playing video or a
            // successful play() resolves true. Reaching ten attempts with neither element found
            // resolves false.
            string jsCode = @"
            new Promise((resolve, reject) => {
                const maxAttempts = 10; // Try a maximum of 10 times
                const checkInterval = 500; // Wait 500ms between each try
                let attempts = 0;

                const tryToPlay = () => {
                    attempts++;
                    console.log('Attempt ' + attempts + ' to find play button...');

                    // 1. Prioritize finding the big play button
                    var playBtn = document.querySelector('.button-bigPlay');
                    if (playBtn) {
                        console.log('Big play button found. Clicking.');
                        playBtn.click();
                        resolve(true); // Success, stop polling
                        return;
                    }

                    // 2. Fallback to directly operating on the video element
                    var video = document.getElementById('player-container-id');
                    if (video && typeof video.play === 'function') {
                        // Check if it's paused before trying to play
                        if (video.paused) {
                            console.log('Video element found and is paused. Attempting to play.');
                            video.play().then(() => {
                                console.log('Play command issued successfully.');
                                resolve(true); // Success, stop polling
                            }).catch(err => {
                                console.error('Video.play() was rejected:', err);
                                // We might resolve false here or let it keep trying
                            });
                        } else {
                            console.log('Video element found and is already playing.');
                            resolve(true); // Already playing, consider it a success
                        }
                        return;
                    }
            
                    // 3. If neither is found and we haven't exceeded max attempts, try again
                    if (attempts >= maxAttempts) {
                        console.error('Auto-play failed: Element not found after ' + maxAttempts + ' attempts.');
                        resolve(false); // Failure, stop polling
                        return;
                    }

                    // Schedule the next attempt
                    setTimeout(tryToPlay, checkInterval);
                };

                // Start the first attempt
                tryToPlay();
            });";

            // Errors are logged here because an exception escaping an async void handler would be
            // raised on the dispatcher.
            try
            {
                // 2. Execute the script and wait for its returned promise to complete
                string result = await Browser.ExecuteScriptAsync(jsCode);

                // The result is a JSON-encoded string and goes only to debug output.
                System.Diagnostics.Debug.WriteLine($"自动播放脚本执行完成，最终状态: {result}");
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"执行自动播放脚本时出错: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 模拟点击 WebView 中心位置
        /// </summary>
        private async void SimulateClickOnWebView()
        {
            // 获取窗口句柄
            var hwnd = new WindowInteropHelper(this).Handle;

            // 如果窗口没有句柄，说明窗口还没有创建
            if (hwnd == IntPtr.Zero)
                return;

            // 等待一段时间，给窗口时间来获取焦点
            await Task.Delay(300);

            // The 300 ms wait comes before bringing the window forward and clicking, and an
            // unhandled window (zero handle) returns before any of it.
            SetForegroundWindow(hwnd);  // 切换窗口并获取焦点

            // 获取 WebView2 在屏幕上的位置
            var point = Browser.PointToScreen(new Point(Browser.ActualWidth / 2, Browser.ActualHeight / 2)); // 获取 WebView2 中间点的屏幕坐标
            // The centre of the browser in screen pixels is truncated to ints; a browser 800 by
            // 600 at the screen origin gives (400, 300).
            var x = (int)point.X;
            var y = (int)point.Y;

            // 设置鼠标位置
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(x, y);

            // 模拟鼠标按下和释放 (左键点击)
            mouse_event(MOUSEEVENTF_LEFTDOWN, (uint)x, (uint)y, 0, UIntPtr.Zero);
            // The cursor has just been moved to that point, so the down/up pair clicks the
            // browser's centre.
            mouse_event(MOUSEEVENTF_LEFTUP, (uint)x, (uint)y, 0, UIntPtr.Zero);
        }

        /// <summary>
        /// Detaching the handler stops the auto-play script from running for navigations after
        /// closing.
        /// </summary>
        private void OnLiveVideoWinClosing(object sender, CancelEventArgs e)
        {
            // 取消订阅事件，防止在窗口关闭后还有回调触发
            Browser.NavigationCompleted -= WebView_NavigationCompleted;
            // The null check lets closing work while _timer is unset.
            _timer?.Stop();
        }

        // 事件：closeBtn.PreviewMouseDown
        private void OnCloseBtn_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A press that comes from a stylus or touch device is marked handled here, before the
            // button processes it.
            if (e.StylusDevice != null)
            {
                e.Handled = true;
            }
        }

        // 事件：closeBtn.Click
        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // 直接显示确认对话框
            ShowExitDialog(this);
        }



        /// <summary>
        /// 显示确认对话框并处理退出逻辑
        /// </summary>
        /// <param name="parentWin">父窗口</param>
        public void ShowExitDialog(Window parentWin)
        {
            // The dialog is owned by parentWin; only Yes closes the window, and No leaves the
            // stream running.
            var result = MessageBox.Show(parentWin, "您确定要退出直播吗?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // 执行退出操作
                this.Close();
            }
        }

    }
}
