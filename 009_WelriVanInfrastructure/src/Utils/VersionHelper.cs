using WelriVan.Infrastructure.Commons;
using System;
using System.Linq;

namespace WelriVan.Infrastructure.Utils
{
    // 定义版本显示粒度的枚举
    public enum VersionDisplayLevel
    {
        /// <summary>
        /// 完整版本 (如 9.0.1.91)
        /// </summary>
        Full = 0,

        /// <summary>
        /// 大.中.小.构建 (如 9.0.1.91)
        /// </summary>
        MajorMinorBuild = 4,

        /// <summary>
        /// 大.中.小 (如 9.0.1)
        /// </summary>
        MajorMinor = 3,

        /// <summary>
        /// 配置中的版本原值（同 Full）
        /// </summary>
        DataValue = 0
    }

    /// <summary>
    /// 版本号工具类
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// 获取应用程序版本
        /// </summary>
        /// <param name="displayLevel">显示粒度，默认显示大中小构建版本(MajorMinorBuild)</param>
        /// <returns>格式化后的版本字符串</returns>
        public static string GetVersion(VersionDisplayLevel displayLevel = VersionDisplayLevel.MajorMinorBuild)
        {
            // Returns the text "Error" instead of throwing when the version is missing or cannot
            // be processed.
            try
            {
                string version = EndpointConfig.Version;
                if (string.IsNullOrEmpty(version))
                {
                    return "Error";
                }

                // 如果是 Full，直接返回完整版本
                if (displayLevel == VersionDisplayLevel.Full)
                {
                    return version;
                }

                // 通过 Linq 的 Take 方法截取前 N 个节点
                int levelInt = (int)displayLevel;
                return string.Join(".", version.Split('.').Take(levelInt));
            }
            catch (Exception)
            {
                return "Error";
            }
        }
    }
}
