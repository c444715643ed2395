/*
 * Keeps the shell's main window as a tray host whose behaviour follows the activation flag
 * IsLive.islive. The constructor applies the current flag once, then subscribes to
 * ActivationStateMonitor, whose callbacks are passed onto the UI thread and into
 * UpdateActivationUIState. When activated, the window hides to the tray and the shared
 * QuaveTroBall is shown unless BallShowOrClose has turned it off. When not activated, the ball and
 * tray icon go away, the window is forced normal and topmost, and close and minimize are blocked.
 * Tray menu handlers check a feature flag where one exists, then CheckDeviceIsLive, before they
 * open windows or reach other processes.
 */
using QuaveTro.Shell.Styles;
using QuaveTro.Shell.Views;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Diagnostics;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using QuaveTro.Infrastructure.Helpers;
using QuaveTro.Infrastructure.Services.IPC;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Prism.Ioc;
using Prism.Regions;




namespace QuaveTro.Shell.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static so that the static BallShowOrClose can reach it. It is created once per process,
        /// when the class is first used, and every MainWindow shares it.
        /// </summary>
        static QuaveTroBall _quaveTroBall = new QuaveTroBall();
        /// <summary>
        /// Set to true by BallShowOrClose("0"). While it is true, UpdateActivationUIState does not
        /// show the ball, so the user's choice to hide it survives later activation changes.
        /// </summary>
        static bool _isCloseball = false;
        /// <summary>
        /// Registered against this window in Window_Loaded. When the hotkey is pressed, it calls
        /// DevSettingsWin.ShowInstance.
        /// </summary>
        private HotKeyHelper _devHotKey = new HotKeyHelper();
        /// <summary>The five buttons show their modules' pages in ContentRegion, by the names the modules register.</summary>
        private readonly IRegionManager _regionManager = ContainerLocator.Current.Resolve<IRegionManager>();

        public MainWindow()
        {
            InitializeComponent();
            // Gives the tray icon the application image before any state change can make the icon
            // visible.
            notfyicon.Icon = IconHelper.GetAppImageSource();
            // 初始刷新一次状态
            UpdateActivationUIState(IsLive.islive);
            // 事件驱动监听：状态变化时自动更新
            ActivationStateMonitor.OnStateChanged += ActivationStateMonitor_OnStateChanged;
            // The handler is attached before Start, so the first change the monitor reports
            // reaches the UI. The call to UpdateActivationUIState above covers the state before
            // any change.
            ActivationStateMonitor.Start(3);
        }

        // 接收状态更新通知
        private void ActivationStateMonitor_OnStateChanged(bool isLive, string status)
        {
            // 必须在UI线程更新界面
            this.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke is synchronous, so the monitor's thread waits here until the
                // window and ball have been updated.
                UpdateActivationUIState(isLive);
            });
        }

        /// <summary>
        /// 根据激活状态控制微件和悬浮球的显示隐藏
        /// 激活 -> 显示微件 + 悬浮球
        /// 未激活 -> 隐藏微件，显示主界面(造成引流)
        /// </summary>
        private void UpdateActivationUIState(bool isLive)
        {
            // Example: the flag turns true while the activation page is open. The tray icon
            // appears, the ball shows (if _isCloseball is false), and the main window disappears.
            // If the flag later turns false, the window comes back topmost in Normal state.
            if (isLive)
            {
                notfyicon.Visibility = Visibility.Visible;
                // Respects the hide request recorded by BallShowOrClose. An activated device
                // therefore keeps the ball hidden if the user closed it.
                if (!_isCloseball)
                {
                    _quaveTroBall.Topmost = true;
                    _quaveTroBall.Show();
                }

                // 激活后在后台保持进程，转到托盘，保持隐藏状态。
                this.WindowState = WindowState.Minimized;
                // Setting Visibility to Hidden and calling Hide take the window off screen. The
                // process keeps running for the tray icon and the ball.
                this.Visibility = Visibility.Hidden;
                Hide();
            }
            else
            {
                // 隐藏悬浮球，因为管家未激活
                notfyicon.Visibility = Visibility.Collapsed;
                _quaveTroBall.Hide();
                // 导流展示激活页面，将主界面 *提升* 为窗口状态以容前端加载！
                this.Show();
                this.WindowState = WindowState.Normal;
                this.Topmost = true;
            }
        }

        /// <summary>
        /// Runs once the window is loaded. It registers the debug hotkey, hides tray entries whose
        /// feature flags in Constant are off, and starts file protection when that feature is on.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 注册开发者调试快捷键（Ctrl+Alt+Shift+F12）
            bool hotKeyRegistered = _devHotKey.Register(this,
                7u,   // Ctrl + Alt + Shift
                123u, // F12
                DevSettingsWin.ShowInstance);

            // 如果注册失败，单独记一条原因日志（具体哪个热键冲突由 HotKeyHelper 输出）
            if (!hotKeyRegistered)
            {
                LogerHelper.Warn("开发者调试热键 (Ctrl+Alt+Shift+F12) 注册未成功。调试入口当前不可用。");
            }
            // These menu items are only hidden here. Their click handlers check the same flags
            // again, so a handler reached by another route still does nothing.
            if (!WelriVan.Infrastructure.Commons.Constant.EnableSystemRestoreFeature)
            {
                MenuItemSystemRestore.Visible = false;
            }
            if (!WelriVan.Infrastructure.Commons.Constant.EnableAdBlockerFeature)
            {
                MenuItemAdBlocker.Visible = false;
            }
            if (!WelriVan.Infrastructure.Commons.Constant.EnableSecurityManagementFeature)
            {
                MenuItemSecurity.Visible = false;
            }
            // The same flag also gates device-arrival forwarding in WndProc, so the service only
            // gets those events when it was started here.
            if (WelriVan.Infrastructure.Commons.Constant.EnableFileProtectionFeature)
            {
                // Each scan the service reports becomes a toast window with the service's message
                // text.
                QuaveTro.Infrastructure.Services.FileProtectionService.Instance.OnScanTriggered += (msg) => FileProtectionToastWin.ShowToast(msg);
                QuaveTro.Infrastructure.Services.FileProtectionService.Instance.Start();
            }
            else
            {
                MenuItemFileProtection.Visible = false;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Makes the same tray-icon call that MenuItemExit_Click makes before shutdown, so both
            // ways out tear the icon down in the same way.
            notfyicon.OnDispatcherShutdownStarted(sender, e);
        }

        /// <summary>
        /// 窗口左键按下事件处理
        /// 功能：实现窗口拖动功能，允许用户通过按住鼠标左键拖动无边框窗口
        /// </summary>
        /// <param name="sender">事件源，触发事件的控件</param>
        /// <param name="e">鼠标按钮事件参数</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check keeps a stray event
            // from raising.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();  // 调用WPF窗口拖动方法，实现窗口拖动
        }

        /// <summary>
        /// 窗口状态改变事件处理
        /// 功能：当窗口被最小化后重新恢复时，确保窗口可见并激活
        /// 注意：由于这是托盘应用程序，正常情况下不会显示此窗口
        /// </summary>
        /// <param name="sender">事件源，触发事件的窗口对象</param>
        /// <param name="e">WindowState改变事件参数</param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Covers restoring the window from the taskbar: Show and Activate bring it back into
            // view with focus.
            if (WindowState == WindowState.Normal ||
                WindowState == WindowState.Maximized)
            {
                Show();        // 显示窗口
                Activate();    // 激活窗口，使其获得焦点
            }
        }

        /// <summary>
        /// 窗口大小改变事件处理
        /// 功能：检测窗口最小化操作，并实现最小化到托盘的功能
        /// 这是托盘应用程序的核心逻辑
        /// </summary>
        /// <param name="sender">事件源，触发事件的窗口对象</param>
        /// <param name="e">SizeChanged事件参数</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Only an activated device hides to the tray. Before activation the window stays
                // shown, so minimizing it does not make the activation page vanish.
                if (IsLive.islive)
                {
                    Hide();  // 隐藏主窗口（但应用程序仍在运行）
                    notfyicon.Visibility = Visibility.Visible;  // 显示托盘图标
                }
            }
        }

        /// <summary>
        /// 关闭按钮点击事件处理
        /// 功能：处理自定义关闭按钮的点击事件
        /// 当前实现为隐藏主窗口，应用程序继续在后台运行（托盘应用程序特性）
        /// </summary>
        /// <param name="sender">事件源，触发事件的控件</param>
        /// <param name="e">路由事件参数</param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Before activation the close button does nothing, which keeps the activation page on
            // screen.
            if (!IsLive.islive)
            {
                return;
            }
            Hide();  // 隐藏主窗口，但应用程序继续运行（托盘应用程序）
            notfyicon.Visibility = Visibility.Visible;  // 显示托盘图标
        }

        /// <summary>
        /// 最小化按钮点击事件处理
        /// 功能：处理自定义最小化按钮的点击事件
        /// 当窗口状态设置为最小化时，会触发SizeChanged事件
        /// </summary>
        /// <param name="sender">事件源，触发事件的控件</param>
        /// <param name="e">路由事件参数</param>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Same gate as the close button: minimizing to the tray is only allowed once the
            // device is activated.
            if (!IsLive.islive)
            {
                return;
            }
            WindowState = WindowState.Minimized;  // 设置窗口状态为最小化
        }

        /// <summary>
        /// 重写窗口关闭方法
        /// 功能：未激活时阻止关闭窗口，激活后允许窗口正常关闭
        /// </summary>
        /// <param name="e">取消事件参数</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling here also blocks Alt+F4 and system close requests while the device is not
            // activated.
            if (!IsLive.islive)
            {
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// 通知区域图标双击事件处理
        /// 功能：当用户双击系统托盘图标时，显示并激活主窗口
        /// </summary>
        /// <param name="sender">事件源，触发事件的控件</param>
        /// <param name="e">鼠标事件参数</param>

        private void NotificationAreaIcon_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Show comes before setting Normal, so a window hidden by Hide becomes visible before
            // it is restored.
            Show();                      // 显示主窗口（如果被隐藏）
            this.WindowState = WindowState.Normal; // 窗口状态设为正常
            Topmost = true;
            Activate();                 // 激活窗口，使其获得焦点

            // The icon is hidden while the window is open. The close, minimize and activation
            // paths set it visible again.
            notfyicon.Visibility = Visibility.Hidden;  // 隐藏托盘图标
        }


        /// <summary>
        /// 托盘菜单：系统还原
        /// </summary>
        private void MenuItemSystemRestore_Click(object sender, EventArgs e)
        {
            // Repeats the flag check from Window_Loaded, so a disabled feature never opens its
            // window.
            if (!WelriVan.Infrastructure.Commons.Constant.EnableSystemRestoreFeature) return;

            // Shows a modal warning owned by this window and stops here when the device is not
            // activated.
            if (!CheckDeviceIsLive()) return;
            QuaveTro.Shell.Views.SystemRestoreWin.ShowInstance();
        }

        /// <summary>
        /// 托盘菜单：广告拦截
        /// </summary>
        private void MenuItemAdBlocker_Click(object sender, EventArgs e)
        {
            if (!WelriVan.Infrastructure.Commons.Constant.EnableAdBlockerFeature) return;

            if (!CheckDeviceIsLive()) return;
            // 实例化并打开广告拦截窗口
            AdBlockerWin bddlcsWin = new AdBlockerWin();
            // A new AdBlockerWin is created on every click, so repeated clicks open separate
            // windows.
            bddlcsWin.Show();
        }

        /// <summary>
        /// 托盘菜单：直播预约
        /// </summary>
        private void MenuItemLiveAppointment_Click(object sender, EventArgs e)
        {
            if (!CheckDeviceIsLive()) return;
            // 实例化并打开直播预约窗口
            LiveAppointmentWin appointmentWin = new LiveAppointmentWin();
            appointmentWin.Show();
        }

        /// <summary>
        /// 托盘菜单：设备关联（局域网组织码广播开关）
        /// </summary>
        private async void MDeviceAssociation_Click(object sender, EventArgs e)
        {
            // Async void, so the UI thread stays free while the pipe request runs. Nothing else in
            // this handler awaits it.
            if (!CheckDeviceIsLive()) return;
            // 触发通过 Named Pipe 跨进程调度主引擎服务的 TOGGLE_ORG_BROADCAST
            var res = await NamedPipeClient.SendRequestAsync("TOGGLE_ORG_BROADCAST", null, 5000);
            // When the response is null or its Status is not SUCCESS, nothing happens: the menu
            // text stays as it is and no message appears. Example:
            // {"Status":"SUCCESS","IsBroadcasting":true,"OrgCode":"A1"} switches the text to the
            // stop label and shows code A1.
            if (res != null && res["Status"]?.ToString() == "SUCCESS")
            {
                // If IsBroadcasting is missing, it reads as false and the reply is treated as
                // "stopped".
                bool isBroadcasting = res["IsBroadcasting"]?.ToObject<bool>() ?? false;
                string orgCode = res["OrgCode"]?.ToString() ?? "";
                if (isBroadcasting)
                {
                    DeviceAssociation.Text = "停止设备关联 (广播中...)";
                    MessageBox.Show(this, $"已开启局域网组织码广播！\n当前组织码: {orgCode}\n有效时长: 15 分钟（同一局域网下的未激活设备打开激活页面即可自动匹配填充）。", "设备关联广播", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    DeviceAssociation.Text = "开启设备关联 (广播组织码)";
                    MessageBox.Show(this, $"已停止局域网组织码广播。", "设备关联广播", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// 托盘菜单：访问安全
        /// 如果客户端进程存活，则通过本机 56201 端口通知客户端打开界面；如果客户端被结束或未正常运行，
        /// 则执行启动。
        /// </summary>
        private void MenuItemSecurity_Click(object sender, EventArgs e)
        {
            if (!WelriVan.Infrastructure.Commons.Constant.EnableSecurityManagementFeature) return;

            if (!CheckDeviceIsLive()) return;
            // The process name is matched without the .exe extension, in line with
            // Process.GetProcessesByName.
            bool isRunning = IsProcessRunning("SecurityManger");

            if (!isRunning)
            {
                // 客户端未启动或已经被关闭/结束，执行启动安全管理客户端
                string filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\Security", "SecurityManger.exe");
                LogerHelper.Info("启动安全管理" + filepath);
                Process.Start(filepath);
            }
            else
            {
                CommandData msg = new CommandData()
                {
                    Code = 101,
                    Message = "openSecurity"
                };
                // Sends {"Code":101,"Message":"openSecurity"} as JSON to the running client.
                // Connection failures are only written to the console, so the click shows no
                // error.
                SendClientSocket("localhost", 56201, msg);
            }
        }


        /// <summary>
        /// The only tray handler with no activation check: the About window opens in any state.
        /// </summary>
        private void MenuItemAboutUs_Click(object sender, EventArgs e)
        {
            AboutWin aboutWin = new AboutWin();
            aboutWin.Show();
        }

        /// <summary>
        /// 文件安全防护 → 显示文件防护状态
        /// </summary>
        private void MenuItemFileProtection_Click(object sender, EventArgs e)
        {
            if (!WelriVan.Infrastructure.Commons.Constant.EnableFileProtectionFeature) return;

            if (!CheckDeviceIsLive()) return;

            var svc = FileProtectionService.Instance;
            string status = svc.IsProtectionEnabled ? "已开启" : "未开启";
            // Maps the level: 2 gives 高级, 1 gives 中级, and every other value, including 0 and
            // negatives, gives 低级.
            string level = svc.ProtectionLevel == 2 ? "高级" : (svc.ProtectionLevel == 1 ? "中级" : "低级");
            MessageBox.Show(this, $"当前状态: {status}\n防护等级: {level}\n今日安全防护事件数: {svc.TodayScannedCount}", "文件安全防护", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MenuItemSchoolCode_Click(object sender, EventArgs e)
        {
            if (!CheckDeviceIsLive()) return;
            // A new SchoolCodeWin is created on every click.
            var win = new SchoolCodeWin();
            
            win.Show();
        }
        private void ChangeClassName_Click(object sender, EventArgs e)
        {
            if (!CheckDeviceIsLive()) return;
            // 获取窗口实例，设置窗口所属主窗口
            ChangeNameWin changeNameWin = ChangeNameWin.GetInstance(this);
            changeNameWin.Show();
        }

        private void MenuItemExit_Click(object sender, EventArgs e)
        {
            // Exit happens only when the password prompt returns true. Otherwise the app keeps
            // running untouched.
            if (ExitPasswordPrompt.ShowPrompt(this))
            {
                WelriVan.Infrastructure.Services.LogerHelper.Info("执行最终清理并退出本体应用。");
                notfyicon.OnDispatcherShutdownStarted(sender, e);
                Application.Current.Shutdown();
                // Environment.Exit ends the process with code 0 right away. It does not wait for
                // the dispatcher or for other running threads.
                Environment.Exit(0);
            }
        }


        /// <summary>
        /// The activation gate shared by the tray handlers. It returns false after a modal warning,
        /// so a caller just returns.
        /// </summary>
        private bool CheckDeviceIsLive()
        {
            if (!IsLive.islive)
            {
                MessageBox.Show(this, "请先激活设备！", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 统一版管理控制区处理分流：控制面板
        /// </summary>
        private void BtnCPan_Click(object sender, RoutedEventArgs e)
        {
            // Reset runs first so that only the clicked button keeps the highlight colours. The
            // buttons are not in order: btn0 opens CPanSouShenA, btn1 DeepFreezeMainView, btn2
            // PopupBlockerCenterView, btn3 Parameter and btn4 UPanVirusKill.
            ResetButtonsStyle();
            btn0.Foreground = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            btn0.Background = new SolidColorBrush(Color.FromRgb(250, 250, 254));
            _regionManager.RequestNavigate("ContentRegion", "CPanSouShenA");
        }

        /// <summary>
        /// 统一版管理控制区处理分流：必读
        /// </summary>
        private void BtnBDu_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonsStyle();
            btn4.Foreground = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            btn4.Background = new SolidColorBrush(Color.FromRgb(250, 250, 254));
            _regionManager.RequestNavigate("ContentRegion", "UPanVirusKill");
        }

        /// <summary>
        /// 统一版管理控制区处理分流：冰点
        /// </summary>
        private void BtnBDian_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonsStyle();
            btn1.Foreground = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            btn1.Background = new SolidColorBrush(Color.FromRgb(250, 250, 254));
            _regionManager.RequestNavigate("ContentRegion", "DeepFreezeMainView");
        }

        /// <summary>
        /// 统一版管理控制区处理分流：弹窗拦截
        /// </summary>
        private void BtnTChuang_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonsStyle();
            btn2.Foreground = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            btn2.Background = new SolidColorBrush(Color.FromRgb(250, 250, 254));
            _regionManager.RequestNavigate("ContentRegion", "PopupBlockerCenterView");
        }

        /// <summary>
        /// 统一版管理控制区处理分流：首页挂件
        /// </summary>
        private void BtnSBei_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonsStyle();
            btn3.Foreground = new SolidColorBrush(Color.FromRgb(24, 144, 255));
            btn3.Background = new SolidColorBrush(Color.FromRgb(250, 250, 254));
            _regionManager.RequestNavigate("ContentRegion", "Parameter");
        }

        /// <summary>
        /// Puts all five navigation buttons back to a black foreground and a shared light
        /// background. Each navigation handler calls this before it highlights its own button.
        /// </summary>
        private void ResetButtonsStyle()
        {
            // 恢复默认字体颜色
            btn0.Foreground = new SolidColorBrush(Colors.Black);
            btn1.Foreground = new SolidColorBrush(Colors.Black);
            btn2.Foreground = new SolidColorBrush(Colors.Black);
            btn3.Foreground = new SolidColorBrush(Colors.Black);
            btn4.Foreground = new SolidColorBrush(Colors.Black);

            // 设置默认背景色
            var bg = new SolidColorBrush(Color.FromRgb(241, 245, 255));
            btn0.Background = bg;
            btn1.Background = bg;
            btn2.Background = bg;
            btn3.Background = bg;
            btn4.Background = bg;
        }



        #region 钩子方法
        // 2. 重写OnSourceInitialized方法，在这里添加窗口消息钩子
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Calling base first makes sure the window's HwndSource exists before it is looked up.
            base.OnSourceInitialized(e);

            // 获取当前窗口的句柄，并钩住消息
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // The hook is added only when the presentation source is an HwndSource. Otherwise no
            // messages are intercepted.
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        // 3. 实现窗口过程（WndProc），具体消息的处理逻辑都写在这里
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 537: // WM_DEVICECHANGE
                    // Only device-arrival notifications reach the file protection service. Other
                    // device-change codes fall through.
                    if (WelriVan.Infrastructure.Commons.Constant.EnableFileProtectionFeature && wParam.ToInt32() == 0x8000) // DBT_DEVICEARRIVAL 设备挂载事件
                    {
                        QuaveTro.Infrastructure.Services.FileProtectionService.Instance.HandleExternalDeviceConnected();
                    }
                    break;

                case 0x0011: // 系统收到要求关闭的请求 (WM_QUERYENDSESSION)
                    // 在这里执行安全检查，决定是否同意关机
                    // Marked handled, so that the value returned here is the window's answer.
                    handled = true;
                    // CheckIfCanShutdown as written returns true, so every end-session query
                    // answers 1 and allows shutdown.
                    if (CheckIfCanShutdown())
                        return (IntPtr)1; // 返回非0值，表示同意，允许关机
                    return (IntPtr)0;     // 返回0，表示拒绝，阻止关机

                case 0x0016: // 系统正在关机 (WM_ENDSESSION)
                    // Shuts the application down on every WM_ENDSESSION, whatever its wParam.
                    CloseApplication();
                    break;
            }

            // For all messages except WM_QUERYENDSESSION, handled is left false, so WPF processes
            // them normally as well.
            return IntPtr.Zero;
        }

        // 一些判断逻辑的例子（这里只是示意）
        private bool CheckIfCanShutdown()
        {
            // 逻辑，例如检查是否有未保存的数据、关键任务是否素在进行
            // 如果可以关闭，返回 true；否则返回 false 来阻止关机
            return true;
        }

        /// <summary>
        /// Unlike MenuItemExit_Click, this only calls Application.Current.Shutdown. It neither
        /// tears down the tray icon nor calls Environment.Exit.
        /// </summary>
        private void CloseApplication()
        {
            // 应用程序已经开始关闭
            Application.Current.Shutdown();
        }
        /// <summary>
        /// "0" hides the ball and records the choice. Any other string, null included, clears the
        /// choice and shows the ball only when the device is activated.
        /// </summary>
        public static void BallShowOrClose(string zeroOrOne)
        {
            try
            {
                if (zeroOrOne == "0")
                {
                    _isCloseball = true;
                    _quaveTroBall.Hide();
                }
                else
                {
                    _isCloseball = false;
                    if (IsLive.islive)
                    {
                        _quaveTroBall.Show();
                    }
                    else
                    {
                        _quaveTroBall.Hide();
                    }
                }
            }catch(Exception ex)
            {
                // Any failure from Show or Hide, such as a call from a thread other than the
                // ball's UI thread, is caught and only written to the console.
                Console.WriteLine("球隐藏或者显示错误: " + ex.ToString());
            }
        }
        #endregion



        #region 其他方法


        /// <summary>
        /// Any process with this name counts, whoever started it.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length > 0; // 如果数组长度大于0，则进程已启动
        }



        /// <summary>
        /// Sends msg as one UTF-8 JSON payload over an IPv4 TCP connection and then closes it. It
        /// runs on the calling thread, so a click blocks during the connect and the 100 ms pause.
        /// Every exception is caught and written to the console.
        /// </summary>
        public static void SendClientSocket(string ipAddress, int port,object msg)
        {
            try
            {
                using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect(ipAddress, port);
                    string txt = JsonConvert.SerializeObject(msg);
                    byte[] buffer = Encoding.UTF8.GetBytes(txt);
                    client.Send(buffer);
                    // Closing the send side lets a receiver that reads until end of stream know
                    // that the whole payload has arrived.
                    client.Shutdown(SocketShutdown.Send); // 告诉服务器数据发送完毕
                    System.Threading.Thread.Sleep(100); // 给服务器 100ms 时间读取数据
                    
                    client.Close();
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine("SocketException: " + ex.Message);
            }
            catch (IOException ex)
            {
                Console.WriteLine("IOException: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }

            
        }
        /// <summary>
        /// Newtonsoft serializes this as {"Code":…,"Message":…}, using the property names as the
        /// JSON keys.
        /// </summary>
        public class CommandData
        {
            public int Code { get; set; }
            public string Message { get; set; }
        }

        public delegate void SendMessagetoBall(bool value);
        public SendMessagetoBall sendMessagetoBall;
        #endregion



       

    }
}
