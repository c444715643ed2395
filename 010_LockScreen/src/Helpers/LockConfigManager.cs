using System;
using System.IO;
using Newtonsoft.Json;

namespace LockScreen.Helpers
{
    /// <summary>
    /// 锁屏状态配置
    /// 用于手动控制是否显示锁屏界面
    /// </summary>
    public class LockScreenConfig
    {
        /// <summary>
        /// 是否锁定（true=显示锁屏窗口，false=不显示）
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// 是否启用自动网络检测布局（false=禁用自动检测，只使用 IsLocked 控制）
        /// </summary>
        public bool IsNetworkLayoutEnabled { get; set; }

        /// <summary>
        /// 壁纸文件名
        /// 空字符串表示无壁纸
        /// </summary>
        public string WallpaperFileName { get; set; } = string.Empty;

        /// <summary>
        /// 壁纸尺寸模式
        /// 空字符串表示无特殊尺寸设置
        /// </summary>
        public string WallpaperSizeMode { get; set; } = "0";

        /// <summary>
        /// 最后一次更新时间
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 锁屏状态配置管理器
    /// </summary>
    public static class LockConfigManager
    {
        /// <summary>
        /// This lock orders access only within this process; other processes can still open the
        /// file.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// 配置文件路径
        /// </summary>
        private static string ConfigFilePath
        {
            get
            {
                return Path.Combine(@"C:\MG\PCJK\Data", "lock_config.json");
            }
        }

        /// <summary>
        /// 获取当前配置
        /// </summary>
        public static LockScreenConfig GetConfig()
        {
            lock (FileLock)
            {
                try
                {
                    var filePath = ConfigFilePath;
                    if (!File.Exists(filePath))
                    {
                        // 配置文件不存在，返回默认值并创建文件
                        var defaultConfig = new LockScreenConfig();
                        // The first read creates the file with default values.
                        SaveConfigInternal(defaultConfig);
                        return defaultConfig;
                    }

                    // 使用只读共享模式打开，避免冲突
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        var json = reader.ReadToEnd();
                        if (string.IsNullOrWhiteSpace(json))
                        {
                            // An empty file yields defaults but is not rewritten.
                            return new LockScreenConfig();
                        }
                        var config = JsonConvert.DeserializeObject<LockScreenConfig>(json);
                        return config ?? new LockScreenConfig();
                    }
                }
                catch (Exception)
                {
                    // 读取失败返回默认值
                    return new LockScreenConfig();
                }
            }
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        /// <param name="config">配置</param>
        public static bool SaveConfig(LockScreenConfig config)
        {
            lock (FileLock)
            {
                return SaveConfigInternal(config);
            }
        }

        /// <summary>
        /// 内部保存方法（不加锁，由调用方确保线程安全）
        /// </summary>
        private static bool SaveConfigInternal(LockScreenConfig config)
        {
            try
            {
                var directory = @"C:\MG\PCJK\Data";
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // UpdatedAt is stamped on every save and overrides the value passed in.
                config.UpdatedAt = DateTime.Now;
                var json = JsonConvert.SerializeObject(config, Formatting.Indented);
                
                // 写入配置文件
                using (var stream = new FileStream(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(json);
                    writer.Flush();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 快速检查是否锁定
        /// </summary>
        public static bool IsLocked()
        {
            return GetConfig().IsLocked;
        }

        /// <summary>
        /// 仅设置锁定状态（保留其他配置）
        /// </summary>
        public static bool SetLocked(bool isLocked)
        {
            // Reads the full config and writes it back, so all other fields keep their stored
            // values.
            var config = GetConfig();
            config.IsLocked = isLocked;
            return SaveConfig(config);
        }

        /// <summary>
        /// 获取是否启用网络检测布局
        /// </summary>
        public static bool IsNetworkLayoutEnabled()
        {
            return GetConfig().IsNetworkLayoutEnabled;
        }

        /// <summary>
        /// 仅设置网络检测布局开关（保留其他配置）
        /// </summary>
        public static bool SetNetworkLayoutEnabled(bool enabled)
        {
            var config = GetConfig();
            config.IsNetworkLayoutEnabled = enabled;
            return SaveConfig(config);
        }

        /// <summary>
        /// 获取壁纸文件名
        /// </summary>
        public static string GetWallpaperFileName()
        {
            var config = GetConfig();
            // A null value from the JSON comes back as an empty string, which the lock window
            // treats as no wallpaper.
            return config.WallpaperFileName ?? string.Empty;
        }

        /// <summary>
        /// 设置壁纸文件名
        /// </summary>
        public static bool SetWallpaperFileName(string fileName)
        {
            var config = GetConfig();
            config.WallpaperFileName = fileName ?? string.Empty;
            return SaveConfig(config);
        }

        /// <summary>
        /// 获取壁纸尺寸模式
        /// </summary>
        public static string GetWallpaperSizeMode()
        {
            var config = GetConfig();
            // Defaults to "0", which the lock window shows as UniformToFill.
            return config.WallpaperSizeMode ?? string.Empty;
        }

        /// <summary>
        /// 设置壁纸尺寸模式
        /// </summary>
        public static bool SetWallpaperSizeMode(string sizeMode)
        {
            var config = GetConfig();
            config.WallpaperSizeMode = sizeMode ?? string.Empty;
            return SaveConfig(config);
        }

        /// <summary>
        /// 设置壁纸（文件名和尺寸模式）
        /// </summary>
        public static bool SetWallpaper(string fileName, string sizeMode)
        {
            var config = GetConfig();
            config.WallpaperFileName = fileName ?? string.Empty;
            config.WallpaperSizeMode = sizeMode ?? string.Empty;
            return SaveConfig(config);
        }
    }
}
