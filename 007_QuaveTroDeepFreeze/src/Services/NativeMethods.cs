using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuaveTro.DeepFreeze.Services
{
    /// <summary>
    /// The freeze driver's user-mode DLL (a device: shipped beside the program, not rebuilt), plus the
    /// user32/shell32 calls DriveVisibilityHelper uses to make Explorer re-read the drive policy.
    /// Drive letters go to the driver as one ASCII byte ('C' = 67).
    /// </summary>
    internal static class NativeMethods
    {
        private const string DriverDll = "DeepFreezeDll.dll";

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool IsDriverInstalled();

        /// <summary>Installs the driver, taking sizeGB of the given drive as the thaw space (shown as Z:).</summary>
        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool InstallDriver(byte drive, int sizeGB);

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool UninstallDriver();

        /// <summary>Writes one character per protected drive letter into buffer.</summary>
        [DllImport(DriverDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetProtectionStatus(StringBuilder buffer, int capacity);

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool EnableProtection(byte drive);

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool DisableProtection(byte drive);

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool AddSaveData(byte drive);

        [DllImport(DriverDll, SetLastError = true)]
        public static extern bool RemoveSaveData(byte drive);

        [DllImport(DriverDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CheckAndFixDataDirectory(string targetPath);

        /// <summary>The error code the last driver call left.</summary>
        public static int GetLastError() => Marshal.GetLastWin32Error();

        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;
        public const uint WM_SETTINGCHANGE = 0x001A;
        public const uint SMTO_ABORTIFHUNG = 0x0002;
        public const int SHCNE_ASSOCCHANGED = 0x08000000;
        public const uint SHCNF_IDLIST = 0x0000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, UIntPtr wParam, string lParam, uint flags, uint timeout, out UIntPtr result);

        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);
    }
}
