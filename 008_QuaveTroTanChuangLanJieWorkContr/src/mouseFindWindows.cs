using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace QuaveTro.TanChuangLanJie.WorkControl
{
    /// <summary>
    /// 屏幕缩放与窗口操作：getGraphics 为 DPI 缩放比（物理像素 / 逻辑像素），
    /// getWidth / getHeight 为主屏物理分辨率相对 1920×1080 设计尺寸的比例；ShowWindow 与 killProcess 作用于窗口句柄。
    /// </summary>
    public static class mouseFindWindows
    {
        private const int HORZRES = 8, VERTRES = 10, LOGPIXELSX = 88, DESKTOPVERTRES = 117, DESKTOPHORZRES = 118;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        private static int DeviceCaps(int index)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            try { return GetDeviceCaps(hdc, index); }
            finally { ReleaseDC(IntPtr.Zero, hdc); }
        }

        /// <summary>
        /// DPI 缩放比，如 150% 时为 1.5。不感知 DPI 的进程看到的是虚拟化分辨率，故先比较物理与逻辑分辨率，相同时再取 DPI / 96。
        /// </summary>
        public static float getGraphics()
        {
            float scale = (float)DeviceCaps(DESKTOPHORZRES) / DeviceCaps(HORZRES);
            return scale > 1.001f ? scale : DeviceCaps(LOGPIXELSX) / 96f;
        }

        public static double getWidth() => DeviceCaps(DESKTOPHORZRES) / 1920.0;

        public static double getHeight() => DeviceCaps(DESKTOPVERTRES) / 1080.0;

        /// <summary>
        /// 结束窗口所属的进程
        /// </summary>
        public static void killProcess(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out uint processId);
            if (processId == 0) return;
            using (var process = Process.GetProcessById((int)processId)) process.Kill();
        }
    }
}
