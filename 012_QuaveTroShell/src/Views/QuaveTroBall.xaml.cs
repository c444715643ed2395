using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using QuaveTro.Infrastructure.Utils;

namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// QuaveTroBall.xaml 的交互逻辑
    /// </summary>
    public partial class QuaveTroBall : Window
    {
        /// <summary>
        /// Tracks whether the menu is expanded, and so which storyboard ToggleExpandState plays
        /// next. It flips on every click, so it relies on clicks alternating with the animations.
        /// </summary>
        bool _isShow = false;

        private Point _startPoint;
        /// <summary>
        /// Set once a move passes DragThreshold. The mouse-up handler reads it so that a drag does
        /// not also count as a click.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Distance in window coordinates that the pointer must move on either axis, while
        /// captured, before a press turns into a drag.
        /// </summary>
        private const double DragThreshold = 5.0; // 拖动阈值

        // ========== 以下三行用于多屏 DPI 动态布局调整 ==========
        private double _targetPhysicalWidth = 413.0;   // 展开状态物理像素宽度
        /// <summary>
        /// Fixed height in physical pixels. ApplyDpiSize divides it by the vertical scale, so at
        /// 150% the window gets 86 / 1.5 ≈ 57.3 logical units.
        /// </summary>
        private const double TargetPhysicalHeight = 86;
        /// <summary>
        /// WM_DPICHANGED is sent when the window moves to a monitor with a different scale, or when
        /// the scale changes.
        /// </summary>
        private const int WM_DPICHANGED = 0x02E0;       // DPI 变化消息
        // =====================================================

        public QuaveTroBall()
        {
            InitializeComponent();
            // The buttons that the feature config turns off are left out, as CalculateDynamicWidth counts them.
            var features = WelriVan.Infrastructure.Commons.EndpointConfig.Features;
            if (features != null)
            {
                BtnFile.Visibility = features.ShowFile ? Visibility.Visible : Visibility.Collapsed;
                BtnLockScreen.Visibility = features.ShowLockScreen ? Visibility.Visible : Visibility.Collapsed;
                BtnSchedule.Visibility = features.ShowSchedule ? Visibility.Visible : Visibility.Collapsed;
                BtnHomework.Visibility = features.ShowHomework ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>Opens the folder of the files sent to this device (FileDownloadManager keeps them there under their own names).</summary>
        private void BtnFile_Click(object sender, RoutedEventArgs e)
        {
            string dir = System.IO.Path.Combine(WelriVan.Infrastructure.Commons.Constant.FileStorageDir,
                WelriVan.Infrastructure.Services.FileDownload.FileCategory.Transmission.ToString().ToLower());
            System.IO.Directory.CreateDirectory(dir);
            System.Diagnostics.Process.Start("explorer.exe", dir);
        }

        /// <summary>Locks the screen: Openexe records the lock and starts LockScreen.exe, which sits beside the shell.</summary>
        private void BtnLockScreen_Click(object sender, RoutedEventArgs e) =>
            WelriVan.Infrastructure.Services.Exework.Openexe(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LockScreen.exe"));

        private void BtnSchedule_Click(object sender, RoutedEventArgs e) => CalendarDay.GetInstance().Show();

        private void BtnHomework_Click(object sender, RoutedEventArgs e) => Homework.GetInstance().Show();

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call must run first, so that the HwndSource exists before the hook is added
            // and PresentationSource is queried.
            base.OnSourceInitialized(e);

            // 根据开关计算实际需要的动态宽度
            _targetPhysicalWidth = CalculateDynamicWidth();
            
            // 动态改变宽高，确保只按需撑宽，没有的按钮处内部区域不会遮盖底部画布
            Canvas1.Width = _targetPhysicalWidth;
            // Both the canvas and the menu border take the computed width, so that the expanded
            // area never covers more than the visible buttons need.
            MenuBorder.Width = _targetPhysicalWidth;

            // 钩住 DPI 变化消息
            var hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            // The direct cast assumes a HwndSource is present. That holds once OnSourceInitialized
            // has run for a top-level Window.
            hwndSource.AddHook(WndProc);

            // 首次根据当前缩放因子应用尺寸
            ApplyDpiSize();

            // 初始定位
            PositionWindowOnPrimaryScreen();
        }

        /// <summary>
        /// 计算有可见功能按钮时的动态展开宽度
        /// </summary>
        private double CalculateDynamicWidth()
        {
            // Each enabled feature flag adds one button. The count ranges from 0 to 4.
            int visibleCount = 0;
            var features = WelriVan.Infrastructure.Commons.EndpointConfig.Features;
            if (features != null)
            {
                if (features.ShowFile) visibleCount++;
                if (features.ShowLockScreen) visibleCount++;
                if (features.ShowSchedule) visibleCount++;
                if (features.ShowHomework) visibleCount++;
            }
            else
            {
                // With no feature config, the layout assumes all four buttons, which gives the
                // full 413 width.
                visibleCount = 4; // 测试/配置缺失时回退为展示全部
            }

            // 4个按钮时 100%(413)，每少一个按钮则逻辑缩减 60 个单位
            return 413 - (4 - visibleCount) * 60; 
        }

        /// <summary>
        /// 将窗口逻辑尺寸设置为目标物理像素值的逆缩放倍数
        /// </summary>
        private void ApplyDpiSize()
        {
            // TransformToDevice gives the current device scale. M11 and M22 are 1.0 at 96 DPI, and
            // 1.5 at 144 DPI.
            var src = PresentationSource.FromVisual(this);
            Matrix m = src.CompositionTarget.TransformToDevice;
            double scaleX = m.M11;   // 水平缩放因子
            double scaleY = m.M22;   // 垂直缩放因子
            // Logical size is the physical target divided by the scale, so the ball stays the same
            // physical size on every monitor. At 150% with 2 buttons, 293 / 1.5 ≈ 195.3 logical
            // width.
            this.Width = _targetPhysicalWidth / scaleX;
            this.Height = TargetPhysicalHeight / scaleY;
        }

        /// <summary>
        /// 窗口消息钩子：拦截 WM_DPICHANGED，自动调整尺寸
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any other message falls through with handled left false, so WPF's own processing
            // still runs.
            if (msg == WM_DPICHANGED)
            {
                // Deferred so that WPF applies the new DPI first and the transform is current when
                // the size is recomputed.
                Dispatcher.BeginInvoke(new Action(ApplyDpiSize));
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 将窗口定位在主屏幕右侧（使用 WinForms Screen）
        /// </summary>
        private void PositionWindowOnPrimaryScreen()
        {
            // The first placement always targets the primary screen, wherever the window was
            // created.
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            // WinForms Screen reports physical pixels. They must be converted before they are
            // compared with WPF Left and Top, which are logical units.
            var boundsWpf = GetLogicalBounds(screen);

            // Aligns the right edge of the window with the right edge of the screen.
            Left = boundsWpf.Right - this.Width;
            Top = boundsWpf.Top + this.Width / 2;
        }
            /// <summary>
        /// 获取屏幕的 WPF 逻辑边界（已除以 DPI 缩放因子）
        /// </summary>
        /// <param name="screen">WinForms Screen 对象</param>
        /// <returns>WPF 逻辑坐标和尺寸的 Rect</returns>
        public static Rect GetLogicalBounds(System.Windows.Forms.Screen screen)
        {
            // DPI is read from the desktop device context (hwnd zero). That is the system DPI, not
            // the DPI of the given screen, so every screen is scaled by the same factor.
            float dpiX, dpiY;
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
            }
            // 缩放因子：物理 DPI 除以 96（WPF 逻辑 DPI）
            double scaleX = dpiX / 96.0;
            // Example: at 144 DPI the scale is 1.5, so a 1920×1080 screen becomes 1280×720 logical
            // units.
            double scaleY = dpiY / 96.0;

            // 将物理坐标和尺寸转换为 WPF 逻辑坐标
            return new Rect(
                screen.Bounds.Left / scaleX,
                screen.Bounds.Top / scaleY,
                screen.Bounds.Width / scaleX,
                screen.Bounds.Height / scaleY
            );
        }

        /// <summary>
        /// 确保窗口完全位于屏幕可用工作区内（防止错位）
        /// </summary>
        private void EnsureWindowWithinBounds()
        {
            // The screen is chosen from the window handle, so no logical-to-physical conversion
            // of Left and Top is needed.
            var screen = System.Windows.Forms.Screen.FromHandle(
                new WindowInteropHelper(this).Handle);
            var bounds = QuaveTro.Infrastructure.Utils.DpiHelper.GetLogicalBounds(screen);

            // Each edge is clamped separately. Left and Top come first, then the right and bottom
            // overflow.
            if (Left < bounds.Left)
                Left = bounds.Left;
            if (Top < bounds.Top)
                Top = bounds.Top;
            if (Left + this.Width > bounds.Right)
                Left = bounds.Right - this.Width;
            if (Top + this.Height > bounds.Bottom)
                Top = bounds.Bottom - this.Height * 2;
        }

        /// <summary>
        /// 鼠标按下，记录起始位置并捕获鼠标（为后续拖动移动准备）
        /// </summary>
        private void Ball_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving even when the
            // pointer leaves the ball before release.
            UIElement element = (UIElement)sender;
            element.CaptureMouse(); // 鼠标捕获，保证后续事件一定能收到
            _startPoint = e.GetPosition(this);
            // The drag flag is reset on every press, so a stale true from an earlier drag cannot
            // suppress this click.
            _isDragging = false;
            // 不调用 DragMove()
        }

        /// <summary>
        /// 鼠标移动：当左键按下且已捕获时，判断是否达到拖动阈值，触发 DragMove()
        /// </summary>
        private void Ball_MouseMove(object sender, MouseEventArgs e)
        {
            // 仅在左键按下且已捕获鼠标的情况下才处理拖动
            if (Mouse.LeftButton == MouseButtonState.Pressed && ((UIElement)sender).IsMouseCaptured)
            {
                // Position relative to the window. It is compared with the press point taken in
                // the same coordinate space.
                Point currentPoint = e.GetPosition(this);
                if (Math.Abs(currentPoint.X - _startPoint.X) > DragThreshold ||
                    Math.Abs(currentPoint.Y - _startPoint.Y) > DragThreshold)
                {
                    // Set before DragMove, so the following mouse-up sees a drag and does not
                    // toggle the menu.
                    _isDragging = true;
                    ((UIElement)sender).ReleaseMouseCapture(); // 开始移动前释放捕获
                    // Capture must be released before DragMove. DragMove needs the left button to
                    // be down and throws InvalidOperationException otherwise, for example when the
                    // button was released meanwhile. The empty catch absorbs that.
                    try
                    {
                        // DragMove blocks until the user releases the button, so the bounds check
                        // below runs only after the move has ended.
                        DragMove(); // 由系统接管窗口移动
                    }
                    catch { /* 防止拖动过程中的无效操作 */ }
                    EnsureWindowWithinBounds(); // 移动结束后进行边界校正
                }
            }
        }

        /// <summary>
        /// 鼠标松开：若没有发生拖动，则执行单击（打开/关闭）操作
        /// </summary>
        private void Ball_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture(); // 释放鼠标捕获
            // Only a press-and-release without passing the threshold counts as a click.
            if (!_isDragging)
            {
                ToggleExpandState(); // 单击展开/收起
            }
            // Cleared here as well as on press, so the next gesture starts from a known state.
            _isDragging = false;
        }

        private void ToggleExpandState()
        {
            // 通过属性动画显示/隐藏菜单
            Storyboard sb1 = (Storyboard)this.FindResource("UnShow"); // 隐藏菜单
            // FindResource throws if either key is missing from the window's resources.
            Storyboard sb2 = (Storyboard)this.FindResource("OnShow"); // 显示菜单

            if (_isShow)
            {
                sb1.Begin(this);
            }
            else
            {
                sb2.Begin(this);
            }
            // The flag is flipped right after Begin is called, not when the animation finishes. A
            // fast second click reverses the direction mid-animation.
            _isShow = !_isShow;
        }
    }
}
