using System;
using System.Runtime.InteropServices;

namespace WelriVan.Infrastructure.Services.Bluetooth
{
    /// <summary>
    /// 蓝牙开关状态（Windows 蓝牙 API bthprops.cpl：关闭的蓝牙不再列为可用的 radio）
    /// </summary>
    public static class BluetoothService
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct BLUETOOTH_FIND_RADIO_PARAMS
        {
            public uint dwSize;
        }

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS pbtfrp, out IntPtr phRadio);

        [DllImport("bthprops.cpl")]
        private static extern bool BluetoothFindRadioClose(IntPtr hFind);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 1 = 蓝牙已开启，0 = 未开启或没有蓝牙，-1 = 调用蓝牙接口失败
        /// </summary>
        public static int GetBluetoothState()
        {
            try
            {
                var findParams = new BLUETOOTH_FIND_RADIO_PARAMS { dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS)) };
                IntPtr find = BluetoothFindFirstRadio(ref findParams, out IntPtr radio);
                if (find == IntPtr.Zero) return 0;
                CloseHandle(radio);
                BluetoothFindRadioClose(find);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
