using System.Reflection;
using QuaveTro.DeviceParameter.ViewModels;
using Xunit;

namespace QuaveTro.Tests.Modules
{
    /// <summary>ComputerInfo's pieces that run here: the OS name from the runtime's description, and the
    /// placeholder that WMI, registry and user32 failures show (none of them is on Linux).</summary>
    public class DeviceParameterTests
    {
        private static string NameFor(string description)
        {
            var field = typeof(ComputerInfo).GetField("<OSDescription>k__BackingField", BindingFlags.Static | BindingFlags.NonPublic);
            var old = field.GetValue(null);
            try
            {
                field.SetValue(null, description);
                return ComputerInfo.GetOperatingSystemName();
            }
            finally { field.SetValue(null, old); }
        }

        [Fact]
        public void OperatingSystemName_DropsTheBuild_AndTellsWindows11From10()
        {
            Assert.Equal("Microsoft Windows 10", NameFor("Microsoft Windows 10.0.19045 "));
            Assert.Equal("Microsoft Windows 11", NameFor("Microsoft Windows 10.0.22631 "));
            Assert.Equal("Microsoft Windows 7", NameFor("Microsoft Windows 7.1.7601"));
            Assert.Equal(ComputerInfo.UnavailableText, NameFor(" "));
        }

        [Fact]
        public void HardwareQueries_ThatFail_ShowThePlaceholder()
        {
            Assert.Equal(ComputerInfo.UnavailableText, ComputerInfo.GetProcessorName());
            Assert.Equal(ComputerInfo.UnavailableText, ComputerInfo.GetMemoryCapacity());
            Assert.Equal(ComputerInfo.UnavailableText, ComputerInfo.GetScreenInfo());
            Assert.Equal("未安装", ComputerInfo.GetOfficeVersion());
        }
    }
}
