using System.Configuration;

namespace QuaveTro.Infrastructure.Utils
{
    public static class ConfigUtils
    {
        /// <summary>
        /// 程序配置文件 appSettings 中 key 的值；没有时为 defaultValue
        /// </summary>
        public static string ReadConfig(string key, string defaultValue)
        {
            try { return ConfigurationManager.AppSettings[key] ?? defaultValue; }
            catch (ConfigurationErrorsException) { return defaultValue; }
        }
    }
}
