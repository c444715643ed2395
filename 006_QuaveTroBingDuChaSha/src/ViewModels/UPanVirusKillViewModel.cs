/*
 * Starts the removable-drive scan flow. StartUPanKillCommand either navigates ContentRegion to the
 * scanning page or, when no removable drive exists, opens the UPanDetect dialog. Confirming that
 * dialog publishes IsUPanVirusKill, which the subscription here turns into the same navigation.
 */
using QuaveTro.Infrastructure.Events;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.IO;

namespace QuaveTro.BingDuChaSha.ViewModels;
public class UPanVirusKillViewModel : Prism.Mvvm.BindableBase
{
    private readonly IDialogService _dialogService;
    public DelegateCommand<string> NavigateCommand { get; private set; }

    private readonly IRegionManager _regionManager;
    public DelegateCommand StartUPanKillCommand { get; }

    public UPanVirusKillViewModel(IDialogService dialogService, IRegionManager regionManager, Prism.Events.IEventAggregator ea)
    {
        // Confirming the insert-drive dialog (UPanDetect) goes on to the scanning page.
        ea.GetEvent<IsUPanVirusKill>().Subscribe(kill => { if (kill) Navigate("UPanVirusScaning"); });
        _dialogService = dialogService;
        _regionManager = regionManager;
        StartUPanKillCommand = new DelegateCommand(OnStartUPanKillCommand);
        NavigateCommand = new DelegateCommand<string>(Navigate);
    }
    private void Navigate(string navigatePath)
    {
        // A null path is ignored rather than passed to the region manager.
        if (navigatePath != null)
            _regionManager.RequestNavigate("ContentRegion", navigatePath);
    }
    private void OnStartUPanKillCommand()
    {
        // One removable drive is enough; the search stops at the first one found.
        bool find = false;
        DriveInfo[] dirArr = DriveInfo.GetDrives();
        foreach (var drive in dirArr)
        {
            if (drive.DriveType == DriveType.Removable)
            {
                find = true;
                break;
            }
        }
        if (find)
        {
            Navigate("UPanVirusScaning");
        }
        else
        {
            DialogParameters param = new DialogParameters();
            // Opened without parameters or a result callback; the outcome comes back only through
            // the IsUPanVirusKill event.
            _dialogService.ShowDialog("UPanDetect");
        }
    }
    public string Title
    {
        get => "  ";
    }
}
