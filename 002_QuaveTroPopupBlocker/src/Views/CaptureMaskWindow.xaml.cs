/*
 * Masks a target window with a topmost, DPI-aware overlay centred on it and shows a confirm bubble
 * placed away from the screen edges. Once the handle exists, OnSourceInitialized sizes and centres
 * the overlay from the target's device-pixel rectangle, picks one bubble panel and pins the window
 * topmost. Esc, Cancel, Confirm and deactivation all close through SafeClose, and IsConfirmed ends
 * true only after Confirm.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using QuaveTro.PopupBlocker.Core;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.Views
{
    /// <summary>
    /// 捕获遮罩窗口：带“拦截/忽略”确认气泡，支持边缘避让
    /// </summary>
    public partial class CaptureMaskWindow : Window
    {
        public WindowInfo TargetWindow { get; private set; }

        /// <summary>
        /// 标记是否由气泡中的按钮触发确认
        /// </summary>
        public bool IsConfirmed { get; private set; } = false;

        // 防止重复关闭
        private bool _isClosing = false;

        public CaptureMaskWindow(WindowInfo info)
        {
            InitializeComponent();
            // A null info throws. A null, empty or whitespace title shows a placeholder instead.
            TargetWindow = info ?? throw new ArgumentNullException(nameof(info));
            TxtWindowTitle.Text = string.IsNullOrWhiteSpace(info.Title) ? "无标题窗口" : info.Title;

            // 绑定键盘 Esc 强行退出
            this.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape) SafeClose();
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (!NativeMethods.GetWindowRect(TargetWindow.Hwnd, out var rect)) return;

            GetDpiScaling(out double dpiX, out double dpiY);

            // A. 物理坐标 -> WPF 逻辑尺寸
            double physicalWidth = (rect.Right - rect.Left) / dpiX;
            double physicalHeight = (rect.Bottom - rect.Top) / dpiY;

            // B. 计算中心点（逻辑单位）
            double physicalCenterX = (rect.Left + rect.Right) / 2.0 / dpiX;
            double physicalCenterY = (rect.Top + rect.Bottom) / 2.0 / dpiY;

            // The 240 by 100 minimums leave room for the bubble. Centring uses the enlarged size,
            // so a small target is overhung evenly. In the example, Left = 200 - 133.33 = 66.67.
            this.Width = Math.Max(physicalWidth, 240.0);
            this.Height = Math.Max(physicalHeight, 100.0);

            // C. 调整窗体位置到原窗口正中心
            this.Left = physicalCenterX - (this.Width / 2.0);
            this.Top = physicalCenterY - (this.Height / 2.0);

            // Must run after Left, Top, Width and Height are set, since the edge checks read them.
            ApplyEdgeCollisionLayout(dpiX, dpiY);

            // D. 强制置顶
            var hwnd = new WindowInteropHelper(this).Handle;
            // Converts the logical bounds back to device pixels, e.g. 66.67 × 1.5 = 100.
            NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_TOPMOST,
                (int)(this.Left * dpiX), (int)(this.Top * dpiY),
                (int)(this.Width * dpiX), (int)(this.Height * dpiY),
                NativeMethods.SWP_SHOWWINDOW);

            Activate();
            this.Focus();
        }

        /// <summary>
        /// 防覆盖气泡碰撞检测
        /// </summary>
        private void ApplyEdgeCollisionLayout(double dpiX, double dpiY)
        {
            // cbSize must be filled before GetMonitorInfo. rcWork is the work area, in device
            // pixels, of the monitor nearest the target.
            var monitor = NativeMethods.MonitorFromWindow(TargetWindow.Hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
            var monitorInfo = new NativeMethods.MONITORINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.MONITORINFO)) };
            NativeMethods.GetMonitorInfo(monitor, ref monitorInfo);

            double deviceLeft = this.Left * dpiX;
            double deviceRight = (this.Left + this.Width) * dpiX;
            double deviceTop = this.Top * dpiY;
            double deviceBottom = (this.Top + this.Height) * dpiY;

            // Each flag is true when that mask edge lies more than 12 device pixels outside the
            // work area. leftBeyondRight tests the right edge and topBeyondLeft the left edge.
            bool leftBeyondRight = deviceRight > monitorInfo.rcWork.Right + 12.0;
            bool topBeyondLeft = deviceLeft < monitorInfo.rcWork.Left - 12.0;
            bool topBeyondBottom = deviceBottom > monitorInfo.rcWork.Bottom + 12.0;
            bool topBeyondTop = deviceTop < monitorInfo.rcWork.Top - 12.0;

            // 两侧同时越界时取消避让
            if (topBeyondLeft && leftBeyondRight) { topBeyondLeft = false; leftBeyondRight = false; }
            if (topBeyondTop && topBeyondBottom) { topBeyondTop = false; topBeyondBottom = false; }

            // All panels collapse first, so exactly one ends up visible. The order is: right
            // overflow shows LeftPanel, left overflow RightPanel, bottom overflow TopPanel, top
            // overflow BottomPanel, otherwise CenterPanel.
            CenterPanel.Visibility = Visibility.Collapsed;
            LeftPanel.Visibility = Visibility.Collapsed;
            RightPanel.Visibility = Visibility.Collapsed;
            TopPanel.Visibility = Visibility.Collapsed;
            BottomPanel.Visibility = Visibility.Collapsed;

            if (leftBeyondRight) LeftPanel.Visibility = Visibility.Visible;
            else if (topBeyondLeft) RightPanel.Visibility = Visibility.Visible;
            else if (topBeyondBottom) TopPanel.Visibility = Visibility.Visible;
            else if (topBeyondTop) BottomPanel.Visibility = Visibility.Visible;
            else CenterPanel.Visibility = Visibility.Visible;
        }

        private void GetDpiScaling(out double dpiX, out double dpiY)
        {
            // Scale stays 1.0 when no composition target exists. Otherwise M11 and M22 give the
            // horizontal and vertical device scale.
            var source = PresentationSource.FromVisual(this);
            dpiX = 1.0; dpiY = 1.0;
            if (source?.CompositionTarget != null)
            {
                dpiX = source.CompositionTarget.TransformToDevice.M11;
                dpiY = source.CompositionTarget.TransformToDevice.M22;
            }
        }

        // ==================== 事件处理 ====================

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // 失去激活时直接关闭（相当于“忽略”）
            if (!IsConfirmed) SafeClose();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => SafeClose();

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            SafeClose();
        }

        /// <summary>
        /// 安全关闭，防止 Close 之前的工作再次触发 Deactivated
        /// </summary>
        private void SafeClose()
        {
            // Several handlers can close the window, and the flag turns later calls into no-ops.
            // Unhooking Deactivated keeps the deactivation caused by Close from re-entering.
            if (_isClosing) return;
            _isClosing = true;
            Deactivated -= Window_Deactivated;
            Close();
        }
    }
}
