/*
 * Keeps lock-screen and wallpaper settings in a JSON file under Constant.PcjkDataDir, reading and
 * writing it under one static lock. Every getter reads and parses the whole file again through
 * GetConfig. Every setter takes that result, changes one or two fields and writes the whole object
 * back through SaveConfig, so untouched fields keep their stored values. GetConfig never returns
 * null: a missing file is created with defaults, and an empty, null or unreadable file yields a
 * fresh default object.
 */
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelriVan.Infrastructure.Utils
{
    /// <summary>
    /// Properties missing from the JSON keep these initializer values, because Json.NET constructs
    /// the object first and then sets only the properties it finds.
    /// </summary>
    public class LockScreenConfig
    {
        public bool IsLocked { get; set; } = false;
        public bool IsNetworkLayoutEnabled { get; set; } = false; // 允许联网选项
        public string WallpaperFileName { get; set; } = string.Empty;
        public string WallpaperSizeMode { get; set; } = "0";
        /// <summary>
        /// Overwritten with the current local time on every save, so it records the last write, not
        /// the creation.
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
    }

    public static class LockConfigManager
    {
        /// <summary>
        /// Recomputed on each access from whatever Constant.PcjkDataDir returns at that moment.
        /// </summary>
        private static string ConfigFilePath => Path.Combine(Commons.Constant.PcjkDataDir, "lock_config.json");
        /// <summary>
        /// Serializes reads and writes inside this process only; the FileShare.ReadWrite flags
        /// still let other handles open the file.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// 从本地 JSON 读取完整配置
        /// </summary>
        public static LockScreenConfig GetConfig()
        {
            lock (FileLock)
            {
                try
                {
                    string filePath = ConfigFilePath;
                    // A missing file is created with defaults so later reads find it; if that save
                    // fails, the default object is still returned.
                    if (!File.Exists(filePath))
                    {
                        // 如果文件不存在，自动创建一个默认配置（未锁定）并保存
                        LockScreenConfig defaultConfig = new LockScreenConfig();
                        SaveConfigInternal(defaultConfig);
                        return defaultConfig;
                    }

                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string json = sr.ReadToEnd();
                        // An empty or whitespace file gives defaults without rewriting the file.
                        if (string.IsNullOrWhiteSpace(json))
                        {
                            return new LockScreenConfig();
                        }

                        LockScreenConfig config = JsonConvert.DeserializeObject<LockScreenConfig>(json);
                        // DeserializeObject returns null for the JSON text null, and this line
                        // turns that into defaults.
                        return config ?? new LockScreenConfig();
                    }
                }
                catch (Exception ex)
                {
                    // Malformed JSON or an IO error lands here; the file is left as it was, and
                    // nothing is rethrown.
                    AppLog.Error("读取锁屏配置失败: " + ex.Message, ex, "[LockConfigManager]");
                    return new LockScreenConfig(); // 出错则默认解锁
                }
            }
        }

        /// <summary>
        /// 保存整个配置对象到本地 JSON（线程安全、自动创建目录）
        /// </summary>
        public static bool SaveConfig(LockScreenConfig config)
        {
            lock (FileLock)
            {
                return SaveConfigInternal(config);
            }
        }

        /// <summary>
        /// 内部无锁保存方法（供已加锁的方法调用）
        /// </summary>
        private static bool SaveConfigInternal(LockScreenConfig config)
        {
            // Callers must hold FileLock; SaveConfig and GetConfig both call this inside the lock.
            // A null config throws at the UpdatedAt line and is caught, so the method returns
            // false.
            try
            {
                string dir = Commons.Constant.PcjkDataDir;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Sets the timestamp on the caller's object, so the caller sees the new value too.
                config.UpdatedAt = DateTime.Now;
                string json = JsonConvert.SerializeObject(config, Formatting.Indented);

                string filePath = ConfigFilePath;
                // FileMode.Create truncates an existing file, so a shorter JSON leaves no trailing
                // bytes from the previous content.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(json);
                    sw.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error("保存锁屏配置失败: " + ex.Message, ex, "[LockConfigManager]");
                return false;
            }
        }


        /// <summary>
        /// 检查是否锁定
        /// </summary>
        public static bool IsLocked()
        {
            // Reads the file on every call; no value is cached.
            return GetConfig().IsLocked;
        }

        /// <summary>
        /// 修改锁定状态并持久化保存
        /// </summary>
        public static bool SetLocked(bool isLocked)
        {
            LockScreenConfig config = GetConfig();
            config.IsLocked = isLocked;
            return SaveConfig(config);
        }



        /// <summary>
        /// 检查是否允许联网
        /// </summary>
        public static bool IsNetworkLayoutEnabled()
        {
            return GetConfig().IsNetworkLayoutEnabled;
        }

        /// <summary>
        /// 保存联网开关配置
        /// </summary>
        public static bool SetNetworkLayoutEnabled(bool enabled)
        {
            LockScreenConfig config = GetConfig();
            config.IsNetworkLayoutEnabled = enabled;
            return SaveConfig(config);
        }






        // ==================== 壁纸配置便捷读取/写入方法 ====================

        /// <summary>
        /// 获取当前保存的壁纸文件名
        /// </summary>
        public static string GetWallpaperFileName()
        {
            // Json.NET sets the property to null when the file holds "WallpaperFileName": null, so
            // the fallback returns an empty string instead.
            return GetConfig().WallpaperFileName ?? string.Empty;
        }

        /// <summary>
        /// 单独保存壁纸文件名
        /// </summary>
        public static bool SetWallpaperFileName(string fileName)
        {
            LockScreenConfig config = GetConfig();
            config.WallpaperFileName = fileName ?? string.Empty;
            return SaveConfig(config);
        }


        /// <summary>
        /// 获取当前保存的壁纸显示尺寸模式
        /// </summary>
        public static string GetWallpaperSizeMode()
        {
            return GetConfig().WallpaperSizeMode ?? string.Empty;
        }

        /// <summary>
        /// 单独保存壁纸显示尺寸模式
        /// </summary>
        public static bool SetWallpaperSizeMode(string sizeMode)
        {
            LockScreenConfig config = GetConfig();
            config.WallpaperSizeMode = sizeMode ?? string.Empty;
            return SaveConfig(config);
        }


        /// <summary>
        /// 联合保存壁纸名称与尺寸模式（推荐一次性操作使用）
        /// </summary>
        public static bool SetWallpaper(string fileName, string sizeMode)
        {
            // Both fields are written in one save, so readers in this process see either both old
            // values or both new ones.
            LockScreenConfig config = GetConfig();
            config.WallpaperFileName = fileName ?? string.Empty;
            config.WallpaperSizeMode = sizeMode ?? string.Empty;
            return SaveConfig(config);
        }








    }
}
