/*
 * Wraps the native freeze driver behind IDeepFreezeService: it installs and removes the driver,
 * reads which drives are protected, and turns protection or saved data on and off per drive
 * letter. When dev mode is on, every public method logs and returns early with true, an empty list
 * or nothing, and the driver is never called. A successful install, uninstall, freeze or unfreeze
 * ends in a forced immediate restart. Freeze and unfreeze first reset pending flags in the state
 * files. Driver failures are logged and shown in a non-blocking message box instead of being
 * thrown.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WelriVan.Infrastructure.Commons;

namespace QuaveTro.DeepFreeze.Services
{
    public class DeepFreezeService : IDeepFreezeService
    {
        private const string LogPrefix = "[冰点服务] ";

        /// <summary>
        /// Returns true only if the driver is already present or dev mode is on. Otherwise it asks
        /// the user and, on consent, runs the install, which restarts the machine and returns
        /// false.
        /// </summary>
        public bool EnsureDriverInstalled()
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 检测到物理机开发环境，已拦截驱动安装，模拟返回已就绪。");
                return true;
            }

            if (NativeMethods.IsDriverInstalled())
            {
                return true;
            }

            WelriVan.Infrastructure.Services.LogerHelper.Warn("[冰点服务] 检查到未安装驱动，即将拦截流程并请求安装。");

            bool userAgreed = false;
            // Dispatcher.Invoke blocks until the user answers, so the method works from a
            // background thread and userAgreed is set before it is read.
            Application.Current.Dispatcher.Invoke(() =>
            {
                userAgreed = MessageBox.Show("检测到设备尚未安装冰点还原驱动，此功能必须依赖驱动。\n\n是否立即分配解冻空间、安装驱动并重启设备？", "驱动未安装", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes;
            });

            if (!userAgreed)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 用户取消了驱动安装。");
                return false;
            }

            return InstallDriverAndReboot();
        }

        private bool InstallDriverAndReboot()
        {
            try
            {
                var cDrive = new DriveInfo("C");
                // Converts bytes to GiB by dividing by 1024³, so 53,687,091,200 free bytes gives
                // 50.0.
                double availableSpaceGB = (double)cDrive.AvailableFreeSpace / (1024 * 1024 * 1024);

                if (availableSpaceGB < 2.0)
                {
                    ShowErrorAsync("C 盘可用空间不足 2GB，无法分配解冻空间，安装终止。");
                    return false;
                }

                // Reserves 20% of free space, rounded and clamped to 2–20: 50 GB free gives 10,
                // 300 GB gives 60 clamped to 20, and 5 GB gives 1 raised to 2.
                int allocSpaceGB = (int)Math.Max(2, Math.Min(20, Math.Round(availableSpaceGB * 0.2)));

                WelriVan.Infrastructure.Services.LogerHelper.Info($"{LogPrefix}开始安装驱动，解冻空间分配: {allocSpaceGB}GB");

                bool success = NativeMethods.InstallDriver(67, allocSpaceGB);

                if (success)
                {
                    WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 驱动安装成功，准备隐藏 Z 盘并重启。");
                    QuaveTro.DeepFreeze.Helpers.DriveVisibilityHelper.HideDrive('Z');
                    RebootSystem();
                    // Success still returns false because the restart is already under way, so the
                    // caller does not go on to the disk manager.
                    return false;
                }
                else
                {
                    ShowErrorAsync("驱动安装失败：" + NativeMethods.GetLastError());
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorAsync("检查磁盘或安装驱动时发生异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns protected drives as upper-case single-letter strings. An empty list means dev
        /// mode, no driver, or a failed status query.
        /// </summary>
        public List<string> GetProtectedDrives()
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Info("[开发模式-安全信标] 已拦截底层保护状态读取。");
                return new List<string>();
            }

            if (!NativeMethods.IsDriverInstalled()) return new List<string>();

            // Holds 26 characters, one per possible drive letter, and the result is read as one
            // letter per character.
            var sb = new StringBuilder(26);
            if (NativeMethods.GetProtectionStatus(sb, sb.Capacity))
            {
                string result = sb.ToString();
                // Each character becomes its own entry, so a status string of "cd" yields ["C",
                // "D"].
                return result.Select(c => c.ToString().ToUpper()).ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Only drives that are not yet protected reach the driver. If none remain, nothing runs
        /// and no restart happens, so a repeated request does nothing.
        /// </summary>
        public void FreezeAndReboot(IEnumerable<string> driveLetters)
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的冻结与重启操作，目标盘符: " + string.Join(",", driveLetters));
                return;
            }

            var currentProtected = GetProtectedDrives();
            // Contains compares whole strings case-sensitively, so callers must pass single
            // upper-case letters to match GetProtectedDrives; "c" would count as unprotected.
            var toFreeze = driveLetters.Where(d => !currentProtected.Contains(d)).ToList();

            if (!toFreeze.Any())
            {
                WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 目标磁盘均已处于冻结状态，触发防重入机制，取消重启。");
                return;
            }

            WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 执行底层冻结调用，目标: " + string.Join(",", toFreeze));

            // Only the first character of each entry goes to the driver, as a byte. The loop stops
            // at the first refusal, shows the error and skips the restart.
            foreach (var drive in toFreeze)
            {
                if (!NativeMethods.EnableProtection((byte)drive[0]))
                {
                    ShowErrorAsync($"冻结 {drive} 盘失败：" + NativeMethods.GetLastError());
                    return;
                }
            }

            WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 冻结标记写入成功，强制重启设备。");

            // Runs before RebootSystem because the forced restart leaves no chance to update the
            // state files afterwards.
            ClearPenetrationPendingStates();

            RebootSystem();
        }

        /// <summary>
        /// Mirrors FreezeAndReboot: only currently protected drives are unfrozen, with the same
        /// case-sensitive match, the same stop at the first failure, and no restart when nothing
        /// changes.
        /// </summary>
        public void UnfreezeAndReboot(IEnumerable<string> driveLetters)
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的解冻与重启操作，目标盘符: " + string.Join(",", driveLetters));
                return;
            }

            var currentProtected = GetProtectedDrives();
            var toUnfreeze = driveLetters.Where(d => currentProtected.Contains(d)).ToList();

            if (!toUnfreeze.Any())
            {
                WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 目标磁盘均已处于解冻状态，触发防重入机制，取消重启。");
                return;
            }

            WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 执行底层解冻调用，目标: " + string.Join(",", toUnfreeze));

            foreach (var drive in toUnfreeze)
            {
                if (!NativeMethods.DisableProtection((byte)drive[0]))
                {
                    ShowErrorAsync($"解冻 {drive} 盘失败：" + NativeMethods.GetLastError());
                    return;
                }
            }

            WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 解冻标记写入成功，强制重启设备。");

            ClearPenetrationPendingStates();

            RebootSystem();
        }

        /// <summary>
        /// Passes only the first character of driveLetter as a byte, so an empty string throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool AddSaveData(string driveLetter)
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的开启冰点保存数据操作，目标盘符: " + driveLetter);
                return true;
            }
            return NativeMethods.AddSaveData((byte)driveLetter[0]);
        }

        public bool RemoveSaveData(string driveLetter)
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的关闭冰点保存数据操作，目标盘符: " + driveLetter);
                return true;
            }
            return NativeMethods.RemoveSaveData((byte)driveLetter[0]);
        }

        public void UninstallDriverAndReboot()
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的驱动卸载与重启操作。");
                return;
            }

            WelriVan.Infrastructure.Services.LogerHelper.Warn("[冰点服务] 正在执行驱动卸载流程...");
            if (NativeMethods.UninstallDriver())
            {
                QuaveTro.DeepFreeze.Helpers.DriveVisibilityHelper.ShowDrive('Z');
                WelriVan.Infrastructure.Services.LogerHelper.Info("[冰点服务] 驱动卸载成功，恢复 Z 盘可见性并重启。");
                RebootSystem();
            }
            else
            {
                ShowErrorAsync("驱动卸载失败：" + NativeMethods.GetLastError());
            }
        }

        public bool CheckAndFixDataDirectory(string targetPath)
        {
            if (WelriVan.Infrastructure.Commons.DevModeHelper.IsDevMode)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Warn("[开发模式-安全信标] 已拦截真实的数据目录校验修正操作，目标路径: " + targetPath);
                return true;
            }
            return NativeMethods.CheckAndFixDataDirectory(targetPath);
        }

        /// <summary>
        /// Rewrites each *.json file in the States folder whose IsPenetrationPending is true,
        /// setting it to false. A file that fails to read or parse is logged and skipped, so the
        /// rest are still handled. A missing folder means there is nothing to do.
        /// </summary>
        private void ClearPenetrationPendingStates()
        {
            try
            {
                string stateDir = Path.Combine(Constant.SoftwareDir, "States");
                if (!Directory.Exists(stateDir)) return;

                string[] files = Directory.GetFiles(stateDir, "*.json");
                foreach (string file in files)
                {
                    try
                    {
                        string json = File.ReadAllText(file);
                        JObject data = JObject.Parse(json);

                        // Files without the key are left untouched. A token that cannot convert to
                        // bool throws into the per-file catch.
                        if (data["IsPenetrationPending"] != null && data["IsPenetrationPending"].Value<bool>())
                        {
                            data["IsPenetrationPending"] = false;
                            File.WriteAllText(file, data.ToString());
                            WelriVan.Infrastructure.Services.LogerHelper.Info($"[冰点服务] 已将历史缓存 {Path.GetFileName(file)} 归档，不再参与后续冰点穿透。");
                        }
                    }
                    catch (Exception ex)
                    {
                        WelriVan.Infrastructure.Services.LogerHelper.Warn($"[冰点服务] 解析或重置状态文件失败 {file}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                WelriVan.Infrastructure.Services.LogerHelper.Error($"[冰点服务] 执行 ClearPenetrationPendingStates 发生异常: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// -r restarts, -f closes running programs without waiting, and -t 0 removes the delay.
        /// Process.Start returns at once, so callers keep running until Windows stops them.
        /// </summary>
        private void RebootSystem()
        {
            WelriVan.Infrastructure.Services.LogerHelper.Info("[系统控制] 发送强制立即重启指令 (shutdown -r -f -t 0)。");
            Process.Start("shutdown.exe", "-r -f -t 0");
        }

        /// <summary>
        /// Logs first, then queues the message box with InvokeAsync, so the caller returns at once
        /// instead of waiting for the user to dismiss it.
        /// </summary>
        private void ShowErrorAsync(string message)
        {
            WelriVan.Infrastructure.Services.LogerHelper.Error("[冰点服务] 异常 " + message, null);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show(message, "操作失败", MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }
    }
}
