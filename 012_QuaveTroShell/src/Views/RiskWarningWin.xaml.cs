/*
 * Keeps at most one scrolling warning strip across the top of the primary screen, tracked in the
 * static _instance under _lock, with a click-through window style. Show sends its work to the
 * application dispatcher, then either creates and shows a window or updates the existing one's
 * text and restarts its scroll. The scroll makes _playTimes passes of 10 seconds and then calls
 * CloseWindow. A DispatcherTimer set to the total plus 2 seconds also calls it, in case Completed
 * never fires. The Closed handler clears _instance, so the next Show builds a fresh window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// RiskWarningWin.xaml 的交互逻辑
    /// </summary>
    public partial class RiskWarningWin : Window
    {
        /// <summary>
        /// Same extended-style flags that SetClickThroughStyle ORs into the window.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        // 单例游标，确保只显示一条
        private static RiskWarningWin _instance;
        private static readonly object _lock = new object();

        private int _playTimes;
        /// <summary>
        /// Length of one pass in seconds; the timer total and the repeat length both use it.
        /// </summary>
        private double _animationDurationSeconds = 10;
        private DispatcherTimer _autoCloseTimer;

        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        // 构造函数私有，只能通过 Show 方法调用
        private RiskWarningWin()
        {
            InitializeComponent();

            // 关键：先设置定位属性，防止渲染回溯
            this.Left = 0;
            this.Top = 0;
            // Height is not set here and comes from the XAML; UpdateConfig uses it for vertical
            // centring.
            this.Width = SystemParameters.PrimaryScreenWidth;

            this.ShowInTaskbar = false; // 优化：不在任务栏显示，避免误关干扰
            this.Focusable = false;

            // 稳健性：窗口关闭时释放单例引用
            this.Closed += (s, e) =>
            {
                lock (_lock)
                {
                    _instance = null;
                }
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetClickThroughStyle();
        }

        private void SetClickThroughStyle()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW);
        }

        // =========================================================
        // 静态入口方法
        // 外部调用此方法，内部处理单例和线程调度
        // =========================================================
        public static void Show(string playText, int playTimes = 3, string fontColor = "#FFFFFF", double fontSize = 18, string fontFamily = "Microsoft YaHei")
        {
            // 使用 SafeInvoke 解决多线程安全问题
            SafeInvoke(() =>
            {
                // Runs on the UI thread through SafeInvoke. The lock keeps the create-or-update
                // check and the assignment together.
                lock (_lock)
                {
                    // 如果实例不存在，或者被关闭过，创建新实例
                    if (_instance == null)
                    {
                        // The config is applied before the window is shown, so the measurement in
                        // Loaded sees the new text.
                        _instance = new RiskWarningWin();
                        _instance.UpdateConfig(playText, playTimes, fontColor, fontSize, fontFamily);
                        _instance.Show();
                    }
                    else
                    {
                        // 如果实例已存在，更新内容并重新开始滚动
                        _instance.UpdateConfig(playText, playTimes, fontColor, fontSize, fontFamily);
                        // Loaded does not fire again for a window already shown, so the scroll has
                        // to be restarted here.
                        _instance.RestartAnimation();
                    }
                }
            });
        }

        // 提供静态关闭方法（可选）
        public static void CloseWindow()
        {
            // Completed and the timer call this on the UI thread, so it runs at once. Close fires
            // Closed, which takes _lock again on the same thread; Monitor locks are re-entrant, so
            // this does not deadlock.
            SafeInvoke(() =>
            {
                lock (_lock)
                {
                    if (_instance != null)
                    {
                        _instance.CloseInternal();
                        _instance = null;
                    }
                }
            });
        }

        // 【工具方法】线程安全调度
        private static void SafeInvoke(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // Without a running Application, the request is dropped silently.
            if (dispatcher == null) return;

            // CheckAccess: 判断当前是否在 UI 线程
            // 如果在，直接执行（避免排队延迟）
            // 如果不在，通过 BeginInvoke 异步调度（不阻塞当前线程 - 稳）
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Queued and not awaited: the caller returns before the window is created or
                // updated.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }

        // ================= 实例方法 =================

        private void UpdateConfig(string text, int times, string color, double size, string family)
        {
            // Fallbacks: times of zero or less become 3, blank text becomes the default message,
            // and a size of zero or less becomes 18.
            _playTimes = times <= 0 ? 3 : times;
            string content = string.IsNullOrWhiteSpace(text) ? "禁止观看不良画面" : text;

            Brush fontColor = null;
            // Any exception from the conversion or the cast falls back to white.
            try { fontColor = (SolidColorBrush)new BrushConverter().ConvertFrom(color) ?? Brushes.White; }
            catch { fontColor = Brushes.White; }

            FontFamily fontPath = null;
            // If the FontFamily constructor throws, Microsoft YaHei is used instead.
            try { fontPath = new FontFamily(family); }
            catch { fontPath = new FontFamily("Microsoft YaHei"); }

            ScrollingText.Text = content;
            ScrollingText.Foreground = fontColor;
            ScrollingText.FontSize = size <= 0 ? 18 : size;
            ScrollingText.FontFamily = fontPath;

            // Estimates line height as 1.5 × font size: a height of 40 and size 18 give 27, so the
            // top is 6.5.
            Canvas.SetTop(ScrollingText, (this.Height - (ScrollingText.FontSize * 1.5)) / 2);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartAnimationSequence();
        }

        private void RestartAnimation()
        {
            // Stops the old timer first so it cannot close the window partway through the new run.
            if (_autoCloseTimer != null) _autoCloseTimer.Stop();
            StartAnimationSequence();
        }

        private void StartAnimationSequence()
        {
            // 计算最新宽度
            ScrollingText.UpdateLayout();
            ScrollingText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textWidth = ScrollingText.DesiredSize.Width;
            double windowWidth = SystemParameters.PrimaryScreenWidth;

            DoubleAnimation animation = new DoubleAnimation();
            animation.From = windowWidth;
            animation.To = -textWidth;
            animation.Duration = new Duration(TimeSpan.FromSeconds(_animationDurationSeconds));
            // The iteration count repeats the whole pass _playTimes times before Completed fires.
            animation.RepeatBehavior = new RepeatBehavior(_playTimes);
            animation.FillBehavior = FillBehavior.Stop;
            animation.Completed += (s, e) => CloseWindow(); // 动画结束复用关闭逻辑

            // Clearing first drops the previous clock, so the new animation starts cleanly from
            // From.
            TextTransform.BeginAnimation(TranslateTransform.XProperty, null);
            TextTransform.BeginAnimation(TranslateTransform.XProperty, animation);

            // 兜底自动关闭
            double autoCloseDuration = (_animationDurationSeconds * _playTimes) + 2.0;
            _autoCloseTimer = new DispatcherTimer();
            _autoCloseTimer.Interval = TimeSpan.FromSeconds(autoCloseDuration);
            _autoCloseTimer.Tick += (s, e) => CloseWindow();
            _autoCloseTimer.Start();
        }

        /// <summary>
        /// Stopping the timer first prevents a second CloseWindow. Close then raises Closed, which
        /// clears _instance.
        /// </summary>
        private void CloseInternal()
        {
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer = null;
            }
            this.Close();
        }
    }
}
