using System;
using System.Runtime.InteropServices;

namespace QuaveTro.DiskCleaner.Services
{
    /// <summary>The shell32 recycle-bin calls.</summary>
    public static class Win32Native
    {
        public const int S_OK = 0;
        public const uint SHERB_NOCONFIRMATION = 0x1;
        public const uint SHERB_NOPROGRESSUI = 0x2;
        public const uint SHERB_NOSOUND = 0x4;

        /// <summary>Laid out as in a 64-bit process; shellapi.h packs it to 1 byte in 32-bit ones (SHQUERYRBINFO32).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHQUERYRBINFO
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SHQUERYRBINFO32
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }

        /// <summary>Size and item count of the bin of the drive <paramref name="rootPath"/> (of every drive when null).</summary>
        public static int SHQueryRecycleBin(string rootPath, ref SHQUERYRBINFO info)
        {
            if (IntPtr.Size == 8) return SHQueryRecycleBin64(rootPath, ref info);
            var info32 = new SHQUERYRBINFO32 { cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO32)) };
            int hr = SHQueryRecycleBin32(rootPath, ref info32);
            info.i64Size = info32.i64Size;
            info.i64NumItems = info32.i64NumItems;
            return hr;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHQueryRecycleBinW")]
        private static extern int SHQueryRecycleBin64(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHQueryRecycleBinW")]
        private static extern int SHQueryRecycleBin32(string pszRootPath, ref SHQUERYRBINFO32 pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHEmptyRecycleBinW")]
        public static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);
    }
}
