/*
 * Shows a lock window that unlocks with a six-character code, typed on on-screen keyboards and
 * matched against either a stored password or a random code carried in a QR image. The constructor
 * reads an equipment id from SQLite and builds the QR image with a fresh six-digit code. Once the
 * window has loaded, it picks one of three layouts from configuration flags and a network check.
 * Key presses fill a fixed buffer slot by slot, and the sixth character triggers verification. On
 * success the locked flag is cleared and SendMessageAction is invoked with 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq; // 添加 Linq
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LockScreen.Helpers;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ThoughtWorks.QRCode.Codec;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Cursors = System.Windows.Input.Cursors;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;

namespace LockScreen
{
    public partial class PwdSuoPing : Window
    {
        #region 常量与变量定义

        /// <summary>
        /// Number of input slots; UpdateInputUiState maps indices 0 to 5 onto the labels pwd1 to
        /// pwd6, so changing this also needs matching labels.
        /// </summary>
        private const int MaxPwdLength = 6;

        // [优化] 改为成员变量，支持状态恢复
        private List<string> _inputBuffer;
        /// <summary>
        /// Controls whether letter keys show capitals; key presses store the button text as shown,
        /// so this decides the case that gets stored.
        /// </summary>
        private bool _isShiftMode;

        public delegate void SendMessageDelegate(int value);

        /// <summary>
        /// Raised with 1 after a successful unlock, and set to null when the window is closed.
        /// </summary>
        public SendMessageDelegate SendMessageAction;

        // 状态管理
        private readonly Style _activeShiftStyle;
        private readonly Style _defaultActionStyle;
        /// <summary>
        /// True only while the QR-only layout is shown.
        /// </summary>
        private bool _isSimplifiedLayout;

        /// <summary>
        /// Fallback password used until GetPasswordFromDb reads a nonblank value; if a later read
        /// fails, the last value read stays in place.
        /// </summary>
        private string _dbPassword = "888888"; // 默认密码

        /// <summary>
        /// Set by GenerateQrCode; while it is empty, VerifyPassword accepts only the stored
        /// password.
        /// </summary>
        private string _randomQrCode = ""; // 存放当前的6位预设码

        // UI 资源
        private readonly SolidColorBrush _activeBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409EFF"));
        private readonly SolidColorBrush _defaultBorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDFE6"));
        /// <summary>
        /// Index of the last filled slot: -1 means no input, and MaxPwdLength - 1 means the buffer
        /// is full.
        /// </summary>
        private int _currentIndex = -1;


        #endregion

        public PwdSuoPing(Window ownerWindow)
{
    InitializeComponent();
    this.Owner = ownerWindow;

    // [优化] 初始化缓冲区
    _inputBuffer = new List<string>(new string[MaxPwdLength]);

    // 缓存资源
    _activeShiftStyle = (Style)this.Resources["ActiveShiftStyle"];
    _defaultActionStyle = (Style)this.Resources["ActionKeyStyle"];

    // The QR image and its code are prepared before any layout is chosen, because the QR-only
    // layout shows no keypad.
    InitializeBusinessData();

    this.Loaded += PwdSuoPing_Loaded; // ❌ 不能在这里 await，会阻塞 UI 初始化
}
        // ★★★ [核心优化] ★★★
        // 页面加载完成时进行网络检测，决定启动时的布局方向
        private async void PwdSuoPing_Loaded(object sender, RoutedEventArgs e)
        {
    // async void is required for an event handler; InitializeLayoutAsync catches its own
    // exceptions, so none surface here.
    await InitializeLayoutAsync();
}

/// <summary>
/// Any failure leaves the QR image unset, and a null bitmap from GenerateQrCode becomes a null
/// image source.
/// </summary>
private void InitializeBusinessData()
{
    try
    {
        string equipId = GetEquipmentIdFromDb();
        Bitmap qrBitmap = GenerateQrCode(equipId);

        // 设置二维码图片
        CodeBimap.Source = ConvertBitmapToBitmapSource(qrBitmap);
    }
    catch (Exception)
    {
    }
}

        #region 核心功能：智能双向布局逻辑

        /// <summary>
        /// Decision order: QR feature off gives numeric only, network layout disabled gives the
        /// full layout, a reachable network gives QR only, and no network or any exception gives
        /// the full layout.
        /// </summary>
        private async Task InitializeLayoutAsync()
        {
            try
            {
                // 1. 检查配置开关：是否启用二维码功能
                if (EndpointConfig.Features?.ShowQrCode == false)
                {
                    ShowNumericOnlyLayout();
                    return;
                }

                // 2. 检查配置开关：是否启用网络依赖模式 (Network Dependent Mode)
                if (!LockConfigManager.IsNetworkLayoutEnabled())
                {
                    // 如果关闭了网络检测，强制进入传统双栏布局，确保物理键盘密码永远可用
                    ShowFullLayout();
                    return;
                }

                // 如果开启了网络检测，显示加载动画
                if (LoadingLayer != null) LoadingLayer.Visibility = Visibility.Visible;

                if (await NetworkHelper.IsNetworkAvailableAsync())
                {
                    ShowQrCodeOnlyLayout();
                }
                else
                {
                    ShowFullLayout();
                }
            }
            catch (Exception)
            {
                ShowFullLayout();
            }
            finally
            {
                // The finally block also runs after the early returns above, so the loading layer
                // is hidden 200 ms after every outcome.
                await Task.Delay(200);
                // 隐藏加载动画
                if (LoadingLayer != null)
                    LoadingLayer.Visibility = Visibility.Collapsed;

            }
        }

        #endregion

        #region 键盘交互逻辑

        /// <summary>
        /// Fills the next slot with the button's text. Example: after five presses _currentIndex is
        /// 4, so the sixth press moves it to 5 and starts verification.
        /// </summary>
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            // Once the buffer is full, further presses are ignored until ResetInput or Backspace
            // frees a slot.
            if (_currentIndex >= MaxPwdLength - 1) return;

            if (!(sender is Button btn)) return;

            string keyValue = btn.Content.ToString();

            _currentIndex++;
            _inputBuffer[_currentIndex] = keyValue;
            UpdateInputUiState(_currentIndex, true);

            // Any new input hides the error shown by a failed attempt.
            pwderror.Opacity = 0;

            if (_currentIndex == MaxPwdLength - 1)
            {
                VerifyPassword();
            }
        }

        /// <summary>
        /// Clears the most recent slot and steps the index back; with no input it does nothing.
        /// </summary>
        private void Backspace_Click(object sender, RoutedEventArgs e)
        {
            if (_currentIndex >= 0)
            {
                UpdateInputUiState(_currentIndex, false);
                _inputBuffer[_currentIndex] = string.Empty;
                _currentIndex--;
                pwderror.Opacity = 0;
            }
        }

        /// <summary>
        /// Toggles between the numeric and letter keyboards. A null Features object still allows
        /// switching; only an explicit false blocks it.
        /// </summary>
        private void SwitchMode_Click(object sender, RoutedEventArgs e)
        {
            // 二维码功能关闭时只允许使用数字键盘，禁止切换
            if (EndpointConfig.Features != null && !EndpointConfig.Features.ShowQrCode) return;

            bool isCurrentlyNumeric = NumericKeyboard.Visibility == Visibility.Visible;
            NumericKeyboard.Visibility = isCurrentlyNumeric ? Visibility.Collapsed : Visibility.Visible;
            AlphaKeyboard.Visibility = isCurrentlyNumeric ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles shift, swaps the Shift button style and rewrites the letter keys' case.
        /// </summary>
        private void Shift_Click(object sender, RoutedEventArgs e)
        {
            _isShiftMode = !_isShiftMode;
            BtnShift.Style = _isShiftMode ? _activeShiftStyle : _defaultActionStyle;
            UpdateKeyboardCaseRecursive(AlphaKeyboard);
        }

        #endregion

        #region 业务逻辑 (验证、解锁、UI辅助)

        /// <summary>
        /// Joins the buffer and trims it. The result is compared exactly with the stored password
        /// and case-insensitively with the QR code. Example: with code 434567, entering 434567
        /// unlocks even if the stored password differs.
        /// </summary>
        private void VerifyPassword()
        {
            try
            {
                // 1. 从数据库刷新永久解锁码
                GetPasswordFromDb();

                // 2. 获取输入值
                string inputPwd = string.Join("", _inputBuffer).Trim();

                // 3. ★★★ 双重校验逻辑 ★★★
                bool isPermanentCode = (inputPwd == _dbPassword);

                // 校验二维码预设码 (忽略大小写)
                bool isTempCode = !string.IsNullOrEmpty(_randomQrCode) && inputPwd.ToUpper() == _randomQrCode.ToUpper();

                // Either code is enough; the stored password is reloaded before every check, so a
                // changed database value applies without a restart.
                if (isPermanentCode || isTempCode)
                {
                    // 匹配成功（不管是哪种码）
                    UnlockSystem();
                }
                else
                {
                    // 匹配失败
                    pwderror.Opacity = 1;
                    // The reset happens after a delay, so the filled slots and the error stay
                    // visible for a moment; _currentIndex is still 5 during that time, so key
                    // presses are ignored.
                    ResetInput();
                }
            }
            catch (Exception)
            {
                // An exception clears the input without showing the error message.
                ResetInput();
            }
        }

        /// <summary>
        /// Saves the unlocked state first and then notifies the owner; if no callback is set, only
        /// the saved state changes.
        /// </summary>
        private void UnlockSystem()
        {
            LockConfigManager.SetLocked(false);
            SendMessageAction?.Invoke(1);
        }

        /// <summary>
        /// A one-shot DispatcherTimer clears all slots and the index 500 ms later on the UI thread,
        /// stopping itself after the first tick.
        /// </summary>
        private void ResetInput()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += (s, args) =>
            {
                for (int i = 0; i < MaxPwdLength; i++)
                {
                    UpdateInputUiState(i, false);
                    _inputBuffer[i] = string.Empty;
                }
                _currentIndex = -1;
                timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// Finds the label for a slot index; indices outside 0 to 5 match no label and change
        /// nothing. The highlight only applies when the label's direct parent is a Border.
        /// </summary>
        private void UpdateInputUiState(int index, bool hasInput)
        {
            Label targetLabel = null;

            switch (index)
            {
                case 0: targetLabel = pwd1; break;
                case 1: targetLabel = pwd2; break;
                case 2: targetLabel = pwd3; break;
                case 3: targetLabel = pwd4; break;
                case 4: targetLabel = pwd5; break;
                case 5: targetLabel = pwd6; break;
            }

            if (targetLabel != null && targetLabel.Parent is Border inputBorder)
            {
                if (hasInput)
                {
                    targetLabel.Opacity = 1;
                    inputBorder.BorderBrush = _activeBorderBrush;
                }
                else
                {
                    targetLabel.Opacity = 0;
                    inputBorder.BorderBrush = _defaultBorderBrush;
                }
            }
        }

        /// <summary>
        /// Walks the visual tree depth first without descending into buttons. Only single-letter
        /// contents change case, so digits and keys such as Shift keep their text.
        /// </summary>
        private void UpdateKeyboardCaseRecursive(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is Button btn)
                {
                    string content = btn.Content?.ToString();
                    if (!string.IsNullOrEmpty(content) && content.Length == 1 && char.IsLetter(content[0]))
                    {
                        btn.Content = _isShiftMode ? content.ToUpper() : content.ToLower();
                    }
                }
                else
                {
                    UpdateKeyboardCaseRecursive(child);
                }
            }
        }

        #endregion

        #region 布局切换动画与逻辑

        /// <summary>
        /// Restores three columns, with the QR in a 220-wide column 0, an auto-width separator and
        /// the keyboard filling the rest, and animates the QR back to scale 1.
        /// </summary>
        private void ShowFullLayout()
        {
            _isSimplifiedLayout = false;

            if (TitleTextBlock != null) TitleTextBlock.Text = "请输入解锁密码";

            Grid.SetColumnSpan(QrCodeContainer, 1);
            Grid.SetColumn(QrCodeContainer, 0);

            PasswordInputArea.Visibility = Visibility.Visible;
            SeparatorBorder.Visibility = Visibility.Visible;
            KeyboardArea.Visibility = Visibility.Visible;

            Grid.SetColumn(KeyboardArea, 2);
            Grid.SetColumnSpan(KeyboardArea, 1);
            KeyboardArea.HorizontalAlignment = HorizontalAlignment.Stretch;
            // NaN returns the keyboard to automatic width after the fixed width set by
            // ShowNumericOnlyLayout.
            KeyboardArea.Width = double.NaN;

            // 恢复三列布局
            var cols = ContentArea.ColumnDefinitions;
            if (cols.Count >= 3)
            {
                cols[0].Width = new GridLength(220);
                cols[1].Width = GridLength.Auto;
                cols[2].Width = new GridLength(1, GridUnitType.Star);
            }

            // 恢复动画
            if (QrScaleTransform != null)
            {
                var animSize = new DoubleAnimation
                {
                    To = 1.0,
                    Duration = TimeSpan.FromMilliseconds(300),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                QrScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animSize);
                QrScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animSize);
            }
        }

        /// <summary>
        /// Hides the QR and separator and centres a fixed-width keyboard across all three columns,
        /// forcing the numeric keyboard.
        /// </summary>
        private void ShowNumericOnlyLayout()
        {
            _isSimplifiedLayout = false;
            if (TitleTextBlock != null) TitleTextBlock.Text = "请输入解锁密码";

            // 隐藏二维码和分隔线
            QrCodeContainer.Visibility = Visibility.Collapsed;
            SeparatorBorder.Visibility = Visibility.Collapsed;

            // 保持输入框可见
            PasswordInputArea.Visibility = Visibility.Visible;

            // 重新布局：键盘占据剩余区域并居中
            KeyboardArea.Visibility = Visibility.Visible;
            Grid.SetColumn(KeyboardArea, 0);
            Grid.SetColumnSpan(KeyboardArea, 3);
            KeyboardArea.HorizontalAlignment = HorizontalAlignment.Center;
            KeyboardArea.Width = 360; // 给数字键盘一个合适的宽度（3x3列 + 间距）
            
            // 强制使用数字键盘
            NumericKeyboard.Visibility = Visibility.Visible;
            AlphaKeyboard.Visibility = Visibility.Collapsed;
        }

        // ★★★ 布局 3: QR Code Only (有网络) ★★★
        private void ShowQrCodeOnlyLayout()
        {
            _isSimplifiedLayout = true;
            if (TitleTextBlock != null) TitleTextBlock.Text = "请使用微信扫码解锁";

            // The QR spans all three columns, now equal star widths, while input and keyboard are
            // hidden; it then grows to 1.3 scale with a slight overshoot.
            Grid.SetColumnSpan(QrCodeContainer, 3);
            Grid.SetColumn(QrCodeContainer, 0);

            PasswordInputArea.Visibility = Visibility.Collapsed;
            SeparatorBorder.Visibility = Visibility.Collapsed;
            KeyboardArea.Visibility = Visibility.Collapsed;

            // 占满全屏
            var cols = ContentArea.ColumnDefinitions;
            if (cols.Count >= 3)
            {
                cols[0].Width = new GridLength(1, GridUnitType.Star);
                cols[1].Width = new GridLength(1, GridUnitType.Star);
                cols[2].Width = new GridLength(1, GridUnitType.Star);
            }

            if (QrScaleTransform != null)
            {
                var animSize = new DoubleAnimation
                {
                    To = 1.3,
                    Duration = TimeSpan.FromMilliseconds(400),
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
                };
                QrScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animSize);
                QrScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animSize);
            }
        }

        #endregion

        #region 窗口事件与辅助方法

        /// <summary>
        /// Drops the image, the callback and the Loaded handler before closing the window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CodeBimap.Source = null;
            SendMessageAction = null;
            this.Loaded -= PwdSuoPing_Loaded; // 解绑事件防止内存泄漏
            Close();
        }

        /// <summary>
        /// Switches to the full layout whatever the current state is.
        /// </summary>
        private void BackdoorButton_Click(object sender, RoutedEventArgs e)
        {
            // 后门按钮：强制切换到全功能层
            ShowFullLayout();
        }

        /// <summary>
        /// Returns null without touching _randomQrCode when there is no equipment id. A DBNull id
        /// read from the database becomes an empty string and also ends here.
        /// </summary>
        private Bitmap GenerateQrCode(string equipId)
        {
            if (string.IsNullOrEmpty(equipId)) return null;
            try
            {
                byte[] randomBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // Maps a random 32-bit value into the range 100000 to 999999. Example: 1234567 %
                // 900000 = 334567, plus 100000 gives 434567. The result always has six digits,
                // matching MaxPwdLength.
                _randomQrCode = (100000 + BitConverter.ToUInt32(randomBytes, 0) % 900000).ToString();

                // 1. 构造原始字符串
                string rawString = $"v1/bizEquipment/temporary/password/{equipId}/{_randomQrCode}";

                // 2. ★★★ 关键步骤：立即进行 Base64 编码 ★★★
                // Encoding.UTF8.GetBytes 将字符串转为字节数组
                // Convert.ToBase64String 将字节数组转为 Base64 字符串
                string base64String = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(rawString));

                // 3. 将编码后的字符串传给生成器
                QRCodeEncoder encoder = new QRCodeEncoder();
                // Byte mode encodes the Base64 text as UTF-8 bytes.
                encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                // Each QR module is drawn 10 pixels wide.
                encoder.QRCodeScale = 10;
                encoder.QRCodeVersion = 0;
                encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M; // M 级

                // 这里传入 base64String
                return encoder.Encode(base64String, System.Text.Encoding.UTF8);
            }
            catch (Exception)
            {
                // On failure the code may already be set even though no image is returned.
                return null;
            }
        }

        /// <summary>
        /// Reads the equipment id from row 1 of DeviceActivation, keeping the built-in id when the
        /// row is missing or the database throws.
        /// </summary>
        private string GetEquipmentIdFromDb()
        {
            string id = "123456";
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT equipmentId FROM DeviceActivation WHERE id = 1", conn))
                    {
                        object res = cmd.ExecuteScalar();
                        if (res != null) id = res.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return id;
        }

        /// <summary>
        /// Updates _dbPassword only for a nonblank value; a missing table, a blank value or an
        /// error leaves the previous password in place.
        /// </summary>
        private void GetPasswordFromDb()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT lockScreenPassword FROM SystemPassword LIMIT 1", conn))
                    {
                        object res = cmd.ExecuteScalar();
                        if (res != null && !string.IsNullOrWhiteSpace(res.ToString()))
                            _dbPassword = res.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Frees the GDI bitmap handle created in ConvertBitmapToBitmapSource.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Creates the subkey under HKEY_LOCAL_MACHINE if it is missing and writes a string value;
        /// errors appear in a message box instead of being thrown. Writing there normally needs
        /// administrator rights.
        /// </summary>
        public static void UpdateRegistry(string subKeyPath, string keyName, string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKeyPath))
                {
                    key?.SetValue(keyName, value);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("注册表设置错误: " + ex.Message);
            }
        }

        private BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null) return null;
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap allocates a GDI handle that the caller must free, so the finally
                // block deletes it after WPF builds its own bitmap, even when conversion fails.
                hBitmap = bitmap.GetHbitmap();
                return Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero) DeleteObject(hBitmap);
            }
        }

        #endregion
    }
}
