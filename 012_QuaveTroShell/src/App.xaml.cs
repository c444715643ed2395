using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Services.IPC;
using QuaveTro.Shell.Views;

namespace QuaveTro.Shell
{
    /// <summary>
    /// The main program: the activation state first (the shell and JiHuo2Module read IsLive.islive as they are made), then
    /// the shell, MainWindow, with ContentRegion and the tray icon, then the modules in catalog order.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The cached state from the database, then the engine's answer over the pipe when it gives one in time.
            IsLive.LoadCacheFromDb();
            ActivationStateMonitor.SyncStateBlocking();
            base.OnStartup(e);
        }

        /// <summary>The shell resolves only MainWindow and Prism's own services, which need no registration.</summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry) { }

        /// <summary>
        /// JiHuo2Module comes first: on a device that is not live its activation page is the region's first view, the one shown.
        /// DiskCleanerModule comes next, so that on a live device its guide is the first page, as that module says.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<QuaveTro.JiHuo2.JiHuo2Module>();
            moduleCatalog.AddModule<QuaveTro.DiskCleaner.DiskCleanerModule>();
            moduleCatalog.AddModule<QuaveTro.CPanSouShen.CPanSouShenModule>();
            moduleCatalog.AddModule<QuaveTro.PopupBlocker.PopupBlockerModule>();
            moduleCatalog.AddModule<QuaveTro.DeviceParameter.DeviceParameterModule>();
            moduleCatalog.AddModule<QuaveTro.BingDuChaSha.BingDuChaShaModule>();
            moduleCatalog.AddModule<QuaveTro.DeepFreeze.DeepFreezeModule>();
        }

        /// <summary>MainWindow shows or hides itself (UpdateActivationUIState) as the device is live or not.</summary>
        protected override Window CreateShell() => Container.Resolve<MainWindow>();

        /// <summary>
        /// Prism would show the shell here. A shell that UpdateActivationUIState hid (a live device) is still made once,
        /// minimised and hidden again at once (Window_SizeChanged sends it to the tray), so that its window hook
        /// (device arrival) and its Loaded jobs (hotkey, menu switches, file protection) run as they do for a shell shown first.
        /// </summary>
        protected override void OnInitialized()
        {
            if (!MainWindow.IsVisible)
            {
                MainWindow.Show();
                MainWindow.Hide();
            }
            // The notice windows, the UI command poll and the startup plans.
            Services.UiWindows.Start(Container);
        }
    }
}
