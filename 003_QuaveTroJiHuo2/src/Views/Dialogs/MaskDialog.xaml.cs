/*
 * A window that covers its parent with a 5-pixel inset and follows the parent as it moves or
 * resizes. It refuses every close request until SetStatus has run. SetStatus picks a title,
 * subtitle, colour and delay from a ReInstallStatus. For the two activated states it invokes
 * OnSuccessNavigate at once. It then starts DelayedCloseDialog, which sets _allowClose and closes
 * the window after the delay. OnClosed detaches the handlers from the parent.
 */
using QuaveTro.Infrastructure.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace QuaveTro.JiHuo2.Views.Dialogs
{
    public partial class MaskDialog : Window
    {
        /// <summary>
        /// Invoked synchronously inside SetStatus for AlreadyActivated and ReinstallSuccess, while
        /// the mask is still shown; if it is null, no navigation happens.
        /// </summary>
        public Action OnSuccessNavigate { get; set; }
        /// <summary>
        /// Read by OnClosing; only DelayedCloseDialog sets it to true, so nothing can close the
        /// window before SetStatus starts the timer.
        /// </summary>
        private bool _allowClose = false;
        /// <summary>The window whose move and resize handlers are attached, even when Owner could not be set.</summary>
        private Window _parent;

        /// <summary>
        /// With a null or hidden win, the dialog is centred on screen and tracks nothing. If
        /// assigning Owner throws, the failure is ignored, and the move and resize handlers are
        /// still attached.
        /// </summary>
        public MaskDialog(Window win)
        {
            InitializeComponent();

            if (win != null && win.IsVisible)
            {
                _parent = win;
                try { this.Owner = win; } catch { }
                win.LocationChanged += ParentWindow_PositionOrSizeChanged;
                win.SizeChanged += ParentWindow_PositionOrSizeChanged;
                UpdatePosition(win);
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            this.PreviewKeyDown += (s, e) =>
            {
                // Alt+F4 arrives as Key.System with SystemKey F4; marking it handled stops it
                // here, and OnClosing would cancel such a close anyway.
                if (e.Key == System.Windows.Input.Key.System && e.SystemKey == System.Windows.Input.Key.F4)
                    e.Handled = true;
            };
        }

        private void ParentWindow_PositionOrSizeChanged(object sender, EventArgs e)
        {
            if (sender is Window win)
                UpdatePosition(win);
        }

        /// <summary>
        /// Example: a parent 1000×700 at (100,50) gives a 990×690 mask at (105,55). A parent 250
        /// wide still gets a 300-wide mask, which overhangs its right edge. Any exception from
        /// setting these values is swallowed.
        /// </summary>
        private void UpdatePosition(Window win)
        {
            if (win == null || !win.IsVisible) return;
            try
            {
                this.Width = Math.Max(300, win.ActualWidth - 10);
                this.Height = Math.Max(200, win.ActualHeight - 10);
                this.Left = win.Left + 5;
                this.Top = win.Top + 5;
            }
            catch { }
        }

        /// <summary>
        /// Cancels every close, including Close() called from code, until _allowClose is true.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!_allowClose)
            {
                // 禁止通过 Alt+F4 或 Close() 关闭弹窗，直到延时关闭时显式放行
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// Unsubscribing removes the parent's references to this dialog, so a closed mask no longer
        /// reacts to the parent moving.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_parent != null)
            {
                _parent.LocationChanged -= ParentWindow_PositionOrSizeChanged;
                _parent.SizeChanged -= ParentWindow_PositionOrSizeChanged;
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// 状态收口：根据 Service 探测获得的 ReInstallStatus 更新标题和副标题
        /// </summary>
        public void SetStatus(ReInstallStatus status)
        {
            // Every case overwrites this value, so the window closes between 1000 and 1500 ms
            // after SetStatus is called.
            int delay = 1200; // 默认延迟

            switch (status)
            {
                // Both activated states share this branch, which navigates before the 1000 ms
                // close delay even begins.
                case ReInstallStatus.AlreadyActivated:
                case ReInstallStatus.ReinstallSuccess:
                    titleText.Text = "设备授权就绪";
                    subtitleText.Text = "欢迎使用校园集控系统，即将进入管理主页...";
                    titleText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#10B981")); // 绿色
                    delay = 1000; // 已绑定，极速跳转

                    // 立刻触发跳转页面
                    OnSuccessNavigate?.Invoke();
                    break;

                case ReInstallStatus.ReinstallPending:
                    titleText.Text = "设备待审核";
                    subtitleText.Text = "设备绑定已提交，请联系管理员在后台审核解封";
                    titleText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B")); // 黄色
                    delay = 1500;
                    break;

                case ReInstallStatus.NetworkError:
                    titleText.Text = "网络连接异常";
                    subtitleText.Text = "未连接到服务器，请检查网络设置或手动绑定";
                    titleText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF4444")); // 红色
                    delay = 1500;
                    break;

                case ReInstallStatus.NoRecord:
                    titleText.Text = "欢迎使用集控管理系统";
                    subtitleText.Text = "当前设备尚未绑定，请输入机构代码进行首次绑定";
                    titleText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6")); // 蓝色
                    delay = 1200;
                    break;

                case ReInstallStatus.ServiceNotRunning:
                // Any value not listed above, including an undefined enum value, shows the
                // service-not-running text.
                default:
                    titleText.Text = "后台服务就绪中";
                    subtitleText.Text = "后台管理服务未启动，请先开启集控后台服务进程";
                    titleText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#64748B")); // 灰色
                    delay = 1500;
                    break;
            }

            // 延时关闭遮罩
            _ = DelayedCloseDialog(delay);
        }

        /// <summary>
        /// Fire-and-forget. When SetStatus runs on the UI thread, the await resumes there, so Close
        /// runs on the dispatcher. Exceptions from Close are discarded.
        /// </summary>
        private async Task DelayedCloseDialog(int milliseconds)
        {
            await Task.Delay(milliseconds);
            try
            {
                _allowClose = true; // 放行 OnClosing 拦截，允许窗口正常关闭
                this.Close();
            }
            catch { }
        }
    }
}
