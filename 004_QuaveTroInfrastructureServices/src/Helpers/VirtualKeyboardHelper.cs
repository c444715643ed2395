using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Helpers
{
    /// <summary>
    /// 系统触摸键盘：Show 打开 TabTip（没有时打开屏幕键盘 osk），Hide 关闭二者的窗口
    /// </summary>
    public static class VirtualKeyboardHelper
    {
        private const string TabTipPath = @"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe";

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static void Show()
        {
            try { Process.Start(File.Exists(TabTipPath) ? TabTipPath : "osk.exe"); }
            catch (Exception ex) { LogerHelper.Warn("打开触摸键盘失败: " + ex.Message); }
        }

        public static void Hide()
        {
            try
            {
                foreach (var className in new[] { "IPTip_Main_Window", "OSKMainClass" })
                {
                    IntPtr hWnd = FindWindow(className, null);
                    // WM_SYSCOMMAND / SC_CLOSE
                    if (hWnd != IntPtr.Zero) PostMessage(hWnd, 0x0112, (IntPtr)0xF060, IntPtr.Zero);
                }
            }
            catch (Exception ex) { LogerHelper.Warn("关闭触摸键盘失败: " + ex.Message); }
        }
    }
}
