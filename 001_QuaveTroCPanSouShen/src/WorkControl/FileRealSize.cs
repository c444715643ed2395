/*
 * Measures how much disk space a file takes, using two kernel32 calls. GetCompressedFileSize
 * returns the file's stored size in two 32-bit halves. GetDiskFreeSpace supplies sectors per
 * cluster and bytes per sector, and their product is the cluster size. GetFileSize2 returns the
 * joined size, and GetFileSize also rounds it up to a whole number of clusters on the file's
 * drive.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace QuaveTro.CPanSouShen.WorkControl
{
    internal static class FileRealSize
    {
        #region 获得指定盘符中的尺寸
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after this call.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetCompressedFileSize(string fileName, ref uint fileSizeHigh);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpace([MarshalAs(UnmanagedType.LPTStr)] string
                       rootPathName, ref uint sectorsPerCluster, ref uint bytesPerSector,
                       ref uint numberOfFreeClusters, ref uint totalNumbeOfClusters);

        /// <summary>
        /// 计算磁盘簇大小
        /// </summary>
        /// <param name="rootPath">磁盘根路径，如：C:\</param>
        /// <returns></returns>
        private static uint GetClusterSize(string rootPath)
        {
            uint sectorsPerCluster = 0;
            uint bytesPerSector = 0;
            uint numberOfFreeClusters = 0;
            uint totalNumbeOfClusters = 0;
            // The return value is ignored. On failure the counters stay 0, so the cluster size
            // comes out as 0.
            GetDiskFreeSpace(rootPath, ref sectorsPerCluster, ref bytesPerSector,
             ref numberOfFreeClusters, ref totalNumbeOfClusters);
            // With 8 sectors per cluster and 512 bytes per sector, this gives 4096.
            return bytesPerSector * sectorsPerCluster;  //返回簇大小
        }
        #endregion



        #region 统计当前页面文件大小

        public static void GetFileRealSize(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
        }
        #endregion


        /// <summary>
        /// 获取当前行即文件的真实大小
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public static void GetFileSize(string filePath)
        {
            uint high = 0;
            uint lowsize = GetCompressedFileSize(filePath, ref high);
            // uint.MaxValue is the failure result, and the Win32 error is wrapped as the inner
            // exception.
            if (lowsize == uint.MaxValue)
                throw new IOException("文件读取失败。", new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()));

            // The high half is shifted above the low 32 bits, so high 1 and low 10 give
            // 4294967306.
            ulong size = ((ulong)high << 32) + lowsize;
            FileInfo file = new FileInfo(filePath);
            //文件字节数实际比显示的要大，所以给实际大小按照磁盘簇大小赋值才写正确
            ulong clusterSize = GetClusterSize(Path.GetPathRoot(Path.GetFullPath(filePath)));

            // A zero cluster size, from a failed query, or an exact multiple leaves the size
            // unchanged.
            if (clusterSize != 0 && size % clusterSize != 0)
            {
                // The ulong division truncates before the decimal conversion, so Ceiling has
                // nothing to round and the +1 does the rounding up. For 5000 bytes with 4096-byte
                // clusters: 1, then 2, giving 8192. Convert.ToInt32 throws OverflowException
                // beyond int.MaxValue clusters.
                decimal tempm = size / clusterSize;
                uint tempn = (uint)Convert.ToInt32(Math.Ceiling(tempm)) + 1;
                size = clusterSize * tempn;
            }
        }

        /// <summary>
        /// Returns the compressed size with both 32-bit halves joined.
        /// </summary>
        public static ulong GetFileSize2(string filePath)
        {
            uint high = 0;
            uint lowsize = GetCompressedFileSize(filePath, ref high);
            if (lowsize == uint.MaxValue)
                throw new IOException("文件读取失败。", new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()));

            return ((ulong)high << 32) + lowsize;
        }

        public enum FileTypes { Recycle = 0, sum = 1 }
    }
}
