/*
 * Hosts a WebView2 page in a window that shows itself on construction, navigates to a program URL
 * and, when given a positive duration, closes itself after that many seconds through a
 * DispatcherTimer. UpdateProgram reuses the same window and timer to switch the URL and restart
 * the countdown. Play and pause are driven by injecting scripts that click elements with the
 * play-pause-btn class in the loaded page. The Closing handler stops the timer and disposes the
 * browser, so the countdown, the confirmed close button and CloseWin all end there.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using QuaveTro.Infrastructure.Helpers;
using WelriVan.Infrastructure.Logging;
using Microsoft.Web.WebView2.Core;

namespace QuaveTro.Shell.Views
{
    public partial class ProgramPlayback : Window
    {
        private const string LogPrefix = "[节目单]";
        /// <summary>
        /// Null until a positive duration is supplied; once created it is reused by UpdateProgram
        /// and cleared when the window closes.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// A continueTimeSecond of zero or less leaves the window open until it is closed
        /// explicitly.
        /// </summary>
        public ProgramPlayback(string url, int continueTimeSecond)
        {
            InitializeComponent();
            ImgLogo.Source = IconHelper.GetAppImageSource();
            try
            {
                if (Browser == null)
                {
                    AppLog.Error("节目播放浏览器browser值为null错误", null, LogPrefix);
                    return;
                }
                // The window is shown before navigation starts, so it appears immediately with the
                // logo while the page loads.
                Show();
                Browser.NavigationCompleted += WebView_NavigationCompleted;
                // The task is discarded, so the constructor does not wait for WebView2
                // initialisation; the countdown below starts right away rather than when the page
                // has loaded.
                _ = InitWebView2Async(url);

                if (continueTimeSecond > 0)
                {
                    _timer = new DispatcherTimer();
                    _timer.Interval = TimeSpan.FromSeconds(continueTimeSecond);
                    // The timer is stopped inside its own tick so it fires only once; for example,
                    // a value of 60 closes the window 60 seconds after construction.
                    _timer.Tick += (s, e) => { _timer.Stop(); Close(); };
                    _timer.Start();
                }
            }
            catch (Exception e)
            {
                AppLog.Error("节目播放初始化错误", e, LogPrefix);
            }
        }

        public void UpdateProgram(string url, int continueTimeSecond)
        {
            try
            {
                // Stopping first means the old countdown never survives an update, even when the
                // new duration is zero or less, in which case the window then stays open.
                if (_timer != null) { _timer.Stop(); }
                if (continueTimeSecond > 0)
                {
                    // The tick handler is attached only when the timer is first created, so
                    // repeated updates do not stack handlers.
                    if (_timer == null)
                    {
                        _timer = new DispatcherTimer();
                        _timer.Tick += (s, e) => { _timer.Stop(); Close(); };
                    }
                    // Setting Interval and starting again restarts the countdown from the full
                    // value: a window due to close in 20 seconds that is updated with 30 now
                    // closes 30 seconds after the update.
                    _timer.Interval = TimeSpan.FromSeconds(continueTimeSecond);
                    _timer.Start();
                }
                // new Uri throws on a relative or malformed string; the catch logs it, and the
                // timer changes made above still stand.
                Browser.Source = new Uri(url);
                AppLog.Info($"WebView2 节目播放地址更新：{url}", LogPrefix);
            }
            catch (Exception e)
            {
                AppLog.Error("更新节目播放失败", e, LogPrefix);
            }
        }

        private async Task InitWebView2Async(string url)
        {
            // Invoke runs the async lambda on the UI thread and returns its Task, which is awaited
            // so the log below comes only after the source has been set.
            await Dispatcher.Invoke(async () =>
            {
                // CoreWebView2 must exist before scripts can run; the play and pause methods check
                // for it and do nothing until this completes.
                await Browser.EnsureCoreWebView2Async();
                Browser.Source = new Uri(url);
            });
            // Logged when navigation has been started; completion is reported separately by
            // WebView_NavigationCompleted.
            AppLog.Info($"WebView2 节目播放地址：{url}", LogPrefix);
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            AppLog.Info("节目播放页面加载完成", LogPrefix);
        }

        private void OnProgramPlaybackWinClosing(object sender, CancelEventArgs e)
        {
            // Unhooking and disposing here covers every close path, and clearing the timer keeps a
            // pending tick from calling Close again.
            Browser.NavigationCompleted -= WebView_NavigationCompleted;
            if (_timer != null) { _timer.Stop(); _timer = null; }
            Browser?.Dispose();
        }

        private void OnCloseBtn_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowExitDialog(this);
        }

        /// <summary>
        /// Closes this window only on Yes; parentWin is just the owner of the modal message box.
        /// </summary>
        public void ShowExitDialog(Window parentWin)
        {
            var result = MessageBox.Show(parentWin, "您确定要退出节目播放吗?", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes without asking; cleanup still runs through the Closing handler.
        /// </summary>
        public void CloseWin()
        {
            Close();
        }

        public async Task ControlPlayAsync()
        {
            try
            {
                await Dispatcher.InvokeAsync(async () =>
                {
                    // If the browser has not finished initialising, the call does nothing and logs
                    // nothing.
                    if (Browser != null && Browser.CoreWebView2 != null)
                    {
                        // Selection order: the first button whose inline style contains 100px or
                        // whose image src contains play, then the second button when there are at
                        // least two, otherwise the first. img.src is the resolved absolute URL, so
                        // the play test matches anywhere in that URL.
                        string js = @"
                            (function() {
                                const btns = document.querySelectorAll('.play-pause-btn');
                                if (!btns || btns.length === 0) return 'no .play-pause-btn found';
                                for (let btn of btns) {
                                    const style = btn.getAttribute('style') || '';
                                    const img = btn.querySelector('img');
                                    const imgSrc = img ? img.src : '';
                                    if (style.includes('100px') || imgSrc.includes('play')) {
                                        btn.click();
                                        btn.dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true }));
                                        return 'clicked play button by style/img';
                                    }
                                }
                                if (btns.length >= 2) {
                                    btns[1].click();
                                    btns[1].dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true }));
                                    return 'clicked play button by index 1';
                                }
                                btns[0].click();
                                btns[0].dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true }));
                                return 'clicked fallback index 0 for play';
                            })();
                        ";
                        // ExecuteScriptAsync returns the script's result JSON-encoded, so the
                        // logged value is the returned string in quotes.
                        var result = await Browser.ExecuteScriptAsync(js);
                        AppLog.Info($"执行 ProgramPlayback togglePlay JS 成功，返回: {result}", LogPrefix);
                    }
                });
            }
            catch (Exception ex)
            {
                AppLog.Error($"执行 ProgramPlayback togglePlay JS 异常", ex, LogPrefix);
            }
        }

        public async Task ControlPauseAsync()
        {
            try
            {
                await Dispatcher.InvokeAsync(async () =>
                {
                    if (Browser != null && Browser.CoreWebView2 != null)
                    {
                        // Selection: the first button whose image src contains pause or, when
                        // there are at least two buttons, the first whose style lacks 100px;
                        // otherwise the first button. With a 100px play button followed by an
                        // unstyled one, the second is clicked.
                        string js = @"
                            (function() {
                                const btns = document.querySelectorAll('.play-pause-btn');
                                if (!btns || btns.length === 0) return 'no .play-pause-btn found';
                                for (let btn of btns) {
                                    const style = btn.getAttribute('style') || '';
                                    const img = btn.querySelector('img');
                                    const imgSrc = img ? img.src : '';
                                    if (imgSrc.includes('pause') || (!style.includes('100px') && btns.length >= 2)) {
                                        btn.click();
                                        btn.dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true }));
                                        return 'clicked pause button by style/img';
                                    }
                                }
                                btns[0].click();
                                btns[0].dispatchEvent(new MouseEvent('click', { bubbles: true, cancelable: true }));
                                return 'clicked pause button by index 0';
                            })();
                        ";
                        var result = await Browser.ExecuteScriptAsync(js);
                        AppLog.Info($"执行 ProgramPlayback togglePause JS 成功，返回: {result}", LogPrefix);
                    }
                });
            }
            catch (Exception ex)
            {
                AppLog.Error($"执行 ProgramPlayback togglePause JS 异常", ex, LogPrefix);
            }
        }
    }
}
