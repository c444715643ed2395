using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using WelriVan.Infrastructure.Native.Interop;

namespace WelriVan.Infrastructure.Utils
{
    /// <summary>
    /// 当前硬件指标（健康监测、动态信息上报、资产盘点共用）。读取失败时返回 0。
    /// </summary>
    public static class HardwareMetricsHelper
    {
        /// <summary>
        /// CPU 温度（℃）：WMI MSAcpi_ThermalZoneTemperature 的最高温区（单位 0.1 K）
        /// </summary>
        public static double GetCpuTemperatureCelsius()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature"))
                {
                    return searcher.Get().Cast<ManagementObject>()
                        .Select(o => Convert.ToDouble(o["CurrentTemperature"]) / 10.0 - 273.15)
                        .DefaultIfEmpty(0).Max();
                }
            }
            catch { return 0; }
        }

        /// <summary>
        /// 内存占用率（%）
        /// </summary>
        public static double GetMemoryUsagePercent()
        {
            try
            {
                var status = new NativeMethods.MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(NativeMethods.MEMORYSTATUSEX)) };
                if (!NativeMethods.GlobalMemoryStatusEx(ref status) || status.ullTotalPhys == 0) return 0;
                return 100.0 * (status.ullTotalPhys - status.ullAvailPhys) / status.ullTotalPhys;
            }
            catch { return 0; }
        }

        /// <summary>
        /// 系统盘占用率（%）
        /// </summary>
        public static double GetDiskUsagePercent()
        {
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                return 100.0 * (drive.TotalSize - drive.TotalFreeSpace) / drive.TotalSize;
            }
            catch { return 0; }
        }

        /// <summary>
        /// CPU 占用率（%）：WMI Win32_Processor.LoadPercentage 各处理器的平均值
        /// </summary>
        public static double GetCpuUsagePercent()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT LoadPercentage FROM Win32_Processor"))
                {
                    return searcher.Get().Cast<ManagementObject>()
                        .Select(o => Convert.ToDouble(o["LoadPercentage"] ?? 0))
                        .DefaultIfEmpty(0).Average();
                }
            }
            catch { return 0; }
        }

        /// <summary>
        /// 待机时长（分钟）：距最后一次键盘或鼠标输入的时间
        /// </summary>
        public static double GetRealStandbyDurationMinutes()
        {
            try
            {
                var info = new NativeMethods.LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.LASTINPUTINFO)) };
                return NativeMethods.GetLastInputInfo(ref info) ? ((uint)Environment.TickCount - info.dwTime) / 60000.0 : 0;
            }
            catch { return 0; }
        }
    }
}
