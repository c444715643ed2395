using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using QuaveTro.Infrastructure.Models;
using static QuaveTro.Infrastructure.Models.Globaldata;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class DiskMsgHelp
    {
        [DllImport("LoadSysDll.dll")]
        static extern int InstallDvr(IntPtr drvPath, IntPtr serviceName);
        [DllImport("LoadSysDll.dll")]
        static extern int StartDvr(IntPtr serviceName);

        public static DiskInfo GetDiskInfo(string driveLetter)
        {
            DiskInfo info = new DiskInfo();
            try
            {
                DriveInfo drive = new DriveInfo(driveLetter);
                if (drive.IsReady)
                {
                    info.TotalSizeGB = ConvertBytesToGB(drive.TotalSize);
                    info.AvailableFreeSpaceGB = ConvertBytesToGB(drive.AvailableFreeSpace);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving disk information: " + ex.Message);
            }
            return info;
        }
        public class DiskInfo
        {
            public double TotalSizeGB { get; set; }
            public double AvailableFreeSpaceGB { get; set; }
        }
        public static double ConvertBytesToGB(long bytes)
        {
            return bytes / (double)(1024 * 1024 * 1024); // 转换为 GB
        }

        /// <summary>
        /// 检查磁盘的系统名字
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDiskNames()
        {
            List<string> diskNames = new List<string>();
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                //相对系统稳定，以盘符NTFS为固定格式识别盘符
                if (drive.DriveType == DriveType.Fixed && drive.IsReady && drive.DriveFormat.Equals("NTFS", StringComparison.OrdinalIgnoreCase))
                {
                    string driveName = drive.Name.ToUpper();
                    // 去除冒号和反斜杠
                    driveName = driveName.Replace(":", "").Replace("\\", "");
                    //去除隐藏分区保护未完全，只识别基本盘符
                    string[] sptocet = {"C", "D", "E","F", "G", "H","I", "J", "K","I" };
                    bool isSame = sptocet.Any(s=>s.Equals(driveName, StringComparison.OrdinalIgnoreCase));
                    if (!isSame)
                    {
                        continue;
                    }
                    // 添加到列表
                    diskNames.Add(driveName);
                }
            }

            return diskNames;
        }
        public static bool CheckItemsInB(List<string> listASlect, List<DiskMsgStruct> listB)
        {
            bool allItemsFound = listASlect.All(item => listB.FirstOrDefault(model => model.DiskName == item).Isprotect == "已保护" );
            return allItemsFound;
        }
        public static bool CheckItemsInB2(List<string> listASlect, List<DiskMsgStruct> listB)
        {
            bool allItemsFound = listASlect.All(item => listB.FirstOrDefault(model => model.DiskName == item).Isprotect == "未保护");
            return allItemsFound;
        }

        /// <summary>
        /// 更改路径（之前代码修改）
        /// </summary>
        public static bool updateImagePath()
        {
            try
            {
                string subKeyPath = @"SYSTEM\ControlSet001\Services\FreezingPointReductionDrive";
                int retryCount = 0;
                while (retryCount < 10)
                {
                    Thread.Sleep(1000);
                    using (RegistryKey localMachine = Registry.LocalMachine)
                    {
                        localMachine.Flush();
                        using (RegistryKey subKey = localMachine.OpenSubKey(subKeyPath, true))
                        {
                            if (subKey != null)
                            {
                                subKey.SetValue("ImagePath", @"\??\C:\MG\PCJK\UI\ICE\FreezingPointReductionDrive.sys");
                                LogerHelper.Error("ImagePath已修改成功", null);
                                subKey.Close();
                                return true;
                            }
                            else
                            {
                                LogerHelper.Error("ImagePath修改失败,等待一秒再次修改路径，修改次数为" + retryCount, null);
                            }
                        }
                    }
                    retryCount++;


                }
                LogerHelper.Error("ImagePath修改失败,指定的注册表子项不存在", null);
                return false;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("ImagePath修改catch失败" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// Powershow安装驱动
        /// </summary>
        /// <returns></returns>
        public static bool InstallDriver()
        {
            try
            {
                LogerHelper.Error("判断安装驱动InstallDriver2", null);
                if (InstallDriver2())
                {
                    LogerHelper.Error("安装驱动成功，即将修改imagePath路径", null);
                    Thread.Sleep(2000);
                    if (updateImagePath())
                    {
                        LogerHelper.Error("修改驱动路径成功", null);
                        return true;
                    }
                    else 
                    {
                        WriteFlagStop("1");
                        LogerHelper.Error("修改驱动路径失败，已经修改注册表卸载标志位，等待卸载", null);
                        return false;
                    }
                }
                else
                {
                    LogerHelper.Error("安装驱动失败", null);
                    System.Windows.MessageBox.Show("安装驱动失败,请重启电脑");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("安装驱动时出现异常" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 通过PowerShell执行INF文件安装驱动
        /// </summary>
        /// <returns></returns>
        private static bool InstallDriver2()
        {
            LogerHelper.Error("开始用powershow装驱动", null);
            string infFilePath = "C:\\MG\\PCJK\\UI\\ICE\\FreezingPointReductionDrive.inf"; // 驱动的.inf文件路径
            string installCommand = @"rundll32.exe syssetup,SetupInfObjectInstallAction DefaultInstall 128 " + infFilePath;
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "powershell.exe", // 使用PowerShell执行命令
                RedirectStandardInput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb= "runas"//在需要用 UAC（User Account Control）权限进行操作时，“runas” 可用于以管理员身份启动相应进程。
            };

            try
            {
                LogerHelper.Error("启动process装驱动", null);
                Process process = new Process() { StartInfo = psi };
                process.Start();
                // 向PowerShell输入命令
                LogerHelper.Error("向命令提示符输入安装命令", null);
                process.StandardInput.WriteLine(installCommand + " | Out-Null");
                process.StandardInput.WriteLine("exit $LASTEXITCODE"); // 退出PowerShell

                process.WaitForExit(); // 等待安装过程完成

                // 检查返回的退出代码来确定安装是否成功
                LogerHelper.Error("检查返回值以确定是否安装成功", null);
                int exitCode = process.ExitCode;
                LogerHelper.Error("启动process装驱动" + exitCode.ToString(), null);
                if (exitCode == 0)
                {
                    // 安装成功
                    LogerHelper.Error("INF文件安装成功！", null);
                    return true;
                }
                else
                {
                    // 安装失败
                    LogerHelper.Error("INF文件安装失败，错误代码：" + exitCode.ToString(), null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("安装驱动时出现异常2：" + ex.Message, null);
                return false;
            }
        }

        public static bool WriteRegistry(string[] diskList)
        {
            try
            {
                RegistryKey rkLocalMachine = Registry.LocalMachine;
                RegistryKey rkIceDriver = rkLocalMachine.CreateSubKey(@"SYSTEM\ControlSet001\Services\FreezingPointReductionDrive");
                StringBuilder sbDiskList = new StringBuilder();
                StringBuilder sbPassDir = new StringBuilder();

                foreach (string disk in diskList)
                {
                    if (disk == @"C")
                    {
                        sbDiskList.Append(disk + @":1;");
                        sbPassDir.Append(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + ";" + Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + ";");
                    }
                    else
                    {
                        sbDiskList.Append(disk + @":0" + ";");
                        sbPassDir.Append(disk + @":\Program Files (x86)" + ";" + disk + @":\Program Files" + ";" + disk + @":\Program" + ";");
                    }

                }
                rkIceDriver.SetValue("PanWBList", sbDiskList.ToString());
                rkIceDriver.SetValue("AllSeeDir", sbPassDir.ToString());
                rkIceDriver.Close();
                rkLocalMachine.Close();
                LogerHelper.Error("写入注册表，每次开启或者关闭冰点部分磁盘成功" + DateTime.Now.ToString(), null);
                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("写入注册表，每次开启或者关闭冰点部分磁盘错误" + ex, null);
                return false;
            }
        }

        /// <summary>
        /// 修改路径标志位，驱动读到此标志，开始关机卸载驱动
        /// </summary>
        /// <param name="IsZeroOrOne"></param>
        public static void WriteFlagStop(string IsZeroOrOne)
        {
            try
            {
                RegistryKey rkLocalMachine = Registry.LocalMachine;
                RegistryKey rkIceDriver = rkLocalMachine.CreateSubKey(@"SYSTEM\ControlSet001\Services\FreezingPointReductionDrive");
                rkIceDriver.SetValue("StopIce", IsZeroOrOne);
                //立即将此注册表项的属性刷新到基础存储中
                rkIceDriver.Flush();
                rkIceDriver.Close();
                rkLocalMachine.Close();
                LogerHelper.Error("修改停止冰点标志位为1成功，意味着即将重启卸载冰点" + DateTime.Now.ToString(), null);
            }
            catch (Exception ex)
            {
                LogerHelper.Error("修改停止冰点标志位为1错误" + ex, null);
            }
        }
        /// <summary>
        /// 安装驱动后自动重启
        /// </summary>
        public static void CloseWindow()
        {
            try
            {
                Process.Start("shutdown", "/r /f /t 10 /c \"10秒后重启生效冰点\"");
                Console.WriteLine("已经进入自动关机");
            }
            catch(Exception ex)
            {
                LogerHelper.Error("冰点自动关机错误"+ex, null);
            }
        }

    }
}
