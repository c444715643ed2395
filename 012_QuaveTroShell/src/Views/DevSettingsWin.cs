using System;
using System.Windows;
using System.Windows.Controls;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Commons;

namespace QuaveTro.Shell.Views
{
    /// <summary>The developer window of the hotkey Ctrl+Alt+Shift+F12: the settings this program runs with, one window at a time.</summary>
    public class DevSettingsWin : Window
    {
        private static DevSettingsWin _instance;

        private DevSettingsWin()
        {
            Title = "开发者调试"; Width = 480; SizeToContent = SizeToContent.Height; ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen; Topmost = true;
            Content = new TextBox
            {
                IsReadOnly = true, Margin = new Thickness(12), FontFamily = new System.Windows.Media.FontFamily("Consolas"), TextWrapping = TextWrapping.Wrap,
                Text = $"开发模式: {DevModeHelper.IsDevMode}\n厂商: {EndpointConfig.VendorName}  版本: {EndpointConfig.Version}\n服务器: {Constant.ApiBaseUrl}\n"
                    + $"功能: 文件 {EndpointConfig.Features?.ShowFile}  锁屏 {EndpointConfig.Features?.ShowLockScreen}  日程 {EndpointConfig.Features?.ShowSchedule}  作业 {EndpointConfig.Features?.ShowHomework}\n"
                    + $"激活: {IsLive.islive} (状态 {IsLive.status})  设备 ID: {IsLive.equipmentId}  组织 ID: {IsLive.orgId}  MAC: {IsLive.mac1}\n"
                    + $"程序目录: {AppDomain.CurrentDomain.BaseDirectory}\n数据库: {Constant.MainDbFilePath}",
            };
            Closed += (s, e) => _instance = null;
        }

        public static void ShowInstance()
        {
            if (_instance == null) _instance = new DevSettingsWin();
            _instance.Show();
            _instance.Activate();
        }
    }
}
