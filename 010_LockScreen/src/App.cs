/*
 * Starts the WPF app only while LockConfigManager reports a locked state, exiting the process at
 * once otherwise, and passes the command-line arguments to StartupBootstrapper.
 */
using System;
using System.Windows;
using WelriVan.Infrastructure.Utils;
using LockScreen.Startup;

namespace LockScreen
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!LockConfigManager.IsLocked())
            {
                Environment.Exit(0);
                return;
            }

            base.OnStartup(e);

            // Closing windows no longer ends the app, so shutdown must be requested explicitly.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            StartupBootstrapper.Run(e.Args);
        }
    }
}
