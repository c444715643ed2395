using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Helpers
{
    public static class IconHelper
    {
        private static ImageSource _appImage;

        /// <summary>
        /// 本程序 exe 的图标（读一次后缓存，已冻结）；读不到时为 null
        /// </summary>
        public static ImageSource GetAppImageSource()
        {
            if (_appImage != null) return _appImage;
            try
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule.FileName))
                {
                    var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    source.Freeze();
                    return _appImage = source;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Warn("读取程序图标失败: " + ex.Message);
                return null;
            }
        }
    }
}
