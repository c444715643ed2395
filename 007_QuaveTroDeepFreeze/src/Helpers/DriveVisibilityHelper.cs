/*
 * Hides or reveals drive letters in Explorer by editing the machine-wide NoDrives and
 * NoViewOnDrive policy bitmasks, then broadcasting change notifications so open shell windows pick
 * up the new mask. HideDrive and ShowDrive both go through ModifyDriveVisibility, which reads the
 * current mask, sets or clears one bit, writes or removes the values, and then calls
 * RefreshExplorer. Each call changes only its own letter's bit, so the hidden state of other
 * drives in the shared values is kept.
 */
using System;
using Microsoft.Win32;
using QuaveTro.DeepFreeze.Services;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;

namespace QuaveTro.DeepFreeze.Helpers
{
    /// <summary>
    /// 本地磁盘可见性处理器 (通过注册表实现)
    /// </summary>
    public static class DriveVisibilityHelper
    {
        private const string PolicyKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";

        /// <summary>
        /// 隐藏指定的盘符
        /// </summary>
        /// <param name="driveLetter">例如 'C', 'D'</param>
        public static void HideDrive(char driveLetter)
        {
            ModifyDriveVisibility(driveLetter, true);
        }

        /// <summary>
        /// 恢复显示指定的盘符
        /// </summary>
        /// <param name="driveLetter">例如 'C', 'D'</param>
        public static void ShowDrive(char driveLetter)
        {
            ModifyDriveVisibility(driveLetter, false);
        }

        /// <summary>
        /// Does a read-modify-write of the NoDrives mask. NoViewOnDrive is written with the same
        /// value but never read, so it only mirrors NoDrives. Failures, such as lacking rights to
        /// HKLM, are logged and swallowed, so callers get no signal that nothing changed.
        /// </summary>
        private static void ModifyDriveVisibility(char driveLetter, bool hide)
        {
            driveLetter = char.ToUpper(driveLetter);
            // Lowercase input is accepted through ToUpper, and anything outside A–Z returns
            // silently with no log.
            if (driveLetter < 'A' || driveLetter > 'Z') return;

            // A=0, B=1, C=2, D=3... 掩码位
            int mask = 1 << (driveLetter - 'A');

            try
            {
                // NoDrives 需要放在 HKEY_LOCAL_MACHINE 下（需要管理员权限）而非 HKEY_CURRENT_USER 下
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PolicyKeyPath))
                {
                    if (key != null)
                    {
                        object currentValObj = key.GetValue("NoDrives");
                        int currentVal = currentValObj != null ? Convert.ToInt32(currentValObj) : 0;

                        // Example: NoDrives holds 4 (C hidden). Hiding 'd' gives mask 1<<3 = 8 and
                        // 4|8 = 12, while showing 'c' instead gives 4 & ~4 = 0.
                        int newVal = hide ? (currentVal | mask) : (currentVal & ~mask);

                        // A zero mask means nothing is hidden, so both values are deleted rather
                        // than stored as 0. The false argument avoids an exception when they are
                        // already absent.
                        if (newVal == 0)
                        {
                            key.DeleteValue("NoDrives", false);
                            key.DeleteValue("NoViewOnDrive", false);
                            LogerHelper.Info($"[磁盘可见性] 已彻底清理注册表隐藏限制 (盘符:{driveLetter})");
                        }
                        else
                        {
                            key.SetValue("NoDrives", newVal, RegistryValueKind.DWord);
                            key.SetValue("NoViewOnDrive", newVal, RegistryValueKind.DWord);
                            LogerHelper.Info($"[磁盘可见性] 成功修改注册表掩码 (盘符:{driveLetter}, 隐藏:{hide})");
                        }

                        // 发送系统通知刷新资源管理器外壳
                        RefreshExplorer();
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("[磁盘可见性] 修改注册表失败 (可能缺乏管理员权限): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The broadcast skips hung windows and waits at most 5000 ms, so an unresponsive top-level
        /// window cannot block the caller indefinitely.
        /// </summary>
        private static void RefreshExplorer()
        {
            // 发送 WM_SETTINGCHANGE 广播，通知所有打开的资源管理器窗口刷新
            NativeMethods.SendMessageTimeout(
                NativeMethods.HWND_BROADCAST,
                NativeMethods.WM_SETTINGCHANGE,
                UIntPtr.Zero,
                "Policy",
                NativeMethods.SMTO_ABORTIFHUNG,
                5000, 
                out _);

            // 发送 SHCNE_ASSOCCHANGED 通知 Shell 更新文件关联与磁盘显示
            NativeMethods.SHChangeNotify(NativeMethods.SHCNE_ASSOCCHANGED, NativeMethods.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
