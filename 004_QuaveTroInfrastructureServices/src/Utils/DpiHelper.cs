using System;
using System.Windows;

namespace QuaveTro.Infrastructure.Utils
{
    public static class DpiHelper
    {
        /// <summary>
        /// 屏幕的 WPF 逻辑边界：物理像素除以系统 DPI 缩放（DPI 取自桌面，所有屏幕按同一比例）
        /// </summary>
        public static Rect GetLogicalBounds(System.Windows.Forms.Screen screen)
        {
            float dpiX, dpiY;
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
            }
            double scaleX = dpiX / 96.0, scaleY = dpiY / 96.0;
            return new Rect(screen.Bounds.Left / scaleX, screen.Bounds.Top / scaleY, screen.Bounds.Width / scaleX, screen.Bounds.Height / scaleY);
        }
    }
}
