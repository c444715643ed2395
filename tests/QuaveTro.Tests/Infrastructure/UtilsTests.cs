using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Utils;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    public class UtilsTests
    {
        [Fact]
        public void ProcessNameMapper_TurnsShownNamesBackIntoExecutables()
        {
            // Read once, on first use (another test's interception list may come first): read again after writing it.
            string file = Path.Combine(Constant.CustomFileStorageDir, "namechange");
            Directory.CreateDirectory(Constant.CustomFileStorageDir);
            File.WriteAllText(file, "{\"wxcom\":\"微信\",\"qqmusic\":\"QQ音乐\"}");
            typeof(ProcessNameMapper).GetMethod("LoadReverseMap", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            try
            {
                Assert.Equal(new[] { "wxcom.exe", "qqmusic.exe", "ADS.exe" },
                    ProcessNameMapper.MapToExecutableNames(new[] { "微信", "qq音乐", "ADS" }));
            }
            finally { File.Delete(file); }
        }

        [Theory]
        [InlineData("9.0.1.91", VersionDisplayLevel.Full, "9.0.1.91")]
        [InlineData("9.0.1.91.2", VersionDisplayLevel.MajorMinorBuild, "9.0.1.91")]
        [InlineData("9.0.1.91", VersionDisplayLevel.MajorMinor, "9.0.1")]
        [InlineData(null, VersionDisplayLevel.Full, "Error")]
        public void VersionHelper_ShowsTheVendorVersion(string version, VersionDisplayLevel level, string shown)
        {
            // EndpointConfig reads sys.endpoint.json once per process: give it a fresh Lazy for this file.
            var lazy = typeof(EndpointConfig).GetField("LazySettings", BindingFlags.NonPublic | BindingFlags.Static);
            var load = typeof(EndpointConfig).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = lazy.GetValue(null);
            string json = JsonConvert.SerializeObject(new
            {
                baseDomain = "school.local",
                vendors = new Dictionary<string, object> { ["school.local"] = new { vendorName = "A", baseDomain = "school.local", version } }
            });
            File.WriteAllText(EndpointConfig.ConfigFilePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            try
            {
                lazy.SetValue(null, new Lazy<EndpointSettings>(() => (EndpointSettings)load.Invoke(null, null)));
                Assert.Equal(shown, VersionHelper.GetVersion(level));
            }
            finally
            {
                lazy.SetValue(null, saved);
                File.Delete(EndpointConfig.ConfigFilePath);
            }
        }
    }
}
