using WelriVan.Infrastructure.Helper;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Directory = System.IO.Directory;

namespace WelriVan.Infrastructure.Services
{
    public class DiskMsgHelp
    {

        /// <summary>
        /// 获取磁盘名字
        /// </summary>
        public static DiskInfo GetDiskInfo(string driveLetter)
        {
            DiskInfo info = new DiskInfo();
            try
            {
                DriveInfo drive = new DriveInfo(driveLetter);

                // 检查磁盘是否已准备好
                if (drive.IsReady)
                {
                    info.typeint  = diskToNum(driveLetter);
                    // 转换为GB
                    info.TotalSizeGB = ConvertBytesToGB(drive.TotalSize);// 1073741824
                    info.AvailableFreeSpaceGB = ConvertBytesToGB(drive.AvailableFreeSpace);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving disk information: " + ex.Message);
            }
            return info;
        }
        private static int diskToNum(string diskName)
        {
            switch (diskName.ToUpper().Substring(0,1))
            {
                case "C":
                    return 1;
                case "D":
                    return 2;
                case "E":
                    return 3;
                case "F":
                    return 4;
                case "G":
                    return 5;
                case "H":
                    return 6;
              default:
                Console.WriteLine("磁盘超过6个，需要特殊处理");
                return 1;
            }
        }

        /// <summary>
        /// 计算磁盘字节数，返回GB
        /// </summary>
        public static double ConvertBytesToGB(long bytes)
        {
            return (bytes / 1073741824.0);
        }

        /// <summary>
        /// 获取磁盘名字集合，并且去除插入的优盘
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDiskNames()
        {
            List<string> diskList = new List<string>();

            // 获取所有外部驱动器的驱动器字母
            HashSet<string> externalDrives = GetExternalDriveLetters();

            // 遍历所有驱动器
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in allDrives)
            {
                // 检查驱动器是否为固定类型并使用 NTFS 文件系统
                if (drive.DriveType == DriveType.Fixed && drive.IsReady && drive.DriveFormat.Equals("NTFS", StringComparison.OrdinalIgnoreCase))
                {
                    // 提取驱动器字母部分
                    string driveLetter = drive.Name.Substring(0, 1).ToUpper();

                    // 检查是否是外部驱动器（优盘等）
                    if (!externalDrives.Contains(driveLetter))
                    {
                        // 将驱动器字母部分添加到列表中，并确保没有符号
                        string diskLetter = drive.Name.ToUpper().Replace(":", "").Replace("\\", "");
                        diskList.Add(diskLetter);
                    }
                }
            }

            return diskList;
        }
        /// <summary>
        /// 获取已插入的外部存储设备（如USB优盘）的驱动器字母
        /// </summary>
        /// <returns></returns>

        private static HashSet<string> GetExternalDriveLetters()
        {
            HashSet<string> externalDrives = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = "-NoProfile -Command \"Get-Disk | Where-Object BusType -eq 'USB' | Get-Partition | Where-Object { $_.DriveLetter } | Select-Object -ExpandProperty DriveLetter\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        string[] letters = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var letter in letters)
                        {
                            string trimmed = letter.Trim().ToUpper();
                            if (trimmed.Length == 1 && char.IsLetter(trimmed[0]))
                            {
                                externalDrives.Add(trimmed);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("通过 PowerShell 检查外部驱动器时出错: " + ex.Message, ex);
            }

            return externalDrives;
        }


        /// <summary>
        /// 插入激活表示
        /// </summary>
        public static void InsertKey()
        {
            try
            {
                RegistryKey root = Registry.LocalMachine;

                RegistryKey rk = root.CreateSubKey(@"SYSTEM\ControlSet001\Services\IceUp");
                StringBuilder sb = new StringBuilder();
                sb.Append("1");//激活表示1
                rk.SetValue(
                    "IceUpMsg", sb.ToString()
                  );

            }
            catch (Exception ex)
            {

                LogerHelper.Error($"激活修改注册表失败{ex?.ToString()}", null);
            }
        }

        /// <summary>
        /// 设置发送机构码设置注册表标志位
        /// </summary>
        public static void InsertKeyDevcecSend()
        {
            try
            {
                RegistryKey root = Registry.LocalMachine;

                RegistryKey rk = root.CreateSubKey(@"SYSTEM\ControlSet001\Services\IsSendOrdId");
                StringBuilder sb = new StringBuilder();
                sb.Append("1");//激活表示1
                rk.SetValue(
                    "SendOrdId", sb.ToString()
                  ); ;
                LogerHelper.Error($"激活修改注册表标志位成功", null);

            }
            catch (Exception ex)
            {

                LogerHelper.Error($"激活修改发送机构码标志位失败{ex?.ToString()}", null);
            }
        }


        /// <summary>
        /// 判断设置发送机构码设置注册表标志位是否设置过了
        /// </summary>
        public static bool IsInsertKeyToDvcAssociation()
        {
            try
            {
                // 打开注册表项
                RegistryKey root = Registry.LocalMachine;
                RegistryKey rk = root.OpenSubKey(@"SYSTEM\ControlSet001\Services\IsSendOrdId");

                if (rk != null)
                {
                    // 读取注册表项的值
                    object value = rk.GetValue("SendOrdId");
                    // 关闭注册表对象
                    rk.Close();
                  
                    // 判断值是否与指定的值相等
                    if (value.ToString() == "1")
                    {
                        return true; // 激活表示已经存在，并为指定的值
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false; // 激活表示不存在
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"查询注册表是否已经上报过磁盘数量错误{ex?.ToString()}", null);
                return false;
            }
        }



        /// <summary>
        /// 判断是否需要卸载冰点
        /// </summary>
        public static bool IsUnloasdIce()
        {
            
            try
            {
                // 打开注册表项
                RegistryKey root = Registry.LocalMachine;
                RegistryKey rk = root.OpenSubKey(@"SYSTEM\ControlSet001\Services\FreezingPointReductionDrive");

                if (rk != null)
                {
                    // 读取注册表项的值
                    object value = rk.GetValue("StopIce");
                    // 关闭注册表对象
                    rk.Close();
                    // 判断值是否与指定的值相等
                    if (value == null) return false;
                    if (value.ToString() == "1")
                    {
                        LogerHelper.Error($"注册表StopIce为1,立即准备卸载冰点服务", null);
                        return true;//准备卸载冰点
                    }
                    else
                    {
                        LogerHelper.Error($"注册表StopIce值不为1", null);
                        return false;
                    }

                }
                else
                {
                    LogerHelper.Error($"注册表FreezingPointReductionDrive不存在，可能并未装载驱动，不需要卸载", null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"查询注册表是否已经上报过磁盘数量错误{ex?.ToString()}", null);
                return false;
            }
        }
        /// <summary>
        /// 卸载冰点
        /// </summary>
        public static int UnloasdIce()
        {
            try
            {
                string serviceName = "FreezingPointReductionDrive";
                // 打开服务控制管理器
                IntPtr scmHandle = NativeMethods.OpenSCManager(null, null, NativeMethods.SC_MANAGER_ALL_ACCESS);
                if (scmHandle == IntPtr.Zero)
                {
                    LogerHelper.Error($"卸载冰点失败1", null);
                    return 1; // 失败
                }

                // 打开指定服务以获取删除权限
                IntPtr serviceHandle = NativeMethods.OpenService(scmHandle, serviceName, NativeMethods.SERVICE_ALL_ACCESS);
                if (serviceHandle == IntPtr.Zero)
                {
                    LogerHelper.Error($"卸载冰点失败2", null);
                    NativeMethods.CloseServiceHandle(scmHandle);
                    return 2; // 失败
                }

                // 删除服务
                if (NativeMethods.DeleteService(serviceHandle) == 0)
                {
                    LogerHelper.Error($"卸载冰点失败3", null);
                    NativeMethods.CloseServiceHandle(serviceHandle);
                    NativeMethods.CloseServiceHandle(scmHandle);
                    return 3; // 失败
                }

                // 关闭句柄
                NativeMethods.CloseServiceHandle(serviceHandle);
                NativeMethods.CloseServiceHandle(scmHandle);
                LogerHelper.Error($"卸载冰点成功0", null);
                return 0; // 成功
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"卸载冰点失败-1{ex?.ToString()}", null);
                return -1; // 失败
            }
        }



        public static string GetIceDiskName()
        {
            try
            {
                string sql = "";
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.connStr))
                {
                    string sql1 = $"SELECT IceDiskList FROM IceMsg LIMIT 1 OFFSET 0;";
                    conn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(sql1, conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A lone ";" is the empty list (004 SQLUIJobs.GetIceDiskName reads it so too).
                            sql = reader.GetString(0) == ";" ? "" : reader.GetString(0);
                        }
                    }
                    conn.Close();

                }
                
                return sql;
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"查询冰点磁盘集合数据表错误{ex?.ToString()}", null);
                return "";
            }
        }


        public static bool SelectRegedit(string SubKeyPath,string subkeyObject,string value)
        {
            try
            {
                // 打开注册表项
                RegistryKey root = Registry.LocalMachine;
                RegistryKey rk = root.OpenSubKey(SubKeyPath);

                if (rk != null)
                {
                    // 读取注册表项的值
                    object getValue = rk.GetValue(subkeyObject);
                    // 关闭注册表对象
                    rk.Close();

                    // 判断值是否与指定的值相等
                    if (getValue.ToString() == value)
                    {
                        return true; 
                    }
                    else
                    {
                        return false;
                    }
                  
                }
                else
                {
                    return false; // 激活表示不存在
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"查询注册表是否已经上报过磁盘数量错误{ex?.ToString()}", null);
                return false;
            }
        }

        public static void InsertRegedit(string SubKeyPath, string subkeyObject, string value)
        {
            try
            {
                RegistryKey root = Registry.LocalMachine;

                RegistryKey rk = root.CreateSubKey(SubKeyPath);
                StringBuilder sb = new StringBuilder();
                sb.Append(value);//激活表示
                rk.SetValue(
                    subkeyObject, sb.ToString()
                  );

            }
            catch (Exception ex)
            {

                LogerHelper.Error($"插入或者修改注册表失败{ex?.ToString()}", null);
            }
        }
        public static string SelectRegeditValue(string SubKeyPath, string subkeyObject)
        {
            try
            {
                // 打开注册表项
                RegistryKey root = Registry.LocalMachine;
                RegistryKey rk = root.OpenSubKey(SubKeyPath);

                if (rk != null)
                {
                    // 读取注册表项的值
                    object getValue = rk.GetValue(subkeyObject);
                    // 关闭注册表对象
                    rk.Close();

                    return getValue.ToString();
                   
                }
                else
                {
                    return null; // 激活表示不存在
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"查询注册表项的值异常{ex?.ToString()}", null);
                return null;
            }
        }

    }

    internal class NativeMethods
    {
        public const int SC_MANAGER_ALL_ACCESS = 0xF003F;
        public const int SERVICE_ALL_ACCESS = 0xF01FF;

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManager", CharSet = CharSet.Auto)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, int dwAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, int dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "DeleteService", SetLastError = true)]
        public static extern int DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);
    }
}
