using Prism.Ioc;
using QuaveTro.DiskCleaner.Services;
using QuaveTro.DiskCleaner.ViewModels.Dialogs;
using QuaveTro.DiskCleaner.Views;
using QuaveTro.DiskCleaner.Views.Dialogs;

namespace QuaveTro.DiskCleaner
{
    public partial class DiskCleanerModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IJunkScanService, JunkScanService>();
            containerRegistry.Register<ILargeFileService, LargeFileService>();
            containerRegistry.Register<IDriveService, DriveService>();

            // Navigation targets and the dialog go by class name ("DiskCleanerGuideView", "FileDetailDialog", ...).
            containerRegistry.RegisterForNavigation<DiskCleanerGuideView>();
            containerRegistry.RegisterForNavigation<DiskCleanerScanningView>();
            containerRegistry.RegisterForNavigation<DiskCleanerResultView>();
            containerRegistry.RegisterDialog<FileDetailDialog, FileDetailDialogViewModel>();

            // The dialog window is one for the whole application, so this also hosts other modules' dialogs.
            containerRegistry.RegisterDialogWindow<CustomDialogWindow>();
        }
    }
}
