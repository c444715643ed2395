/*
 * Loads the vendor endpoint settings once, from a Base64-encoded JSON file, and exposes the chosen
 * vendor profile through static properties. The first read of any property runs LoadSettings
 * through the Lazy field. It tries the fixed path first, then the same file name in the
 * application base directory. The top-level baseDomain selects one entry from vendors, and that
 * entry becomes ActiveProfile. If the file is missing or cannot be parsed, every accessor returns
 * null, and the cached result means later edits to the file are not seen.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelriVan.Infrastructure.Commons
{
    public static class EndpointConfig
    {
        public const string LogPrefix = "[公共配置]";
        public const string ConfigFilePath = @"C:\MG\PCJK\sys.endpoint.json";

        /// <summary>
        /// Lazy's default mode runs the factory once even when several threads ask at the same
        /// time; a null result is cached as well, so a failed load is not retried.
        /// </summary>
        private static readonly Lazy<EndpointSettings> LazySettings = new Lazy<EndpointSettings>(LoadSettings);

        private static EndpointSettings Settings => LazySettings.Value;

        public static VendorProfile ActiveProfile => Settings?.ActiveProfile;

        public static string BaseDomain => ActiveProfile?.BaseDomain;

        public static string VendorName => ActiveProfile?.VendorName;

        public static string Version => ActiveProfile?.Version;

        public static VendorFeatures Features => ActiveProfile?.Features;

        private static EndpointSettings LoadSettings()
        {
            var configPath = File.Exists(ConfigFilePath)
                ? ConfigFilePath
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys.endpoint.json");

            if (!File.Exists(configPath))
            {
                Console.WriteLine(LogPrefix + " 未找到厂商配置文件: " + configPath);
                return null;
            }

            try
            {
                var encryptedText = File.ReadAllText(configPath).Trim();

                // Text that is not valid Base64 throws FormatException, which the catch below
                // turns into a null result.
                byte[] bytes = Convert.FromBase64String(encryptedText);
                string jsonContent = Encoding.UTF8.GetString(bytes);

                var settings = JsonConvert.DeserializeObject<EndpointSettings>(jsonContent);
                if (settings == null || string.IsNullOrWhiteSpace(settings.BaseDomain) || settings.Vendors == null)
                {
                    Console.WriteLine(LogPrefix + " 厂商配置文件数据不完整: " + configPath);
                    // Incomplete settings are still returned but with ActiveProfile unset, so the
                    // accessors give null even though Settings is not null.
                    return settings;
                }

                // The match ignores case and trims baseDomain, so a baseDomain of " ABC " selects
                // the key "abc"; if several keys differ only by case, the first in enumeration
                // order wins.
                var matchedKey = settings.Vendors.Keys.FirstOrDefault(
                    k => string.Equals(k, settings.BaseDomain.Trim(), StringComparison.OrdinalIgnoreCase));

                if (matchedKey != null)
                {
                    settings.ActiveProfile = settings.Vendors[matchedKey];
                    Console.WriteLine($"{LogPrefix} 成功加载厂商配置 -> 域名: {settings.ActiveProfile.BaseDomain}, 厂商: {settings.ActiveProfile.VendorName}, 版本: {settings.ActiveProfile.Version}");
                }
                else
                {
                    Console.WriteLine(LogPrefix + " 未在 vendors 中找到匹配域名: " + settings.BaseDomain);
                }

                return settings;
            }
            catch (Exception ex)
            {
                Console.WriteLine(LogPrefix + " 读取或解析厂商配置文件失败 (" + configPath + "): " + ex.Message);
                return null;
            }
        }
    }

    public sealed class VendorProfile
    {
        [JsonProperty("vendorName")]
        public string VendorName { get; set; }

        [JsonProperty("baseDomain")]
        public string BaseDomain { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// When the JSON omits features, this default instance keeps every flag at its true
        /// default.
        /// </summary>
        [JsonProperty("features")]
        public VendorFeatures Features { get; set; } = new VendorFeatures();
    }

    public sealed class VendorFeatures
    {
        [JsonProperty("showFile")]
        public bool ShowFile { get; set; } = true;

        [JsonProperty("showLockScreen")]
        public bool ShowLockScreen { get; set; } = true;

        [JsonProperty("showSchedule")]
        public bool ShowSchedule { get; set; } = true;

        [JsonProperty("showHomework")]
        public bool ShowHomework { get; set; } = true;

        [JsonProperty("enableSecurityReport")]
        public bool EnableSecurityReport { get; set; } = true;

        [JsonProperty("showQrCode")]
        public bool ShowQrCode { get; set; } = true;
    }

    public sealed class EndpointSettings
    {
        [JsonProperty("baseDomain")]
        public string BaseDomain { get; set; }

        [JsonProperty("vendors")]
        public Dictionary<string, VendorProfile> Vendors { get; set; }

        /// <summary>
        /// This is never read from the file; LoadSettings fills it only when a vendors key matches.
        /// </summary>
        [JsonIgnore]
        public VendorProfile ActiveProfile { get; set; }
    }
}
