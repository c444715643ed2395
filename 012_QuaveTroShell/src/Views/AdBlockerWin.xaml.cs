/*
 * Toggles a filtering engine by running a batch script from the browser extension storage folder
 * with an "on" or "off" argument, then shows the result on three status labels. Both buttons share
 * ExecutePluginManagerScriptAsync, which runs the script off the UI thread. Only when the script
 * exits cleanly does it update the static _isEngineActive flag and call UpdateStatusUI. The window
 * closes itself when it loses focus, and _isClosing and _isDialogShowing stop that while it is
 * already closing or while one of its own message boxes holds focus.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using WelriVan.Infrastructure.Commons;

namespace QuaveTro.Shell.Views
{
    public partial class AdBlockerWin : Window
    {
        /// <summary>
        /// Static, so the last result is kept across every instance of this panel within the
        /// process; it starts false, and the constructor paints the labels from it.
        /// </summary>
        private static bool _isEngineActive = false;
        /// <summary>
        /// Set once closing begins, because WPF does not allow Close to be called again on a window
        /// that is already closing.
        /// </summary>
        private bool _isClosing = false;
        private bool _isDialogShowing = false; // 标记对话框是否正在显示

        public AdBlockerWin()
        {
            InitializeComponent();
            UpdateStatusUI(); // 打开面板时自动根据静态状态渲染 UI
        }

        // 捕获窗口正在关闭的信号
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
        }

        // 点击窗口外自动关闭逻辑
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // 如果窗口正在关闭中，直接跳过
            if (_isClosing || _isDialogShowing)
            {
                // A message box takes focus from this window and raises Deactivated, so without
                // the dialog flag the panel would close under its own message.
                return;
            }
            // 判断当前窗口失去焦点
            this.Close();
        }

        private async void BtnEnable_Click(object sender, RoutedEventArgs e)
        {
            await ExecutePluginManagerScriptAsync("on");
        }

        private async void BtnDisable_Click(object sender, RoutedEventArgs e)
        {
            await ExecutePluginManagerScriptAsync("off");
        }

        private async Task ExecutePluginManagerScriptAsync(string argument)
        {
            // Both buttons stay disabled until the finally block, so a second script cannot start
            // while one is running.
            BtnEnable.IsEnabled = false;
            BtnDisable.IsEnabled = false;

            try
            {
                string batFilePath = Path.Combine(Constant.BrowserExtStorageDir, "Plugin_Manager.bat");
                if (!File.Exists(batFilePath))
                {
                    _isDialogShowing = true;
                    MessageBox.Show("找不到脚本文件：\n" + batFilePath, "执行失败", MessageBoxButton.OK, MessageBoxImage.Error);
                    _isDialogShowing = false;
                    return;
                }

                // UseShellExecute must be false for CreateNoWindow to take effect, which keeps the
                // batch console hidden.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = batFilePath,
                    Arguments = argument,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // The wait runs on a pool thread, so the UI stays responsive for up to the 4000 ms
                // the script is given.
                bool succeeded = await Task.Run(() =>
                {
                    using (Process p = Process.Start(psi))
                    {
                        // A script still running after the wait, or one that exits with an error
                        // code, has not done its work.
                        return p != null && p.WaitForExit(4000) && p.ExitCode == 0; // 最多等待 4 秒
                    }
                });
                if (!succeeded)
                {
                    _isDialogShowing = true;
                    MessageBox.Show("脚本未在 4 秒内成功执行完毕：\n" + batFilePath, "执行失败", MessageBoxButton.OK, MessageBoxImage.Error);
                    _isDialogShowing = false;
                    return;
                }

                // --- 脚本执行成功后，更新静态状态 ---
                _isEngineActive = (argument == "on");
                // The flag was just set from the argument: "on" gives true, and any other value,
                // such as "off", gives false, so all three labels repaint gray.
                UpdateStatusUI();

                string statusMsg = (argument == "on") ? "已成功启用" : "已成功停用";
                _isDialogShowing = true;
                MessageBox.Show($"不良信息过滤引擎{statusMsg}！\n各项数据过滤规则已下发生效。", "操作成功", MessageBoxButton.OK, MessageBoxImage.Information);
                _isDialogShowing = false;
            }
            catch (Exception ex)
            {
                // Exceptions from the file check, the process start or the wait are shown here,
                // and the static flag keeps its previous value.
                _isDialogShowing = true;
                MessageBox.Show("执行过滤规则下发时发生异常：\n" + ex.Message, "系统异常", MessageBoxButton.OK, MessageBoxImage.Error);
                _isDialogShowing = false;
            }
            finally
            {
                BtnEnable.IsEnabled = true;
                BtnDisable.IsEnabled = true;
            }
        }

        /// <summary>
        /// 刷新 UI 颜色与文字。根据静态域变量 _isEngineActive 驱动。
        /// </summary>
        private void UpdateStatusUI()
        {
            // All three labels always show the same state because one flag drives them; a new
            // brush is built on each call.
            if (_isEngineActive)
            {
                var greenBrush = new SolidColorBrush(Color.FromRgb(82, 196, 26));
                TxtStatusImg.Text = "已开启";
                TxtStatusImg.Foreground = greenBrush;

                TxtStatusWeb.Text = "已开启";
                TxtStatusWeb.Foreground = greenBrush;

                TxtStatusEmail.Text = "已开启";
                TxtStatusEmail.Foreground = greenBrush;
            }
            else
            {
                var grayBrush = new SolidColorBrush(Color.FromRgb(144, 147, 153));
                TxtStatusImg.Text = "未启用";
                TxtStatusImg.Foreground = grayBrush;

                TxtStatusWeb.Text = "未启用";
                TxtStatusWeb.Foreground = grayBrush;

                TxtStatusEmail.Text = "未启用";
                TxtStatusEmail.Foreground = grayBrush;
            }
        }
    }
}
