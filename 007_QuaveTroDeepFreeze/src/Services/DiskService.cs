/*
 * Builds the list of drives offered for freeze selection: ready fixed drives other than Z, minus
 * any letter that PowerShell reports as sitting on a USB disk. Each drive is tagged with whether
 * IDeepFreezeService currently lists it as protected. GetValidDisks depends on
 * GetExternalDriveLetters, which starts a PowerShell process, so every listing costs one process
 * launch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QuaveTro.DeepFreeze.Models;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;

namespace QuaveTro.DeepFreeze.Services
{
    public class DiskService : IDiskService
    {
        private readonly IDeepFreezeService _deepFreezeService;

        public DiskService(IDeepFreezeService deepFreezeService)
        {
            _deepFreezeService = deepFreezeService;
        }

        /// <summary>
        /// 获取用于展示和选中的盘符列表（屏蔽虚构盘等无效选项，并剥离外挂移动硬盘与光驱）
        /// </summary>
        public List<DiskItemModel> GetValidDisks()
        {
            var result = new List<DiskItemModel>();

            // 获取当前被冻结状态的盘符
            var protectedDrives = _deepFreezeService.GetProtectedDrives();

            // 获取当前被 Windows 判定为外接/可移动的盘符（外围硬盘、其他光盘等）
            var externalDrives = GetExternalDriveLetters();

            // 枚举所有本地固定硬盘（排除 Z 盘）
            var allDrives = DriveInfo.GetDrives().Where(d =>
                d.DriveType == DriveType.Fixed 
                && d.IsReady
                && !d.Name.StartsWith("Z", StringComparison.OrdinalIgnoreCase));

            foreach (var dInfo in allDrives)
            {
                // Name is the root path, such as D:\, so its first character is the letter.
                var letter = dInfo.Name.Substring(0, 1).ToUpper();

                // 外接设备直接剥离
                if (externalDrives.Contains(letter))
                {
                    continue; 
                }

                // List.Contains compares exactly, so protected entries only match when they are
                // stored as uppercase letters like the ones built here.
                var isProtected = protectedDrives.Contains(letter);

                result.Add(new DiskItemModel
                {
                    DriveLetter = letter,
                    VolumeLabel = string.IsNullOrEmpty(dInfo.VolumeLabel) ? "本地磁盘" : dInfo.VolumeLabel,
                    TotalSizeGB = Math.Round(dInfo.TotalSize / 1024.0 / 1024 / 1024, 1),
                    FreeSpaceGB = Math.Round(dInfo.AvailableFreeSpace / 1024.0 / 1024 / 1024, 1),
                    IsProtected = isProtected,
                    IsSelected = false
                });
            }

            return result;
        }

        /// <summary>
        /// 利用 PowerShell 命令来获取 USB 驱动器盘符列表
        /// </summary>
        private HashSet<string> GetExternalDriveLetters()
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = "-NoProfile -Command \"Get-Disk | Where-Object BusType -eq 'USB' | Get-Partition | Where-Object { $_.DriveLetter } | Select-Object -ExpandProperty DriveLetter\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var p = Process.Start(psi))
                {
                    // Reading all output before WaitForExit keeps the child process from blocking
                    // on a full stdout pipe.
                    var output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();

                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        var lines = output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            var trimmed = line.Trim().ToUpper();
                            // 仅需要 A-Z 核对
                            if (trimmed.Length == 1 && char.IsLetter(trimmed[0]))
                            {
                                result.Add(trimmed);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("[冰点磁盘] 通过 PowerShell 检查外部驱动器时出错。", ex);
            }
            return result;
        }
    }
}
