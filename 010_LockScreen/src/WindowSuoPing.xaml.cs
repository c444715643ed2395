/*
 * Lock window that starts a Hook when it is created and refreshes its background image every five
 * seconds from LockConfigManager settings. It refuses to close while LockConfigManager reports the
 * machine as locked. The unlock button opens PwdSuoPing, which calls back ClearHook; a value of 1
 * sends a control-log report, clears the TeacherTempInfo table, removes the hook and ends the
 * process. Closing the window also clears the hook and exits the process. The SelectRegedit
 * helpers read values under HKEY_LOCAL_MACHINE.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Utils;
using LockScreen.Services;
using System.Windows.Threading;

namespace LockScreen
{
    public partial class WindowSuoPing : Window
    {
        /// <summary>
        /// The hook is started in the constructor and cleared in ClearHook or when the window
        /// closes, just before the process exits.
        /// </summary>
        private readonly Hook _hook = new Hook();

        public WindowSuoPing()
        {
            InitializeComponent();
            
            _hook.Hook_Start();
            SetLockPic();
            // The timer is not kept in a field; once started, it keeps ticking on the UI
            // dispatcher, so a wallpaper change shows up within five seconds.
            var dispatcherTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object? sender, EventArgs e) => SetLockPic();

        private void SetLockPic()
        {
            try
            {
                var fileName = LockConfigManager.GetWallpaperFileName();
                var sizeMode = LockConfigManager.GetWallpaperSizeMode();

                // An empty setting or a missing file clears the image instead of keeping the
                // previous one.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    bacImg.Source = null;
                    return;
                }

                // This literal equals Constant.BaseDownloadDir, so wallpapers are looked up in the
                // runtime download folder.
                var filePath = Path.Combine(@"C:\MG\PCJK\fileStorage\runtime", fileName);
                if (!File.Exists(filePath))
                {
                    bacImg.Source = null;
                    return;
                }

                bacImg.Source = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                // "0" fills the window and crops the image (UniformToFill), "1" fits the whole
                // image (Uniform); any other value keeps the current Stretch.
                if (!String.IsNullOrEmpty(sizeMode)) {
                    switch (sizeMode) {
                        case "0":
                            bacImg.Stretch = Stretch.UniformToFill;
                            break;
                        case "1":
                            bacImg.Stretch = Stretch.Uniform;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // keep UI stability; image is optional
            }
        }

        /// <summary>
        /// 判断注册表值是否相等
        /// </summary>
        /// <param name="subKeyPath">注册表路径</param>
        /// <param name="subkeyObject">键名称</param>
        /// <param name="expectedValue">期望的值（0:禁用，1:启用，2:禁用无法修改）</param>
        public static bool SelectRegedit(string subKeyPath, string subkeyObject, string expectedValue)
        {
            try
            {
                // 使用using语句确保注册表键被正确释放
                using (RegistryKey rsg1 = Registry.LocalMachine.OpenSubKey(subKeyPath))
                {
                    if (rsg1 == null)
                    {
                        return false; // 路径不存在，默认返回false
                    }

                    // 获取值并处理null情况
                    object value = rsg1.GetValue(subkeyObject);
                    // Values are compared as text, so a DWORD value of 1 matches "1"; a missing
                    // value becomes "" and matches only an empty expectedValue.
                    string currentValue = value?.ToString() ?? string.Empty;
                    
                    // 比较值是否匹配
                    bool match = currentValue == expectedValue;
                    return match;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Same lookup as the overload above, but returns the value as text, or an empty string
        /// when the key or value is missing or the read fails.
        /// </summary>
        public static string SelectRegedit(string subKeyPath, string subkeyObject)
        {
            try
            {
                // 使用using语句确保注册表键被正确释放
                using (RegistryKey rsg1 = Registry.LocalMachine.OpenSubKey(subKeyPath))
                {
                    if (rsg1 == null)
                    {
                        return string.Empty; 
                    }

                    // 获取值并处理null情况
                    object value = rsg1.GetValue(subkeyObject);
                    string currentValue = value?.ToString() ?? string.Empty;
                    return currentValue;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        private void win_SourceInitialized(object? sender, EventArgs e)
        {
            // The HwndSource exists only after the Win32 handle is created, so the message hook is
            // attached from OnSourceInitialized rather than from the constructor.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            win_SourceInitialized(this, e);
        }

        /// <summary>
        /// Returns zero without setting handled, so every message continues to default processing.
        /// </summary>
        protected virtual nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// While the lock is recorded the window refuses to close (only ClearHook, after the unlock
        /// cleared the flag, closes it); once closed, the hook goes and the process ends with it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // IsLocked is read on each close attempt, so the outcome reflects the flag at that
            // moment, not when the window opened.
            e.Cancel = LockConfigManager.IsLocked();
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The hook is cleared before Environment.Exit, because Exit ends the process
            // immediately.
            _hook.Hook_Clear();
            Environment.Exit(0);
        }

        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            //解锁密码　
            var pwdWindow = new PwdSuoPing(this);
            // ClearHook becomes the callback through which the password window reports its
            // outcome.
            pwdWindow.SendMessageAction = new PwdSuoPing.SendMessageDelegate(ClearHook);
            pwdWindow.Show();
        }

        public async void ClearHook(int value)
        {
            // Any value other than 1 leaves the lock in place.
            if(value!=1)
                return;
            // The report returns false rather than throwing, so the unlock continues even when the
            // server cannot be reached.
            await ReportLogService.SendReportAsync();
            SQLiteHelper.ClearTable("TeacherTempInfo");
            _hook.Hook_Clear();
            // If the lock flag is still set, OnClosing cancels this Close and the Environment.Exit
            // below ends the process anyway; otherwise OnClosed clears the hook and exits first.
            this.Close();
            Environment.Exit(0);
        }
    }
}
