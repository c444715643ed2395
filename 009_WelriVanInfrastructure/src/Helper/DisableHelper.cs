using System.IO;
using Newtonsoft.Json;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Helper
{
    /// <summary>
    /// 升级包下载（DownloadService）用的文件与配置助手
    /// </summary>
    public static class DisableHelper
    {
        public static class FileUtils
        {
            public static void EnsureDirectoryExists(string dir)
            {
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            }

            /// <summary>
            /// 文件字节数，文件不存在时为 0
            /// </summary>
            public static long GetFileSize(string path)
            {
                return File.Exists(path) ? new FileInfo(path).Length : 0;
            }
        }

        public static class ConfigManager
        {
            /// <summary>
            /// 升级包下载记录：PcjkDataDir\upgrade_config.json
            /// </summary>
            private static readonly string ConfigFilePath = Path.Combine(Constant.PcjkDataDir, "upgrade_config.json");

            public static void SaveConfig(UpgradeConfig config)
            {
                FileUtils.EnsureDirectoryExists(Constant.PcjkDataDir);
                File.WriteAllText(ConfigFilePath, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }
    }
}
