using System.Collections.Generic;

namespace QuaveTro.DeepFreeze.Services
{
    /// <summary>
    /// The freeze and unfreeze calls end in a reboot with no confirmation. The command handler
    /// calls EnsureDriverInstalled first and drops the command when it returns false. Drive letters
    /// are single letters such as "C".
    /// </summary>
    public interface IDeepFreezeService
    {
        /// <summary>
        /// 当且仅当挂起的解冻/冻结指令已经正确执行后，驱动才会被视为完全就绪。
        /// </summary>
        bool EnsureDriverInstalled();

        /// <summary>
        /// 获取已受冰点保护的盘符 (如 "C", "D") 方便枚举剔除
        /// </summary>
        List<string> GetProtectedDrives();

        /// <summary>
        /// 冻结下发的指定盘并重启机器 (后台无弹窗确认)
        /// </summary>
        void FreezeAndReboot(IEnumerable<string> driveLetters);

        /// <summary>
        /// 解冻下发的指定盘并重启机器 (后台无弹窗确认)
        /// </summary>
        void UnfreezeAndReboot(IEnumerable<string> driveLetters);

        /// <summary>
        /// 设置某盘为存储盘（或解冻时取消）
        /// </summary>
        bool AddSaveData(string driveLetter);

        /// <summary>
        /// 移除存储盘标记
        /// </summary>
        bool RemoveSaveData(string driveLetter);

        /// <summary>
        /// 完全卸载冰点系统驱动（需要重启生效）
        /// </summary>
        void UninstallDriverAndReboot();

        /// <summary>
        /// 校验并自动修正用户数据目录位置，确保其属于保护盘 (如: C->D)
        /// </summary>
        bool CheckAndFixDataDirectory(string targetPath);
    }
}
