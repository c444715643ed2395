/*
 * Reads the primary display's current resolution through EnumDisplaySettings and its physical size
 * through GDI device capabilities, then turns the physical size into a diagonal in inches. Each
 * public method catches its own errors, logs them with the shared prefix and returns zero values
 * instead of throwing. GetScreenInch builds on GetScreenSizeMm, while GetResolution works on its
 * own.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using WelriVan.Infrastructure.Logging;

namespace WelriVan.Infrastructure.Services.EquipmentInventory
{
    // 显示器信息类
    public static class MonitorDisplayHelper
    {
        private const string LogPrefix = "[MonitorDisplay]";

        // 导入外部方法来获取显示器信息
        [DllImport("user32.dll")]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hdc);

        [DllImport("user32.dll")]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        // 定义常量
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int HORZSIZE = 4; // 物理宽度（毫米）
        private const int VERTSIZE = 6; // 物理高度（毫米）

        // 用于获取显示器信息
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVMODE
        {
            /// <summary>
            /// The struct is laid out sequentially as ANSI, so each of the two text fields is 32
            /// single-byte characters. The field order must stay as is for dmPelsWidth and
            /// dmPelsHeight to land at the offsets EnumDisplaySettings writes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;

            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;

            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth; // 分辨率宽度
            public int dmPelsHeight; // 分辨率高度
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// 获取主屏分辨率
        /// </summary>
        public static Size GetResolution()
        {
            // A null device name selects the current display; a failed call leaves the size at 0
            // by 0.
            Size screenSize = new Size(0, 0); // 分辨率大小
            try
            {
                // 获取设备环境的尺寸
                DEVMODE devMode = new DEVMODE();
                // The API reads dmSize to know which structure it was given, so dmSize is set to
                // this struct's marshalled size before the call.
                devMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));

                // 获取主显示器的信息
                if (EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devMode))
                {
                    screenSize.Width = devMode.dmPelsWidth;
                    screenSize.Height = devMode.dmPelsHeight;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("获取主屏分辨率失败", ex, LogPrefix);
            }

            return screenSize;
        }

        /// <summary>
        /// 获取主屏幕物理尺寸（毫米）
        /// </summary>
        /// <returns></returns>
        public static Size GetScreenSizeMm()
        {
            // GetDC with a null window gives the device context for the whole screen. HORZSIZE and
            // VERTSIZE are GetDeviceCaps indexes for its width and height in millimetres, and the
            // context is released right after both are read.
            Size physicalSizeMm = new Size(0, 0); // 屏幕大小
            try
            {
                // 获取桌面DC，再用GetDeviceCaps(...)抓主屏根窗口的尺寸(毫米)
                IntPtr hdc = GetDC(IntPtr.Zero);
                physicalSizeMm.Width = GetDeviceCaps(hdc, HORZSIZE);
                physicalSizeMm.Height = GetDeviceCaps(hdc, VERTSIZE);
                ReleaseDC(IntPtr.Zero, hdc);
            }
            catch (Exception ex)
            {
                AppLog.Error("获取主屏物理尺寸(毫米)失败", ex, LogPrefix);
            }

            return physicalSizeMm; // 屏幕物理尺寸（毫米）
        }

        /// <summary>
        /// 计算显示器英寸
        /// </summary>
        /// <returns></returns>
        public static float GetScreenInch()
        {
            // Divides the hypotenuse of the two millimetre sides by 25.4 and rounds to one
            // decimal.
            try
            {
                // 获取屏幕物理尺寸
                Size physicalSizeMm = GetScreenSizeMm();
                // A zero side returns 0 before any division. For example, 344 by 194 mm gives a
                // diagonal of about 394.9 mm, which is 15.5 inches.
                if (physicalSizeMm.Width == 0 || physicalSizeMm.Height == 0)
                {
                    return 0;
                }

                // 计算显示器的英寸大小
                var size = System.Math.Round(System.Math.Sqrt(System.Math.Pow(physicalSizeMm.Width, 2) + System.Math.Pow(physicalSizeMm.Height, 2)) / 25.4,1); // 计算对角线大小
                AppLog.Info($"获取主屏物理尺寸: {size} 英寸", LogPrefix);
                return (float)size;
            }
            catch (Exception ex)
            {
                AppLog.Error("计算主屏英寸尺寸失败", ex, LogPrefix);
                return 0;
            }
        }
    }
}
