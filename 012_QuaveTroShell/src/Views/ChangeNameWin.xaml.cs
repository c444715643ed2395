/*
 * Lets the user rename the device through a named-pipe request, while a label shows the current
 * class name read from the database. GetInstance reuses one window owned by the main window and
 * refreshes that label on each call. One regex checks input both as text is typed and on confirm.
 * The request is sent only when the trimmed name differs from IsLive.equipmentName, and that
 * static value is updated only on a "SUCCESS" reply.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using QuaveTro.Infrastructure.Helpers;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Services.IPC;
using Newtonsoft.Json.Linq;

namespace QuaveTro.Shell.Views
{
    public partial class ChangeNameWin : Window
    {
        private static ChangeNameWin _instance; // 保存窗口实例

        public ChangeNameWin()
        {
            InitializeComponent();
        }

        public static ChangeNameWin GetInstance(MainWindow changeNameWin)
        {
            // 窗口实例不存在时创建
            if (_instance == null)
            {
                // Owner is set only when the window is created, so later calls keep the first
                // owner.
                _instance = new ChangeNameWin
                {
                    Owner = changeNameWin // 设置父窗口
                };
            }
            _instance.UpdateCurrentClassName();
            _instance.Activate(); // 激活窗口
            return _instance;
        }

        public void UpdateCurrentClassName()
        {
            string currentClassName = SQLUIJobs.GetClassName();
            CurrentClassNameTextBlock.Text = "当前班级：" + currentClassName; // 更新当前班级名称
        }

        // 输入内容非法监控
        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is filtered here, but pasted text does not pass through PreviewTextInput,
            // so Confirm_Click checks the whole name again.
            if (!IsValidInput(e.Text))
            {
                e.Handled = true; // 阻止输入非法字符
            }
        }

        // 输入框获焦启动虚拟键盘
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // 获取焦点时显示虚拟键盘
            VirtualKeyboardHelper.Show();
        }

        // 输入框失焦关闭虚拟键盘
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // 失去焦点时隐藏虚拟键盘
            VirtualKeyboardHelper.Hide();
        }

        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            string newName = className.Text.Trim();
            // An empty or all-space entry also fails here, because the pattern needs at least one
            // character.
            if (!IsValidInput(newName))
            {
                MessageBox.Show("输入包含非法字符，请重新输入！", "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Compared with IsLive.equipmentName, not with the class name shown in the label.
            if (newName == IsLive.equipmentName)
            {
                MessageBox.Show("设备名称未变更，无需提交！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                Confirm.IsEnabled = false;

                JObject payload = new JObject
                {
                    ["equipmentName"] = newName
                };

                // 验证 DeepFrz 实例端点是否连接， 发送命名管道消息
                JObject response = await NamedPipeClient.SendRequestAsync("UPDATE_DEVICE_NAME", payload, 5000);

                // A null response or missing fields leave status null, which counts as failure and
                // shows the default message.
                string status = response?["Status"]?.ToString();
                string serverMsg = response?["Message"]?.ToString() ?? "修改设备名称失败，请检查服务连接！";

                if (status == "SUCCESS")
                {
                    // 成功：更新本地静态变量
                    IsLive.equipmentName = newName;

                    // 清空输入框
                    className.Clear();

                    MessageBox.Show("设备名称修改成功！", "成功", MessageBoxButton.OK, MessageBoxImage.Information);

                    this.Close();
                }
                else
                {
                    MessageBox.Show(serverMsg, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"修改设备名失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Confirm.IsEnabled = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            VirtualKeyboardHelper.Hide();
            className.Clear();
            // Hide rather than Close keeps _instance set, so the next GetInstance shows this same
            // window.
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        // 窗口关闭
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            VirtualKeyboardHelper.Hide();
            _instance = null; // 清理窗口实例
        }

        // 校验输入内容
        private bool IsValidInput(string input)
        {
            // 正则表达式允许汉字、英文字母、数字、连字符和下划线
            Regex regex = new Regex(@"^[a-zA-Z0-9\u4e00-\u9fa5\-_]+$");
            return regex.IsMatch(input);
        }
    }

}
