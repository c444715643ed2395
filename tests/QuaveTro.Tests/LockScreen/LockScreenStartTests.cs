using System;
using System.IO;
using System.Reflection;
using System.Text;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Utils;
using LockScreen.Core;
using LockScreen.Startup;
using Xunit;

namespace QuaveTro.Tests.LockScreen
{
    public class LockScreenStartTests
    {
        private static readonly string LockFile = Path.Combine(@"C:\MG\PCJK\Data", "lock_config.json");

        [Fact]
        public void LockGate_CreatesDefaultFile_AndKeepsTheFlag()
        {
            if (File.Exists(LockFile)) File.Delete(LockFile);

            Assert.False(LockConfigManager.IsLocked());
            Assert.True(File.Exists(LockFile));

            Assert.True(LockConfigManager.SetLocked(true));
            Assert.True(LockConfigManager.IsLocked());
            Assert.True(LockConfigManager.SetLocked(false));
            Assert.False(LockConfigManager.IsLocked());
        }

        [Theory]
        [InlineData(new string[0], "LOCK", "LockHandler", 0, false)] // as Exework.Openexe starts it
        [InlineData(new[] { "--config" }, "CONFIG", "ConfigHandler", 0, false)]
        [InlineData(new[] { "--LOCK", "-delay", "10", "-force" }, "LOCK", "LockHandler", 10, true)]
        [InlineData(new[] { "--whatever", "-delay", "x" }, "WHATEVER", "LockHandler", 0, false)]
        public void StartArguments_PickHandlerAndSwitches(string[] args, string opCode, string handler, int delay, bool force)
        {
            // One context per process: a fresh one, as at the start.
            typeof(GlobalContext).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GlobalContext.Current.InitArgs(args);

            Assert.Equal(opCode, GlobalContext.Current.OpCode);
            Assert.Equal(delay, GlobalContext.Current.GetArg("delay", 0));
            Assert.Equal(force, GlobalContext.Current.HasArg("force"));
            var getHandler = typeof(StartupBootstrapper).GetMethod("GetHandler", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(handler, getHandler.Invoke(null, new object[] { opCode }).GetType().Name);
        }

        [Fact]
        public void VendorSettings_MatchedByBaseDomain_BrokenFileIsNoSettings()
        {
            var load = typeof(EndpointConfig).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Static);
            string json = "{\"baseDomain\":\"school.local\",\"vendors\":{\"other\":{\"vendorName\":\"B\"}," +
                          "\"SCHOOL.local\":{\"vendorName\":\"A\",\"baseDomain\":\"school.local\",\"features\":{\"showQrCode\":false}}}}";
            try
            {
                File.WriteAllText(EndpointConfig.ConfigFilePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + "\n");
                var settings = (EndpointSettings)load.Invoke(null, null);
                Assert.Equal("A", settings.ActiveProfile.VendorName);
                Assert.False(settings.ActiveProfile.Features.ShowQrCode);
                Assert.True(settings.ActiveProfile.Features.ShowHomework);

                File.WriteAllText(EndpointConfig.ConfigFilePath, json);
                Assert.Null(load.Invoke(null, null));
            }
            finally
            {
                File.Delete(EndpointConfig.ConfigFilePath);
            }
        }
    }
}
