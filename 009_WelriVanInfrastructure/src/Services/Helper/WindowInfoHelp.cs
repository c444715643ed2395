/*
 * Gathers a snapshot of the local Windows machine and packs it into a model of display strings.
 * GetWindowInfo combines four sources: the current user name, the first adapter address parsed
 * from `ipconfig /all` output, the OS caption, version and install date read through WMI, and an
 * activation flag from a WMI licensing query. The address comes from running the command through a
 * hidden cmd process, whose text output is then scanned line by line. The calls have no shared
 * state and do not depend on one another's order. Progress and errors are written to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using static WelriVan.Infrastructure.Services.Helper.WindowInfoHelp;

namespace WelriVan.Infrastructure.Services.Helper
{
    public class WindowInfoHelp
    {
        /// <summary>
        /// 获取设备信息
        /// </summary>
        public static WindowInfoHelpModel GetWindowInfo()
        {
            var s = new WindowInfoHelpModel();
            var windowsSystemInfo = WindowsSystemInfo.GetSystemInfo();
            var macAndIp = GetMacAndIpByIpConfig();
            foreach (var macIpPair in macAndIp)
            {
                Console.WriteLine($"MAC地址:{macIpPair.Item1}，IP地址:{macIpPair.Item2}");
            }
            s.name = Environment.UserName;
            // Only the first recorded adapter's IPv4 address is used, in the order ipconfig lists
            // the adapters. When no adapter pair was found, a fixed placeholder text is stored
            // instead.
            s.ipAddress = macAndIp.Count > 0 ? macAndIp[0].Item2 : "ip异常";
            s.operatingSystem = windowsSystemInfo.OSName;
            s.version = windowsSystemInfo.Version;
            s.activestate = IsWindowsActivated()? "已激活":"未激活";
            // If the install date could not be parsed, this formats DateTime.MinValue rather than
            // failing.
            s.installationTime = windowsSystemInfo.InstallDate.ToString("yyyy-MM-dd HH:mm:ss");
            s.controlstatus = "1";
            return s;
        }
        /// <summary>
        /// Flat string-only record filled by GetWindowInfo. Each field is already formatted text,
        /// and controlstatus is always set to "1".
        /// </summary>
        public class WindowInfoHelpModel
        {
            public string name { get; set; }
            public string ipAddress { get; set; }
            public string operatingSystem { get; set; }
            public string version { get; set; }
            public string activestate { get; set; }//系统是否激活
            public string installationTime { get; set; }//安装时间
            public string controlstatus { get; set; }//控制器在线状态
        }
        //检查激活状态
        public static bool IsWindowsActivated()
        {
            try
            {
                // Only license rows that have a partial product key are checked. Returns true as
                // soon as any row reports status 1. Any WMI or conversion exception is logged and
                // treated as not activated.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT LicenseStatus FROM SoftwareLicensingProduct WHERE PartialProductKey IS NOT NULL"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        int status = Convert.ToInt32(obj["LicenseStatus"]);
                        // 通常，1表示已激活
                        if (status == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("查询激活状态时出错: " + ex.Message);
            }

            return false;
        }
        /// <summary>
        /// 获取设备Mac地址和IP地址
        /// </summary>
        /// <returns>
        ///  MAC地址和IP地址的列表
        /// </returns>
        public static List<(string MacAddress, string IpAddress)> GetMacAndIpByIpConfig()
        {
            var result = new List<(string MacAddress, string IpAddress)>();
            // Code page 437 is set before ipconfig runs so that the output uses the labels matched
            // below ("Description", "Physical Address", "IPv4 Address"). Lines are trimmed so that
            // the StartsWith checks ignore ipconfig's indentation.
            var lines = ExecuteInCmd("chcp 437&&ipconfig/all").Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                                              .Select(l => l.Trim()).ToArray();
            // i is the 1-based number of the current line. j remembers the line number of the last
            // non-virtual Description line.
            int i = 0;
            int j = 0;
            string currentMac= null;
            foreach (var l in lines)
            {
                i++;
                if (string.IsNullOrEmpty(l)) continue;

                // Description lines for virtual, tunnel, USB, Bluetooth and similar adapters are
                // skipped before j is updated. Their following Physical Address line then fails
                // the j == i-1 test, so no MAC is taken from them.
                if (l.StartsWith("Description") && (l.Contains("Virtual") || l.Contains("USB") || l.Contains("Bluetooth")
                    || l.Contains("Tunnel") || l.Contains("VPN") || l.Contains("VMware") || l.Contains("Loopback") || l.Contains("Pseudo")
                    || l.Contains("isatap") || l.Contains("蓝牙")
                        || l.Contains("虚拟")))
                {
                    continue; // 跳过虚拟机和回环网络适配器
                }

                if (l.StartsWith("Description"))
                {
                    j=i;
                }
                else if (l.StartsWith("Physical Address") && j == i-1)
                {
                    currentMac = l.Substring(36);
                }
                else if (l.StartsWith("IPv4 Address") || l.StartsWith("IP Address"))
                {
                    var ip = l.Substring(l.IndexOf(":") + 1).Split('(')[0].Trim();
                    // A pair is added only when a MAC is pending and that MAC is not already
                    // listed. Resetting currentMac after adding means only the first IPv4 address
                    // of each adapter is kept.
                    if (currentMac != null && !result.Any(pair => pair.MacAddress == currentMac))
                    {
                        result.Add((currentMac, ip));
                        currentMac = null; // 重置MAC地址，准备处理下一个网络适配器
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过cmd获取设备信息
        /// </summary>
        /// <param name="cmdline">CMD命令行</param>
        /// <returns>输出值</returns>
        public static string ExecuteInCmd(string cmdline)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.StandardInput.AutoFlush = true;
                // Appending "&exit" makes cmd quit after the command. Without it, ReadToEnd would
                // wait for output that never ends. The returned text also contains cmd's banner
                // and the echoed command line. The caller ignores those lines because they match
                // none of its prefixes.
                process.StandardInput.WriteLine(cmdline + "&exit");


                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();
                return result;
            }

        }

        public class WindowsSystemInfo
        {
            public class SystemInfo
            {
                public string OSName { get; set; }
                public string Version { get; set; }
                public string BuildNumber { get; set; }
                public DateTime InstallDate { get; set; }

                public override string ToString()
                {
                    return $"操作系统名称: {OSName}\n" +
                           $"版本: {Version}\n" +
                           $"操作系统内部版本: {BuildNumber}\n" +
                           $"安装日期: {InstallDate:yyyy-MM-dd HH:mm:ss}"; // 格式化日期时间显示
                }
            }
            public static SystemInfo GetSystemInfo()
            {
                var systemInfo = new SystemInfo();

                // If the query returns several rows, the last one wins. If it returns none, the
                // names stay null and InstallDate keeps its default value.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        systemInfo.OSName = obj["Caption"]?.ToString();
                        systemInfo.Version = obj["Version"]?.ToString();
                        systemInfo.BuildNumber = obj["BuildNumber"]?.ToString();
                        string installDateString = obj["InstallDate"]?.ToString();
                        if (TryParseInstallDate(installDateString, out DateTime result))
                        {
                            systemInfo.InstallDate = result;
                        }
                        else
                        {
                            Console.WriteLine("安装日期: 无法解析");
                            systemInfo.InstallDate = DateTime.MinValue;
                        }
                    }

                    Console.WriteLine(systemInfo.ToString());
                    return systemInfo;
                }
            }
            /// <summary>
            /// 解析装机时间
            /// </summary>
            private static bool TryParseInstallDate(string installDate, out DateTime result)
            {
                result = DateTime.MinValue;
                if (string.IsNullOrWhiteSpace(installDate)) return false;

                // 尝试直接解析完整格式
                if (DateTimeOffset.TryParseExact(installDate, "yyyyMMddHHmmss.ffffffzzz",
                                                 System.Globalization.CultureInfo.InvariantCulture,
                                                 System.Globalization.DateTimeStyles.None, out var offset))
                {
                    result = offset.UtcDateTime;
                    return true;
                }

                // 尝试解析去掉时区后的日期部分
                string[] formats = { "yyyyMMddHHmmss", "yyyyMMdd" };
                foreach (var format in formats)
                {
                    if (DateTime.TryParseExact(installDate.Substring(0, format.Length), format,
                                               System.Globalization.CultureInfo.InvariantCulture,
                                               System.Globalization.DateTimeStyles.AssumeLocal, out result))
                    {
                        return true;
                    }
                }

                return false;
            }

        }
    }
}
