/*
 * Six-digit keypad that unlocks and closes its owner window. On load it registers itself with
 * CurrentAffairsManager and, when a device id is set, shows a QR code that carries the device id
 * and a fresh random six-digit code. Each digit button stores its digit in the next slot and
 * lights one dot. The sixth digit triggers VerifyPassword, which accepts either the stored
 * database password or that random code, and then the dots are cleared. The clear button only
 * moves the cursor back, so the next digit overwrites the old slot.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using QuaveTro.Infrastructure.Services; // 引入 SQLite 服务
using QuaveTro.Infrastructure.Utils;    // 引入 QR 码生成工具
using QuaveTro.Shell.Services;          // 引入 CurrentAffairsManager 管理器

namespace QuaveTro.Shell.Views.CurrentAffairs
{
    /// <summary>
    /// PasswordWin.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordWin : Window
    {
        private const string LogPrefix = "[PasswordWin]";
        private SolidColorBrush _green = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44D7B6"));
        private SolidColorBrush _grey = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B0B0B0"));
        /// <summary>
        /// Index of the last filled slot: -1 means no digit has been entered, and 5 means all six
        /// are filled. Digit buttons write to _i + 1, so slots 0 to 5 are used.
        /// </summary>
        private int _i = -1;
        private string _pwd = string.Empty;
        /// <summary>
        /// Random code shown in the QR code. It stays empty when there is no device id, and it then
        /// never matches, because the typed input is always six characters.
        /// </summary>
        private string _pwdRadow = string.Empty;
        private string _equipId = string.Empty;
        /// <summary>
        /// Six one-character slots. Old digits are never cleared; they are only overwritten by the
        /// next input at the same position.
        /// </summary>
        private List<string> _inputPwd = new List<string> { "1", "1", "1", "1", "1", "1" };
        /// <summary>
        /// Generator for the random code, created once per window.
        /// </summary>
        private RandomNumberGenerator _random;

        /// <summary>
        /// 密码输入窗口（原生 WPF 解锁键盘）
        /// </summary>
        /// <param name="parentWin">父窗口（新闻网页 / 本地视频播放窗口）</param>
        /// <param name="equipId">设备唯一 ID（用于生成二维码）</param>
        public PasswordWin(Window parentWin, string equipId)
        {
            InitializeComponent();
            this.Owner = parentWin;
            _equipId = equipId;
            _random = RandomNumberGenerator.Create();
        }

        /// <summary>
        /// 窗口加载之后
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // 将当前解锁密码窗口登记到 CurrentAffairsManager 管理器
            CurrentAffairsManager.Instance.RegisterPasswordWin(this);

            // 生成并展示二维码
            string qrContent = GenerateQRCodeString();
            if (!string.IsNullOrEmpty(qrContent))
            {
                qrcode.Source = QRCodeGenerator.Generate(qrContent, 250);
                WelriVan.Infrastructure.Logging.AppLog.Info("解锁密码窗口已加载，二维码成功生成并渲染", LogPrefix);
            }
        }

        /// <summary>
        /// 窗口卸载时的清理操作
        /// </summary>
        private void OnWindowUnLoaded(object sender, RoutedEventArgs e)
        {
            // Resets the cursor and both accepted codes. The digits in _inputPwd are left as they
            // are, but they are overwritten before the next check.
            _i = -1;
            _pwd = string.Empty;
            _pwdRadow = string.Empty;
            _equipId = string.Empty;
            qrcode.Source = null;
        }

        /// <summary>
        /// 展示下一个小圆点
        /// </summary>
        private void ShowNextPasswordDot()
        {
            // Trace: from -1, the first digit makes _i 0 and lights dot 0. The sixth digit makes
            // _i 5, which runs the check and resets _i to -1.
            if (_i < 5)
            {
                _i++;
                SetPasswordDotVisible(_i);
            }

            if (_i != -1)
            {
                // Any new digit hides the error mark from a previous failed attempt.
                pwdError.Opacity = 0;
            }

            if (_i == 5)
            {
                // The cursor is reset before VerifyPassword runs, so after a wrong code the next
                // input starts again at slot 0.
                _i = -1;
                VerifyPassword();

                // 重置状态
                for (int i = 0; i < 6; i++)
                {
                    SetPasswordDotHidden(i);
                }
            }
        }

        /// <summary>
        /// 隐藏上一个小圆点
        /// </summary>
        private void HideLastPasswordDot()
        {
            // At -1 there is nothing to remove. The slot's digit is kept, and the next digit press
            // writes over it because it uses _i + 1.
            if (_i != -1)
            {
                SetPasswordDotHidden(_i);
                _i--;
            }
        }

        /// <summary>
        /// 设置第 i 个小圆点可见
        /// </summary>
        /// <param name="i">索引</param>
        private void SetPasswordDotVisible(int i)
        {
            // Indexes outside 0 to 5 match no case and change nothing.
            switch (i)
            {
                case 0:
                    pwd1.Opacity = 100;
                    pwdBorder1.Background = _green;
                    break;
                case 1:
                    pwd2.Opacity = 100;
                    pwdBorder2.Background = _green;
                    break;
                case 2:
                    pwd3.Opacity = 100;
                    pwdBorder3.Background = _green;
                    break;
                case 3:
                    pwd4.Opacity = 100;
                    pwdBorder4.Background = _green;
                    break;
                case 4:
                    pwd5.Opacity = 100;
                    pwdBorder5.Background = _green;
                    break;
                case 5:
                    pwd6.Opacity = 100;
                    pwdBorder6.Background = _green;
                    break;
            }
        }

        /// <summary>
        /// 设置第 i 个小圆点隐藏
        /// </summary>
        /// <param name="i">索引</param>
        private void SetPasswordDotHidden(int i)
        {
            switch (i)
            {
                case 0:
                    pwd1.Opacity = 0;
                    pwdBorder1.Background = _grey;
                    break;
                case 1:
                    pwd2.Opacity = 0;
                    pwdBorder2.Background = _grey;
                    break;
                case 2:
                    pwd3.Opacity = 0;
                    pwdBorder3.Background = _grey;
                    break;
                case 3:
                    pwd4.Opacity = 0;
                    pwdBorder4.Background = _grey;
                    break;
                case 4:
                    pwd5.Opacity = 0;
                    pwdBorder5.Background = _grey;
                    break;
                case 5:
                    pwd6.Opacity = 0;
                    pwdBorder6.Background = _grey;
                    break;
            }
        }

        /// <summary>
        /// 密码校验，并处理解锁逻辑
        /// </summary>
        private void VerifyPassword()
        {
            try
            {
                // The database password is read again on every attempt, so a change to it takes
                // effect without reopening the window.
                _pwd = GetDbUnlockPwd();

                // Example: pressing 1, 2, 3, 4, 5, 6 gives "123456".
                string input = _inputPwd[0] + _inputPwd[1] + _inputPwd[2] + _inputPwd[3] + _inputPwd[4] + _inputPwd[5];

                // Either code unlocks: the stored password or the random code encoded in the QR
                // code.
                if (input == _pwd || input == _pwdRadow)
                {
                    WelriVan.Infrastructure.Logging.AppLog.Info("解锁密码验证成功，关闭密码弹窗及关联转播窗口", LogPrefix);
                    // 验证通过，关闭关联的转播窗口
                    Window parent = this.Owner;
                    // The owner is captured first and closed after this window, so the viewing
                    // window goes away only once the keypad has closed.
                    this.Close();
                    if (parent != null)
                    {
                        parent.Close();
                    }
                }
                else
                {
                    WelriVan.Infrastructure.Logging.AppLog.Warn("输入的解锁密码不匹配", LogPrefix);
                    // 密码错误提示
                    pwdError.Opacity = 100;
                }
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error("校验密码发生异常", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 构造设备码二维码显示内容
        /// </summary>
        private string GenerateQRCodeString()
        {
            // Without a device id no QR content is produced, and OnWindowLoaded then leaves the
            // image empty.
            if (string.IsNullOrEmpty(_equipId)) return string.Empty;

            try
            {
                // 生成随机 6 位密码
                int randomNumber = NextUnlockCode();
                // Kept so that VerifyPassword can accept it. A new code is made each time the
                // window loads.
                _pwdRadow = randomNumber.ToString();

                // 拼接设备 ID + "/" + 6 位随机密码
                string content = $"v1/bizEquipment/generate/current-affairs/v2/{_equipId}/{_pwdRadow}";
                byte[] s_bytes = Encoding.UTF8.GetBytes(content);
                // The path is UTF-8 encoded and returned as Base64 text, and that text, not the
                // raw path, goes into the QR image.
                return Convert.ToBase64String(s_bytes);
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error("生成二维码内容字符串失败", ex, LogPrefix);
                return string.Empty;
            }
        }

        /// <summary>
        /// 生成 100000 ~ 999999 之间的随机解锁码
        /// </summary>
        private int NextUnlockCode()
        {
            byte[] buffer = new byte[4];
            _random.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            // value % 900000 lies between 0 and 899999, so the result lies between 100000 and
            // 999999. Example: 1,234,567 % 900000 = 334,567, which gives 434,567.
            return (int)(100000 + value % 900000);
        }

        /// <summary>
        /// 从数据库读取解锁密码
        /// </summary>
        private string GetDbUnlockPwd()
        {
            try
            {
                string sql = "SELECT lockScreenPassword FROM SystemPassword LIMIT 1";
                object[] row = SQLiteHelper.GetFirstRowAsArray(sql);
                // A missing row, a null value or blank text falls through to the default below, as
                // does an exception from the query.
                if (row != null && row.Length > 0 && row[0] != null && !string.IsNullOrWhiteSpace(row[0].ToString()))
                {
                    return row[0].ToString();
                }
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Logging.AppLog.Error("读取 SystemPassword 表解锁密码异常，使用默认密码", ex, LogPrefix);
            }

            return "888888"; // 默认密码
        }

        // ----------------------------------------------------
        // 键盘按钮处理事件
        // ----------------------------------------------------

        private void QRCode_Click(object sender, RoutedEventArgs e)
        {
            // Closes only the keypad. The owner stays open and can open a new keypad.
            Close(); // 关闭密码弹窗
        }

        private void Num1_Click(object sender, RoutedEventArgs e)
        {
            // Writes into the slot after the cursor and then advances the cursor. All ten digit
            // handlers differ only in the digit they write.
            _inputPwd[_i + 1] = "1";
            ShowNextPasswordDot();
        }

        private void Num2_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "2";
            ShowNextPasswordDot();
        }

        private void Num3_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "3";
            ShowNextPasswordDot();
        }

        private void Num4_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "4";
            ShowNextPasswordDot();
        }

        private void Num5_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "5";
            ShowNextPasswordDot();
        }

        private void Num6_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "6";
            ShowNextPasswordDot();
        }

        private void Num7_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "7";
            ShowNextPasswordDot();
        }

        private void Num8_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "8";
            ShowNextPasswordDot();
        }

        private void Num9_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "9";
            ShowNextPasswordDot();
        }

        private void Num0_Click(object sender, RoutedEventArgs e)
        {
            _inputPwd[_i + 1] = "0";
            ShowNextPasswordDot();
        }

        private void Numx_Click(object sender, RoutedEventArgs e) // 清除
        {
            HideLastPasswordDot();
        }
    }
}
