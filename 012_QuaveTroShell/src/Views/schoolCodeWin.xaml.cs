/*
 * Shows the school's organization code as a QR code in a small window that closes easily. On
 * Loaded it reads IsLive.orgCode, generates a 200-size image and freezes it when possible. With no
 * code it warns and closes; on any error it logs the message and closes. The window also closes
 * when it loses focus, unless the close button has already set the explicit-close flag. The image
 * source is released when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using QuaveTro.Infrastructure.Utils;

namespace QuaveTro.Shell.Views
{
    public partial class SchoolCodeWin : Window
    {
        public SchoolCodeWin()
        {
            InitializeComponent();
            this.Loaded += SchoolCodeWin_Loaded;
            Closed += SchoolCodeWin_Closed;
        }
        /// <summary>
        /// Set only by the close button; once set, Window_Deactivated skips its own Close call.
        /// </summary>
        private bool _isExplicitClose = false;

        private void SchoolCodeWin_Loaded(object sender, RoutedEventArgs e)
        {
            LoadQrCode();
        }

        private void LoadQrCode()
        {
            try
            {
                var orgCode = IsLive.orgCode;
                if (!string.IsNullOrEmpty(orgCode))
                {
                    var source = QRCodeGenerator.Generate(orgCode, 200);

                    var freezable = source as System.Windows.Freezable;
                    // The generator's return type is only used as an image source, so the cast
                    // guards against values that are not Freezable.
                    if (freezable != null && freezable.CanFreeze)
                    {
                        // Freezing makes the image read-only and usable across threads.
                        freezable.Freeze();
                    }

                    ImgQrCode.Source = source;
                }
                else
                {
                    // Collapsing the image before the blocking message box keeps an empty frame
                    // from showing while the warning is up.
                    ImgQrCode.Visibility = Visibility.Collapsed;
                    MessageBox.Show("未获取到学校组织编码。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SchoolCodeWin] Error: {ex.Message}");
                LogerHelper.Error($"[SchoolCodeWin] Error: {ex.Message}");
                Close();
            }
        }

        private void SchoolCodeWin_Closed(object sender, EventArgs e)
        {
            // 释放图片资源
            if (ImgQrCode != null)
            {
                ImgQrCode.Source = null;
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Any exception from Close here is swallowed.
            if (_isExplicitClose) return;
            try { Close(); } catch { }
        }

        // ========== 交互 ==========
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, so it is called only on a
            // pressed state.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close so the deactivation check sees it.
            _isExplicitClose = true;
            Close();
        }
    }
}
