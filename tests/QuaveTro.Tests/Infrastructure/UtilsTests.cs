using System.IO;
using System.Reflection;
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
            using (new EndpointFile(ManagementServer.Server.EndpointFileText("school.local", version)))
                Assert.Equal(shown, VersionHelper.GetVersion(level));
        }
    }
}
