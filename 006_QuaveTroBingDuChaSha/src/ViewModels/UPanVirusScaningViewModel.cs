/*
 * Shows the scanning page for a fixed five seconds, then moves ContentRegion to the outcome page
 * unless the user has already navigated away.
 */
using Prism.Commands;
using Prism.Regions;
using System;
using System.Threading.Tasks;

namespace QuaveTro.BingDuChaSha.ViewModels;
internal class UPanVirusScaningViewModel : Prism.Mvvm.BindableBase, INavigationAware
{
    private readonly IRegionManager _regionManager;
    private string _title = "Prism Unity Application";
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }
    public DelegateCommand<string> NavigateCommand { get; private set; }


    public UPanVirusScaningViewModel(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        NavigateCommand = new DelegateCommand<string>(Navigate);
        // The continuation runs on the constructing thread's synchronization context, so the
        // navigation happens on the UI thread. FromCurrentSynchronizationContext throws if the
        // constructing thread has no such context.
        Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(task =>
        {
            // Only while the user is still on this page.
            if (!_left) Navigate("UPanVirusDetectOutcome");
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void Navigate(string navigatePath)
    {
        if (navigatePath != null)
            _regionManager.RequestNavigate("ContentRegion", navigatePath);
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {

    }

    /// <summary>A new page (and 5 s run) for every visit.</summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return false;
    }

    /// <summary>
    /// Set once and never cleared, which is enough because IsNavigationTarget returning false gives
    /// each visit a fresh instance.
    /// </summary>
    private bool _left;
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _left = true;

    }
}
